/*
 * Keeps a Viewport dependency property in step with the viewport held by the typed view model, and
 * lets subclasses attach to and detach from each viewport. When the typed interface changes, the
 * control stops listening to the old view model, copies the new model's Viewport, and listens for
 * its ViewportChanged event. Each assignment to Viewport goes through the property-changed
 * callback, which calls UnbindFromViewport on the old value and BindToViewport on the new one.
 * Dispose clears Viewport so the last viewport is unbound.
 */
#region NameSpaces

using System.Windows;

using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    public abstract class IFWAbstractViewportCollectionViewControl<T, U> : IFWAbstractScrollCollectionViewControl<T>
        where T : IFWAbstractViewportCollectionViewVM<U>
        where U : class, IIFWViewport
    {
        /// <summary>
        /// The viewport to bind dependency property
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register("Viewport", typeof(U), typeof(IFWAbstractViewportCollectionViewControl<T, U>), new FrameworkPropertyMetadata(null, OnViewportChanged));

        public U Viewport
        {
            get { return (U)GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }

        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is the control whose Viewport changed, and the new value is read back through the
            // property getter.
            var wiewportControl = (IFWAbstractViewportCollectionViewControl<T, U>)d;
            var oldViewport = (U)e.OldValue;
            var newViewport = wiewportControl.Viewport;
            wiewportControl.OnViewportChanged(oldViewport, newViewport);
        }

        /// <summary>
        /// Unbinding runs before binding, so a subclass is never attached to two viewports at once.
        /// A null value skips its half: going from null to a viewport only binds, and clearing only
        /// unbinds.
        /// </summary>
        protected virtual void OnViewportChanged(U oldViewport, U newViewport)
        {
            if (oldViewport != null)
            {
                UnbindFromViewport(oldViewport);
            }
            if (newViewport != null)
            {
                BindToViewport(newViewport);
            }
        }

        protected abstract void BindToViewport(U refViewport);

        protected abstract void UnbindFromViewport(U refViewport);

        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                // Detached first so later viewport changes from the previous model no longer
                // overwrite Viewport.
                refOldValue.ViewportChanged -= OnTypedInterfaceViewportChanged;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Assigning Viewport runs OnViewportChanged, which unbinds the previous viewport
                // and binds this one. If both are the same instance, the dependency property
                // reports no change and nothing is rebound.
                Viewport = refNewValue.Viewport;
                refNewValue.ViewportChanged += OnTypedInterfaceViewportChanged;
            }
            else
            {
                // With no view model, clearing Viewport unbinds whatever viewport was bound.
                Viewport = default(U);
            }
        }

        protected virtual void OnTypedInterfaceViewportChanged(IFWTreeViewModel refSource, IFWViewportChangedTreeEventArgs args)
        {
            // A NewViewport that is not a U becomes null here, which unbinds the current viewport
            // and binds nothing.
            Viewport = args.NewViewport as U;
        }

        public override void Dispose()
        {
            // Cleared before base disposal so UnbindFromViewport runs for the last viewport
            // through the property callback.
            Viewport = default(U);
            base.Dispose();
        }

        protected override void InitializeCollectionVirtualizationProperties()
        {
            //Guard against a null collection
            if (Collection != null)
            {
                //Be able to determine the way to virtualize the collection
                Collection.FirstRealizedItemIndex = 0;
                // Both range values are set before HasBeenInitializedByView, so the flag is raised
                // only once index 0 and count -1 are in place. A null Collection leaves all three
                // untouched.
                Collection.MaxRealizedItemsCount = -1;

                //Collection can now be virtualized
                Collection.HasBeenInitializedByView = true;
            }
        }

        protected IFWAbstractViewportCollectionViewControl()
        {
        }
    }
}
