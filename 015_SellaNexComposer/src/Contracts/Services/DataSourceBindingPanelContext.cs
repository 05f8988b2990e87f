using System;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// The composite is not known at construction. It is derived from the model's parent and
    /// follows parent changes.
    /// </summary>
    public class DataSourceBindingPanelContext : BindingPanelContext
    {
        #region Properties

        /// <summary>
        /// Gets the collection item provider that owns this context.
        /// </summary>
        public DataSourceCollectionItemProviderModel Model
        {
            get;
            protected set;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Original visual context of the <see cref="Model"/> coming from the designer's model.
        /// </summary>
        protected VisualContext m_refOriginalVisualContext;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceBindingPanelContext"/> class.
        /// </summary>
        /// <param name="refDataSource">The designer data source that owns this context.</param>
        public DataSourceBindingPanelContext( DesignCollectionDataSourceVM refDataSource ) : base( null )
        {
            // If the model is not a DataSourceCollectionItemProviderModel, Model stays null,
            // nothing is subscribed, and Composite stays null.
            this.Model = refDataSource.Model;
            if (Model != null)
            {
                Model.ParentChanged += OnParentChanged;
                Model.VisualContextChanged += OnModelVisualContextChanged;
                m_refOriginalVisualContext = Model.VisualContext;

                // Runs after the subscriptions are made, so the composite exists from the start
                // and later moves are tracked.
                UpdateComposite();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Callback called when the Parent property has been changed.
        /// </summary>
        protected void OnParentChanged( object sender, IFWPropertyChangedEventArgs<IFWTreeViewModel> e )
        {
            // When the parent changes, the composite reference is released and then taken again
            // for the new parent.
            UpdateComposite();
        }

        /// <summary>
        /// Callback called when the visual's context has been changed.
        /// </summary>
        protected void OnModelVisualContextChanged( object sender, IFWPropertyChangedEventArgs<VisualContext> args )
        {
            // Same rule as the composite context: only a non-null context that differs from the
            // original raises ContextChanged.
            if (args.NewValue != null && args.NewValue != m_refOriginalVisualContext)
            {
                RaiseContextChanged();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Updates the composite.
        /// </summary>
        protected void UpdateComposite()
        {
            if (Composite != null)
            {
                // Each composite taken under the "BPC_UC" key is released under the same key. This
                // must happen before replacing it so references stay balanced.
                Composite.RemoveReference("BPC_UC");
                Composite = null;
            }

            // A composite is obtained only when the parent is a CollectionModel. Any other parent
            // leaves Composite null.
            if (Model != null && Model.Parent != null && Model.Parent is CollectionModel)
            {
                Composite = Model.ServicesLocator.Resolve<Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(
                    Model.Parent as CollectionModel, "BPC_UC");
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public override void Dispose()
        {
            // The model handlers are detached so the model does not keep this context alive. The
            // fields are cleared so repeated Dispose calls are harmless.
            if (Model != null)
            {
                Model.ParentChanged -= OnParentChanged;
                Model.VisualContextChanged -= OnModelVisualContextChanged;
                Model = null;
                m_refOriginalVisualContext = null;
            }

            // Releases the reference taken by UpdateComposite, matching its key.
            if (Composite != null)
            {
                Composite.RemoveReference("BPC_UC");
                Composite = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
