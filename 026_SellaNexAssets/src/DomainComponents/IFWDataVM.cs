/*
 * A view model for content addressed by a Uri, whose displayed state depends on two inputs: the
 * source and a loading flag. Setting either property stores the value only when it differs, calls
 * UpdateState through a virtual handler, then raises PropertyChanged and finally a direct tree
 * event, in that order. ComputeDesiredState takes the base state and overrides it: no source gives
 * the nominal state, and loading gives a loading state unless the base chose an error state.
 * ChangeContent only assigns Source, so it follows the same path.
 */
using System;

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.States;

namespace SellaNex.Assets.DomainComponents
{
    /// <summary>
    /// Data.
    /// </summary>
    [IFWViewModelInterface(Description = "IFWDataVM", IsGenerated = true)]
    public class IFWDataVM : IFWDomainComponentVM, IIFWDataContract
    {
        #region Events

        /// <summary>
        /// Source changed RoutedEvent
        /// </summary>
        public static IFWTreeEvent SourceChangedTreeEvent = new IFWTreeEvent("SourceChanged", IFWRoutingMode.Direct);

        #endregion

        #region Members

        /// <summary>
        /// The data source (URI)
        /// </summary>
        protected Uri m_refSource = null;

        /// <summary>
        /// True if medias is currently loading
        /// </summary>
        protected bool m_refIsLoading = false;

        #endregion

        #region Properties

        /// <summary>
        /// Source
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Content", IsBrowsable = true, Category="Container & content")]
        public virtual Uri Source
        {
            get
            {
                return m_refSource;
            }
            set
            {
                Uri refOldSourceValue = m_refSource;
                // Uri's inequality operator compares values rather than references, so assigning
                // an equal Uri, or null over null, stores nothing and raises no notification or
                // event.
                if (refOldSourceValue != value)
                {
                    m_refSource = value;

                    // The handler runs before both notifications, so whatever state work
                    // UpdateState does is finished before PropertyChanged and SourceChanged
                    // handlers see the new source.
                    HandleSourceChanged(refOldSourceValue, m_refSource);

                    NotifyPropertyChanged("Source");
                    RaiseSourceChanged();
                }
            }
        }

        /// <summary>
        /// Registers for SourceChanged event
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Content", SubCategory = "", Family = " ", DisplayedName="Content updated", Description="Raised when content has been changed.", IsBrowsable = false)]
        public event IFWTreeEventHandler SourceChanged
        {
            // Handlers are registered under the static SourceChangedTreeEvent, one key shared by
            // every instance, so RaiseSourceChanged can find them through RaiseEvent.
            add
            {
                AddTreeEventHandler(SourceChangedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(SourceChangedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise sourceChanged event
        /// </summary>
        protected void RaiseSourceChanged()
        {
            this.RaiseEvent(new IFWTreeEventArgs(SourceChangedTreeEvent, this));
        }

        #endregion 

        #region isLoading Event
        /// <summary>
        /// isLoadingChanged RoutedEvent
        /// </summary>
        public static IFWTreeEvent IsLoadingChangedTreeEvent = new IFWTreeEvent("IsLoadingChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// IsLoading flag
        /// </summary>
        public virtual bool IsLoading
        {
            get
            {
                return m_refIsLoading;
            }
            set
            {
                bool refOldValue = m_refIsLoading;
                // Same guard as Source: assigning the current flag value does nothing, so repeated
                // true or false assignments never trigger UpdateState or the IsLoadingChanged
                // event.
                if (refOldValue != value)
                {
                    m_refIsLoading = value;

                    HandleIsLoadingChanged(refOldValue, m_refIsLoading);

                    NotifyPropertyChanged("IsLoading");
                    RaiseIsLoadingChanged();
                }
            }
        }

        /// <summary>
        /// Registers for IsLoadingChanged event
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Content", SubCategory = "", Family = " ", DisplayedName = "isisLoadingChanged", Description = "", IsBrowsable = false)]
        public event IFWTreeEventHandler IsLoadingChanged
        {
            add
            {
                AddTreeEventHandler(IsLoadingChangedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IsLoadingChangedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise isLoadingChanged event
        /// </summary>
        protected void RaiseIsLoadingChanged()
        {
            this.RaiseEvent(new IFWTreeEventArgs(IsLoadingChangedTreeEvent, this));
        }
        #endregion

        /// <summary>
        /// Defines a media data contract ready to use.
        /// </summary>
        public IFWDataVM()
        {
            // Computes state at construction so a new instance, which has a null Source, starts
            // from the state ComputeDesiredState gives for no source.
            UpdateState();
        }

        /// <summary>
        /// Legal source change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateState();
        }

        /// <summary>
        /// Trigger loading or showing content
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleIsLoadingChanged(System.Boolean refOldValue, System.Boolean refNewValue)
        {
            UpdateState();
        }

        /// <summary>
        /// Trigger loading or showing content
        /// </summary>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            // Worked cases: Source null gives nominal whatever IsLoading or the base state is;
            // Source set, IsLoading true and base error keeps the error; Source set with IsLoading
            // true and any other base state gives a loading state; IsLoading false returns the
            // base state unchanged.
            IFWAbstractStateVM refNewDesiredState = base.ComputeDesiredState();

            if (Source == null)
            {
                refNewDesiredState = new IFWNominalStateVM();
            }
            else if(IsLoading && !(refNewDesiredState is IFWErrorStateVM))
	        {
                refNewDesiredState = new IFWLoadingStateVM(false);
            }	

            return refNewDesiredState;
        }

        /// <summary>
        /// Verifies if source Uri can be parsed
        /// </summary>
        /// <returns>True is Uri is valid, false otherwise</returns>
        protected bool IsSourceUriValid()
        {
            try
            {
                // Reading Scheme throws InvalidOperationException for a relative Uri and
                // NullReferenceException when Source is null; both are caught, so only an absolute
                // Uri returns true.
                string forceException = Source.Scheme;

                return true;
            }
            catch (Exception)
            { }

            return false;
        }

        #region Actions

        /// <summary>
        /// Change content action.
        /// </summary>
        /// <param name="refContent">New content.</param>
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Source" })]
        [IFWComposer(Category = "Media", SubCategory = "Media", Family = " ", DisplayedName = "Change content", Description = "Change content.", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Sets the content of the media.")]
        public virtual void ChangeContent([IFWViewModelInterfaceMethodArgument(Description="URI")]
        [IFWComposer(DisplayedName = "URI")]
        Uri refContent)
        {
            // Goes through the Source setter, so an equal Uri is ignored and a new one updates
            // state and raises PropertyChanged and SourceChanged.
            Source = refContent;
        }

        #endregion
    }
} // namespace
