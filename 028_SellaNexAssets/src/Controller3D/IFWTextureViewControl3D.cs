/*
 * Shows an image asset as a flat rectangle in a WPF 3D scene, textured on both faces. When the
 * domain component, its source, the typed view model or any size changes, the handlers rebuild one
 * shared MeshGeometry3D. The rebuilt plane keeps the image's aspect ratio inside SizeX by SizeY.
 * The texture is pulled from IFWSpace3DTexturesPool through the Image property, which moves a
 * reference count from the old texture to the new one, refreshes the material and raises
 * ImageChanged. InitializeModelVisual3D creates the GeometryModel3D that materials need and hooks
 * pointer events, and CleanModelVisual3D undoes those hookups and removes the children.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using System.Windows.Controls;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Controller3D
{
    #region IFWImageViewControl3D

    /// <summary>
    /// Contrôle d'une image en 3D, affichée sur un plan texturé des deux côtés
    /// </summary>
    public partial class IFWTextureViewControl3D<T> :
        IFWAssetViewControl3D<T, IIFWImageContract>
        where T : IFWAssetViewVM<IIFWImageContract>
    {
        #region Constructor

        /// <summary>
        /// Classe dont le but est de rendre dynamique les attributs de la forme implémentant le IFWImageControl3D
        /// </summary>
        public IFWTextureViewControl3D()
            : base()
        {
            // The mesh is created once here and kept for the life of the control. Later rebuilds
            // replace its collections, not the mesh itself, so the GeometryModel3D that points to
            // it after InitializeModelVisual3D sees every update.
            m_refMeshGeometry = new MeshGeometry3D();
        } 

        #endregion Constructor

        #region Properties
        /// <summary>
        /// Image handled by IFWTextureView3D
        /// </summary>
        public IFWSpace3DTexture Image
        {
            get
            {
                return m_refImage;
            }
            set
            {
                // The old value is captured before assignment so both the handler and the event
                // receive the pair. Assigning the same reference again does nothing, so the same
                // texture never gains a second reference from this control.
                var _refOldValue = m_refImage;
                if (m_refImage != value)
                {
                    m_refImage = value;
                    // Reference counts and material are updated before listeners are told, so an
                    // ImageChanged handler already finds the new material in place.
                    HandleImageChanged(_refOldValue, m_refImage);
                    RaiseImageChanged(_refOldValue, m_refImage);
                }
            }
        }
        /// <summary>
        /// The attribute keeps this field out of serialization; it is only filled through the Image
        /// setter.
        /// </summary>
        [NonSerialized]
        protected IFWSpace3DTexture m_refImage;
        /// <summary>
        /// Evènement levé lors de la modification de <see cref="Image"/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSpace3DTexture> ImageChanged;

        /// <summary>
        /// Levée de l'évènement <see cref="ImageChanged"/>
        /// </summary>
        /// <param name="refOldValue">Ancienne image</param>
        /// <param name="refNewValue">Nouvelle image</param>
        protected void RaiseImageChanged(IFWSpace3DTexture refOldValue, IFWSpace3DTexture refNewValue)
        {
            // With no subscribers the event field is null, and this check avoids invoking it.
            if (ImageChanged != null)
            {
                ImageChanged(this, new IFWPropertyChangedEventArgs<IFWSpace3DTexture>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Geometry supporting the image
        /// </summary>
        public GeometryModel3D GeometryModel3D { get; set; }
        #endregion Properties

        #region Fields
        /// <summary>
        /// This mesh is shared with GeometryModel3D; UpdateMeshGeometry fills its positions,
        /// normals, texture coordinates and indices.
        /// </summary>
        protected MeshGeometry3D m_refMeshGeometry;
        #endregion Fields

        #region Methods
        /// <summary>
        /// Méthode exécutée lors de la modification de la source de l'image
        /// </summary>
        /// <param name="refSource">Modèle ayant raisé l'évènement</param>
        /// <param name="refArgs">Informations complémentaires relative à l'évènement</param>
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // The geometry depends on the component's ImageWidth and ImageHeight, and the texture
            // depends on its Source, so both are refreshed.
            UpdateMeshGeometry();
            UpdateImage();
        }
        #region Touch and mouse callbacks

        // Pointer positions are taken in the viewport, as the other 3D asset views do.
        protected void OnTouchDown(object sender, TouchEventArgs refArgs)
        {
            HandlePointerDown(refArgs.GetTouchPoint(ViewportDescription.Viewport).Position);
        }

        protected void OnTouchMove(object sender, TouchEventArgs refArgs)
        {
            HandlePointerMove(refArgs.GetTouchPoint(ViewportDescription.Viewport).Position);
        }

        protected void OnTouchUp(object sender, TouchEventArgs refArgs)
        {
            HandlePointerUp(refArgs.GetTouchPoint(ViewportDescription.Viewport).Position);
        }

        protected void OnMouseDown(object sender, MouseButtonEventArgs refArgs)
        {
            HandlePointerDown(refArgs.GetPosition(ViewportDescription.Viewport));
        }

        protected void OnMouseMove(object sender, MouseEventArgs refArgs)
        {
            HandlePointerMove(refArgs.GetPosition(ViewportDescription.Viewport));
        }

        protected void OnMouseUp(object sender, MouseButtonEventArgs refArgs)
        {
            HandlePointerUp(refArgs.GetPosition(ViewportDescription.Viewport));
        }

        #endregion

        /// <summary>
        /// Starts a contact and records where it began. The returned point is the input, unchanged.
        /// </summary>
        private Point HandlePointerDown(Point ptTouchPos)
        {
            m_bHasContact = true;
            m_ptLastPosition = ptTouchPos;
            return ptTouchPos;
        }
        private Point HandlePointerMove(Point ptTouchPos)
        {
            // Moves are recorded only between a down and an up, so a mouse passing over without a
            // press leaves m_ptLastPosition as it was.
            if (m_bHasContact)
            {
                m_ptLastPosition = ptTouchPos;
            }
            return ptTouchPos;
        }
        private void HandlePointerUp(Point ptTouchPos)
        {
            // Ends the contact without storing the release position.
            if (m_bHasContact)
            {
                m_bHasContact = false;
            }
        }
        protected override void HandleTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);
            // A new view model can carry other sizes, so the plane is rebuilt. The texture is left
            // to the domain component handlers.
            UpdateMeshGeometry();
        }
        protected override void HandleDomainComponentChanged(IIFWImageContract refOldValue, IIFWImageContract refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);
            // Detaching from the old component stops its SourceChanged from rebuilding this view
            // after the switch. Attaching to the new one keeps geometry and texture in step with
            // its later source changes.
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;
            }
            // These calls also run for a null component. The mesh then keeps its last shape
            // because both image dimensions stay 0, while UpdateImage sets Image to null.
            UpdateMeshGeometry();
            UpdateImage();
        }
        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeXChanged(refOldValue, refNewValue);
            // While m_bBatchSizesChange is set, per-axis changes skip the rebuild.
            // HandleSizesChanged rebuilds without checking the flag, so a batch of size changes
            // can end in a single rebuild.
            if (!m_bBatchSizesChange)
            {
                UpdateMeshGeometry();
            }
        }
        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeYChanged(refOldValue, refNewValue);
            if (!m_bBatchSizesChange)
            {
                UpdateMeshGeometry();
            }
        }
        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeZChanged(refOldValue, refNewValue);
            // SizeZ plays no part in the flat mesh, yet a change to it still triggers a rebuild.
            if (!m_bBatchSizesChange)
            {
                UpdateMeshGeometry();
            }
        }
        protected override void HandleSizesChanged()
        {
            base.HandleSizesChanged();
            UpdateMeshGeometry();
        }
        ///  <summary>
        /// Méthode exécutée lors de la modification de l'image
        /// </summary>
        /// <param name="refOldValue">Ancienne image</param>
        /// <param name="refNewValue">Nouvelle image</param>
        protected virtual void HandleImageChanged(IFWSpace3DTexture refOldValue, IFWSpace3DTexture refNewValue)
        {
            // The previous texture loses this control's reference before the new one gains it. A
            // null on either side just skips that step.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
            UpdateMaterial();
        }
        /// <summary>
        /// Méthode exécutée pour récupérer l'image
        /// </summary>
        protected void UpdateImage()
        {
            // Textures are looked up in the pool by the component's Source. A missing component or
            // source sets Image to null, which releases the previous texture through the setter
            // and clears the material.
            if (DomainComponent != null && DomainComponent.Source != null)
            {
                Image = IFWSpace3DTexturesPool.GetImage(DomainComponent.Source);
            }
            else
            {
                Image = null;
            }
        }
        /// <summary>
        /// Méthode exécutée pour récupérer la geometry pour le rendu en 3D
        /// </summary>
        protected void UpdateMeshGeometry()
        {
            // Without a view model the mesh is not touched.
            if (TypedInterface != null && m_refMeshGeometry != null)
            {
                double dblImageWidth = 0;
                double dblImageHeight = 0;

                if (DomainComponent != null)
                {
                    dblImageWidth = DomainComponent.ImageWidth;
                    dblImageHeight = DomainComponent.ImageHeight;
                }
                // Any zero dimension leaves the mesh as it was, and this check also keeps the
                // divisions below away from zero.
                if (dblImageWidth != 0 && dblImageHeight != 0 && SizeX != 0 && SizeY != 0)
                {
                    double dblHalfSizeX = SizeX / 2.0;
                    double dblHalfSizeY = SizeY / 2.0;
                    // These are texture units per half-size on each axis. For example, an 800x200
                    // image in a 4 by 2 box gives 800/2 = 400 and 200/1 = 200.
                    double dblTextureWidthRatio = dblImageWidth / dblHalfSizeX;
                    double dblTextureHeight = dblImageHeight / dblHalfSizeY;

                    // The branches fit the image inside the SizeX by SizeY box with its aspect
                    // ratio kept, shrinking only one half-size. With 800x200 in 4 by 2, 200/400 =
                    // 0.5 < 1, so halfY becomes 0.5 and the plane is 4 by 1. With 200x200 in 4 by
                    // 2, the ratio is 100 and 200/100 = 2 is not below 1, so halfX = 200/200 = 1
                    // and the plane is 2 by 2.
                    if (dblHalfSizeX >= dblHalfSizeY)
                    {
                        if (dblImageHeight / dblTextureWidthRatio < dblHalfSizeY)
                        {
                            dblHalfSizeY = dblImageHeight / dblTextureWidthRatio;
                        }
                        else
                        {
                            dblHalfSizeX = dblImageWidth / dblTextureHeight;
                        }
                    }
                    else if (dblImageWidth / dblTextureHeight < dblHalfSizeX)
                    {
                        // For a box taller than wide, the width shrinks if the width scaled to the
                        // full height still fits; otherwise the height shrinks to match the full
                        // width.
                        dblHalfSizeX = dblImageWidth / dblTextureHeight;
                    }
                    else
                    {
                        dblHalfSizeY = dblImageHeight / dblTextureWidthRatio;
                    }

                    // Vertices 0 to 3 form the front quad and 4 to 7 the back quad, on the same
                    // corners in another order. z stays 0, so the plane lies in the XY plane,
                    // centred on the origin.
                    m_refMeshGeometry.Positions = new Point3DCollection(new Point3D[] {   new Point3D(-dblHalfSizeX, -dblHalfSizeY, 00),
                                                                                            new Point3D( dblHalfSizeX, -dblHalfSizeY, 00),
                                                                                            new Point3D( dblHalfSizeX,  dblHalfSizeY, 00),
                                                                                            new Point3D(-dblHalfSizeX,  dblHalfSizeY, 00),
                                                                                            new Point3D( dblHalfSizeX, -dblHalfSizeY, 00),
                                                                                            new Point3D(-dblHalfSizeX, -dblHalfSizeY, 00),
                                                                                            new Point3D(-dblHalfSizeX,  dblHalfSizeY, 00),
                                                                                            new Point3D( dblHalfSizeX,  dblHalfSizeY, 00)
                                                                                        });

                    // Front normals point to +Z and back normals to -Z, so each face is lit from
                    // its own side.
                    m_refMeshGeometry.Normals = new Vector3DCollection(new Vector3D[] {   new Vector3D(0, 0, 1),
                                                                                            new Vector3D(0, 0, 1),
                                                                                            new Vector3D(0, 0, 1),
                                                                                            new Vector3D(0, 0, 1),
                                                                                            new Vector3D(0, 0, -1),
                                                                                            new Vector3D(0, 0, -1),
                                                                                            new Vector3D(0, 0, -1),
                                                                                            new Vector3D(0, 0, -1)
                                                                                        });
                    // In image space v grows downward, so the bottom corners take v = 1. The back
                    // face gives u = 0 to its +x corners, so seen from behind the image still
                    // reads left to right rather than mirrored.
                    m_refMeshGeometry.TextureCoordinates = new PointCollection(new Point[] { new Point(0, 1),
                                                                                            new Point(1, 1),
                                                                                            new Point(1, 0),
                                                                                            new Point(0, 0),
                                                                                            new Point(0, 1),
                                                                                            new Point(1, 1),
                                                                                            new Point(1, 0),
                                                                                            new Point(0, 0)
                                                                                        });

                    // Front triangles wind counter-clockwise seen from +Z, and back triangles
                    // counter-clockwise seen from -Z. Each quad therefore faces its own side, and
                    // the image shows on both faces without relying on BackMaterial.
                    m_refMeshGeometry.TriangleIndices = new Int32Collection(new int[] { 0, 1, 2, 
                                                                                        0, 2, 3,
                                                                                        4, 5, 6,
                                                                                        4, 6, 7
                                                                                      });
                }
            }
        }
        /// <summary>
        /// Méthode exécutée pour mettre à jour le matériau de l'image
        /// </summary>
        protected void UpdateMaterial()
        {
            // This does nothing until InitializeModelVisual3D creates GeometryModel3D, which calls
            // it again at that point.
            if (GeometryModel3D != null)
            {
                if (DomainComponent != null && DomainComponent.Source != null && Image != null && Image.ImageData != null)
                {
                    // A new brush and a new material are built on every call from the current
                    // Image.ImageData.
                    ImageBrush _refImageBrush = new ImageBrush(Image.ImageData);
                    _refImageBrush.ViewportUnits = BrushMappingMode.Absolute;
                    _refImageBrush.TileMode = TileMode.Tile;
                    _refImageBrush.Stretch = Stretch.Fill;
                    DiffuseMaterial _refDiffuseMaterial = new DiffuseMaterial(_refImageBrush);
                    GeometryModel3D.Material = _refDiffuseMaterial;
                }
                else
                {
                    // Without a component source or image data, the geometry is left without a
                    // material.
                    GeometryModel3D.Material = null;
                }
            }
        }
        /// <summary>
        /// Méthode exécutée pour initialiser la forme.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            // Nothing is built or hooked unless both Interface and Model exist.
            if (Interface != null && Model != null)
            {
                Model.TouchDown += OnTouchDown;
                Model.TouchMove += OnTouchMove;
                Model.TouchUp += OnTouchUp;
                Model.MouseDown += OnMouseDown;
                Model.MouseMove += OnMouseMove;
                Model.MouseUp += OnMouseUp;
                // The model is tied to the shared mesh before the mesh is filled. The material is
                // applied here because any earlier UpdateMaterial call had no GeometryModel3D to
                // set it on.
                GeometryModel3D = new GeometryModel3D();
                GeometryModel3D.Geometry = m_refMeshGeometry;
                UpdateMeshGeometry();
                UpdateMaterial();
                ModelVisual3D _refVisualModel = new ModelVisual3D();
                _refVisualModel.Content = GeometryModel3D;
                // The image plane becomes a child of Model, and CleanModelVisual3D removes it by
                // clearing those children.
                Model.Children.Add(_refVisualModel);
            }
        }
        /// <summary>
        /// Méthode exécutée pour nettoyer la forme.
        /// </summary>
        protected override void CleanModelVisual3D()
        {
            if (Model != null)
            {
                // These detach the same six handlers that InitializeModelVisual3D attached, so
                // repeated init and clean cycles do not stack handlers.
                Model.TouchDown -= OnTouchDown;
                Model.TouchMove -= OnTouchMove;
                Model.TouchUp -= OnTouchUp;
                Model.MouseDown -= OnMouseDown;
                Model.MouseMove -= OnMouseMove;
                Model.MouseUp -= OnMouseUp;
                Model.Children.Clear();
            }
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion Methods
    }
    #endregion IFWImageViewControl3D

    
}
