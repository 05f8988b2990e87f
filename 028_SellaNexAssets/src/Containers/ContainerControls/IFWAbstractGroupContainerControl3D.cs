namespace SellaNex.Assets.Containers.ContainerControls
{
    using System.Windows;
    using SellaNex.Assets.Controller3D;
    using SellaNex.Assets.Controls;
    using SellaNex.Assets.Space3D;
    using SellaNex.MVVM.ViewModel;
    using ContainerFamilies;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Places a group-family container in its parent collection's 3D space, rebuilding the model
    /// transform and sizes whenever the view model's position, size, orientation or view angle
    /// changes.
    /// </summary>
    public class IFWAbstractGroupContainerControl3D<T> : IFWAbstractContainer3DControl<T>, IIFWGroupContainer3D
        where T: IFWContainerVM, IIFWGroupContainerFamily
    {
        /// <summary>
        /// a reference to the Position that is fixed
        /// </summary>
        protected IFWContainerControl3DPosition m_refPosition = null;
        /// <summary>
        /// Gets or sets the ParentCollection
        /// </summary>
        public IFWGroupCollectionViewControl3D ParentCollection { get; set; }

        /// <summary>
        /// Gets the current position
        /// </summary>
        protected IFWContainerControl3DPosition Position
        {
            get { return m_refPosition; }
            set
            {
                var refOldPosition = m_refPosition;
                // Reference comparison only, so a new position object with equal values still
                // triggers a full transform and size update.
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    HandlePositionChanged(refOldPosition, m_refPosition);
                }
            }
        }

        /// <summary>
        /// Called when 1 of the position var changed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">The new value</param>
        protected void OnPositionPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Every position-related property funnels here, so one property change recomputes the
            // whole position from all the current values.
            UpdatePosition();
        }

        /// <summary>
        /// This method is called when the <see cref="AbstractControl.TypedInterface"/> is changed. 
        /// This is the moment where you have to link or unlink your interface with this control.
        /// </summary>
        /// <param name="refOldValue"> the old interface or null.</param>
        /// <param name="refNewValue"> the new interface or null.</param>
        protected override void HandleTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);

            // Unsubscribing the old view model first keeps it from driving this control after it
            // is replaced.
            if (refOldValue != null)
            {
                refOldValue.XChanged -= OnPositionPropertyChanged;
                refOldValue.YChanged -= OnPositionPropertyChanged;
                refOldValue.ZChanged -= OnPositionPropertyChanged;
                refOldValue.WidthChanged -= OnPositionPropertyChanged;
                refOldValue.HeightChanged -= OnPositionPropertyChanged;
                refOldValue.OrientationChanged -= OnPositionPropertyChanged;
                refOldValue.VerticalViewAngleChanged -= OnPositionPropertyChanged;
                refOldValue.HorizontalViewAngleChanged -= OnPositionPropertyChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.XChanged += OnPositionPropertyChanged;
                refNewValue.YChanged += OnPositionPropertyChanged;
                refNewValue.ZChanged += OnPositionPropertyChanged;
                refNewValue.WidthChanged += OnPositionPropertyChanged;
                refNewValue.HeightChanged += OnPositionPropertyChanged;
                refNewValue.OrientationChanged += OnPositionPropertyChanged;
                refNewValue.VerticalViewAngleChanged += OnPositionPropertyChanged;
                refNewValue.HorizontalViewAngleChanged += OnPositionPropertyChanged;
            }
            if (refNewValue != null && ParentCollection != null && ParentCollection.TypedInterface != null)
            {
                UpdatePosition();
            }
            else
            {
                Position = null;
            }
            // Runs even when both values are null, so the transform falls back to the collapsed
            // state.
            UpdateSizeAndTransform();
        }

        /// <summary>
        /// This method is called when the nested view control is changed. 
        /// </summary>
        /// <param name="refOldValue"> the old view control or null.</param>
        /// <param name="refNewValue"> the new view control or null.</param>
        protected override void HandleNestedViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue)
        {
            base.HandleNestedViewControlChanged(refOldValue, refNewValue);
            // A replacement nested control must be resized to the current container size straight
            // away.
            UpdateSizeAndTransform();
        }

        /// <summary>
        /// This method is called when the <see cref="Position"/> is changed. 
        /// </summary>
        /// <param name="refOldValue"> the old position or null.</param>
        /// <param name="refNewValue"> the new position or null.</param>
        protected virtual void HandlePositionChanged(IFWContainerControl3DPosition refOldValue, IFWContainerControl3DPosition refNewValue)
        {
            UpdateSizeAndTransform();
        }

        /// <summary>
        /// Called when the 3D visual is initialized, here you initialize it and update it.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            base.InitializeModelVisual3D();
            // The model is only created here, so earlier transform updates were skipped because
            // Model was null.
            UpdateSizeAndTransform();
        }

        /// <summary>
        /// Updates the size and transform to corresponds to the current position
        /// </summary>
        protected void UpdateSizeAndTransform()
        {
            // Before the model exists there is nothing to transform; the next
            // InitializeModelVisual3D call catches up.
            if (Model != null)
            {
                if (Position != null)
                {
                    //the translation
                    Matrix3D refTranslation = new Matrix3D();
                    //the rotations
                    Matrix3D refRotationx = new Matrix3D();
                    Matrix3D refRotationy = new Matrix3D();
                    Matrix3D refRotationz = new Matrix3D();

                    Matrix3D refCustomScale = new Matrix3D();

                    refTranslation.OffsetX = Position.CenterX;
                    refTranslation.OffsetY = Position.CenterY;
                    refTranslation.OffsetZ = Position.CenterZ;

                    // The X rotation is negated here but not in IFWSimpleContainerControl3D, so
                    // the two containers turn the same angle in opposite directions around X.
                    refRotationx.Rotate(new Quaternion(new Vector3D(1, 0, 0), -Position.RotationX));
                    refRotationy.Rotate(new Quaternion(new Vector3D(0, 1, 0), Position.RotationY));
                    refRotationz.Rotate(new Quaternion(new Vector3D(0, 0, 1), Position.RotationZ));
                    // WPF uses row vectors, so matrices apply left to right: scale, then X, Y, Z
                    // rotation, then translation. Translating last keeps the rotation about the
                    // container's own centre.
                    Matrix3D refMatrix = new Matrix3D();
                    refMatrix *= refCustomScale;
                    refMatrix *= refRotationx;
                    refMatrix *= refRotationy;
                    refMatrix *= refRotationz;
                    refMatrix *= refTranslation;

                    Model.Transform = new MatrixTransform3D(refMatrix);

                    SetSizes(Position.SizeX, Position.SizeY, Position.SizeZ);
                    UpdateNestedViewSize();
                }
                else
                {
                    // With no position, scaling to zero hides the model while keeping it in the
                    // scene, and sizes reset to 1 so later size math never sees zero.
                    Model.Transform = new ScaleTransform3D(0, 0, 0);
                    SetSizes(1, 1, 1);
                    UpdateNestedViewSize();
                }
            }
        }

        /// <summary>
        /// Updates the size of the NestedViewControl to fit container size
        /// </summary>
        protected virtual void UpdateNestedViewSize()
        {
            // The nested control is used as IFWControl3D; a nested control of another type makes
            // the cast yield null and throws here.
            if (NestedViewControl != null && Position != null)
            {
                (NestedViewControl as IFWControl3D).SizeX = SizeX;
                (NestedViewControl as IFWControl3D).SizeY = SizeY;
                (NestedViewControl as IFWControl3D).SizeZ = SizeZ;
            }
        }

        /// <summary>
        /// Converts the view model's pixel layout into parent-relative 3D units. ParentCollection
        /// and its TypedInterface must be set. A zero initial width or height gives infinite or NaN
        /// values.
        /// </summary>
        public virtual void UpdatePosition()
        {
            var refParentSize = ParentCollection.AvailableContentSize;
            double refInitialWidth = ParentCollection.TypedInterface.InitialWidth;
            double refInitialHeight = ParentCollection.TypedInterface.InitialHeight;

            // Z and width are both divided by the initial width, so depth scales with the
            // horizontal axis.
            double refPercentX = TypedInterface.X / refInitialWidth;
            double refPercentY = TypedInterface.Y / refInitialHeight;
            double refPercentZ = TypedInterface.Z / refInitialWidth;
            double refPercentWidth = TypedInterface.Width / refInitialWidth;
            double refPercentHeight = TypedInterface.Height / refInitialHeight;

            // Centres the origin: with parent width 10 and X at half the initial width, refX =
            // 0.5*10 - 5 = 0.
            double refX = refPercentX * refParentSize.X - (refParentSize.X / 2);
            // Screen Y grows downward, so it is flipped: Y at a quarter of the initial height with
            // parent height 8 gives 0.75*8 - 4 = 2.
            double refY = (1 - refPercentY) * refParentSize.Y - (refParentSize.Y / 2); //in 3D positive Y is up.
            double refZ = refPercentZ * refParentSize.X;
            double refVerticalViewAngle = TypedInterface.VerticalViewAngle;
            double refHorizontalViewAngle = TypedInterface.HorizontalViewAngle;
            double refOrientation = TypedInterface.Orientation;
            double refSizeX = refPercentWidth * refParentSize.X;
            double refSizeY = refPercentHeight * refParentSize.Y;
            // Depth size reuses the width ratio, so the content box is as deep as it is wide.
            double refSizeZ = refPercentWidth * refParentSize.X;

            Position = new IFWContainerControl3DPosition(refX, refY, refZ, refVerticalViewAngle, refHorizontalViewAngle, refOrientation, refSizeX, refSizeY, refSizeZ, 1);
        }
    }
}
