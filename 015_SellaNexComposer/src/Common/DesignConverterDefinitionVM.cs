using System;
using System.Linq;
using SellaNex.Presentation.Model.Properties;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;

/**
* @ingroup ComposerCommon
* @{
*/
namespace SellaNex.Composer.Common
{
    /// <summary>
    /// The converter's output.
    /// </summary>
    public class DesignConverterOutputDefinitionVM : IFWViewModel
    {
        # region Fields

        /// <summary>
        /// \copybrief Type
        /// <seealso cref="Type"/>
        /// </summary>
        protected DesignTypeVM m_refType;
        /// <summary>
        /// \copybrief Name
        /// <seealso cref="Name"/>
        /// </summary>
        protected string m_refName = "";
        /// <summary>
        /// \copybrief Description
        /// <seealso cref="Description"/>
        /// </summary>
        protected string m_refDescription = "";
        #endregion

        # region Properties

        /// <summary>
        /// The output's name.
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// The output's description.
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
        /// <summary>
        /// The type of the output value.
        /// </summary>
        public DesignTypeVM Type
        {
            get { return m_refType; }
            set
            {
                // The old value is captured before assignment so the hook and the event both
                // receive the previous type, including when it was null.
                DesignTypeVM refOldValue = m_refType;
                if (m_refType != value)
                {
                    m_refType = value;
                    // The hook runs before the notification so that subclasses have finished
                    // updating their references by the time listeners read the new type.
                    HandleTypeChanged(refOldValue, m_refType);
                    NotifyPropertyChanged("Type");
                    RaiseTypeChanged(refOldValue, m_refType);
                }
            }
        }
        /// <summary>
        /// Raised when the @ref Type "type" is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTypeVM> TypeChanged;
        /// <summary>
        /// Raises the @ref TypeChanged "TypeChanged event".
        /// </summary>
        /// <param name="refOldValue">The old @ref Type "type".</param>
        /// <param name="refNewValue">The new @ref Type "type".</param>
        protected void RaiseTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            if (TypeChanged != null)
            {
                TypeChanged(this, new IFWPropertyChangedEventArgs<DesignTypeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignConverterOutputDefinitionVM"/> class.
        /// </summary>
        public DesignConverterOutputDefinitionVM(IIFWServicesLocator refServicesLocator, string strName, string strDescription, IFWExplicitTypeDescriptor refTypeDescriptor)
        {
            ServicesLocator = refServicesLocator;
            Name = strName;
            Description = strDescription;
            // The output type is always an explicit type built from the descriptor; a null
            // descriptor throws here before the instance is usable.
            Type = new DesignExplicitTypeVM(refTypeDescriptor.Type);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Is called when @ref Type "value type" has been changed.
        /// Handles the references of the old/new @ref Type "value type".
        /// </summary>
        /// <param name="refOldValue">The old @ref Type "value type".</param>
        /// <param name="refNewValue">The new @ref Type "value type".</param>
        protected virtual void HandleTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// @copydoc IFWDisposable::Dispose()
        /// </summary>
        public override void Dispose()
        {
            // Assigning null runs the type-change hook and event, so subclasses can release
            // whatever they hold on the old type before the base disposal.
            Type = null;
            base.Dispose();
        }
        #endregion
    }

    /// <summary>
    /// The converter's input.
    /// </summary>
    public class DesignConverterInputDefinitionVM : DesignNamedValueDefinitionVM
    {
        #region Fields

        /// <summary>
        /// \copybrief ParameterInfo
        /// <seealso cref="ParameterInfo"/>
        /// </summary>
        protected IFWParameterInfo m_refParameterInfo;
        #endregion

        #region Properties

        /// <summary>
        /// The input's parameter info.
        /// </summary>
        public IFWParameterInfo ParameterInfo
        {
            get { return m_refParameterInfo; }
            set
            {
                // The previous parameter info is kept so the hook can reset the fields derived
                // from it before repopulating them from the new one.
                IFWParameterInfo refOldValue = m_refParameterInfo;
                if (m_refParameterInfo != value)
                {
                    m_refParameterInfo = value;
                    // The hook rewrites Name, Description, ValueType and DefaultValue, so those
                    // notifications fire before the ParameterInfo notification.
                    HandleParameterInfoChanged(refOldValue, m_refParameterInfo);
                    NotifyPropertyChanged("ParameterInfo");
                    RaiseParameterInfoChanged(refOldValue, m_refParameterInfo);
                }
            }
        }
        /// <summary>
        /// Raised when the @ref ParameterInfo "parameter info" is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWParameterInfo> ParameterInfoChanged;
        /// <summary>
        /// Raises the @ref ParameterInfoChanged "ParameterInfoChanged event".
        /// </summary>
        /// <param name="refOldValue">The old @ref ParameterInfo "parameter info".</param>
        /// <param name="refNewValue">The new @ref ParameterInfo "parameter info".</param>
        protected void RaiseParameterInfoChanged(IFWParameterInfo refOldValue, IFWParameterInfo refNewValue)
        {
            if (ParameterInfoChanged != null)
            {
                ParameterInfoChanged(this, new IFWPropertyChangedEventArgs<IFWParameterInfo>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// \copybrief DefaultValue
        /// <seealso cref="DefaultValue"/>
        /// </summary>
        protected object m_refDefaultValue;
        /// <summary>
        /// The default value.
        /// </summary>
        public object DefaultValue
        {
            get { return m_refDefaultValue; }
            set
            {
                object refOldValue = m_refDefaultValue;
                // Reference comparison is used, so a boxed value type that is equal but newly
                // boxed still counts as a change and notifies again.
                if (m_refDefaultValue != value)
                {
                    m_refDefaultValue = value;
                    HandleDefaultValueChanged(refOldValue, m_refDefaultValue);
                    NotifyPropertyChanged("DefaultValue");
                }
            }
        }
        /// <summary>
        /// \copybrief ConverterInputType
        /// <seealso cref="ConverterInputType"/>
        /// </summary>
        protected ConverterInputTypes m_refConverterInputType = ConverterInputTypes.eConstant;
        /// <summary>
        /// The converter input value type.
        /// </summary>
        public ConverterInputTypes ConverterInputType
        {
            get { return m_refConverterInputType; }
            set
            {
                ConverterInputTypes refOldValue = m_refConverterInputType;
                if (m_refConverterInputType != value)
                {
                    m_refConverterInputType = value;
                    HandleConverterInputTypeChanged(refOldValue, m_refConverterInputType);
                    NotifyPropertyChanged("ConverterInputType");
                    RaiseConverterInputTypeChanged(refOldValue, m_refConverterInputType);
                }
            }
        }
        /// <summary>
        /// Raised when the @ref ConverterInputType "converter input type" is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ConverterInputTypes> ConverterInputTypeChanged;
        /// <summary>
        /// Raises the @ref ConverterInputTypeChanged "ConverterInputTypeChanged event".
        /// </summary>
        /// <param name="refOldValue">The old @ref ConverterInputType "converter input type".</param>
        /// <param name="refNewValue">The new @ref ConverterInputType "converter input type".</param>
        protected void RaiseConverterInputTypeChanged(ConverterInputTypes refOldValue, ConverterInputTypes refNewValue)
        {
            if (ConverterInputTypeChanged != null)
            {
                ConverterInputTypeChanged(this, new IFWPropertyChangedEventArgs<ConverterInputTypes>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignConverterInputDefinitionVM"/> class.
        /// </summary>
        public DesignConverterInputDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
        {
            ServicesLocator = refServicesLocator;
            ParameterInfo = refParameterInfos;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Is called when @ref ParameterInfo "parameter info" has been been changed.
        /// Handles the references of the old/new @ref ParameterInfo "parameter info".
        /// </summary>
        /// <param name="refOldValue">The old @ref ParameterInfo "parameter info".</param>
        /// <param name="refNewValue">The new @ref ParameterInfo "parameter info".</param>
        protected virtual void HandleParameterInfoChanged(IFWParameterInfo refOldValue, IFWParameterInfo refNewValue)
        {
            // Derived fields are cleared only when replacing an existing parameter info; a null
            // old value leaves fresh defaults untouched.
            if (refOldValue != null)
            {
                Name = "";
                Description = "";
                // DefaultValue is not cleared here, so it survives when the parameter info is set
                // to null.
                ValueType = null;
            }

            if (refNewValue != null)
            {
                // Gets the metadata.
                IFWComposerInfo refMetadata = refNewValue.GetMetadata("Composer") as IFWComposerInfo;
                if (refMetadata != null)
                {
                    Name = refMetadata.DisplayedName;
                    Description = refMetadata.Description;
                    ValueType = DesignTypeVM.ConvertType(ServicesLocator, refNewValue.Type);

                    // Get the default value from parameter info.
                    DefaultValue = refNewValue.DefaultValue;
                }
                else
                {
                    Name = refNewValue.Name;
                    Description = "";
                    ValueType = DesignTypeVM.ConvertType(ServicesLocator, refNewValue.Type);

                    // Get the default value from parameter info.
                    DefaultValue = refNewValue.DefaultValue;
                }

                // Initialize value from Type if no default value has been provided.
                if (DefaultValue == null && ValueType is DesignExplicitTypeVM && (ValueType as DesignExplicitTypeVM).SystemType.IsValueType)
                {
                    // This only runs for explicit types whose system type is a value type, so the
                    // parameterless constructor needed by Activator always exists.
                    DefaultValue = Activator.CreateInstance((ValueType as DesignExplicitTypeVM).SystemType);
                }
            }
        }

        /// <summary>
        /// Is called when @ref DefaultValue "default value" has been been changed.
        /// Handles the references of the old/new @ref DefaultValue "default value".
        /// </summary>
        /// <param name="refOldValue">The old @ref DefaultValue "default value".</param>
        /// <param name="refNewValue">The new @ref DefaultValue "default value".</param>
        protected virtual void HandleDefaultValueChanged(object refOldValue, object refNewValue)
        {
        }

        /// <summary>
        /// Is called when @ref ConverterInputType "converter input type" has been been changed.
        /// </summary>
        /// <param name="refOldValue">The old @ref ConverterInputType "converter input type".</param>
        /// <param name="refNewValue">The new @ref ConverterInputType "converter input type".</param>
        protected virtual void HandleConverterInputTypeChanged(ConverterInputTypes refOldValue, ConverterInputTypes refNewValue)
        {
        }

        /// <summary>
        /// Creates the instance of design converter input from definition.
        /// </summary>
        /// <returns>
        /// Converter input instance from definition.
        /// </returns>
        public virtual DesignConverterInputVM CreateDesignConverterInput(DesignConverterBindingValueVM refConverterBindingValue)
        {
            // The new input is linked both to its binding value and to this definition, which
            // supplies its name, type and default value.
            return new DesignConverterInputVM(ServicesLocator, refConverterBindingValue, this);
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// @copydoc IFWDisposable::Dispose()
        /// </summary>
        public override void Dispose()
        {
            // Input definitions are not released here; their references are dropped by the owning
            // converter through the "DCD_In" key.
            base.Dispose();
        }
        #endregion
    }

    /// <summary>
    /// Defines a converter for a value.
    /// </summary>
    public abstract class DesignConverterDefinitionVM : IFWViewModel
    {
        #region Fields

        /// <summary>
        /// \copybrief Inputs
        /// <seealso cref="Inputs"/>
        /// </summary>
        protected IFWObservableCollection<DesignConverterInputDefinitionVM> m_refInputs;
        /// <summary>
        /// \copybrief Output
        /// <seealso cref="Output"/>
        /// </summary>
        protected DesignConverterOutputDefinitionVM m_refOutput;
        /// <summary>
        /// \copybrief IsAvailable
        /// <seealso cref="IsAvailable"/>
        /// </summary>
        protected bool m_refIsAvailable;
        /// <summary>
        /// \copybrief Name
        /// <seealso cref="Name"/>
        /// </summary>
        protected string m_refName = "";
        /// <summary>
        /// \copybrief DisplayedName
        /// <seealso cref="DisplayedName"/>
        /// </summary>
        protected string m_refDisplayedName = "";
        /// <summary>
        /// \copybrief Description
        /// <seealso cref="Description"/>
        /// </summary>
        protected string m_refDescription = "";
        /// <summary>
        /// \copybrief Icon
        /// <seealso cref="Icon"/>
        /// </summary>
        protected string m_refIcon = "";
        /// <summary>
        /// \copybrief Category
        /// <seealso cref="Category"/>
        /// </summary>
        protected string m_refCategory = "";
        #endregion

        #region Properties services
        /// <summary>
        /// The services locator.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;
        #endregion

        #region Properties

        /// <summary>
        /// The name of this definition.
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// The displayed name of this definition.
        /// </summary>
        public string DisplayedName
        {
            get { return m_refDisplayedName; }
            set
            {
                if (m_refDisplayedName != value)
                {
                    m_refDisplayedName = value;
                    NotifyPropertyChanged("DisplayedName");
                }
            }
        }
        /// <summary>
        /// The description of this definition.
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
        /// <summary>
        /// The icon associated to this definition.
        /// </summary>
        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }
        /// <summary>
        /// The category indicated in the descriptor or <c>"Default"</c> if unknown.
        /// </summary>
        public string Category
        {
            get { return m_refCategory; }
            set
            {
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }


        /// <summary>
        /// The parameters to invoke the method.
        /// </summary>
        public IFWObservableCollection<DesignConverterInputDefinitionVM> Inputs
        {
            get { return m_refInputs; }
            set
            {
                IFWObservableCollection<DesignConverterInputDefinitionVM> refOldValue = m_refInputs;
                if (m_refInputs != value)
                {
                    m_refInputs = value;
                    HandleInputsChanged(refOldValue, m_refInputs);
                    NotifyPropertyChanged("Inputs");
                    RaiseInputsChanged(refOldValue, m_refInputs);
                }
            }
        }
        /// <summary>
        /// Raised when the @ref Inputs "inputs" is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignConverterInputDefinitionVM>> InputsChanged;
        /// <summary>
        /// Raises the @ref InputsChanged "InputsChanged event".
        /// </summary>
        /// <param name="refOldValue">The old @ref Inputs "inputs".</param>
        /// <param name="refNewValue">The new @ref Inputs "inputs".</param>
        protected void RaiseInputsChanged(IFWObservableCollection<DesignConverterInputDefinitionVM> refOldValue, IFWObservableCollection<DesignConverterInputDefinitionVM> refNewValue)
        {
            if (InputsChanged != null)
            {
                InputsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignConverterInputDefinitionVM>>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The value returned by the method.
        /// </summary>
        public DesignConverterOutputDefinitionVM Output
        {
            get { return m_refOutput; }
            set
            {
                DesignConverterOutputDefinitionVM refOldValue = m_refOutput;
                if (m_refOutput != value)
                {
                    m_refOutput = value;
                    HandleOutputChanged(refOldValue, m_refOutput);
                    NotifyPropertyChanged("Output");
                    RaiseOutputChanged(refOldValue, m_refOutput);
                }
            }
        }
        /// <summary>
        /// Raised when the @ref Output "output" is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterOutputDefinitionVM> OutputChanged;
        /// <summary>
        /// Raises the @ref OutputChanged "OutputChanged event".
        /// </summary>
        /// <param name="refOldValue">The old @ref Output "output".</param>
        /// <param name="refNewValue">The new @ref Output "output".</param>
        protected void RaiseOutputChanged(DesignConverterOutputDefinitionVM refOldValue, DesignConverterOutputDefinitionVM refNewValue)
        {
            if (OutputChanged != null)
            {
                OutputChanged(this, new IFWPropertyChangedEventArgs<DesignConverterOutputDefinitionVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Defines if this converter is available.
        /// </summary>
        public bool IsAvailable
        {
            get { return m_refIsAvailable; }
            set
            {
                if (m_refIsAvailable != value)
                {
                    m_refIsAvailable = value;
                    NotifyPropertyChanged("IsAvailable");
                }
            }
        }
        #endregion

        #region Readonly properties

        /// <summary>
        /// The method overloaded by this definition.
        /// </summary>
        public IFWMethodInfo MethodInfo { get; protected set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignConverterDefinitionVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="strName">The name of this definition.</param>
        /// <param name="refMethodInfos">The method overloaded by this converter.</param>
        public DesignConverterDefinitionVM(IIFWServicesLocator refServicesLocator, string strName, IFWMethodInfo refMethodInfos)
        {
            m_refServicesLocator = refServicesLocator;
            // The cast throws if metadata under "Composer" exists but is not an IFWComposerInfo; a
            // missing entry yields null and falls back below.
            IFWComposerInfo refMetadata = (IFWComposerInfo)refMethodInfos.GetMetadata("Composer");

            // Name is assigned first because DisplayedName falls back to it when the metadata has
            // no usable displayed name.
            Name = strName;
            // A blank or whitespace displayed name counts as missing, so the converter is never
            // shown with an empty label.
            DisplayedName = refMetadata != null && !String.IsNullOrWhiteSpace(refMetadata.DisplayedName) ? refMetadata.DisplayedName : Name;
            Description = refMethodInfos.Description;
            Icon = c_DEFAULT_CONVERTER_ICON;
            // Without metadata the category is "Default"; with metadata its category is used as
            // is, even if empty.
            Category = refMetadata != null ? refMetadata.Category : "Default";

            // MethodInfo must be set before the loop below, which enumerates its parameters.
            MethodInfo = refMethodInfos;

            // The collection is assigned before it is filled so the change hook subscribes to
            // ItemAdded, and each added input gets its "DCD_In" reference through that handler.
            Inputs = new IFWObservableCollection<DesignConverterInputDefinitionVM>();
            foreach (IFWParameterInfo refParameter in MethodInfo.Parameters)
            {
                Inputs.Add(CreateConverterInputDefinition(refParameter));
            }
            // The first parameter is the value being converted, so it becomes the argument and the
            // others remain constants. A method with no parameters makes First throw.
            Inputs.First().ConverterInputType = ConverterInputTypes.eArgument;

            // The result type must be an explicit type descriptor; any other descriptor kind makes
            // this cast throw.
            Output = new DesignConverterOutputDefinitionVM(m_refServicesLocator, "Result", "Converter result", (IFWExplicitTypeDescriptor)MethodInfo.ResultType);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Called when an item has been added to the @ref Inputs "inputs".
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        protected void OnInputsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignConverterInputDefinitionVM).AddReference("DCD_In");
        }
        /// <summary>
        /// Called when an item has been removed from the @ref Inputs "inputs".
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        protected void OnInputsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignConverterInputDefinitionVM).RemoveReference("DCD_In");
        }
        #endregion

        #region Methods

        /// <summary>
        /// Is called when @ref Inputs "inputs" has been changed.
        /// Handles the references of the old/new @ref Inputs "inputs".
        /// </summary>
        /// <param name="refOldValue">The old @ref Inputs "inputs".</param>
        /// <param name="refNewValue">The new @ref Inputs "inputs".</param>
        protected virtual void HandleInputsChanged(IFWObservableCollection<DesignConverterInputDefinitionVM> refOldValue, IFWObservableCollection<DesignConverterInputDefinitionVM> refNewValue)
        {
            // Releasing the old collection drops one "DCD_In" reference per input and
            // unsubscribes, so later edits to it no longer change reference counts.
            if (refOldValue != null)
            {
                foreach (DesignConverterInputDefinitionVM refInput in refOldValue)
                {
                    refInput.RemoveReference("DCD_In");
                }
                refOldValue.ItemAdded -= OnInputsItemAdded;
                refOldValue.ItemRemoved -= OnInputsItemRemoved;
            }
            if (refNewValue != null)
            {
                // Inputs already in the new collection are counted here; inputs added later are
                // counted by the ItemAdded handler, so none is referenced twice.
                foreach (DesignConverterInputDefinitionVM refInput in refNewValue)
                {
                    refInput.AddReference("DCD_In");
                }
                refNewValue.ItemAdded += OnInputsItemAdded;
                refNewValue.ItemRemoved += OnInputsItemRemoved;
            }
        }
        /// <summary>
        /// Is called when @ref Output "output" has been changed.
        /// Handles the references of the old/new @ref Output "output".
        /// </summary>
        /// <param name="refOldValue">The old @ref Output "output".</param>
        /// <param name="refNewValue">The new @ref Output "output".</param>
        protected virtual void HandleOutputChanged(DesignConverterOutputDefinitionVM refOldValue, DesignConverterOutputDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Each output holds exactly one "DCD_Out" reference from its converter, released
                // on replacement or when Output is set to null.
                refOldValue.RemoveReference("DCD_Out");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DCD_Out");
            }
        }
        
        /// <summary>
        /// Initializes an instance of description for the given parameter.
        /// </summary>
        /// <param name="refParameterInfos">The parameter to use as a base for the description.</param>
        /// <returns>The newly created instance of <see cref="DesignNamedValueDefinitionVM"/>.</returns>
        protected virtual DesignConverterInputDefinitionVM CreateConverterInputDefinition(IFWParameterInfo refParameterInfos)
        {
            // Subclasses can override this to return specialised input definitions; it is called
            // from the base constructor before the subclass constructor has run.
            return new DesignConverterInputDefinitionVM(m_refServicesLocator, refParameterInfos);
        }

        /// <summary>
        /// Creates the input editor for this converter.
        /// </summary>
        /// <returns>The input editor for the converter.</returns>
        public virtual IConverterEditor CreateEditor()
        {
            return new ConverterEditorVM(m_refServicesLocator);
        }

        /// <summary>
        /// @copydoc DesignNamedValueDefinitionVM::IsBrowsable
        /// </summary>
        public virtual bool GetIsBrowsable(DesignNamedValueDefinitionVM refInputValue, DesignNamedValueDefinitionVM refOutputValue)
        {
            return true;
        }

        /// <summary>
        /// @copydoc DesignNamedValueDefinitionVM::GetDisplayedName
        /// </summary>
        public virtual string GetDisplayedName(DesignNamedValueDefinitionVM refInputValue, DesignNamedValueDefinitionVM refOutputValue)
        {
            return DisplayedName;
        }

        /// <summary>
        /// @copydoc DesignNamedValueDefinitionVM::GetFormatedPropertyName
        /// </summary>
        public virtual string GetFormatedInputPropertyName(DesignConverterBindingValueVM refConverter, DesignNamedValueDefinitionVM refInputValue, DesignNamedValueDefinitionVM refOutputValue)
        {
            // For an input named "Value" on a converter displayed as "Scale", this yields "Value
            // (Scale)".
            return refInputValue.Name + " (" + GetDisplayedName(refInputValue, refOutputValue) + ")";
        }

        /// <summary>
        /// @copydoc DesignNamedValueDefinitionVM::IsInstanceEditable
        /// </summary>
        public virtual bool IsInstanceEditable(DesignConverterBindingValueVM refDesignConverterBindingValue)
        {
            // By default an instance can be edited only while its converter is available.
            return IsAvailable;
        }

        /// <summary>
        /// Creates converted property from current converter's definition.
        /// </summary>
        public abstract ConvertedPropertyValueModel CreatedConvertedProperty();
        #endregion

        #region Overriden methods

        /// <summary>
        /// @copydoc IFWDisposable::Dispose()
        /// </summary>
        public override void Dispose()
        {
            // Clearing Inputs and Output through their setters releases the "DCD_In" and "DCD_Out"
            // references and unhooks the collection events before the base disposal.
            Inputs = null;
            Output = null;
            base.Dispose();
        }
        #endregion

        #region Constants

        /// <summary>
        /// Path to image by default for converter icon.
        /// </summary>
        protected static readonly string c_DEFAULT_CONVERTER_ICON = "pack://application:,,,/Sellanex.Composer.View;Component/Resources/Icons/Converters/ico_converter_generic.png";
        #endregion
    }
}
