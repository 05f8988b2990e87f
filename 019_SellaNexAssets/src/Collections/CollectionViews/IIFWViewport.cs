/*
 * Declares a viewport contract and the request arguments for scrolling to a visual. It also gives
 * a generic base for collection views that keep a viewport of a chosen type T. The base stores the
 * viewport through a setter that validates the value, calls a hook, notifies bindings and raises a
 * cascading tree event, in that order. SetViewport goes through the same setter. When a child
 * container asks to be scrolled on screen, the base hands that container's visual to
 * CenterViewportOnVisual, which each subclass must supply.
 */
using System;
using System.Windows;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Containers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;
using IFW_IF_ViewModel_TreeEvent = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfaceTreeEventAttribute;
using IFW_IF_ViewModel_Event = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfaceEventAttribute;
using IFW_IF_ViewModel_Method = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfaceMethodAttribute;
using IFW_IF_ViewModel_MethodArgument = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfaceMethodArgumentAttribute;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// A viewport is a view model that also offers a plain .NET ViewportChanged event. That event
    /// is separate from the ViewportChanged tree event declared on the collection view below.
    /// </summary>
    public interface IIFWViewport : IIFWViewModel
    {
        event EventHandler ViewportChanged;
    }

	/// <summary>
	/// Names the visual to scroll to in one of two ways. The constructor that takes a name leaves
	/// Visual null. The constructor that takes a visual copies its Name, so passing null gives a
	/// null VisualName as well.
	/// </summary>
	public class IFWScrollToVisualRequestedEventArgs : EventArgs
	{
		public string VisualName { get; protected set; }
		public IFWVisualVM Visual { get; protected set; }

		public IFWScrollToVisualRequestedEventArgs(string visualName)
		{
			this.VisualName = visualName;
			this.Visual = null;
		}

		public IFWScrollToVisualRequestedEventArgs(IFWVisualVM visual)
		{
			this.Visual = visual;
			this.VisualName = (visual != null ? visual.Name : null);
		}
	}

    /// <summary>
    /// Because T is limited to reference types, the != test in ValidateViewportChange compares
    /// references. Assigning a different object with the same contents still counts as a change.
    /// </summary>
    public abstract class IFWAbstractViewportCollectionViewVM<T> : IFWAbstractScrollCollectionViewVM
        where T : class, IIFWViewport
    {
        #region Viewport property
        /// <summary>
        /// Starts as null, and assigning null again while it is null is ignored.
        /// </summary>
        protected T m_refViewport = null;

        [IFW_IF_ViewModel_Property]
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the viewport of the collection", DisplayedName = "Viewport", Category = "Initial view", IsBrowsable = true)]
        public virtual T Viewport
        {
            get { return this.m_refViewport; }
            set
            {
                T refOldValue = this.m_refViewport;
                // Any value that validation turns down leaves the stored viewport as it was and
                // produces no hook call, notification or event.
                if (this.ValidateViewportChange(refOldValue, value))
                {
                    this.m_refViewport = value;
                    this.HandleViewportChanged(refOldValue, this.m_refViewport);
                    this.NotifyPropertyChanged("Viewport");
                    this.RaiseViewportChanged(refOldValue, this.m_refViewport);
                }
            }
        }
        protected virtual bool ValidateViewportChange(T refOldValue, T refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        protected virtual void HandleViewportChanged(T refOldValue, T refNewValue)
        {
        }

        /// <summary>
        /// Handlers are stored under the static VIEWPORT_CHANGED tree event key, not in a delegate
        /// field. Adding or removing a handler goes through the tree event mechanism, and the event
        /// is raised by RaiseEvent with cascading routing.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Viewport is changed", Description = "Raised when Viewport changed", IsBrowsable = true)]
        [IFW_IF_ViewModel_TreeEvent(RoutingMode = IFW.MVVM.ViewModel.TreeViewModel.IFWRoutingMode.Cascading)]
        [IFW_IF_ViewModel_Event(Description = "Raised when Viewport changed")]
        public virtual event IFWViewportChangedTreeEventHandler ViewportChanged
        {
            add { this.AddTreeEventHandler(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value); }
            remove { this.RemoveTreeEventHandler(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value); }
        }
        /// <summary>
        /// The collection view itself is the source. The T values are passed as IIFWViewport, which
        /// T is bound to implement.
        /// </summary>
        protected virtual void RaiseViewportChanged(T refOldValue, T refNewValue)
        {
            this.RaiseEvent(new IFWViewportChangedTreeEventArgs(this, refOldValue, refNewValue));
        }


        /// <summary>
        /// Only a wrapper around the property setter, so calling SetViewport with the viewport it
        /// already holds does nothing.
        /// </summary>
        [IFW_IF_ViewModel_Method(Description = "Sets the viewport")]
        [IFW.Attributes.IFWComposerAttribute(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Set viewport", Description = "Sets the viewport", IsBrowsable = true)]
        public virtual void SetViewport(
            [IFW_IF_ViewModel_MethodArgument(Description = "the viewport")]
            [IFW.Attributes.IFWComposerAttribute(DisplayedName = "Viewport")]
            T refViewport)
        {
            this.Viewport = refViewport;
        }

        #endregion


        #region Protected methods
        /// <summary>
        /// Senders that are not IFWContainerVM instances, null included, are ignored. For a
        /// container, the viewport is centered on the visual it holds.
        /// </summary>
        protected override void OnChildScrollOnScreenRequested(object sender, EventArgs args)
        {
            IFWContainerVM refContainerVM = sender as IFWContainerVM;
            if (refContainerVM == null)
            {
                return;
            }
            this.CenterViewportOnVisual(refContainerVM.Visual);
        }

        /// <summary>
        /// Each subclass decides how centering maps onto its own viewport type T.
        /// </summary>
        protected abstract void CenterViewportOnVisual(IFWContainableVisualVM refVisual);
        #endregion
    }
}
