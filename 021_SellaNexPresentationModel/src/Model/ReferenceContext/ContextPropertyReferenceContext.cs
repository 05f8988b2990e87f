using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    /// <summary>
    /// Describe a reference context dedicated to ContextProperty.
    /// </summary>
    public class ContextPropertyReferenceContext:ReferenceContext
    {
        #region TemplateContext

        /// <summary>
        /// Stores the TemplateContext value.
        /// </summary>
        protected TemplateContext m_refTemplateContext;

        /// <summary>
        /// Occurs when the TemplateContext value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TemplateContext> TemplateContextChanged;

        /// <summary>
        /// Gets or sets the TemplateContext value.
        /// </summary>
        public TemplateContext TemplateContext
        {
            get
            {
                return m_refTemplateContext;
            }
            set
            {
                TemplateContext refOldValue = m_refTemplateContext;
                // String inequality compares contents, so setting an equal path from another
                // string instance raises nothing.
                if (refOldValue != value)
                {
                    m_refTemplateContext = value;
                    // Hook first, then generic notification, then the typed event; subclasses rely
                    // on updating before listeners react.
                    HandleTemplateContextChanged(refOldValue, m_refTemplateContext);
                    NotifyPropertyChanged("TemplateContext");
                    RaiseTemplateContextChanged(refOldValue, m_refTemplateContext);
                }
            }
        }

        /// <summary>
        /// Raises the TemplateContextChanged event.
        /// </summary>
        protected void RaiseTemplateContextChanged(TemplateContext refOldValue, TemplateContext refNewValue)
        {
            // No subscribers means a null event field; skip the call.
            if (null != TemplateContextChanged)
            {
                TemplateContextChanged(this, new IFWPropertyChangedEventArgs<TemplateContext>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region PropertyPath

        /// <summary>
        /// Stores the PropertyPath value.
        /// </summary>
        protected string m_refPropertyPath;

        /// <summary>
        /// Occurs when the PropertyPath value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;

        /// <summary>
        /// Gets or sets the PropertyPath value.
        /// </summary>
        public string PropertyPath
        {
            get
            {
                return m_refPropertyPath;
            }
            set
            {
                string refOldValue = m_refPropertyPath;
                // Value comparison for strings: only a real change of path text triggers the hook
                // and events. Null and a path differ, so clearing a set path does notify.
                if (refOldValue != value)
                {
                    m_refPropertyPath = value;
                    HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
                    NotifyPropertyChanged("PropertyPath");
                    RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
                }
            }
        }

        /// <summary>
        /// Raises the PropertyPathChanged event.
        /// </summary>
        protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
        {
            if (null != PropertyPathChanged)
            {
                PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a new instance of ContextPropertyReferenceContext.
        /// </summary>
        public ContextPropertyReferenceContext(TemplateContext refTemplateContext, string strPropertyPath)
        {
            TemplateContext = refTemplateContext;
            // TemplateContext is set before PropertyPath, so a PropertyPath hook or listener
            // already sees the template.
            PropertyPath = strPropertyPath;
        }

        #endregion

        #region Overidables

        /// <summary>
        /// Handles the TemplateContextChanged event
        /// </summary>
        /// <param name="refOldValue">The old TemplateContext value.</param>
        /// <param name="refNewValue">The new TemplateContext value.</param>
        protected virtual void HandleTemplateContextChanged(TemplateContext refOldValue, TemplateContext refNewValue)
        {
        }

        /// <summary>
        /// Handles the PropertyPathChanged event
        /// </summary>
        /// <param name="refOldValue">The old PropertyPath value.</param>
        /// <param name="refNewValue">The new PropertyPath value.</param>
        protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region IDisposable interface

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public override void Dispose()
        {
            // Only the path is cleared on disposal, which raises PropertyPathChanged with null.
            // TemplateContext keeps its reference.
            PropertyPath = null;

            base.Dispose();
        }

        #endregion
    }
}
