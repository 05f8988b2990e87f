/*
 * Loading state view model with two independent observable values: whether an exact progress
 * figure is known, and the progress value itself. Each setter ignores unchanged values and
 * otherwise calls a virtual hook, raises PropertyChanged, then raises a typed event carrying the
 * old and new values.
 */
using SellaNex.Maths;

namespace SellaNex.Assets.States
{
    public class IFWLoadingStateVM : IFWAbstractStateVM
    {
        #region Properties

        /// <summary>
        /// The setter is protected, so outside code can fix this only through the constructor.
        /// </summary>
        public bool HasLoadingProgressInfo
        {
            get
            {
                return m_refHasLoadingProgressInfo;
            }
            protected set
            {
                bool refOldValue = m_refHasLoadingProgressInfo;
                if (m_refHasLoadingProgressInfo != value)
                {
                    m_refHasLoadingProgressInfo = value;

                    HandleHasLoadingProgressInfoChanged(refOldValue, m_refHasLoadingProgressInfo);
                    NotifyPropertyChanged("HasLoadingProgressInfo");
                    RaiseHasLoadingProgressInfoChanged(refOldValue, m_refHasLoadingProgressInfo);
                }
            }
        }

        /// <summary>
        /// Compared with IFWMathHelper.Equal instead of !=, so values that helper treats as equal
        /// raise nothing. There is no range check, and any double is stored.
        /// </summary>
        public double LoadingProgress
        {
            get { return m_refLoadingProgress; }
            set
            {
                double refOldValue = m_refLoadingProgress;
                if (!IFWMathHelper.Equal(m_refLoadingProgress, value))
                {
                    m_refLoadingProgress = value;

                    HandleLoadingProgressChanged(refOldValue, m_refLoadingProgress);
                    NotifyPropertyChanged("LoadingProgress");
                    RaiseLoadingProgressChanged(refOldValue, m_refLoadingProgress);
                }
            }
        }
        #endregion

        #region Data members

        /// <summary>
        /// Indicates whether the exact loading progress percentage is known or not
        /// .i.e: In the case of computing Fill Rate, as we cannot know the end condition,
        /// Loading progress percentage is forbidden to prevent from misunderstanding
        /// </summary>
        protected bool m_refHasLoadingProgressInfo = false;
        /// <summary>
        /// Starts at 0.0. Setting progress does not turn HasLoadingProgressInfo on; the two are
        /// tracked separately.
        /// </summary>
        protected double m_refLoadingProgress = 0.0;
        #endregion

        #region Events

        /// <summary>
        /// Raised last in the setter, after the hook and PropertyChanged.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> HasLoadingProgressInfoChanged;
        protected void RaiseHasLoadingProgressInfoChanged(bool refOldValue, bool refNewValue)
        {
            if (HasLoadingProgressInfoChanged != null)
            {
                HasLoadingProgressInfoChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> LoadingProgressChanged;
        protected void RaiseLoadingProgressChanged(double refOldValue, double refNewValue)
        {
            if (LoadingProgressChanged != null)
            {
                LoadingProgressChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Passing true runs the change sequence during construction, since the field starts false;
        /// passing false raises nothing.
        /// </summary>
        public IFWLoadingStateVM(bool bHasLoadingProgressInfo)
        {
            this.HasLoadingProgressInfo = bHasLoadingProgressInfo;
        }
        /// <summary>
        /// Leaves HasLoadingProgressInfo false.
        /// </summary>
        public IFWLoadingStateVM()
        {
        }
        #endregion

        #region Methods

        #region Event handlers

        /// <summary>
        /// Override points called before notifications; empty by default.
        /// </summary>
        protected virtual void HandleHasLoadingProgressInfoChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleLoadingProgressChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region API

        public override string ToString()
        {
            return "LoadingState";
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
