using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Extensibility.Contracts
{
    /// <summary>
    /// Represents a service providing cut / copy / paste operations inside the composition surface.
    /// </summary>
    public interface ICopyPasteService : IIFWService
    {
        /// <summary>
        /// The list of the currently copied items.
        /// </summary>
        List<IClipboardContext> CopiedElements { get; }

        /// <summary>
        /// Gets or sets the collection that should receive the paste operation.
        /// </summary>
        CollectionModel FocusedCollection { get; set; }

        /// <summary>
        /// Each of these commands acts on the current selection in the composition surface; Copy
        /// and Cut fill CopiedElements, and Paste targets FocusedCollection.
        /// </summary>
        IFWDelegateCommand Copy { get; }
        IFWDelegateCommand Cut { get; }
        IFWDelegateCommand Paste { get; }
        IFWDelegateCommand Delete { get; }
        IFWDelegateCommand Duplicate { get; }
        IFWDelegateCommand SelectAll { get; }
        IFWDelegateCommand Group { get; }
        IFWDelegateCommand Ungroup { get; }
        /// <summary>
        /// The alignment commands line up the selected visuals along one edge or center line, so at
        /// least two visuals are needed for any visible change.
        /// </summary>
        IFWDelegateCommand AlignLeft { get; }
        IFWDelegateCommand AlignCenter { get; }
        IFWDelegateCommand AlignRight { get; }
        IFWDelegateCommand AlignTop { get; }
        IFWDelegateCommand AlignMiddle { get; }
        IFWDelegateCommand AlignBottom { get; }
        /// <summary>
        /// The spread commands differ in what they equalize: centers spaces the middle points
        /// evenly, spacings makes the gaps between neighbouring edges equal.
        /// </summary>
        IFWDelegateCommand HorizontalSpreadCenters { get; }
        IFWDelegateCommand VerticalSpreadCenters { get; }
        IFWDelegateCommand HorizontalSpreadSpacings { get; }
        IFWDelegateCommand VerticalSpreadSpacings { get; }

        /// <summary>
        /// Moves the visuals to a new collection, at a new position.
        /// </summary>
        /// <param name="lstMovedItems">The visuals to move (their parent collection will be removed, but not their masters).</param>
        /// <param name="refFutureParent">The future parent collection.</param>
        /// <param name="nPosition">The position inside the future parent collection.</param>
        /// <exception cref="ArgumentException">One of the visual to move is already within the collection.</exception>
        void MoveVisuals
        (
            List<DesignLocalVisualVM> lstMovedItems,
            DesignLocalCollectionVM refFutureParent,
            Int32 nPosition
        );

        /// <summary>
        /// Moves the data sources to a new collection, at a new position.
        /// </summary>
        /// <param name="lstMovedItems">The data sources to move (their parent collection will be removed).</param>
        /// <param name="refFutureParent">The future parent collection.</param>
        /// <param name="nPosition">The position inside the future parent collection.</param>
        /// <exception cref="ArgumentException">One of the data source to move is already within the collection.</exception>
        void MoveDataSources
        (
            List<DesignCollectionDataSourceVM> lstMovedItems,
            DesignLocalCollectionVM refFutureParent,
            Int32 nPosition
        );

        /// <summary>
        /// Sets the <paramref name="refNewMasterVisual"/> to synchronize on the provided
        /// <paramref name="refTarget"/>, removing any other visual already meant to
        /// be synchronized with the target.
        /// </summary>
        /// <param name="refNewMasterVisual">The visual to use as the master.</param>
        /// <param name="refTarget">The data source with which should be synchronized the <paramref name="refNewMasterVisual"/>.</param>
        void SetMasterVisual(DesignLocalVisualVM refNewMasterVisual, DataSourceCollectionItemProviderModel refTarget);

        /// <summary>
        /// Resolves a <see cref="DesignLocalCompositeVM"/> that upper-node designers can use
        /// as a composite root for nodes manipulation, given it is accessible to the user
        /// from the up selection.
        /// </summary>
        /// <remarks>
        /// Behavior:
        /// <list type="bullet">
        /// <item>Root level object &amp; selection contains only root => returns the root logical object</item>
        /// <item>Root level object &amp; selection contains other objects => returns the first parent compatible + child compatible logical object</item>
        /// <item>Child level object => returns the first parent compatible + child compatible logical object</item>
        /// </list>
        /// A compatible child is a node for which the parent type is compatible with <paramref name="strCompositeRootReferenceTag"/>.
        /// </remarks>
        /// <param name="lstSelectableObjects">The selection.</param>
        /// <param name="strCompositeRootReferenceTag">The reference tag of the composite root to retrieve, or
        /// <see cref="String.Empty"/> or <c>null</c> to accept all possible composite roots.</param>
        /// <param name="bForceCollectionParent">Whether to resolve only <see cref="DesignCollectionVM"/> (defaults to <c>false</c>).</param>
        /// <returns>The interface content if it can be resolved; <c>null</c> otherwise.</returns>
        DesignLocalCompositeVM GetCompositeRootForTreeManipulations
        (
            List<ISelectableObject> lstSelectableObjects,
            String strCompositeRootReferenceTag,
            Boolean bForceCollectionParent = false
        );
    }
}
