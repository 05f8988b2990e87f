/*
 * Holds one file dependency as a bindable view model: a dependency kind plus a source and a target
 * file name. Each setter stores the value and calls NotifyPropertyChanged only when the new value
 * differs, so assigning the same value raises nothing. DependencyType also raises
 * DependencyTypeChanged with the old and new kinds, after the property-change notification.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.MVVM;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.ExternalAssets
{
    public class FileDependencyDescriptor : IFWViewModel
    {
        #region Fields

        /// <summary>
        /// New instances start as eRuntimeFile until a caller sets another kind.
        /// </summary>
        protected DependencyTypes m_refDependencyType = DependencyTypes.eRuntimeFile;

        protected string          m_refSourceFileName;

        protected string          m_refTargetFileName;

        #endregion

        #region Properties

        public DependencyTypes DependencyType
        {
            get { return m_refDependencyType; }
            set
            {
                // The old kind is captured before the assignment so the typed event can report
                // both values.
                DependencyTypes refOldValue = m_refDependencyType;

                if (m_refDependencyType != value)
                {
                    m_refDependencyType = value;
                    NotifyPropertyChanged("DependencyType");
                    RaiseDependencyTypeChanged(refOldValue, m_refDependencyType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DependencyTypes> DependencyTypeChanged;

        protected void RaiseDependencyTypeChanged(DependencyTypes refOldValue, DependencyTypes refNewValue)
        {
            if (DependencyTypeChanged != null)
                DependencyTypeChanged(this, new IFWPropertyChangedEventArgs<DependencyTypes>(refOldValue, refNewValue));
        }

        public string SourceFileName
        {
            get { return m_refSourceFileName; }
            set
            {                
                // String comparison here is by value and case-sensitive, so a name that differs
                // only in case counts as a change.
                if (m_refSourceFileName != value)
                {
                    m_refSourceFileName = value;
                    NotifyPropertyChanged("SourceFileName");
                }                
            }
        }

        public string TargetFileName
        {
            get { return m_refTargetFileName; }
            set
            {
                if (m_refTargetFileName != value)
                {
                    m_refTargetFileName = value;
                    NotifyPropertyChanged("TargetFileName");
                }
            }
        }

        #endregion
    }
}
