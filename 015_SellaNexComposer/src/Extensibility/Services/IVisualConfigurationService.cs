using System;
using System.Collections.Generic;
using System.Windows;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Media;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents a service to handle the visual configuration.
    /// </summary>
    public interface IVisualConfigurationService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets the horizontals guidelines position from the top of the scene viewport in pixels.
        /// </summary>
        /// <returns>The horizontals guidelines position from the top of the scene viewport in pixels</returns>
        List<Double> GetHorizontalGuideLines();

        /// <summary>
        /// Gets the verticals guidelines position from the top of the scene viewport in pixels.
        /// </summary>
        /// <returns>The verticals guidelines position from the top of the scene viewport in pixels</returns>
        List<Double> GetVerticalGuideLines();

        /// <summary>
        /// Gets the brush describing the area visible on display.
        /// </summary>
        /// <returns>The brush describing the area visible on display.</returns>
        Brush GetDisplayedSpaceBrush();

        /// <summary>
        /// Gets the Bounding box of an item.
        /// </summary>
        /// <param name="refVisual">The item.</param>
        /// <param name="rctBoundingBox">The bounding box if processing terminates; Rect.Empty otherwise.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        Boolean GetItemBoundingBox(DesignLocalVisualVM refVisual, out Rect rctBoundingBox);

        /// <summary>
        /// Gets the runtime instance id of a visual reference item.
        /// </summary>
        /// <param name="refVisual">The visual data.</param>
        /// <returns>The runtime instance id.</returns>
        object GetVisualReferenceRuntimeInstanceID(DesignLocalVisualVM refVisual);

        /// <summary>
        /// Sets the edition overlay.
        /// </summary>
        /// <param name="refEditionOverlay">The edition overlay.</param>
        void SetEditionOverlay(IEditionOverlay refEditionOverlay);

        /// <summary>
        /// Gets the edition overlay if exists.
        /// </summary>
        /// <returns>The edition overlay if exists; null otherwise.</returns>
        IEditionOverlay GetEditionOverlay();

        #region Configuration
        /// <summary>
        /// Configures the item to be placed in a collection at a given dropping screen position.
        /// </summary>
        /// <param name="refDestinationCollect">The destination collection.</param>
        /// <param name="rctScreenRectangle">The screen rectangle representing the dropping position.</param>
        /// <returns>Initial properties for the item.</returns>
        DesignPropertiesSet ConfigureScreenRectangleToCollection(DesignLocalCollectionVM refDestinationCollect, Rect rctScreenRectangle);

        /// <summary>
        /// Gets a new default @Canvas.Top and a new default @Canvas.Left for a visual to be place at a default
        /// position in a given collection.
        /// </summary>
        /// <param name="refDestinationCollect">The destination collection.</param>
        /// <returns>Initial properties for the item.</returns>
        DesignPropertiesSet ConfigureDefaultPositionForCollection(DesignLocalCollectionVM refDestinationCollect);

        /// <summary>
        /// Some configuration processes are made when an item is moved from a collection to another.
        /// </summary>
        /// <param name="refSourceContainer">Source collection.</param>
        /// <param name="refDestinationContainer">Destination collection.</param>
        /// <param name="refItemBeingAdded">Item beeing added.</param>
        /// <returns>Initial properties for the item.</returns>
        DesignPropertiesSet ConfigureItemMovedFromCollection(DesignLocalCollectionVM refSourceContainer, DesignLocalCollectionVM refDestinationContainer, ContainableVisualModel refItemBeingAdded);

        /// <summary>
        /// Calculates possibly coordinates and configuration for a new visual to be placed
        /// in a specified container at a default position.
        /// </summary>
        /// <param name="refContainer">The container.</param>
        /// <param name="refItemBeingAdded">The drop point in the future container coordinates system.</param>
        /// <returns>Initial properties for the item.</returns>
        DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(DesignLocalVisualVM refContainer , ContainableVisualModel refItemBeingAdded);

        /// <summary>
        /// Calculates possibly coordinates and configuration for a new visual to be placed
        /// in the specified container at a specified position.
        /// </summary>
        /// <param name="refContainer">The container.</param>
        /// <param name="refItemBeingAdded">The drop point in the future container coordinates system.</param>
        /// <param name="ptAddingPosition">The position inside the specified container where the item is placed.</param>
        /// <returns>Initial properties for the item.</returns>
        DesignPropertiesSet ConfigureItemAddedAtPosition(DesignLocalVisualVM refContainer, ContainableVisualModel refItemBeingAdded, Point ptAddingPosition);

        /// <summary>
        /// Calculates coordinates and configuration for a dragged item in its owning collection,
        /// so that a duplicate of it can be present at <paramref name="ptOffset"/> (in the collection current context).
        /// These configurations are only relative to the design coordinates system, and do not take into consideration
        /// autoconfiguration like an auto-grid that must be set to <c>false</c> when this method is called with
        /// a <see cref="DesignLocalCollectionVM"/> in auto-grid configuration mode.
        /// </summary>
        /// <param name="refOwningCollection">The collection to drop in.</param>
        /// <param name="refItem">The dragged item.</param>
        /// <param name="ptOffset">The dragging offset in the collection current context.</param>
        /// <returns>Initial properties for the item.</returns>
        DesignPropertiesSet ConfigureItemWithOffset(DesignLocalCollectionVM refOwningCollection, ContainableVisualModel refItem, Point ptOffset);
        #endregion
        #region Visual feedback
        /// <summary>
        /// Gets a value indicating whether the item can be highlighted.
        /// By highlighted, it means that the element will get the focus and
        /// ideally will be surdefined.
        /// An item can be highlighted if the user places the mouse over it.
        /// </summary>
        /// <param name="refVisualItem">The item.</param>
        /// <param name="refVisualFeedback">The visual feedback to use.</param>
        void HighlightItem(ContainableVisualModel refVisualItem, VisualFeedbackVM refVisualFeedback = null);

        /// <summary>
        /// Removes all items feedback, that is highlight, drop target, drop copy.
        /// </summary>
        void MaskAllItemsFeedback();

        /// <summary>
        /// Masks the edited item manager guidance.
        /// </summary>
        void MaskEditedManagerGuidance();

        /// <summary>
        /// Makes the scene adopting an adapted UI state to match the drag and drop session about to start.
        /// </summary>
        /// <remarks>
        /// The <see cref="MaskAllItemsFeedback"/> is still needed and not called by this method itself.
        /// </remarks>
        void ShowSceneDragAndDropFeedback();

        /// <summary>
        /// Gets a value indicating whether the <see cref="CollectionModel"/> allows for drag and drop operation.
        /// </summary>
        /// <param name="refCollectionModel">The collection to verify eligibility of.</param>
        /// <returns><c>true</c> if drag and drop operation upon this collection are accepted; <c>false</c> otherwise.</returns>
        bool IsEligibleForDragAndDrop(CollectionModel refCollectionModel);

        /// <summary>
        /// Resolves the highlight elements in the specifications from the selection, and applies them
        /// if needed.
        /// </summary>
        /// <param name="refHighlighCandidate">The object to resolve highlight elements starting from.</param>
        /// <returns><c>true</c> if highlight has been applied; <c>false</c> if no valid highlight element has been found in the feedback specifications.</returns>
        bool ApplyHighlights(object refHighlighCandidate);

        /// <summary>
        /// Gets the targeting information for drag and drop.
        /// </summary>
        /// <returns>The target or (<c>null</c>, <c>null</c>) if drag and drop is forbidden.</returns>
        Tuple<CollectionModel, FrameworkElement> GetFocusedCollectionTarget();
        #endregion
    }
}
