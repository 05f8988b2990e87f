/*
 * Wraps a data URI model as a design value whose equality rests on the model's data relative path
 * rather than on which model instance is held. The DataUri setter is the only route for changing
 * the model: it stores it, calls the overridable hook, raises the generic notification and then
 * DataUriChanged. The constructor uses this setter to set the initial model, and Dispose uses it
 * to clear the model.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Uris;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Common
{
    public class DesignDataUriValueVM : DesignValueVM
    {
        #region Properties
        //--------------Properties--------------

        protected DataUriValueModel m_refDataUri;
        public DataUriValueModel DataUri
        {
            get
            {
                return m_refDataUri;
            }
            // Protected, so outside code can set the model only through the constructor; assigning
            // the model already held fires nothing.
            protected set
            {
                var refOldValue = m_refDataUri;
                if (m_refDataUri != value)
                {
                    m_refDataUri = value;
                    HandleDataUriChanged(refOldValue, m_refDataUri);
                    NotifyPropertyChanged("DataUri");
                    RaiseDataUriChanged(refOldValue, m_refDataUri);
                }
            }
        }
        
        #endregion //Properties
        #region Events
        //--------------Events--------------

        public event IFWPropertyChangedEventHandler<DataUriValueModel> DataUriChanged;
        protected void RaiseDataUriChanged(DataUriValueModel refOldValue, DataUriValueModel refNewValue)
        {
            if (DataUriChanged != null)
            {
                DataUriChanged(this, new IFWPropertyChangedEventArgs<DataUriValueModel>(refOldValue, refNewValue));
            }
        }
        
        #endregion //Events
        #region Constructors
        //--------------Constructors--------------

        public DesignDataUriValueVM(DataUriValueModel refDataUriValueModel)
            : base()
        {
            // A null argument leaves the field unchanged and raises nothing; a non-null one runs
            // the virtual hook while the base constructor is still executing.
            this.DataUri = refDataUriValueModel;
        }
        
        #endregion //Constructors
        #region Methods
        //--------------Methods--------------

        protected virtual void HandleDataUriChanged(DataUriValueModel refOldValue, DataUriValueModel refNewValue)
        {
        }

        /// <summary>
        /// Define the default objects equality comparer.
        /// Use the the data relative path as comparison criterion
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var ddVal = obj as DesignDataUriValueVM;
            // A null or unrelated object falls through to base equality; a null DataUri on either
            // side compares by reference.
            if (obj != null 
                && ddVal != null)
            {
                if (DataUri == null || ddVal.DataUri == null)
                {
                    return ReferenceEquals(this, ddVal);
                }
                // Two view models wrapping distinct model instances are equal when both report the
                // same data relative path, even though their models are different objects.
                return DataUri.DataRelativePath == ddVal.DataUri.DataRelativePath;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        #endregion //Methods

        public override void Dispose()
        {
            // Clearing through the setter raises the hook and DataUriChanged with the old model
            // before base disposal runs.
            this.DataUri = null;
            base.Dispose();
        }
    }
}
