/*
 * Base model for a visual element in the presentation tree, holding visual and style names, a
 * template property value and a visual context. The string properties and Templates follow a
 * common setter sequence: compare or validate, store, call a Handle hook, send a generic
 * property-change notification, then raise a typed event. FillPropertiesFrom copies state from
 * another visual, mashup finalization rewrites Templates through the processing context, renames
 * are forwarded to the root visual of an enclosing template context, and GetFullPath prefixes the
 * inherited path with a scheme chosen from the kind of root node.
 */
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Visuals
{
    public abstract class VisualModel : Common.CompositeModel, IContextualNode
    {
        protected string m_strVisual;
        public string Visual
        {
            get
            {
                return m_strVisual;
            }
            set
            {
                string strOldVisual = m_strVisual;
                // ValidateVisualChange defaults to a content comparison, so re-assigning the same
                // name is a no-op; a derived class can refuse a change by returning false.
                if (ValidateVisualChange(strOldVisual, value))
                {
                    m_strVisual = value != null ? string.Intern(value) : null;
                    HandleVisualChanged(strOldVisual, m_strVisual);
                    NotifyPropertyChanged(nameof(Visual), strOldVisual, m_strVisual);
                    RaiseVisualChanged(strOldVisual, m_strVisual);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> VisualChanged;
        protected void RaiseVisualChanged(string refOldValue, string refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_strStyle;
        public string Style
        {
            get
            {
                return m_strStyle;
            }
            set
            {
                string strOldStyle = m_strStyle;
                if (ValidateStyleChange(strOldStyle, value))
                {
                    m_strStyle = value != null ? string.Intern(value) : null;
                    HandleStyleChanged(strOldStyle, m_strStyle);
                    NotifyPropertyChanged(nameof(Style), strOldStyle, m_strStyle);
                    RaiseStyleChanged(strOldStyle, m_strStyle);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> StyleChanged;
        protected void RaiseStyleChanged(string refOldValue, string refNewValue)
        {
            if (StyleChanged != null)
            {
                StyleChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected PropertyValueModel m_refTemplates;
        [MVVM.ViewModel.TreeViewModel.Attributes.IFWRegisterChildAttribute]
        public PropertyValueModel Templates
        {
            get
            {
                return m_refTemplates;
            }
            set
            {
                PropertyValueModel refOldTemplates = m_refTemplates;
                // Unlike Visual and Style, there is no Validate hook here: any assignment that
                // passes this != comparison is applied, and the old and new values go to
                // NotifyPropertyChanged.
                if (m_refTemplates != value)
                {
                    m_refTemplates = value;
                    HandleTemplatesChanged(refOldTemplates, m_refTemplates);
                    NotifyPropertyChanged(nameof(Templates), refOldTemplates, value);
                    RaiseTemplatesChanged(refOldTemplates, m_refTemplates);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyValueModel> TemplatesChanged;
        protected void RaiseTemplatesChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (TemplatesChanged != null)
            {
                TemplatesChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; derived classes react here, before subscribers of the generic
        /// notification and TemplatesChanged run.
        /// </summary>
        protected virtual void HandleTemplatesChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }

        /// <summary>
        /// Not copied by FillPropertiesFrom, so a filled copy keeps its own context; when it is a
        /// TemplateContext it also decides where name changes are reported.
        /// </summary>
        protected VisualContext m_refVisualContext;
        public virtual VisualContext VisualContext
        {
            get
            {
                return m_refVisualContext;
            }
            set
            {
                VisualContext refOldVisualContext = m_refVisualContext;
                if (m_refVisualContext != value)
                {
                    m_refVisualContext = value;
                    HandleVisualContextChanged(refOldVisualContext, m_refVisualContext);
                    // Only the property name is passed here, whereas the other setters also pass
                    // the old and new values.
                    NotifyPropertyChanged(nameof(VisualContext));
                    RaiseVisualContextChanged(refOldVisualContext, m_refVisualContext);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<VisualContext> VisualContextChanged;
        protected void RaiseVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
        {
            if (VisualContextChanged != null)
            {
                VisualContextChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<VisualContext>(refOldValue, refNewValue));
            }
        }

        public VisualModel() { } // mandatory default constructor

        protected virtual bool ValidateVisualChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateStyleChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVisualChanged(string refOldValue, string refNewValue)
        {
            // The listener is cast to IVisualModelListener and receives the change before the
            // generic notification and the typed event.
            if (ModelListener != null)
                (ModelListener as IVisualModelListener).NotifyVisualChanged(refOldValue, refNewValue);
        }

        protected virtual void HandleStyleChanged(string refOldValue, string refNewValue)
        {
            if (ModelListener != null)
                (ModelListener as IVisualModelListener).NotifyStyleChanged(refOldValue, refNewValue);
        }

        protected virtual void HandleVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
        {
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is VisualModel)
            {
                VisualModel refVisual = refObj as VisualModel;
                Visual = refVisual.Visual;
                Style = refVisual.Style;
                // When the source has no templates this instance keeps its current Templates
                // rather than being cleared; otherwise it gets a clone built with the given
                // services locator, not a shared reference.
                if (refVisual.Templates != null)
                    Templates = refVisual.Templates.Clone(refServicesLocator) as PropertyValueModel;
                // Ne pas cloner le VisualContext
            }
        }

        #region Mashup

        /// <summary>
        /// Finalize the generation of the mashup visual.
        /// By default, the templates are processed.
        /// </summary>
        /// <param name="refContext">Builder processing context.</param>
        internal override void FinalizeMashupBuilderProcessing(MashUp.MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // The processed result is assigned through the setter, so TemplatesChanged fires only
            // if the context returns a different instance.
            Templates = refContext.ProcessPropertyValue(Templates);
        }

        /// <summary>
        /// Finalize the instanciation of the mashup visual.
        /// By default, the templates are processed.
        /// </summary>
        /// <param name="refContext">Injector processing context.</param>
        internal override void FinalizeMashupInjectorProcessing(MashUp.MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            // Same as the builder step: base processing first, then Templates replaced by whatever
            // the injector context returns.
            Templates = refContext.ProcessPropertyValue(Templates);
        }

        #endregion

        #region Element identification
        protected override void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            base.RaiseNameChanged(refOldValue, refNewValue);
            // After the normal name-change notification, a visual inside a template context tells
            // that template's root visual, which raises an event naming both itself and the
            // renamed visual.
            if ((VisualContext is TemplateContext)
                && ((VisualContext as TemplateContext).RootVisual != null))
            {
                (VisualContext as TemplateContext).RootVisual.NotifyRootVisualOfNameChange(this);
            }
        }

        public void NotifyRootVisualOfNameChange(Visuals.VisualModel refVisualModel)
        {
            // this is the root visual raising the event; refVisualModel is the visual whose name
            // changed.
            this.RaiseEvent(new PropertyVisualInMasterNameChangedEventArgs(this, refVisualModel));
        }

        public override string GetFullPath()
        {
            // current:    Space/Cell/Region_A/Region_B/object
            // mashup:     mashup://visuals/mashup1/Space/Cell/Region_A/Region_B/object
            // sellanex:   player://visuals/sellanex.core.identification/Space/Cell/Region_A/Region_B/object
            string strFullPath = base.GetFullPath();
            // Default prefix, kept when there is no root node or the root is a PresentationModel.
            string strRoot = "player://visuals/";

            Interfaces.IPresentationModelNode refNode = GetRootNode();
            if (refNode != null)
            {
                // Checked before the PresentationModel test, so a mashup root always gets the
                // mashup scheme and its full path is kept unchanged.
                if (refNode is MashUp.MashupVisualModel)
                {
                    strRoot = "mashup://visuals/";
                }
                else
                {
                    if (!(refNode is PresentationModel))
                    {
                        strRoot = "current://View/RootVisual";
                        // Only the first occurrence of the root's name is removed, so a descendant
                        // whose name contains the root's name keeps its segment intact. Nothing is
                        // removed when the root's Name is null or empty.
                        int iRootIndex = string.IsNullOrEmpty(refNode.Name) ? -1 : strFullPath.IndexOf(refNode.Name, System.StringComparison.Ordinal);
                        if (iRootIndex >= 0)
                            strFullPath = strFullPath.Remove(iRootIndex, refNode.Name.Length);
                    }
                }
            }
            // No separator is inserted here, so each prefix must already end where the path should
            // begin.
            return (strRoot + strFullPath);
        }
        #endregion
    }
}
