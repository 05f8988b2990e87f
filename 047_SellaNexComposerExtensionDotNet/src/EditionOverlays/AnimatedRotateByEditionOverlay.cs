using System;
using System.Linq;

using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    /// <summary>
    /// Represents the Additionals informations concerning a Animation edition over a container.
    /// </summary>
    public class AnimatedRotateByEditionOverlayInfos : AnimationEditionOverlayInfos
    {
        #region Properties

        #region Angle argument

        /// <summary>
        /// Defines the argument matching the 'Angle' offset of the action.
        /// </summary>
        protected DesignActionArgumentVM m_refAngleArgument;

        /// <summary>
        /// Gets or sets the argument matching the 'Angle' offset of the action.
        /// </summary>
        public DesignActionArgumentVM AngleArgument
        {
            get { return m_refAngleArgument; }
            set
            {
                DesignActionArgumentVM refOldValue = m_refAngleArgument;
                // Reference inequality only: assigning the same argument again raises nothing.
                if (refOldValue != value)
                {
                    m_refAngleArgument = value;

                    // The subclass handler runs before the property notification and the typed
                    // event.
                    HandleAngleArgumentChanged(refOldValue, m_refAngleArgument);
                    NotifyPropertyChanged("AngleArgument");

                    RaiseAngleArgumentChanged(refOldValue, m_refAngleArgument);
                }
            }
        }

        /// <summary>
        /// Occurs when AngleArgument changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> AngleArgumentChanged;

        /// <summary>
        /// Raises the AngleArgumentChanged event.
        /// </summary>
        /// <param name="refOldValue">The former AngleArgument value.</param>
        /// <param name="refNewValue">The new AngleArgument value.</param>
        protected void RaiseAngleArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (AngleArgumentChanged != null)
                AngleArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the AngleArgument change, performed before the value is actually changed.
        /// </summary>
        /// <param name="refOldValue">The former AngleArgument value.</param>
        /// <param name="refRequestedValue">The new AngleArgument value requested.</param>
        /// <returns>True if AngleArgument change is validated, false otherwise.</returns>
        protected virtual bool ValidateAngleArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
        //---------------------------------------------------------------------------------------------------------------------------
        {
            // The setter does not call this method, so an override cannot veto an assignment.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the AngleArgument change, performed after the value has been changed.
        /// </summary>
        /// <param name="refOldValue">The former AngleArgument value.</param>
        /// <param name="refNewValue">The new AngleArgument value.</param>
        protected virtual void HandleAngleArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        //-------------------------------------------------------------------------------------------------------------------
        {
        }

        #endregion

        #endregion

        #region CONSTRUCTION METHODS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refAction">The action to which the overlay will be linked.</param>
        public AnimatedRotateByEditionOverlayInfos(DesignActionVM refAction)
        {
            // The argument is looked up by the exact name "Angle offset". If no argument matches,
            // AngleArgument stays null.
            AngleArgument = refAction.Arguments.Where(item => item.Definition.Name == "Angle offset").FirstOrDefault();
        }

        #endregion

        #region DISPOSE METHODS

        /// <summary>
        /// Dispose the overlay.
        /// </summary>
        public override void Dispose()
        {
            // Setting AngleArgument to null raises change notifications, so listeners see the
            // argument go away.
            base.Dispose();
            AngleArgument = null;
        }

        #endregion

        #region NOTIFPROPERTYCHANGED METHODS

        #endregion
    }

    /// <summary>
    /// A design tool to edit animations on items with an orientation.
    /// </summary>
    public class AnimatedRotateByEditionOverlay : AnimationEditionOverlay<AnimatedRotateByAdornerContent>
    {
        #region CONSTRUCTION METHODS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">Locator for contracted services.</param>
        /// <param name="refDesignAction">The DesignAction to which the overlay is affected.</param>
        public AnimatedRotateByEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
            : base(refServicesLocator, refDesignAction)
        //--------------------------------------------------------------------------------------------------------
        {
            // Infos is assigned after the base constructor has run.
            Infos = new AnimatedRotateByEditionOverlayInfos(refDesignAction);
        }

        #endregion

        #region IMPLEMENTATION OF ABSTRACT METHODS

        /// <summary>
        /// Keeps a copy of the original properties from the edited item.
        /// </summary>
        /// <param name="refComposite">The edited item.</param>
        protected override void StoreEditedItemOriginalProperties(IFWCompositeVM refComposite)
        //-----------------------------------------------------------------------------------
        {
            // Only containers with an orientation are recorded. Otherwise m_dOriginalAngle keeps
            // its last value, which starts at 0.
            if (refComposite != null && refComposite is IFWContainableVisualVM && (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation)
            {
                IIFWContainerWithOrientation refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                m_dOriginalAngle = refContainer.Orientation;
            }
        }

        /// <summary>
        /// Sets the edited item properties to the beginning of the animation.
        /// </summary>
        /// <param name="refComposite">The edited item.</param>
        protected override void SetPropertiesToInitialAnimationTarget(IFWCompositeVM refComposite)
        //----------------------------------------------------------------------------------------
        {
            if (refComposite != null && refComposite is IFWContainableVisualVM && (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation)
            {
                IIFWContainerWithOrientation refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;

                // The argument is read fresh from the action, matching the name used by the infos
                // class.
                DesignActionArgumentVM refItemAngleArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Angle offset").FirstOrDefault();

                // A null or non-explicit offset leaves the orientation untouched, so the item is
                // previewed at its current angle.
                if (refItemAngleArgument != null && refItemAngleArgument.Value != null && refItemAngleArgument.Value is DesignExplicityValueVM &&
                    (refItemAngleArgument.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    // The offset is relative to the stored angle, not to the current orientation,
                    // so calling this method repeatedly does not accumulate. For example, an
                    // original angle of 30 with an offset of 45 previews at 75 each time. This
                    // depends on StoreEditedItemOriginalProperties having run first.
                    refContainer.Orientation = m_dOriginalAngle + Convert.ToDouble((refItemAngleArgument.Value as DesignExplicityValueVM).ExplicitValue);
                }
            }
        }

        /// <summary>
        /// Recalls the original properties of the edited item.
        /// </summary>
        /// <param name="refComposite">The edited item.</param>
        protected override void RecallEditedItemOriginalProperties(IFWCompositeVM refComposite)
        //-------------------------------------------------------------------------------------
        {
            if (refComposite != null && refComposite is IFWContainableVisualVM && (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithOrientation)
            {
                IIFWContainerWithOrientation refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithOrientation;
                // This restores the stored angle, which undoes the offset added by the preview.
                refContainer.Orientation = m_dOriginalAngle;
            }
        }

        #endregion

        #region PROTECTED METHODS

        /// <summary>
        /// Defines the original angle of the animated item.
        /// </summary>
        protected double m_dOriginalAngle;

        #endregion
    }
}
