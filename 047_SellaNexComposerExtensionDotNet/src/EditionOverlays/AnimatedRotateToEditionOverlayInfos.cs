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
    public class AnimatedRotateToEditionOverlayInfos : AnimationEditionOverlayInfos
    {
        #region Members

        #region Angle argument

        /// <summary>
        /// Defines the argument matching the 'Angle' orientation of the action.
        /// </summary>
        protected DesignActionArgumentVM m_refAngleArgument;

        /// <summary>
        /// Gets or sets the argument matching the 'Angle' orientation of the action.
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
        //----------------------------------------------------------------------------------------------------------------------------
        {
            // The setter does not consult this method, so overriding it cannot block an
            // assignment.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the AngleArgument change, performed after the value has been changed.
        /// </summary>
        /// <param name="refOldValue">The former AngleArgument value.</param>
        /// <param name="refNewValue">The new AngleArgument value.</param>
        protected virtual void HandleAngleArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        //------------------------------------------------------------------------------------------------------------------
        {
        }

        #endregion

        #endregion

        #region CONSTRUCTION METHODS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refAction">The action to which the overlay will be linked.</param>
        public AnimatedRotateToEditionOverlayInfos(DesignActionVM refAction)
        {
            // Here the argument is looked up by the exact name "Angle", whereas the rotate-by
            // overlay looks for "Angle offset". Each class only finds the argument of its own
            // action kind, and AngleArgument stays null when there is no match.
            AngleArgument = refAction.Arguments.Where(item => item.Definition.Name == "Angle").FirstOrDefault();
        }

        #endregion

        #region DISPOSE METHODS

        /// <summary>
        /// Dispose the overlay.
        /// </summary>
        public override void Dispose()
        {
            // The base class is disposed first. Clearing AngleArgument afterwards still raises
            // change notifications with a null new value.
            base.Dispose();
            AngleArgument = null;
        }

        #endregion

        #region NOTIFPROPERTYCHANGED METHODS

        #endregion
    }
}
