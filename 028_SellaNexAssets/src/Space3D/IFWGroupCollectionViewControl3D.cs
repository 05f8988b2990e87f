namespace SellaNex.Assets.Space3D
{
    using System.Windows.Media.Media3D;

    using SellaNex.Assets.Collections.CollectionViews;
    using SellaNex.Assets.Containers.ContainerControls;
    using SellaNex.Assets.Controller3D;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Controls;

    /// <summary>
    /// 3D Group Collection View
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWGroupCollectionViewVM), Renderer = "WPF 3D")]
    public class IFWGroupCollectionViewControl3D : IFWCollectionViewControl3D<IFWGroupCollectionViewVM>
    {

        #region Public Properties

        /// <summary>
        /// Available content size.
        /// </summary>
        public Vector3D AvailableContentSize { get; protected set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWGroupCollectionViewControl3D"/> class.
        /// </summary>
        public IFWGroupCollectionViewControl3D()
        {
        }

        #endregion

        #region Public Methods

        protected override void RegisterContainer(IIFWContainerControl refContainer, bool bUpdateDisplayedVisuals = true)
        {
            base.RegisterContainer(refContainer, bUpdateDisplayedVisuals);

            // ParentCollection must be set before UpdatePosition so the container positions itself
            // against this view. Containers that are not group containers are only registered by
            // the base class.
            if (refContainer != null && refContainer is IIFWGroupContainer3D)
            {
                (refContainer as IIFWGroupContainer3D).ParentCollection = this;
                (refContainer as IIFWGroupContainer3D).UpdatePosition();
            }
        }

        /// <summary>
        /// Handles size X changed.
        /// </summary>
        /// <param name="refOldValue">Reference old value.</param>
        /// <param name="refNewValue">Reference new value.</param>
        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            if (!m_bBatchSizesChange)
            {
                // The content size is computed before containers are repositioned, since
                // UpdatePosition runs after it and may read the new value. While a batch of size
                // changes is under way, both steps are skipped here and left to
                // HandleSizesChanged.
                UpdateAvailableContentSize();
                UpdateContainerPosition();
            }
        }

        /// <summary>
        /// Handles size Y changed.
        /// </summary>
        /// <param name="refOldValue">Reference old value.</param>
        /// <param name="refNewValue">Reference new value.</param>
        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            if (!m_bBatchSizesChange)
            {
                UpdateAvailableContentSize();
                UpdateContainerPosition();
            }
        }

        /// <summary>
        /// Handles size Z changed.
        /// </summary>
        /// <param name="refOldValue">Reference old value.</param>
        /// <param name="refNewValue">Reference new value.</param>
        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            if (!m_bBatchSizesChange)
            {
                UpdateAvailableContentSize();
                UpdateContainerPosition();
            }
        }

        /// <summary>
        /// Handle the sizes changed.
        /// </summary>
        protected override void HandleSizesChanged()
        {
            UpdateAvailableContentSize();
            UpdateContainerPosition();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Updates the available content size.
        /// </summary>
        protected void UpdateAvailableContentSize()
        {
            // A zero or negative size would make the ratio divide by zero or flip its sign. In
            // that case AvailableContentSize keeps its previous value.
            if (SizeX > 0 && SizeY > 0)
            {
                double dInitialWidth = TypedInterface.InitialWidth;
                double dInitialHeight = TypedInterface.InitialHeight;

                // This divides by InitialHeight, so an InitialHeight of zero gives an infinite or
                // NaN ratio.
                double dInitialRatio = dInitialWidth / dInitialHeight;
                double dCurrentRatio = SizeX / SizeY;

                if (dCurrentRatio > dInitialRatio)
                {
                    // Width is the limiting side here, so height fills SizeY and width shrinks to
                    // keep the initial ratio. Example: initial 4x3 (ratio 1.333), size 800x300
                    // gives 400x300x400. Depth always takes the width value.
                    AvailableContentSize = new Vector3D(SizeY * dInitialRatio, SizeY, SizeY * dInitialRatio);
                }
                else
                {
                    // Height is the limiting side or the ratios are equal, so width fills SizeX
                    // and height follows. Example: initial 4x3, size 400x600 gives 400x300x400.
                    AvailableContentSize = new Vector3D(SizeX, SizeX / dInitialRatio, SizeX);
                }
            }
        }

        /// <summary>
        /// Updates the container positions.
        /// </summary>
        protected void UpdateContainerPosition()
        {
            // Every container is cast to IIFWGroupContainer3D. A container of another type makes
            // the cast null and is skipped here.
            foreach (IIFWContainerControl caControl in CollectionContainers)
            {
                (caControl as IIFWGroupContainer3D)?.UpdatePosition();
            }
        }

        #endregion

    }

}
