namespace SellaNex.Assets.Space3D
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.Controller3D;
    using SellaNex.Assets.CollectionViews.Space3D;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.SystemCore;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// Image control for 3d viewports.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWImageInSpace3DViewVM), Renderer = "WPF 3D")]
    public class IFWImageInSpace3DViewControl : IFWAssetViewControl3D<IFWImageInSpace3DViewVM, IIFWImageContract>
    {
        #region attributes

        /// <summary>
        /// The image being shown as a texture.
        /// </summary>
        protected IFWSpace3DTexture m_refImage;

        /// <summary>
        /// The scale applied to the texture.
        /// </summary>
        public ScaleTransform TextureScale
        {
            get;
            set;
        }

        /// <summary>
        /// Occurs when the Image changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSpace3DTexture> ImageChanged;

        /// <summary>
        /// Gets or sets the <see cref="IFWImageInSpace3DViewControl.Image"/> .
        /// </summary>
        /// <remarks>
        /// Is not supposed to be used by MVVM bindings but
        /// is useful when manipulating directly the view.
        /// This property represents the current image source being edited.
        /// </remarks>
        public IFWSpace3DTexture Image
        {
            get { return m_refImage; }
            set
            {
                IFWSpace3DTexture refOldValue = m_refImage;
                // Setting the same texture again does nothing, so its reference count is not
                // bumped twice and no event is raised.
                if (m_refImage != value)
                {
                    m_refImage = value;

                    // The old and new textures are handled and the material rebuilt before
                    // listeners hear of the change.
                    HandleImageChanged(refOldValue, m_refImage);
                    RaiseImageChanged(refOldValue, m_refImage);
                }
            }
        }

        /// <summary>
        /// Raises the image changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected void RaiseImageChanged(IFWSpace3DTexture refOldValue, IFWSpace3DTexture refNewValue)
        {
            if (ImageChanged != null)
            {
                ImageChanged(this, new IFWPropertyChangedEventArgs<IFWSpace3DTexture>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The model rendering the 3D geometry.
        /// </summary>
        public GeometryModel3D GeometryModel3D
        {
            get;
            set;
        }

        /// <summary>
        /// The *TextureMesh*.
        /// </summary>
        protected MeshGeometry3D m_refMeshGeometry;

        #endregion

        #region constructor and destructor

        /// <summary>
        /// Builds a new <see cref="IFWImageInSpace3DViewControl"/>.
        /// </summary>
        public IFWImageInSpace3DViewControl()
        {
            m_refMeshGeometry = new MeshGeometry3D();
        }

        #endregion

        #region event observer

        /// <summary>
        /// Called when the typed interface texture scale changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs{T}" /> instance containing the event data.</param>
        protected void OnTypedInterfaceTextureScaleChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateTextureScale();
        }

        /// <summary>
        /// Called when the domain component source changed.
        /// </summary>
        /// <param name="refSource">The source.</param>
        /// <param name="refArgs">The <see cref="IFWTreeEventArgs" /> instance containing the event data.</param>
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // The new source may change the image dimensions, so the mesh is resized before the
            // texture is swapped.
            UpdateMeshGeometry();
            UpdateImage();
        }

        /// <summary>
        /// Called when the typed interface keep ratio changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs{T}" /> instance containing the event data.</param>
        protected void OnTypedInterfaceKeepRatioChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateMeshGeometry();
            UpdateImage();
        }

        #endregion

        #region virtual methods

        /// <summary>
        /// Handles the typed interface changed event.
        /// </summary>
        /// <param name="refOldValue">The old typed interface value.</param>
        /// <param name="refNewValue">The new typed inttefrace value.</param>
        protected override void HandleTypedInterfaceChanged(IFWImageInSpace3DViewVM refOldValue, IFWImageInSpace3DViewVM refNewValue)
        {
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.TextureScaleXChanged -= OnTypedInterfaceTextureScaleChanged;
                refOldValue.TextureScaleYChanged -= OnTypedInterfaceTextureScaleChanged;
                refOldValue.KeepRatioChanged -= OnTypedInterfaceKeepRatioChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.TextureScaleXChanged += OnTypedInterfaceTextureScaleChanged;
                refNewValue.TextureScaleYChanged += OnTypedInterfaceTextureScaleChanged;
                refNewValue.KeepRatioChanged += OnTypedInterfaceKeepRatioChanged;
            }

            // The mesh depends on KeepRatio and the texture scale on the scale factors, and both
            // come from the new view model.
            UpdateMeshGeometry();
            UpdateTextureScale();
        }

        /// <summary>
        /// Handles the domain component changed event.
        /// </summary>
        /// <param name="refOldValue">The old domain component value.</param>
        /// <param name="refNewValue">The new domain component value.</param>
        protected override void HandleDomainComponentChanged(IIFWImageContract refOldValue, IIFWImageContract refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;
            }

            // A new component brings new image dimensions and a new source, so both the mesh and
            // the texture are refreshed.
            UpdateMeshGeometry();
            UpdateImage();
        }

        /// <summary>
        /// Handles the controller specific size x changed event.
        /// </summary>
        /// <param name="refOldValue">The old controller specific size x.</param>
        /// <param name="refNewValue">The new controller specific size x.</param>
        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeXChanged(refOldValue, refNewValue);
            UpdateMeshGeometry();
        }

        /// <summary>
        /// Handles the controller specific size y changed event.
        /// </summary>
        /// <param name="refOldValue">The old controller specific size y.</param>
        /// <param name="refNewValue">The new controller specific size y.</param>
        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeYChanged(refOldValue, refNewValue);
            UpdateMeshGeometry();
        }

        /// <summary>
        /// Handles the controller specific size z changed event.
        /// </summary>
        /// <param name="refOldValue">The old controller specific size z.</param>
        /// <param name="refNewValue">The new controller specific size z.</param>
        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeZChanged(refOldValue, refNewValue);
            UpdateMeshGeometry();
        }

        /// <summary>
        /// Handles the image changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleImageChanged(IFWSpace3DTexture refOldValue, IFWSpace3DTexture refNewValue)
        {
            if (refOldValue != null)
            {
                // Textures count their users, so each texture released here must have been added
                // exactly once in the branch below.
                refOldValue.RemoveReference(null);
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
            }

            // Runs even when the new texture is null, so the material is cleared.
            UpdateMaterial();
        }

        /// <summary>
        /// Updates the image.
        /// </summary>
        protected void UpdateImage()
        {
            if (DomainComponent != null && DomainComponent.Source != null)
            {
                // Textures come from a shared pool keyed by source, so several controls showing
                // one source share a texture.
                Image = IFWSpace3DTexturesPool.GetImage(DomainComponent.Source);
            }
            else
            {
                Image = null;
            }
        }

        /// <summary>
        /// Updates the mesh geometry.
        /// </summary>
        protected void UpdateMeshGeometry()
        {
            if (TypedInterface != null && m_refMeshGeometry != null)
            {
                double dRatio = 1;
                // With KeepRatio off, or no image dimensions known, the ratio stays 1 and the
                // panel fills SizeX by SizeY.
                if (DomainComponent != null && TypedInterface.KeepRatio)
                {
                    double dRatioX = DomainComponent.ImageWidth;
                    double dRatioY = DomainComponent.ImageHeight;
                    // A zero width or height keeps the ratio at 1, which avoids dividing by zero
                    // or getting a ratio of zero.
                    if (dRatioX != 0 && dRatioY != 0)
                    {
                        dRatio = dRatioX / dRatioY;
                    }
                }

                // idx0 *------------* idx3
                //      | p3      p2 |
                //      | 4+       + 7 |
                //      | |    +    | |
                //      | + 5      6 + |
                //      | p0      p1 |
                // idx1 *------------* idx2

                double dX = SizeX / 2;
                // SizeZ is not used, so the panel stays flat at z = 0.
                double dY = SizeY / 2;

                if (TypedInterface.KeepRatio)
                {
                    // The panel shrinks along one axis and never grows. With SizeX = SizeY = 2 and
                    // a 200x100 image, dRatio = 2, dX = 1 and dY = 0.5. A 100x200 image gives dX =
                    // 0.5 and dY = 1.
                    if (dRatio * dY > dX)
                    {
                        dY = dX / dRatio;
                    }
                    else if (dRatio * dY < dX)
                    {
                        // This also handles sizes that are not square. With SizeX = 4, SizeY = 2
                        // and a 100x200 image, dX = 1 × 0.5 = 0.5.
                        dX = dY * dRatio;
                    }
                }

                // Positions.
                m_refMeshGeometry.Positions = new Point3DCollection(new[]
                {
                    new Point3D(-dX, -dY, 0),
                    new Point3D(+dX, -dY, 0),
                    new Point3D(+dX, +dY, 0),
                    new Point3D(-dX, +dY, 0),
                    new Point3D(+dX, -dY, 0),
                    new Point3D(-dX, -dY, 0),
                    new Point3D(-dX, +dY, 0),
                    new Point3D(+dX, +dY, 0),
                });

                // Normals.
                m_refMeshGeometry.Normals = new Vector3DCollection(new[]
                {
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, -1),
                    new Vector3D(0, 0, -1),
                    new Vector3D(0, 0, -1),
                    new Vector3D(0, 0, -1),
                });

                // TextureCoordinates.
                m_refMeshGeometry.TextureCoordinates = new PointCollection(new[]
                {
                    new Point(0, 1),
                    new Point(1, 1),
                    new Point(1, 0),
                    new Point(0, 0),
                    new Point(0, 1),
                    new Point(1, 1),
                    new Point(1, 0),
                    new Point(0, 0),
                });

                // TriangleIndices.
                m_refMeshGeometry.TriangleIndices = new Int32Collection(new int[]
                {
                    0, 1, 2, 0, 2, 3, // Front
                    4, 5, 6, 4, 6, 7, // Back
                });
            }
        }

        /// <summary>
        /// Updates the texture scale.
        /// </summary>
        protected void UpdateTextureScale()
        {
            // TextureScale is only created when the model is built, so scale changes before that
            // are applied there.
            if (TypedInterface != null && TextureScale != null)
            {
                // The view model holds repeat counts, and the brush transform takes their inverse.
                // A count of 2 gives a scale of 0.5. A zero on either axis resets both to 1, which
                // avoids dividing by zero.
                if (TypedInterface.TextureScaleX != 0 && TypedInterface.TextureScaleY != 0)
                {
                    TextureScale.ScaleX = 1 / TypedInterface.TextureScaleX;
                    TextureScale.ScaleY = 1 / TypedInterface.TextureScaleY;
                }
                else
                {
                    TextureScale.ScaleX = 1;
                    TextureScale.ScaleY = 1;
                }
            }
        }

        /// <summary>
        /// Updates the material.
        /// </summary>
        protected void UpdateMaterial()
        {
            if (DomainComponent != null && GeometryModel3D != null)
            {
                // Without a source or a loaded texture the material is removed, and the panel is
                // not drawn.
                if (DomainComponent.Source != null && Image != null)
                {
                    // The scale transform is shared by reference, so later changes in
                    // UpdateTextureScale reach this brush without rebuilding it. Tile mode repeats
                    // the image when the scale is below 1.
                    ImageBrush refImageBrush = new ImageBrush(Image.ImageData)
                    {
                        ViewportUnits = BrushMappingMode.Absolute,
                        Transform = TextureScale,
                        TileMode = TileMode.Tile,
                        Stretch = Stretch.Fill
                    };

                    DiffuseMaterial refDiffuseMaterial = new DiffuseMaterial(refImageBrush);

                    GeometryModel3D.Material = refDiffuseMaterial;
                }
                else
                {
                    GeometryModel3D.Material = null;
                }
            }
        }


        /// <summary>
        /// Builds the 3D model showing the image and adds it to the model.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            if (Interface != null && Model != null)
            {
                GeometryModel3D = new GeometryModel3D();
                GeometryModel3D.Geometry = m_refMeshGeometry;

                // Built straight from the view model values, then replaced with their inverses by
                // UpdateTextureScale below. This relies on TypedInterface being set whenever
                // Interface is.
                TextureScale = new ScaleTransform(TypedInterface.TextureScaleX, TypedInterface.TextureScaleY);

                // The mesh is filled in first, then the scale, then the material, which reads
                // TextureScale when it builds its brush.
                UpdateMeshGeometry();
                UpdateTextureScale();
                UpdateMaterial();

                ModelVisual3D refModelVisual3D = new ModelVisual3D();
                refModelVisual3D.Content = GeometryModel3D;

                Model.Children.Add(refModelVisual3D);
            }
        }

        /// <summary>
        /// Cleans the model visual3d.
        /// </summary>
        protected override void CleanModelVisual3D()
        {
            if (Model != null)
            {
                // This removes every child of Model, including children that other code added.
                Model.Children.Clear();
            }
        }

        /// <summary>
        /// Desalocates the current view control.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
