/*
 * Provides collection items within a VisualContext and acts as an IContextualNode. The
 * VisualContext setter ignores reassignment of the same instance; otherwise it stores the value,
 * calls an overridable hook, raises a name-only property notification, then a typed event with old
 * and new values. Subclasses announce changes to what they supply through
 * NotifyProvidedItemsChanged, which raises ProvidedItemsChangedEventArgs through the base
 * RaiseEvent. Copying from another object adds nothing beyond what the base class fills.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.CollectionItemProviders
{
    public class CollectionItemProviderModel : AbstractModel, IContextualNode
    {
        #region Fields

        protected VisualContext m_refVisualContext = null;

        #endregion

        #region Properties
        public VisualContext VisualContext
        {
            get { return m_refVisualContext; }

            set
            {
                var refOldValue = m_refVisualContext;

                // Reference equality is used, so only a different instance counts as a change.
                // Null over null does nothing.
                if (!ReferenceEquals(m_refVisualContext, value))
                {
                    m_refVisualContext = value;

                    this.HandleVisualContextChanged(refOldValue, m_refVisualContext);

                    // Unlike the typed event below, this notification carries only the property
                    // name, not the old and new values.
                    this.NotifyPropertyChanged("VisualContext");

                    this.RaiseVisualContextChanged(refOldValue, m_refVisualContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<VisualContext> VisualContextChanged;

        protected void RaiseVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
        {
            if (this.VisualContextChanged != null)
            {
                this.VisualContextChanged(this, new IFWPropertyChangedEventArgs<VisualContext>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Methods

        protected virtual void HandleVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
        {
        }

        /// <summary>
        /// Takes no arguments; this provider itself is passed as the event data's source.
        /// </summary>
        protected void NotifyProvidedItemsChanged()
        {
            this.RaiseEvent(new ProvidedItemsChangedEventArgs(this));
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            // Only the base fill runs, so VisualContext is not copied from the source object.
            base.FillPropertiesFrom(refObj, refServicesLocator);
        }
        #endregion
    }
}
