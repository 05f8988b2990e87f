/*
 * Lets the user set a trigger argument by picking a local visual target from a tree selector, with
 * the binding picker hidden. The constructor builds the selector for the currently selected space
 * and subscribes to its selection. If the argument already holds a composite binding value, the
 * constructor pushes that value's source into the selector while a flag suppresses write-back.
 * After that, each selection change writes a new composite binding value inside an undo action and
 * refreshes the displayed target name, icon and dropdown state.
 */
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.ViewModel.Selector.LocalVisualTarget;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;

namespace SellaNex.Composer.Common
{
    public class DropTriggerArgumentEditor : DefaultTriggerArgumentEditor
    {
        #region ATTRIBUTES
        /// <summary>
        /// True only while the constructor assigns the selector's target. While it is set, the
        /// selection handler refreshes the name and icon but neither records an undo action nor
        /// changes the argument value.
        /// </summary>
        private bool m_bIgnoreLocalTargetChange = false;
        #endregion
        
        #region CONSTRUCTORS
        public DropTriggerArgumentEditor(IIFWServicesLocator refServicesLocator, DesignTriggerArgumentVM refDesignTriggerArgument) : base(refServicesLocator, refDesignTriggerArgument)
        {
            SellaNex.Presentation.Model.Visuals.SpaceModel refCurrentSpace = ServicesLocator.Resolve<SellaNex.Composer.Contracts.Services.ISelectionService>().GetSelectedSpace();
            
            LocalAssetSelector = new LocalVisualTargetSelectorNodeVM(refServicesLocator, refCurrentSpace, SelectorTreeTypes.eTriggerTargetSelectorTree);
            // The handler is attached before TargetModel is assigned below. If that assignment
            // changes the selection, the handler fills in the existing target's name and icon.
            LocalAssetSelector.SelectedItemChanged += LocalAssetSelector_SelectedItemChanged; ;

            if (refDesignTriggerArgument.Value is DesignCompositeBindingValueVM)
            {
                DesignCompositeBindingValueVM refBindingValue = refDesignTriggerArgument.Value as DesignCompositeBindingValueVM;
                // The flag brackets the assignment, so any selection change it causes only updates
                // the display and does not overwrite the value just read.
                m_bIgnoreLocalTargetChange = true;
                LocalAssetSelector.TargetModel = refBindingValue.Source;
                m_bIgnoreLocalTargetChange = false;
            }

            ShowBindingPicker = false;
        }
        #endregion
        #region METHODS

        private void LocalAssetSelector_SelectedItemChanged(object sender, IFWPropertyChangedEventArgs<AbstractDesignCompositeVM> args)
        {
            if (args.NewValue != null)
            {
                // Cast so the handler can read the Model and IconsSet of the selected local
                // composite.
                DesignLocalCompositeVM refSelectedComposite = args.NewValue as DesignLocalCompositeVM;
                if (!m_bIgnoreLocalTargetChange)
                {
                    // Start and stop bracket SetValue, so replacing the argument becomes one
                    // undoable step with this label.
                    UndoHelper.TryStartActionRecording(this.ServicesLocator, "Set trigger argument in editor");

                    // The new value wraps the selected composite's model, with an empty string as
                    // the second constructor argument.
                    DesignCompositeBindingValueVM refNewValue = new DesignCompositeBindingValueVM(refSelectedComposite.Model, "");
                    DesignNamedValue.SetValue(refNewValue);

                    UndoHelper.TryStopActionRecording(this.ServicesLocator);
                }
                // These run whatever the flag's value, so the initial selection made by the
                // constructor is also shown. The dropdown closes once a target is picked.
                SelectedTargetName = refSelectedComposite.Model.Name;
                SelectedTargetIcon = refSelectedComposite.IconsSet.Icon;
                IsDropDownOpen = false;
            }
            else
            {
                // A cleared selection empties the edited value only for user changes, not during
                // the constructor's sync.
                if (!m_bIgnoreLocalTargetChange)
                    EditionValue = null;
                SelectedTargetName = "";
                SelectedTargetIcon = "";
            }
        }
        #endregion
        #region PROPERTIES

        protected LocalVisualTargetSelectorNodeVM m_refLocalAssetSelector;
        public LocalVisualTargetSelectorNodeVM LocalAssetSelector
        {
            get { return m_refLocalAssetSelector; }
            set
            {
                if (m_refLocalAssetSelector != value)
                {
                    m_refLocalAssetSelector = value;
                    NotifyPropertyChanged("LocalAssetSelector");
                }
            }
        }

        protected bool m_refIsDropDownOpen;
        public bool IsDropDownOpen
        {
            get { return m_refIsDropDownOpen; }
            set
            {
                if (m_refIsDropDownOpen != value)
                {
                    m_refIsDropDownOpen = value;
                    NotifyPropertyChanged("IsDropDownOpen");
                }
            }
        }

        protected string m_refSelectedTargetName;
        public string SelectedTargetName
        {
            get { return m_refSelectedTargetName; }
            set
            {
                if (m_refSelectedTargetName != value)
                {
                    m_refSelectedTargetName = value;
                    NotifyPropertyChanged("SelectedTargetName");
                }
            }
        }

        protected string m_refSelectedTargetIcon;
        public string SelectedTargetIcon
        {
            get { return m_refSelectedTargetIcon; }
            set
            {
                if (m_refSelectedTargetIcon != value)
                {
                    m_refSelectedTargetIcon = value;
                    NotifyPropertyChanged("SelectedTargetIcon");
                }
            }
        }

        #endregion
        
        #region IDISPOSABLE MEMBERS
        /// <summary>
        /// The selector's selection is cleared before the selector is disposed, and the handler is
        /// still attached at that point.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            LocalAssetSelector.SelectedItem = null;

            LocalAssetSelector.Dispose();
            LocalAssetSelector = null;
        }
        #endregion
    }
}
