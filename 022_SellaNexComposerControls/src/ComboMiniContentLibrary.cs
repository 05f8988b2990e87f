/*
 * A combo box whose drop-down is a Popup paired with a ToggleButton, both found by name in the
 * control template. Checked and Unchecked on the toggle set the popup's IsOpen. Opened and Closed
 * on the popup set the toggle's IsChecked. Because of this, opening or closing either element
 * moves the other to match. The parts are hooked when a template is applied and again on Loaded.
 * They are unhooked on Unloaded or before a new template is attached. A routed Close command, or a
 * change of ItemsSource, shuts both the popup and the toggle.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SellaNex.Commands;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Controls
{
    public class ComboMiniContentLibrary : EditableComboBox
    {
        #region Protected fields

        /// <summary>
        /// Template parts named "Popup" and "ToggleButton", without the usual PART_ prefix. Either
        /// one is null when the template lacks it or after Unloaded or OnApplyTemplate has released
        /// it.
        /// </summary>
        protected Popup m_refPARTPopUp;
        protected ToggleButton m_refPARTToggleButton;

        #endregion

        #region ImportNewResourceCommand

        /// <summary>
        /// Command exposed to the template, null by default; each change is forwarded to the
        /// virtual OnImportNewResourceCommandChanged hook.
        /// </summary>
        public static readonly DependencyProperty ImportNewResourceCommandProperty =
            DependencyProperty.Register("ImportNewResourceCommand", typeof(IFWCommand),
                typeof(ComboMiniContentLibrary), new FrameworkPropertyMetadata(null, OnImportNewResourceCommandChanged));

        public IFWCommand ImportNewResourceCommand
        {
            get { return (IFWCommand)GetValue(ImportNewResourceCommandProperty); }
            set { SetValue(ImportNewResourceCommandProperty, value); }
        }

        /// <summary>
        /// Static change callback that casts the sender and hands the old and current values to the
        /// instance hook; the current value is read from the property, which already holds
        /// e.NewValue at this point.
        /// </summary>
        private static void OnImportNewResourceCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ComboMiniContentLibrary)d;

            var oldImportNewResourceCommand = (IFWCommand)e.OldValue;
            var newImportNewResourceCommand = instance.ImportNewResourceCommand;

            instance.OnImportNewResourceCommandChanged(oldImportNewResourceCommand, newImportNewResourceCommand);
        }

        /// <summary>
        /// Empty in this class; subclasses override it to react when the bound command is replaced.
        /// </summary>
        protected virtual void OnImportNewResourceCommandChanged(IFWCommand oldImportNewResourceCommand,
            IFWCommand newImportNewResourceCommand)
        {
        }

        #endregion

        #region ResourceTypeName

        /// <summary>
        /// Text property, null by default, with the same static-callback-to-virtual-hook pattern as
        /// ImportNewResourceCommand.
        /// </summary>
        public static readonly DependencyProperty ResourceTypeNameProperty =
            DependencyProperty.Register("ResourceTypeName", typeof(string), typeof(ComboMiniContentLibrary),
                new FrameworkPropertyMetadata(null, OnResourceTypeNameChanged));

        public string ResourceTypeName
        {
            get { return (string)GetValue(ResourceTypeNameProperty); }
            set { SetValue(ResourceTypeNameProperty, value); }
        }

        private static void OnResourceTypeNameChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var instance = (ComboMiniContentLibrary)d;

            var oldResourceTypeName = (string)e.OldValue;
            var newResourceTypeName = instance.ResourceTypeName;

            instance.OnResourceTypeNameChanged(oldResourceTypeName, newResourceTypeName);
        }

        protected virtual void OnResourceTypeNameChanged(string oldResourceTypeName,
            string newResourceTypeName)
        {
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Points DefaultStyleKey at this type, so the theme style keyed by ComboMiniContentLibrary
        /// is used instead of the EditableComboBox default.
        /// </summary>
        static ComboMiniContentLibrary()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboMiniContentLibrary),
                new FrameworkPropertyMetadata(typeof(ComboMiniContentLibrary)));
        }

        /// <summary>
        /// Handles IFWContainerCommands.Close when it is routed through this control, so content
        /// inside can close the drop-down without a reference to it.
        /// </summary>
        public ComboMiniContentLibrary()
        {
            this.CommandBindings.Add(new CommandBinding(IFWContainerCommands.Close, ExecuteClose,
                CanExecuteClose));

            // Unloaded is hooked before Loaded; OnUnloaded removes itself and OnLoaded puts it
            // back, so the pair keeps working across repeated load cycles.
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one Unloaded handler even when Loaded fires
            // twice with no Unloaded in between.
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;

            // Both fields null means Unloaded released the parts or none were found; the current
            // template is searched again, and nothing is hooked if it still lacks them.
            if (m_refPARTPopUp == null && m_refPARTToggleButton == null)
            {
                AttachTemplateParts();
            }
        }

        #endregion

        #region Public and private and protected methods

        /// <summary>
        /// Detaches from the template parts and from Unloaded itself; Loaded hooks them again when
        /// the control is reloaded without a new template.
        /// </summary>
        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.Checked -= OnToggleButtonCheckingStateChanged;
                m_refPARTToggleButton.Unchecked -= OnToggleButtonCheckingStateChanged;
                m_refPARTToggleButton = null;
            }

            if (m_refPARTPopUp != null)
            {
                m_refPARTPopUp.Opened -= OnPopUpOpeningStateChanged;
                m_refPARTPopUp.Closed -= OnPopUpOpeningStateChanged;
                m_refPARTPopUp = null;
            }

            Unloaded -= OnUnloaded;
        }

        /// <summary>
        /// Popup Opened or Closed drives the toggle. Assigning a property the value it already
        /// holds raises no Checked, Unchecked, Opened or Closed event, so each round trip stops
        /// after one step.
        /// </summary>
        protected void OnPopUpOpeningStateChanged(object sender, EventArgs e)
        {
            UpdateToggleButtonCheckingState();
        }

        protected void OnToggleButtonCheckingStateChanged(object sender, RoutedEventArgs e)
        {
            UpdatePopupOpeningState();
        }

        /// <summary>
        /// Always enabled, so Close can run even when the drop-down is already shut; closing twice
        /// does no harm.
        /// </summary>
        private void CanExecuteClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Both parts are reset directly, so the drop-down closes even when only one of the two
        /// parts exists in the template.
        /// </summary>
        private void ExecuteClose(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_refPARTPopUp != null)
            {
                m_refPARTPopUp.IsOpen = false;
            }

            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Handlers are detached from the old template's elements before the new ones are looked
        /// up. Without this, elements of a replaced template would keep driving this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.Checked -= OnToggleButtonCheckingStateChanged;
                m_refPARTToggleButton.Unchecked -= OnToggleButtonCheckingStateChanged;
                m_refPARTToggleButton = null;
            }

            if (m_refPARTPopUp != null)
            {
                m_refPARTPopUp.Opened -= OnPopUpOpeningStateChanged;
                m_refPARTPopUp.Closed -= OnPopUpOpeningStateChanged;
                m_refPARTPopUp = null;
            }

            AttachTemplateParts();
        }

        /// <summary>
        /// Looks up both parts by name and hooks each one on its own. The sync methods below act
        /// only when both were found.
        /// </summary>
        private void AttachTemplateParts()
        {
            m_refPARTPopUp = this.GetTemplateChild("Popup") as Popup;
            m_refPARTToggleButton = this.GetTemplateChild("ToggleButton") as ToggleButton;

            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.Checked += OnToggleButtonCheckingStateChanged;
                m_refPARTToggleButton.Unchecked += OnToggleButtonCheckingStateChanged;
            }

            if (m_refPARTPopUp != null)
            {
                m_refPARTPopUp.Opened += OnPopUpOpeningStateChanged;
                m_refPARTPopUp.Closed += OnPopUpOpeningStateChanged;
            }
        }

        /// <summary>
        /// Copies the popup state onto the toggle, for example Closed makes IsChecked false. Does
        /// nothing unless both parts are present.
        /// </summary>
        protected void UpdateToggleButtonCheckingState()
        {
            if (m_refPARTToggleButton != null && m_refPARTPopUp != null)
            {
                m_refPARTToggleButton.IsChecked = m_refPARTPopUp.IsOpen;
            }
        }

        /// <summary>
        /// Copies the toggle state onto the popup, so checking the toggle sets IsOpen to true.
        /// </summary>
        protected void UpdatePopupOpeningState()
        {
            if (m_refPARTToggleButton != null && m_refPARTPopUp != null)
            {
                m_refPARTPopUp.IsOpen = m_refPARTToggleButton.IsChecked.Value;
            }
        }

        /// <summary>
        /// Base runs first so the item list is refreshed. Then any open drop-down is shut, so it
        /// does not stay open over the replaced items.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            if (m_refPARTPopUp != null)
            {
                m_refPARTPopUp.IsOpen = false;
            }

            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.IsChecked = false;
            }
        }
        #endregion
    }
}
