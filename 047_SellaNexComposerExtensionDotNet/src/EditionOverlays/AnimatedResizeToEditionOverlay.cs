using System;
using System.Linq;
using System.Windows;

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
    public class AnimatedResizeToEditionOverlayInfos : AnimationEditionOverlayInfos
    {
        #region Members

        #region Width argument

        /// <summary>
        /// Defines the argument matching the 'Width' value of the action.
        /// </summary>
        protected DesignActionArgumentVM m_refWidthArgument;

        /// <summary>
        /// Gets or sets the argument matching the 'Width' value of the action.
        /// </summary>
        public DesignActionArgumentVM WidthArgument
        {
            get { return m_refWidthArgument; }
            set
            {
                // The old value is captured before the field is overwritten so that the handler,
                // the notification and the event all receive both values; reference inequality is
                // the only test, so assigning the same argument again raises nothing.
                DesignActionArgumentVM refOldValue = m_refWidthArgument;
                if (refOldValue != value)
                {
                    m_refWidthArgument = value;

                    // The handler runs before NotifyPropertyChanged and the event, so any work a
                    // subclass does there is already visible to listeners of either.
                    HandleWidthArgumentChanged(refOldValue, m_refWidthArgument);
                    NotifyPropertyChanged("WidthArgument");

                    RaiseWidthArgumentChanged(refOldValue, m_refWidthArgument);
                }
            }
        }

        /// <summary>
        /// Occurs when WidthArgument changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> WidthArgumentChanged;

        /// <summary>
        /// Raises the WidthArgumentChanged event.
        /// </summary>
        /// <param name="refOldValue">The former WidthArgument value.</param>
        /// <param name="refNewValue">The new WidthArgument value.</param>
        protected void RaiseWidthArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            // The null check lets the event be raised when no handler is attached.
            if (WidthArgumentChanged != null)
                WidthArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the WidthArgument change, performed before the value is actually changed.
        /// </summary>
        /// <param name="refOldValue">The former WidthArgument value.</param>
        /// <param name="refRequestedValue">The new WidthArgument value requested.</param>
        /// <returns>True if WidthArgument change is validated, false otherwise.</returns>
        protected virtual bool ValidateWidthArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
        //------------------------------------------------------------------------------------------------------------------------
        {
            // Only reference inequality is checked. The setter does not call this method, so
            // overriding it has no effect on assignments made through WidthArgument.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the WidthArgument change, performed after the value has been changed.
        /// </summary>
        /// <param name="refOldValue">The former WidthArgument value.</param>
        /// <param name="refNewValue">The new WidthArgument value.</param>
        protected virtual void HandleWidthArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        //-------------------------------------------------------------------------------------------------------------------
        {
        }

        #endregion

        #region Height argument

        /// <summary>
        /// Defines the argument matching the 'Height' value of the action.
        /// </summary>
        protected DesignActionArgumentVM m_refHeightArgument;

        /// <summary>
        /// Gets or sets the argument matching the 'Height' value of the action.
        /// </summary>
        public DesignActionArgumentVM HeightArgument
        {
            get { return m_refHeightArgument; }
            set
            {
                DesignActionArgumentVM refOldValue = m_refHeightArgument;
                // Same pattern as WidthArgument: nothing is raised when the same reference is
                // assigned again.
                if (refOldValue != value)
                {
                    m_refHeightArgument = value;

                    HandleHeightArgumentChanged(refOldValue, m_refHeightArgument);
                    NotifyPropertyChanged("HeightArgument");

                    RaiseHeightArgumentChanged(refOldValue, m_refHeightArgument);
                }
            }
        }

        /// <summary>
        /// Occurs when HeightArgument changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> HeightArgumentChanged;

        /// <summary>
        /// Raises the HeightArgumentChanged event.
        /// </summary>
        /// <param name="refOldValue">The former HeightArgument value.</param>
        /// <param name="refNewValue">The new HeightArgument value.</param>
        protected void RaiseHeightArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (HeightArgumentChanged != null)
                HeightArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the HeightArgument change, performed before the value is actually changed.
        /// </summary>
        /// <param name="refOldValue">The former HeightArgument value.</param>
        /// <param name="refRequestedValue">The new HeightArgument value requested.</param>
        /// <returns>True if HeightArgument change is validated, false otherwise.</returns>
        protected virtual bool ValidateHeightArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
        //-------------------------------------------------------------------------------------------------------------------------------
        {
            // The setter does not consult this method either, so an override cannot block a
            // HeightArgument assignment.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the HeightArgument change, performed after the value has been changed.
        /// </summary>
        /// <param name="refOldValue">The former HeightArgument value.</param>
        /// <param name="refNewValue">The new HeightArgument value.</param>
        protected virtual void HandleHeightArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        //---------------------------------------------------------------------------------------------------------------------
        {
        }

        #endregion

        #endregion

        #region CONSTRUCTION METHODS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refAction">The action to which the overlay will be linked.</param>
        public AnimatedResizeToEditionOverlayInfos(DesignActionVM refAction)
        {
            // Arguments are matched on their exact definition name. A missing argument leaves
            // WidthArgument null without any error, and only the first match is used if the name
            // repeats.
            WidthArgument = refAction.Arguments.Where(item => item.Definition.Name == "Width").FirstOrDefault();
            // The match is exact and case-sensitive, so an argument whose definition is not named
            // exactly "Height" is never found, and HeightArgument stays null.
            HeightArgument = refAction.Arguments.Where(item => item.Definition.Name == "Height").FirstOrDefault();
        }

        #endregion

        #region DISPOSE METHODS

        /// <summary>
        /// Dispose the overlay.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the arguments through their setters raises change notifications with a null
            // new value, so listeners can detach from the old argument.
            base.Dispose();
            WidthArgument = null;
            HeightArgument = null;
        }

        #endregion

        #region NOTIFPROPERTYCHANGED METHODS

        #endregion
    }

    /// <summary>
    /// A design tool to edit animations on items with a explicit height and width.
    /// </summary>
    public class AnimatedResizeToEditionOverlay : AnimationEditionOverlay<AnimatedResizeToAdornerContent>
    {
        #region CONSTRUCTION METHODS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">Locator for contracted services.</param>
        /// <param name="refDesignAction">The DesignAction to which the overlay is affected.</param>
        public AnimatedResizeToEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
            : base(refServicesLocator, refDesignAction)
        //------------------------------------------------------------------------------------------------------------
        {
            // Infos is set only after the base constructor has finished, so nothing the base
            // constructor does can see these argument infos.
            Infos = new AnimatedResizeToEditionOverlayInfos(refDesignAction);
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
            // Only items whose container exposes an explicit size are handled. For anything else
            // nothing is stored, and m_sizOriginalSize keeps its previous content, or 0 x 0 if
            // nothing was stored before.
            if (refComposite != null && refComposite is IFWContainableVisualVM && (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithSize)
            {
                IIFWContainerWithSize refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithSize;
                m_sizOriginalSize.Width = refContainer.Width;
                m_sizOriginalSize.Height = refContainer.Height;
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
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithSize)
            {
                IIFWContainerWithSize refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithSize;

                // The arguments are read fresh from DesignAction rather than from Infos, so the
                // preview always uses the action's current arguments.
                DesignActionArgumentVM refItemWidthArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Width").FirstOrDefault();
                DesignActionArgumentVM refItemHeightArgument = DesignAction.Arguments.Where(item => item.Definition.Name == "Height").FirstOrDefault();

                // Both the width and the height must be explicit, non-null values, or neither is
                // applied. The preview never resizes along only one axis.
                if (refItemWidthArgument != null && refItemHeightArgument != null && refItemWidthArgument.Value != null && refItemWidthArgument.Value is DesignExplicityValueVM &&
                    (refItemWidthArgument.Value as DesignExplicityValueVM).ExplicitValue != null && refItemHeightArgument.Value != null && refItemHeightArgument.Value is DesignExplicityValueVM &&
                    (refItemHeightArgument.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    refContainer.Width = Convert.ToDouble((refItemWidthArgument.Value as DesignExplicityValueVM).ExplicitValue);
                    refContainer.Height = Convert.ToDouble((refItemHeightArgument.Value as DesignExplicityValueVM).ExplicitValue);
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
            // This writes back whatever m_sizOriginalSize holds, so
            // StoreEditedItemOriginalProperties must have run on the same item first. Otherwise
            // the container is set to stale values or to 0 x 0.
            if (refComposite != null && refComposite is IFWContainableVisualVM && (refComposite as IFWContainableVisualVM).ContainerInterface != null &&
                (refComposite as IFWContainableVisualVM).ContainerInterface is IIFWContainerWithSize)
            {
                IIFWContainerWithSize refContainer = (refComposite as IFWContainableVisualVM).ContainerInterface as IIFWContainerWithSize;
                refContainer.Width = m_sizOriginalSize.Width;
                refContainer.Height = m_sizOriginalSize.Height;
            }
        }

        #endregion

        #region PROPERTIES CHANGED METHODS

        #endregion

        #region PROTECTED METHODS
                
        /// <summary>
        /// Defines the original width and height of the animated item.
        /// </summary>
        protected Size m_sizOriginalSize = new Size();

        #endregion
    }
}
