using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;


using SellaNex.Composer.Common;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Interface du service de gestion des triggers & actions d'une présentation
    /// </summary>
    public interface ITriggerActionWindowService : IIFWService
    {
        /// <summary>
        /// Gets or sets the trigger.
        /// </summary>
        /// <value>The trigger.</value>
        DesignTriggerVM Trigger
        {
            // Trigger currently shown in the trigger and action window; it can be swapped to edit
            // another trigger.
            get;
            // Setting this changes which trigger the window edits.
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is minimized.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is minimized; otherwise, <c>false</c>.
        /// </value>
        bool IsMinimized
        {
            // Whether the trigger and action window is shown minimized.
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the views must display the visuals with the timeline or without it.
        /// </summary>
        bool IsTimelineVisible
        {
            // Changes are reported by IsTimelineVisibleChanged so views can switch layout.
            get;
            // Setting this raises IsTimelineVisibleChanged with old and new values.
            set;
        }

        /// <summary>
        /// Occurs when [is timeline visible changed].
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> IsTimelineVisibleChanged;

        /// <summary>
        /// Command to show the timeline in the edit trigger view.
        /// </summary>
        IFWDelegateCommand ShowTimeline
        {
            // Command that shows the timeline; it is settable so its owner can install the
            // handler.
            get;
            set;
        }

        /// <summary>
        /// Command to hide the timeline in the edit trigger view.
        /// </summary>
        IFWDelegateCommand HideTimeline
        {
            // Command that hides the timeline; settable like ShowTimeline.
            get;
            set;
        }

        /// <summary>
        /// Command to show or hide the timeline in the edit trigger view.
        /// </summary>
        IFWDelegateCommand ToggleTimeline
        {
            // Command that flips timeline visibility; settable like the two commands above.
            get;
            set;
        }
    }
}
