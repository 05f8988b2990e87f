using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Contracts.Services
{
    public class CompositeBindingPanelContext : BindingPanelContext
    {
        #region Fields

        /// <summary>
        /// Model of the composite that owns this context.
        /// </summary>
        protected ContainableVisualModel m_refModel;

        /// <summary>
        /// Original visual context of the <see cref="m_refModel"/> model coming from the designer's model.
        /// </summary>
        protected VisualContext m_refOriginalVisualContext;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeBindingPanelContext"/> class.
        /// </summary>
        /// <param name="refComposite">The composite that owns this context.</param>
        public CompositeBindingPanelContext( DesignLocalCompositeVM refComposite ) : base( refComposite )
        {
            // The model is tracked only when the composite is a DesignLocalContainableVisualVM.
            // Otherwise m_refModel stays null and Dispose skips the unsubscribe.
            if (Composite != null && Composite is DesignLocalContainableVisualVM)
            {
                m_refModel = (refComposite as DesignLocalContainableVisualVM).Model as ContainableVisualModel;
                m_refModel.VisualContextChanged += OnModelVisualContextChanged;
                // The context at construction is captured so later changes can be compared against
                // it.
                m_refOriginalVisualContext = m_refModel.VisualContext;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Callback called when the visual's context has been changed.
        /// </summary>
        protected void OnModelVisualContextChanged( object sender, IFWPropertyChangedEventArgs<VisualContext> args )
        {
            // ContextChanged is raised only for a non-null context that differs by reference from
            // the captured one. Switching back to the original context is therefore silent.
            if (args.NewValue != null && args.NewValue != m_refOriginalVisualContext)
            {
                RaiseContextChanged();
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public override void Dispose()
        {
            // The handler is detached so the model does not keep this context alive. The
            // references are cleared so a second Dispose does nothing.
            if (m_refModel != null)
            {
                m_refModel.VisualContextChanged -= OnModelVisualContextChanged;
                m_refModel = null;
                m_refOriginalVisualContext = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
