/*
 * Holds the settings of a collection view shown as a list. Its attribute registers it under the
 * name "ListView" together with a list view container family type. The view model has two bindable
 * appearance settings, Orientation and ShowCurtainShadows. Each setter takes the same steps in the
 * same order: keep the old value, store the new one, call a protected virtual hook, send
 * NotifyPropertyChanged, then raise a typed event that carries both the old and the new value.
 * Setting the value it already holds does nothing at all.
 */
using SellaNex.Common;
using SellaNex.Assets.Attributes;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents a collection view based on list view.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "ListView", ContainerFamilyType = typeof(SellaNex.Assets.Containers.ContainerFamilies.IIFWListViewContainerFamily))]
    public class IFWListViewCollectionViewVM : IFWCollectionViewVM
    {
        #region Orientation
        /// <summary>
        /// Starts as Horizontal, so a newly built view model reports Horizontal until some code
        /// assigns another axis.
        /// </summary>
        protected IFWAxis m_refOrientation = IFWAxis.Horizontal;

        /// <summary>
        /// Because of the validation step, assigning Horizontal while the value is already
        /// Horizontal calls no hook and raises no notification or event. Any change that
        /// ValidateOrientationChange turns down is ignored without an error.
        /// </summary>
        [IFW_IF_ViewModel_Property]
        [IFW.Attributes.IFWComposerAttribute(DisplayedName = "Orientation", IsBrowsable = true, Category = "Appearance")]
        public IFWAxis Orientation
        {
            get { return this.m_refOrientation; }
            set
            {
                IFWAxis refOldValue = this.m_refOrientation;
                if (this.ValidateOrientationChange(refOldValue, value))
                {
                    this.m_refOrientation = value;
                    this.HandleOrientationChanged(refOldValue, this.m_refOrientation);
                    this.NotifyPropertyChanged("Orientation");
                    this.RaiseOrientationChanged(refOldValue, this.m_refOrientation);
                }
            }
        }

        /// <summary>
        /// Subscribers receive the old and new axis from the event arguments. The event fires after
        /// the field is updated and after NotifyPropertyChanged, so reading Orientation inside a
        /// handler already gives the new value.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWAxis> OrientationChanged;
        protected void RaiseOrientationChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
            if (this.OrientationChanged != null)
            {
                this.OrientationChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWAxis>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// By default this only turns down a value equal to the current one. An override can turn
        /// down other changes too, and the field then keeps its old value.
        /// </summary>
        protected virtual bool ValidateOrientationChange(IFWAxis refOldValue, IFWAxis refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// This runs after the field is stored but before any notification goes out. An override
        /// therefore sees the new state first and can adjust related state before bindings and
        /// subscribers react.
        /// </summary>
        protected virtual void HandleOrientationChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
        }
        #endregion

        #region ShowCurtainShadows
        /// <summary>
        /// Starts as false, the default for bool.
        /// </summary>
        protected bool m_refShowCurtainShadows;

        /// <summary>
        /// Unlike Orientation, this setter has no overridable validation step. Any value that
        /// differs is accepted, so of the two bool values only the opposite one triggers the hook,
        /// the notification and the event.
        /// </summary>
        [IFW_IF_ViewModel_Property]
        [IFW.Attributes.IFWComposerAttribute(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
        public bool ShowCurtainShadows
        {
            get { return this.m_refShowCurtainShadows; }
            set
            {
                bool refOldValue = this.m_refShowCurtainShadows;
                if (this.m_refShowCurtainShadows != value)
                {
                    this.m_refShowCurtainShadows = value;
                    this.HandleShowCurtainShadowsChanged(refOldValue, this.m_refShowCurtainShadows);
                    this.NotifyPropertyChanged("ShowCurtainShadows");
                    this.RaiseShowCurtainShadowsChanged(refOldValue, this.m_refShowCurtainShadows);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;
        protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowCurtainShadowsChanged != null)
            {
                this.ShowCurtainShadowsChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion


        #region Constructors
        public IFWListViewCollectionViewVM()
            : base()
        {
        }
        #endregion
    }
}
