/*
 * Edits one eval converter binding. Initialize copies the label and description from the
 * converter's definition, then assigns DesignConverter. The DesignConverter setter releases its
 * reference tag on the old converter and takes one on the new converter. For a non-null converter
 * it then builds a script input editor from the first constant-typed input and assigns it through
 * the ScriptEditor setter, which moves its own reference tag the same way. Each observable setter
 * stores the value, runs its handler, calls NotifyPropertyChanged, then raises a typed event with
 * the old and new values.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using Parameter = System.Collections.Generic.KeyValuePair<string, string>;

using SellaNex.MVVM.ViewModel;
namespace SellaNex.Composer.Extension.Common.Editors
{
    public class EvalConverterEditorVM : SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel, IConverterEditor
    {
        /// <summary>
        /// Only this class and its subclasses can set the label, and Initialize copies it from the
        /// definition's displayed name. Change notification fires only when the string differs by
        /// value, since string != compares contents.
        /// </summary>
        public string Label { get { return m_refLabel; }
            protected set
            {
                if (m_refLabel != value)
                {
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                }
            } }

        public string Description { get { return m_refDescription; }
            protected set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }



        /// <summary>
        /// Backing field for DesignConverter. Subclasses can write it directly, which skips the
        /// reference tagging done by the setter's handler.
        /// </summary>
        protected SellaNex.Composer.Common.DesignConverterBindingValueVM m_refDesignConverter;
        public SellaNex.Composer.Common.DesignConverterBindingValueVM DesignConverter
        {
            get
            {
                return m_refDesignConverter;
            }
            set
            {
                // The old value is kept before assignment so that both the handler and the event
                // receive the previous and the new converter.
                SellaNex.Composer.Common.DesignConverterBindingValueVM refOldValue = m_refDesignConverter;
                if (m_refDesignConverter != value)
                {
                    m_refDesignConverter = value;

                    // The handler runs before any notification. For a non-null converter,
                    // ScriptEditor has already been replaced, with its own events raised, by the
                    // time listeners see DesignConverter change.
                    HandleDesignConverterChanged(refOldValue, m_refDesignConverter);

                    this.NotifyPropertyChanged("DesignConverter");
                    RaiseDesignConverterChanged(refOldValue, m_refDesignConverter);
                }
            }
        }
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignConverterBindingValueVM> DesignConverterChanged;

        protected void RaiseDesignConverterChanged(SellaNex.Composer.Common.DesignConverterBindingValueVM refOldValue, SellaNex.Composer.Common.DesignConverterBindingValueVM refNewValue)
        {
            // With no subscribers the event is null and nothing is raised.
            if (DesignConverterChanged != null)
            {
                DesignConverterChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.DesignConverterBindingValueVM>(refOldValue, refNewValue));
            }
        }

        

        protected SellaNex.Composer.Common.ConverterInputEditorVM m_refScriptEditor;
        public SellaNex.Composer.Common.ConverterInputEditorVM ScriptEditor
        {
            get
            {
                return m_refScriptEditor;
            }
            set
            {
                SellaNex.Composer.Common.ConverterInputEditorVM refOldValue = m_refScriptEditor;
                if (m_refScriptEditor != value)
                {
                    m_refScriptEditor = value;

                    // Same order as DesignConverter: tags move to the new editor before
                    // NotifyPropertyChanged and ScriptEditorChanged fire.
                    HandleScriptEditorChanged(refOldValue, m_refScriptEditor);

                    this.NotifyPropertyChanged("ScriptEditor");
                    RaiseScriptEditorChanged(refOldValue, m_refScriptEditor);
                }
            }
        }
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.ConverterInputEditorVM> ScriptEditorChanged;

        protected void RaiseScriptEditorChanged(SellaNex.Composer.Common.ConverterInputEditorVM refOldValue, SellaNex.Composer.Common.ConverterInputEditorVM refNewValue)
        {
            if (ScriptEditorChanged != null)
            {
                ScriptEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.ConverterInputEditorVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Only the constructor and Dispose set the locator. The new script editor built on each
        /// converter change receives it.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator {
            get
            {
                return m_refServicesLocator;
            }
            private set
            {

                // ReferenceEquals compares identity, so any overloaded equality on the locator
                // type is bypassed. Reassigning the same instance is a no-op.
                if (!object.ReferenceEquals(m_refServicesLocator, value))
                {

                    m_refServicesLocator = value;

                }
            }
        }
        /// <summary>
        /// Label and Description start as empty strings until Initialize sets them.
        /// </summary>
        protected string m_refLabel = "";
        protected string m_refDescription = "";
        /// <summary>
        /// The constructor only stores the locator; the editor holds no converter until Initialize
        /// is called.
        /// </summary>
        public EvalConverterEditorVM(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;

        }

        /// <summary>
        /// The same tag string is used to add and to remove, and the old converter is released
        /// before the new one is tagged. The setter skips equal values, so the same instance is
        /// never tagged twice.
        /// </summary>
        protected void HandleDesignConverterChanged(SellaNex.Composer.Common.DesignConverterBindingValueVM refOldValue, SellaNex.Composer.Common.DesignConverterBindingValueVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("ECEd_HDCC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("ECEd_HDCC");
                // Uses the property, which already holds the new value because the setter assigns
                // before calling this handler. Each input's definition is cast to
                // DesignConverterInputDefinitionVM; a definition of another type makes the lambda
                // throw. With no script input, refInput is null and the script editor is still
                // built.
                DesignConverterInputVM refInput = DesignConverter.Inputs.FirstOrDefault(item => ((item.Definition as DesignConverterInputDefinitionVM).ConverterInputType == ConverterInputTypes.eConstant));
                // Assigning the property rather than the field runs HandleScriptEditorChanged,
                // which removes the tag from the previous script editor and adds it to this one.
                ScriptEditor = new EvalConverterScriptInputEditorVM(ServicesLocator, refInput);
            }
        }

        protected void HandleScriptEditorChanged(SellaNex.Composer.Common.ConverterInputEditorVM refOldValue, SellaNex.Composer.Common.ConverterInputEditorVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("ECEd_HFEC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("ECEd_HFEC");
            }
        }

        /// <summary>
        /// refConverter is dereferenced at once, so it must not be null. Label and Description are
        /// set first so they already hold the new text when DesignConverterChanged fires. A second
        /// call with the same converter only refreshes the texts, because the setter ignores an
        /// equal value.
        /// </summary>
        public void Initialize(SellaNex.Composer.Common.DesignConverterBindingValueVM refConverter)
        {
            Label = refConverter.Definition.DisplayedName;
            Description = refConverter.Definition.Description;
            DesignConverter = refConverter;
        }
        /// <summary>
        /// Setting DesignConverter to null releases the converter's tag through the handler. That
        /// handler's null path builds nothing, so ScriptEditor keeps its last value here.
        /// </summary>
        public override void Dispose()
        {
            DesignConverter = null;
            ServicesLocator = null;
            base.Dispose();
        }
    }
}
