/*
 * Lets a property editor pick a background type from a fixed list and keeps that pick in step with
 * the edited design value. A user change to SelectedBackgroundType is written to DesignNamedValue
 * as an explicit value. A change of the design value is read back into SelectedBackgroundType. A
 * flag set during the read-back stops the write path from running while the editor syncs itself.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
    public class BackgroundTypePropertyEditor : DefaultPropertyEditor
    {
        #region parameters
        /// <summary>
        /// Set only when the constructor receives a SpaceModel, otherwise null; while null, a
        /// selection is never written to the design value.
        /// </summary>
        public SpaceModel m_refModel;
        #endregion

        #region state
        /// <summary>
        /// True only while UpdateSelectedBackgroundType runs, so the setter's handler does not
        /// write back the value that was just read.
        /// </summary>
        protected bool m_bIgnoreSelectedBackgroundTypeChanged = false;
        #endregion

        #region observable
        #region backgroundtypes
        /// <summary>
        /// Gets or sets BackgroundTypes
        /// </summary>
        public IFWObservableCollection<string> BackgroundTypes
        {
            get
            {
                return m_refBackgroundTypes;
            }
            set
            {
                IFWObservableCollection<string> outdatedValue = m_refBackgroundTypes;
                if (ValidateBackgroundTypesChange(outdatedValue, value) == true)
                {
                    m_refBackgroundTypes = value;
                    NotifyPropertyChanged("BackgroundTypes");
                }
            }
        }

        /// <summary>
        /// Compares references, so assigning the same collection instance raises no notification; a
        /// subclass may override this to add rules.
        /// </summary>
        protected virtual bool ValidateBackgroundTypesChange(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected IFWObservableCollection<string> m_refBackgroundTypes = new IFWObservableCollection<string>();
        #endregion

        #region selectedbackgroundtype
        /// <summary>
        /// Gets or sets SelectedBackgroundType
        /// </summary>
        public string SelectedBackgroundType
        {
            get
            {
                return m_refSelectedBackgroundType;
            }
            set
            {
                string outdatedValue = m_refSelectedBackgroundType;
                // Equal strings do nothing. The handler writes the design value before the
                // property notification and the event, so listeners see the model already updated.
                if (m_refSelectedBackgroundType != value)
                {
                    m_refSelectedBackgroundType = value;
                    HandleSelectedBackgroundTypeChanged(outdatedValue, m_refSelectedBackgroundType);
                    NotifyPropertyChanged("SelectedBackgroundType");
                    RaiseSelectedBackgroundTypeChanged(outdatedValue, m_refSelectedBackgroundType);
                }
            }
        }
        protected string m_refSelectedBackgroundType = "";
        /// <summary>
        /// Event raised when SelectedBackgroundType property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SelectedBackgroundTypeChanged;
        protected void RaiseSelectedBackgroundTypeChanged(string refOldValue, string refNewValue)
        {
            if (SelectedBackgroundTypeChanged != null)
            {
                SelectedBackgroundTypeChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion
        #endregion

        #region constructors
        /// <summary>
        /// Leaves the list empty, the selection "" and the model null, so choices made through this
        /// instance never reach a design value.
        /// </summary>
        public BackgroundTypePropertyEditor(): base() { }
        public BackgroundTypePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty, CompositeModel refModel) : base(refServicesLocator, refProperty) 
        {
            m_refModel = (refModel as SpaceModel);

            // Replaces the initial collection through the setter, which notifies because the
            // instance differs, and then fills it in place.
            BackgroundTypes = new IFWObservableCollection<string>();
            BackgroundTypes.Add("Color");
            BackgroundTypes.Add("Image");
            BackgroundTypes.Add("Video");

            // Runs after the list is filled, so the first selection already reflects the current
            // design value.
            UpdateSelectedBackgroundType();
        }
        #endregion

        #region methods
        #region handle change
        protected virtual void HandleSelectedBackgroundTypeChanged(string refOldValue, string refNewValue)
        {
            if (m_refModel != null && !m_bIgnoreSelectedBackgroundTypeChanged)
            {
                // The value is set between disabling and re-enabling the undo manager; a null
                // selection writes nothing.
                UndoHelper.DisableUndoManager(ServicesLocator);

                if (refNewValue != null && DesignNamedValue != null)
                {
                    var newValue = new DesignExplicityValueVM(refNewValue);
                    DesignNamedValue.SetValue(newValue);
                }
                UndoHelper.EnableUndoManager(ServicesLocator);
            }
        }
        #endregion

        #region handle changed
        protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
 	         base.OnDesignNamedValueValueChanged(sender, args);

             // Re-reads after the base handling, so the selection follows edits made to the design
             // value elsewhere.
             UpdateSelectedBackgroundType();
        }
        #endregion

        #region internal
        protected void UpdateSelectedBackgroundType()
        {
            m_bIgnoreSelectedBackgroundTypeChanged = true;

            // Example: an explicit value "Video" selects "Video", while a missing, non-explicit or
            // null explicit value selects "Color". Any other explicit value is shown through
            // ToString, even when it is not one of the three list entries.
            if (DesignNamedValue != null && DesignNamedValue.Value is DesignExplicityValueVM && (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue != null)
            {
                SelectedBackgroundType = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue.ToString();
            }
            else
            {
                SelectedBackgroundType = "Color";
            }

            m_bIgnoreSelectedBackgroundTypeChanged = false;
        }
        #endregion
        #endregion
    }
}
