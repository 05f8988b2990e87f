/*
 * Panel view model that lets the user pick and edit a converter placed between the input and
 * output values of a binding. Callers reach it through IConverterEditionService, which Load
 * registers. RequestConverterEdition stores where the original binding came from and the two
 * values, builds a ConverterSelectorVM, places the floating panel next to the mouse and shows it.
 * Choosing a converter in the selector wraps a binding to the original source in a new converter
 * and writes it into OutputValue; clearing the choice writes the bare binding back. The
 * property-change handlers keep OutputValue, DesignConverter, ConverterEditor and the selector's
 * SelectedConverter in step, and hiding or disposing the panel releases them.
 */
using System;
using System.Linq;

using System.ComponentModel.Composition;

using System.Windows;
using System.Windows.Input;

using SellaNex.SystemCore;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Common.Workspace.Help;

using SellaNex.MVVM.ViewModel;

using SellaNex.Helpers;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// The IPanel export lets the workspace create and load this panel, and the same object
    /// registers itself as the converter edition service, so edit requests arrive at the panel that
    /// displays them.
    /// </summary>
    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class ConverterSelectionAndEditionVM : AbstractPanel, IConverterEditionService
    {

        #region Properties members

        /// <summary>
        /// The title stays the same whichever converter is being edited.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Converter";
            }
        }

        protected ConverterSelectorVM m_refConverterSelector = null;
        /// <summary>
        /// A new selector is created by each RequestConverterEdition and set to null when the panel
        /// is hidden or disposed; the setter runs HandleConverterSelectorChanged before
        /// NotifyPropertyChanged and the ConverterSelectorChanged event.
        /// </summary>
        public ConverterSelectorVM ConverterSelector
        {
            get { return this.m_refConverterSelector; }
            set
            {
                ConverterSelectorVM refOldValue = this.m_refConverterSelector;
                if (this.m_refConverterSelector != value)
                {
                    this.m_refConverterSelector = value;

                    HandleConverterSelectorChanged(refOldValue, this.m_refConverterSelector);

                    NotifyPropertyChanged("ConverterSelector");

                    RaiseConverterSelectorChanged(refOldValue, this.m_refConverterSelector);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ConverterSelectorVM> ConverterSelectorChanged;
        protected void RaiseConverterSelectorChanged(ConverterSelectorVM refOldValue, ConverterSelectorVM refNewValue)
        {
            if (ConverterSelectorChanged != null)
            {
                ConverterSelectorChanged(this, new IFWPropertyChangedEventArgs<ConverterSelectorVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The old selector is unsubscribed before its choice is cleared, and the new one is preset
        /// to the current converter's definition before subscribing, so neither sync reaches
        /// OnSelectorSelectedConverterChanged as if the user had picked something and rewrote the
        /// output.
        /// </summary>
        protected virtual void HandleConverterSelectorChanged(ConverterSelectorVM refOldValue, ConverterSelectorVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SelectedConverterChanged -= OnSelectorSelectedConverterChanged;
                refOldValue.SelectedConverter = null;
            }
            if (refNewValue != null)
            {
                refNewValue.SelectedConverter = (DesignConverter != null ? DesignConverter.Definition : null);

                refNewValue.SelectedConverterChanged += OnSelectorSelectedConverterChanged;
            }
        }
        /// <summary>
        /// Reacts to a choice in the selector and does nothing without an OutputValue or args. A
        /// non-null NewValue builds a converter fed by the original source; null restores the plain
        /// binding. Each branch is recorded as one undo action, started before any value changes
        /// and stopped after DesignConverter is updated.
        /// </summary>
        protected void OnSelectorSelectedConverterChanged(object sender, IFWPropertyChangedEventArgs<DesignConverterDefinitionVM> args)
        {
            if (OutputValue != null && args != null)
            {
                if (args.NewValue != null)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Create converter");

                    DesignConverterDefinitionVM refSelectedConverter = args.NewValue;

                    DesignConverterBindingValueVM refConverter = new DesignConverterBindingValueVM(ServicesLocator, refSelectedConverter);

                    DesignBindingValueVM refBindingValue = null;
                    // The source binding is rebuilt from the stored description: a composite uses
                    // SourceComposite plus the path, while context and trigger use only the path.
                    // For any other OriginalBindingTypes value it stays null.
                    if (OriginalBindingType == OriginalBindingTypes.eComposite)
                    {
                        refBindingValue = new DesignCompositeBindingValueVM(SourceComposite, SourcePropertyPath);
                    }
                    else if (OriginalBindingType == OriginalBindingTypes.eContext)
                    {
                        refBindingValue = new DesignContextPropertyFetchingValueVM(SourcePropertyPath);
                    }
                    else if (OriginalBindingType == OriginalBindingTypes.eTrigger)
                    {
                        refBindingValue = new DesignTriggerPropertyFetchingValueVM(SourcePropertyPath);
                    }

                    if (refConverter.Inputs != null)
                    {
                        // The source binding goes into the first input whose definition is an
                        // argument input; First requires at least one such input whenever Inputs
                        // is not null.
                        DesignConverterInputVM refWantedInput = refConverter.Inputs.Where(item => item.Definition != null && item.Definition is DesignConverterInputDefinitionVM && (item.Definition as DesignConverterInputDefinitionVM).ConverterInputType == ConverterInputTypes.eArgument).First();
                        try
                        {
                            refWantedInput.SetValue(refBindingValue);
                        }
                        catch (Exception)
                        {
                            // If the binding cannot be assigned to that input, the input receives
                            // a default value instead, so the converter is still created and
                            // written out.
                            refWantedInput.SetValue(new DesignDefaultValueVM());
                        }
                    }

                    // SetValue changes what the same OutputValue object holds, so the OutputValue
                    // setter and HandleOutputValueChanged do not run; DesignConverter therefore
                    // has to be assigned explicitly on the next step.
                    OutputValue.SetValue(refConverter);

                    // Assigning DesignConverter disposes the previous editor, builds and
                    // initializes the editor for the new converter, and pushes its definition back
                    // into the selector.
                    DesignConverter = refConverter;

                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
                else
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Reset converter");
                    DesignBindingValueVM refBindingValue = null;
                    if (OriginalBindingType == OriginalBindingTypes.eComposite)
                    {
                        refBindingValue = new DesignCompositeBindingValueVM(SourceComposite, SourcePropertyPath);
                    }
                    else if (OriginalBindingType == OriginalBindingTypes.eContext)
                    {
                        refBindingValue = new DesignContextPropertyFetchingValueVM(SourcePropertyPath);
                    }
                    else if (OriginalBindingType == OriginalBindingTypes.eTrigger)
                    {
                        refBindingValue = new DesignTriggerPropertyFetchingValueVM(SourcePropertyPath);
                    }
                    // The output goes back to the bare binding built from the same source
                    // description as the converter branch, and DesignConverter is cleared so its
                    // editor is disposed.
                    OutputValue.SetValue(refBindingValue);

                    DesignConverter = null;
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        protected DesignNamedValueVM m_refOutputValue = null;
        /// <summary>
        /// The value the converter writes to. It holds a reference under its own tag while
        /// assigned, and a DesignConverterBindingValueVM found in its Value becomes
        /// DesignConverter.
        /// </summary>
        public DesignNamedValueVM OutputValue
        {
            get { return this.m_refOutputValue; }
            set
            {
                DesignNamedValueVM refOldValue = this.m_refOutputValue;
                if (this.m_refOutputValue != value)
                {
                    this.m_refOutputValue = value;
                    HandleOutputValueChanged(refOldValue, this.m_refOutputValue);
                    NotifyPropertyChanged("OutputValue");
                    RaiseOutputValueChanged(refOldValue, this.m_refOutputValue);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> OutputValueChanged;
        protected void RaiseOutputValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (OutputValueChanged != null)
            {
                OutputValueChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleOutputValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            // The selector is detached while the converter is switched so syncing it does not
            // change the output values.
            ConverterSelectorVM refSelector = ConverterSelector;
            if (refSelector != null)
            {
                refSelector.SelectedConverterChanged -= OnSelectorSelectedConverterChanged;
            }
            if (refOldValue != null)
            {
                // Clearing DesignConverter first disposes the editor of the previous output's
                // converter before the new output's converter is adopted.
                DesignConverter = null;

                refOldValue.RemoveReference("CEd_DP");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CEd_DP");

                // The cast leaves DesignConverter null when the new output holds no converter.
                DesignConverter = refNewValue.Value as DesignConverterBindingValueVM;
            }
            if (refSelector != null)
            {
                refSelector.SelectedConverterChanged += OnSelectorSelectedConverterChanged;
            }
        }

        protected DesignNamedValueVM m_refInputValue = null;
        /// <summary>
        /// The value the converter reads from; here it is only reference-counted and its Definition
        /// is handed to the selector.
        /// </summary>
        public DesignNamedValueVM InputValue
        {
            get { return this.m_refInputValue; }
            set
            {
                DesignNamedValueVM refOldValue = this.m_refInputValue;
                if (this.m_refInputValue != value)
                {
                    this.m_refInputValue = value;
                    HandleInputValueChanged(refOldValue, this.m_refInputValue);
                    NotifyPropertyChanged("InputValue");
                    RaiseInputValueChanged(refOldValue, this.m_refInputValue);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> InputValueChanged;
        protected void RaiseInputValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (InputValueChanged != null)
            {
                InputValueChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Each AddReference under this tag is matched by a RemoveReference when the value is
        /// replaced or cleared, including on hide and Dispose.
        /// </summary>
        protected virtual void HandleInputValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CEd_IV");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CEd_IV");
            }
        }

        protected DesignConverterBindingValueVM m_refDesignConverter = null;
        /// <summary>
        /// The converter currently held by OutputValue, or null. Set by HandleOutputValueChanged
        /// and by the selector handler.
        /// </summary>
        public DesignConverterBindingValueVM DesignConverter
        {
            get { return this.m_refDesignConverter; }
            set
            {
                DesignConverterBindingValueVM refOldValue = this.m_refDesignConverter;
                if (this.m_refDesignConverter != value)
                {
                    this.m_refDesignConverter = value;
                    HandleDesignConverterChanged(refOldValue, this.m_refDesignConverter);

                    NotifyPropertyChanged("DesignConverter");

                    RaiseDesignConverterChanged(refOldValue, this.m_refDesignConverter);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignConverterBindingValueVM> DesignConverterChanged;
        protected void RaiseDesignConverterChanged(DesignConverterBindingValueVM refOldValue, DesignConverterBindingValueVM refNewValue)
        {
            if (DesignConverterChanged != null)
            {
                DesignConverterChanged(this, new IFWPropertyChangedEventArgs<DesignConverterBindingValueVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Switching from converter A to B disposes A's editor through the ConverterEditor setter,
        /// creates B's editor from its definition and initializes it with B, then shows B's
        /// definition in the selector. With no converter or no definition, the editor and the
        /// selector's choice end up null.
        /// </summary>
        protected virtual void HandleDesignConverterChanged(DesignConverterBindingValueVM refOldValue, DesignConverterBindingValueVM refNewValue)
        {
            if (refOldValue != null)
            {
                ConverterEditor = null;
            }
            if (refNewValue != null && refNewValue.Definition != null)
            {
                ConverterEditor = refNewValue.Definition.CreateEditor();
                if (ConverterEditor != null)
                {
                    ConverterEditor.Initialize(refNewValue);
                }
            }
            if (ConverterSelector != null)
            {
                ConverterSelector.SelectedConverter = (refNewValue == null || refNewValue.Definition == null) ? null : refNewValue.Definition;
            }
        }

        protected IConverterEditor m_refConverterEditor = null;
        public IConverterEditor ConverterEditor
        {
            get { return this.m_refConverterEditor; }
            set
            {
                IConverterEditor refOldValue = this.m_refConverterEditor;
                if (this.m_refConverterEditor != value)
                {
                    this.m_refConverterEditor = value;
                    HandleConverterEditorChanged(refOldValue, this.m_refConverterEditor);

                    NotifyPropertyChanged("ConverterEditor");

                    RaiseConverterEditorChanged(refOldValue, this.m_refConverterEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IConverterEditor> ConverterEditorChanged;
        protected void RaiseConverterEditorChanged(IConverterEditor refOldValue, IConverterEditor refNewValue)
        {
            if (ConverterEditorChanged != null)
            {
                ConverterEditorChanged(this, new IFWPropertyChangedEventArgs<IConverterEditor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The panel owns its editors: each replaced editor is disposed, so hiding the panel, which
        /// clears OutputValue and thus DesignConverter, also disposes the last one.
        /// </summary>
        protected virtual void HandleConverterEditorChanged(IConverterEditor refOldValue, IConverterEditor refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        protected OriginalBindingTypes m_refOriginalBindingType = OriginalBindingTypes.eComposite;
        /// <summary>
        /// Set by RequestConverterEdition and read when a converter is chosen or cleared to rebuild
        /// the binding to the original source; it defaults to eComposite.
        /// </summary>
        public OriginalBindingTypes OriginalBindingType
        {
            get { return this.m_refOriginalBindingType; }
            protected set
            {
                if (this.m_refOriginalBindingType != value)
                {
                    this.m_refOriginalBindingType = value;
                    NotifyPropertyChanged("OriginalBindingType");
                }
            }
        }

        protected CompositeModel m_refSourceComposite = null;
        /// <summary>
        /// Only used when OriginalBindingType is eComposite; it is null after the panel is hidden.
        /// </summary>
        public CompositeModel SourceComposite
        {
            get { return this.m_refSourceComposite; }
            protected set
            {
                if (this.m_refSourceComposite != value)
                {
                    this.m_refSourceComposite = value;
                    NotifyPropertyChanged("SourceComposite");
                }
            }
        }

        protected string m_refSourcePropertyPath = "";
        /// <summary>
        /// Starts as an empty string, but hiding the panel sets it to null.
        /// </summary>
        public string SourcePropertyPath
        {
            get { return this.m_refSourcePropertyPath; }
            protected set
            {
                if (this.m_refSourcePropertyPath != value)
                {
                    this.m_refSourcePropertyPath = value;
                    NotifyPropertyChanged("SourcePropertyPath");
                }
            }
        }

        #endregion Properties members

        #region Ctor/Cctor members

        /// <summary>
        /// Constructor
        /// </summary>
        public ConverterSelectionAndEditionVM()
        {
            // Help content is attached to this panel at construction.
            Help = new PanelHelpVM(this);
        }

        #endregion Ctor/Cctor members

        #region Handlers

        /// <summary>
        /// Handles settings changes
        /// </summary>
        /// <param name="refOldValue">Old Settings value</param>
        /// <param name="refNewValue">New Settings value</param>
        protected override void HandleSettingsChanged(Workspace.Settings.PanelSettings refOldValue, Workspace.Settings.PanelSettings refNewValue)
        {
            base.HandleSettingsChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Whatever settings are applied, the panel starts hidden; RequestConverterEdition
                // is what shows it.
                refNewValue.IsVisible = false;
            }
        }

        /// <summary>
        /// Handles IsVisible changes
        /// </summary>
        /// <param name="refOldValue">Old IsVisible value</param>
        /// <param name="refNewValue">New IsVisible value</param>
        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);

            // Hiding releases all edit state. Clearing OutputValue while the selector still exists
            // runs the detach, clear and reattach sequence in HandleOutputValueChanged, so the
            // reset never reaches the selection handler; clearing the selector afterwards
            // unsubscribes it.
            if (refNewValue == false)
            {
                SourceComposite = null;
                SourcePropertyPath = null;

                InputValue = null;
                OutputValue = null;

                ConverterSelector = null;
            }
        }

        #endregion Handlers

        #region IIFWService's implementation

        /// <summary>
        /// Load the service
        /// </summary>
        /// <param name="services">The services locator</param>
        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);

            // Any service registered earlier is replaced, so lookups of IConverterEditionService
            // reach the most recently loaded instance.
            if (ServicesLocator.HasService<IConverterEditionService>())
            {
                ServicesLocator.Remove<IConverterEditionService>();
            }
            ServicesLocator.Add<IConverterEditionService>(this);
        }

        #endregion IIFWService's implementation

        #region IPanel's implementation

        /// <summary>
        /// Set the default settings values
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            // Default floating size is 400 by 600 at the origin; RequestConverterEdition
            // overwrites Top and Left on each request.
            this.Settings.Top = 0d;
            this.Settings.Left = 0d;
            this.Settings.Width = 400d;
            this.Settings.Height = 600d;
            this.Settings.MinWidth = 220d;
            this.Settings.MinHeight = 400d;
            this.Settings.Zone = Workspace.Settings.PanelZone.Floating;
        }

        /// <summary>
        /// Update the settings from an older version
        /// </summary>
        /// <param name="panelSettings">The settings to upgrade</param>
        /// <param name="fromVersion">The settings version</param>
        /// <param name="toVersion">The settings version to obtain</param>
        public override void UpgradeSettings(Workspace.Settings.PanelSettings panelSettings, int fromVersion, int toVersion)
        {
        }

        #endregion IPanel's implementation

        #region IConverterEditionService's implementation

        /// <summary>
        /// Request converter's edition
        /// </summary>
        /// <param name="refInputValue">Input value</param>
        /// <param name="refOutputValue">Output value</param>
        /// <param name="eOriginalBindingType">Original binding type</param>
        /// <param name="refSourceComposite">Composite containing the original source (null if eContext was provided in eOriginalBindingType); sets the <see cref="OriginalBindingType"/> to eOriginalBindingType</param>
        /// <param name="strSourcePropertyPath">Original source's computed path (root is the <see cref="DesignCompositeModelEditionVM"/> or the <see cref="ConverterEditionDataContext"/>); sets the <see cref="OriginalBindingType"/> to eOriginalBindingType</param>
        public void RequestConverterEdition(DesignNamedValueVM refInputValue, DesignNamedValueVM refOutputValue, OriginalBindingTypes eOriginalBindingType, CompositeModel refSourceComposite, string strSourcePropertyPath)
        {
            // The source description and both values are set before the selector is built, because
            // HandleConverterSelectorChanged presets the selector from DesignConverter, which
            // comes from OutputValue. InputValue and OutputValue must not be null, since their
            // Definition is read below.
            OriginalBindingType = eOriginalBindingType;
            SourceComposite = refSourceComposite;
            SourcePropertyPath = strSourcePropertyPath;

            InputValue = refInputValue;
            OutputValue = refOutputValue;

            ConverterSelector = new ConverterSelectorVM(ServicesLocator, InputValue.Definition, OutputValue.Definition);

            // The element directly under the mouse anchors the position, falling back to the
            // mouse's target element.
            FrameworkElement refControl = Mouse.PrimaryDevice.DirectlyOver as FrameworkElement;
            if (refControl == null)
            {
                refControl = Mouse.PrimaryDevice.Target as FrameworkElement;
            }
            // The position is mapped to screen coordinates only when an anchor element was found,
            // and is then passed through IFWVisualHelper.GetDpiSafeLocation before use.
            Point refPoint = Mouse.PrimaryDevice.GetPosition(refControl);
            if (refControl != null)
            {
                refPoint = refControl.PointToScreen(refPoint);
            }
            refPoint = IFWVisualHelper.GetDpiSafeLocation(refPoint);

            // With the point at (800, 300) and Width 400, Top becomes 315 and Left 410, so the
            // panel opens just below the pointer with its right edge at 810, 10 units right of it.
            Settings.Top = refPoint.Y + 15;
            Settings.Left = refPoint.X - Settings.Width + 10;

            // The panel is shown only after its position has been set.
            IsVisible = true;
        }

        #endregion IConverterEditionService's implementation

        /// <summary>
        /// Dispose the object
        /// </summary>
        public override void Dispose()
        {
            // Disposal clears the values and the selector as hiding does, releasing their
            // references and disposing the last editor before the base panel is disposed.
            InputValue = null;
            OutputValue = null;

            ConverterSelector = null;

            base.Dispose();
        }
    }
}
