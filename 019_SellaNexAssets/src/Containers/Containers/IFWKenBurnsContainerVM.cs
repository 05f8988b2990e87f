using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Features.Contracts;
using System.Windows;
using SellaNex.Assets.Medias.Contracts;

namespace SellaNex.Assets.Containers.Containers
{
    /// <summary>
    /// Viewmodel (MVVM) representing a container that supports free drag'n'drop and resize actions. It also holds its
    /// own contents inside it.
    /// </summary>
    [IFWComposer(IsBrowsable = true, DisplayedName = "Default")]
    [IFWContainerDefinition(Name = "SlideShow container", Family = typeof(IIFWKenBurnsContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    public class IFWKenBurnsContainerVM : IFWAbstractFocusedContainerVM, IIFWKenBurnsContainerFamily
    {

        /// <summary>
        /// Backing field for IsSelected; setting it directly skips the change hook, the
        /// notification and the IsSelectedChanged event.
        /// </summary>
        protected bool m_refIsSelected;
        /// <summary>
        /// Specifies if the target object has been currently selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                bool refOldValue = m_refIsSelected;
                // Assigning the current value does nothing, so listeners only ever see real
                // transitions and never an old value equal to the new one.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The hook runs before NotifyPropertyChanged and the event, so an override can
                    // adjust state that bindings and subscribers will then read.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Checking for null avoids an exception when nobody has subscribed; the event is
            // raised on the caller's thread.
            if (IsSelectedChanged != null )
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }





        /// <summary>
        /// Overridden only to hide Visible from the composer; reading and writing still go straight
        /// to the base property.
        /// </summary>
        [IFWComposer(IsBrowsable = false, Category = "Initial view state", DisplayedName = "Visible", Description = "Toggle this asset's visibility")]
        public override bool IsVisible
        {
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }
        /// <summary>
        /// Left empty so that a tap on a nested view triggers none of the base reaction for this
        /// container.
        /// </summary>
        protected override void OnNestedViewTapDetected(object sender, IFWTapDetectionEventArgs args)
        {
          
        }

        #region Public members

        /// <summary>
        /// Initiates the container auto-scroll.
        /// </summary>
        [IFWComposer(IsBrowsable = false, Category = "Actions", SubCategory = " ", Family = " ", DisplayedName = "Scroll on-screen", Description = "Scroll on-screen")]
        public override void ScrollOnScreen()
        {
            base.ScrollOnScreen();
        }

        /// <summary>
        /// Fetches an open copy of this container somewhere on the screen, 
        /// </summary>
        /// <param name="x">X position for opening the copy.</param>
        /// <param name="y">Y position for opening the copy.</param>
        /// <param name="orientation">Orientation for opening the copy.</param>
        [IFWComposer(IsBrowsable = false, Category = "Actions", SubCategory = " ", Family = " ", DisplayedName = "Open item", Description = "Open copy outside of collection")]
        public override void OpenItem(double x, double y, double orientation)
        {
            base.OpenItem(x, y, orientation);
        }

        #endregion
    }
}
