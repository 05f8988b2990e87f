namespace SellaNex.Assets.Containers.ContainerControls
{
    using System.Windows;
    using System.Windows.Media.Media3D;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Controller3D;
    using SellaNex.Assets.Controls;
    using SellaNex.MVVM.ViewModel;

    /// <summary>
    /// Places nested content from an externally set Position and raises PositionChanged so others
    /// can follow it.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWSimple3DContainerVM), Renderer = "WPF 3D")]
    public class IFWSimpleContainerControl3D : IFWAbstractContainer3DControl<IFWSimple3DContainerVM>
    {
        /// <summary>
        /// a reference to the Position that is fixed
        /// </summary>
        protected IFWContainerControl3DPosition m_refPosition = null;

        /// <summary>
        /// Gets the current position
        /// </summary>
        public IFWContainerControl3DPosition Position
        {
            get { return m_refPosition; }
            set
            {
                var refOldPosition = m_refPosition;
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    HandlePositionChanged(refOldPosition, m_refPosition);
                    // Internal updates run before listeners are notified, so handlers already see
                    // the updated transform.
                    RaisePositionChanged(refOldPosition, m_refPosition);
                }
            }
        }

        #region IFWControl3D event

        /// <summary>
        /// The event for the <see cref="Position"/> property
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWContainerControl3DPosition> PositionChanged;

        /// <summary>
        /// Called when <see cref="Position"/> changed and to raise the correct event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaisePositionChanged(IFWContainerControl3DPosition refOldValue, IFWContainerControl3DPosition refNewValue)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new IFWPropertyChangedEventArgs<IFWContainerControl3DPosition>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region AbstractControl methods

        /// <summary>
        /// This method is called when the <see cref="AbstractControl.TypedInterface"/> is changed. 
        /// This is the moment where you have to link or unlink your interface with this control.
        /// </summary>
        /// <param name="refOldValue"> the old interface or null.</param>
        /// <param name="refNewValue"> the new interface or null.</param>
        protected override void HandleInterfaceChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            base.HandleInterfaceChanged(refOldValue, refNewValue);

            UpdateTransform();
            // Unlike the group container, this does not subscribe to view model properties; it
            // relies only on Position being set.
            UpdateNestedViewCustomScale();
        }

        /// <summary>
        /// This method is called when the nested view control is changed. 
        /// </summary>
        /// <param name="refOldValue"> the old view control or null.</param>
        /// <param name="refNewValue"> the new view control or null.</param>
        protected override void HandleNestedViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue)
        {
            base.HandleNestedViewControlChanged(refOldValue, refNewValue);
            UpdateTransform();
            UpdateNestedViewCustomScale();
        }

        /// <summary>
        /// This method is called when the <see cref="Position"/> is changed. 
        /// </summary>
        /// <param name="refOldValue"> the old position or null.</param>
        /// <param name="refNewValue"> the new position or null.</param>
        protected virtual void HandlePositionChanged(IFWContainerControl3DPosition refOldValue, IFWContainerControl3DPosition refNewValue)
        {
            UpdateTransform();
            UpdateNestedViewCustomScale();
        }
        #endregion

        #region specific methods

        /// <summary>
        /// Called when the 3D visual is initialized, here you initialize it and update it.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            base.InitializeModelVisual3D();
            // Only the transform is refreshed here because nested sizing does not depend on the
            // model.
            UpdateTransform();
        }

        /// <summary>
        /// This method updates the <see cref="AbstractContainer3DControl{TInterface}.Model"/>.<see cref="ModelVisual3D.Transform"/>
        /// to fits the current <see cref="Position"/> value.
        /// </summary>
        protected void UpdateTransform()
        {
            // With no model yet, the call does nothing; InitializeModelVisual3D reapplies the
            // transform later.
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

                    // Same composition order as the group container, but without negating the X
                    // angle.
                    refRotationx.Rotate(new Quaternion(new Vector3D(1, 0, 0), Position.RotationX));
                    refRotationy.Rotate(new Quaternion(new Vector3D(0, 1, 0), Position.RotationY));
                    refRotationz.Rotate(new Quaternion(new Vector3D(0, 0, 1), Position.RotationZ));
                    Matrix3D refMatrix = new Matrix3D();
                    refMatrix *= refCustomScale;
                    refMatrix *= refRotationx;
                    refMatrix *= refRotationy;
                    refMatrix *= refRotationz;
                    refMatrix *= refTranslation;

                    Model.Transform = new MatrixTransform3D(refMatrix);
                }
                else
                {
                    // A null Position collapses the model to zero scale, which hides it without
                    // removing it.
                    Model.Transform = new ScaleTransform3D(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Updates the custom scale to spawn the <see cref="AbstractContainer3DControl{TInterface}.NestedViewControl"/>
        /// size defined by <see cref="Position"/>.<see cref="IFWContainerControl3DPosition.SizeX"/>, <see cref="Position"/>.<see cref="IFWContainerControl3DPosition.SizeY"/>, <see cref="Position"/>.<see cref="IFWContainerControl3DPosition.SizeZ"/>
        /// </summary>
        protected void UpdateNestedViewCustomScale()
        {
            // Passes the stored sizes to the nested control unchanged, with no aspect-ratio
            // fitting.
            if (NestedViewControl != null && Position != null)
            {
                (NestedViewControl as IFWControl3D).SetSizes(Position.SizeX, Position.SizeY, Position.SizeZ);
            }
        }

        #endregion
    }
}
