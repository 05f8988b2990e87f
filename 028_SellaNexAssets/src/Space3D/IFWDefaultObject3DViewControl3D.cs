/*
 * Displays a 3D asset inside a WPF 3D scene. It loads the mesh file named by the domain
 * component's Source, either as XAML or through an Assimp importer, and places it under a private
 * ModelVisual3D root. It then strips lights, darkens ambient colors, centers and scales the mesh
 * to the asset's size, and freezes it. Rotation comes from the view model: rotation events rebuild
 * a transform on Model, and mouse or touch drags change the current X and Y rotations and report
 * the final values on release. The mesh root only exists between InitializeModelVisual3D and
 * CleanModelVisual3D, so mesh and transform work is skipped outside that window.
 */
using SellaNex.Assets.Controller3D;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Space3D
{
    #region Type Attribute

    // Binds this control to the IFWDefaultObject3DViewVM view model interface under the renderer
    // label "WPF 3D".
    [SellaNex.Assets.Attributes.IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultObject3DViewVM), Renderer = "WPF 3D")]
    #endregion
    public class IFWDefaultObject3DViewControl3D : Controller3D.IFWAssetViewControl3D<IFWDefaultObject3DViewVM, IIFWObject3DContract>
    {
        #region Variables Declaration

        /// <summary>
        /// Container for the loaded mesh, created in InitializeModelVisual3D and added as a child
        /// of Model. It stays null before that call and after CleanModelVisual3D, which makes
        /// CleanUpMesh, UpdateMesh and AdaptMeshSize skip their work.
        /// </summary>
        protected ModelVisual3D m_refMeshRoot = null;
        /// <summary>
        /// Holds the uniform scale factor last computed by AdaptMeshSize (asset size divided by
        /// mesh extent); 0.5 until the first fit.
        /// </summary>
        protected double m_dMeshMaxSize = 0.5;
        /// <summary>
        /// Chooses which rotation set UpdateTransform applies. Only the current-rotation handler
        /// sets it, and nothing in this class sets it back to false, so after the first
        /// current-rotation event the Current* angles win.
        /// </summary>
        protected bool m_bHasCurrentRotationChanged = false;
        #endregion

        #region Constructors

        /// <summary>
        /// Does no setup; everything is wired when the typed interface, domain component, viewport
        /// description or model visual are supplied through the overrides below.
        /// </summary>
        public IFWDefaultObject3DViewControl3D()
        {

        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Gets called whenever some rotation change occured, normal or current
        /// </summary>
        protected void OnTypedInterfaceRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Shared by the X, Y and Z rotation events. It still honours
            // m_bHasCurrentRotationChanged, so once a current rotation has changed, a base
            // rotation change rebuilds the transform from the Current* values.
            UpdateTransform();
        }

        protected void OnTypedInterfaceCurrentRotationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // The flag is set before rebuilding, so this call and every later one use the current
            // rotations instead of the base ones.
            m_bHasCurrentRotationChanged = true;
            UpdateTransform();
        }

        /// <summary>
        /// Gets called whenever the domain component changes
        /// </summary>
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // A new source path means a different file, so the whole mesh is reloaded rather than
            // only refitted.
            UpdateMesh();
        }

        #region Touch Callbacks

        /// <summary>
        /// Starts a drag only when interaction or tap behavior is enabled and the control is
        /// SubContent or Parent in its container. Only the first finger is tracked.
        /// </summary>
        protected void OnTouchDown(object sender, TouchEventArgs refArgs)
        {
            if (TypedInterface.AllowInteraction || TypedInterface.IsTapBehaviorActive)
            {
                if (TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.SubContent || TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.Parent)
                {
                    if (m_refTouchDevice == null)
                    {
                        // Remembering the device lets move and up events from any other finger be
                        // ignored until this one lifts.
                        m_refTouchDevice = refArgs.TouchDevice;
                        (sender as ContainerUIElement3D).CaptureTouch(m_refTouchDevice);

                        // Positions are taken relative to the viewport so successive move events
                        // give deltas in the same coordinate space.
                        Point ptTouchPos = refArgs.GetTouchPoint(ViewportDescription.Viewport).Position;
                        ptTouchPos = HandlePointerDown(ptTouchPos);
                    }

                    // Marked handled even when another finger already owns the drag, so a second
                    // touch on the mesh does not reach elements behind it.
                    refArgs.Handled = true;
                }
            }            
        }

        /// <summary>
        /// Does not check AllowInteraction itself; HandlePointerMove decides whether the move
        /// rotates anything.
        /// </summary>
        protected void OnTouchMove(object sender, TouchEventArgs refArgs)
        {
            if (TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.SubContent || TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.Parent)
            {
                // Compared by reference with the captured device, so only the finger that started
                // the drag moves the mesh.
                if (m_refTouchDevice == refArgs.Device)
                {
                    Point ptTouchPos = refArgs.GetTouchPoint(ViewportDescription.Viewport).Position;
                    ptTouchPos = HandlePointerMove(ptTouchPos);
                }

                refArgs.Handled = true;
            }
        }

        /// <summary>
        /// Ends the drag only for the captured finger; releasing capture happens before the final
        /// position is read and reported.
        /// </summary>
        protected void OnTouchUp(object sender, TouchEventArgs refArgs)
        {
            if (TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.SubContent || TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.Parent)
            {
                if (m_refTouchDevice == refArgs.Device)
                {
                    (sender as ContainerUIElement3D).ReleaseTouchCapture(m_refTouchDevice);

                    Point ptTouchPos = refArgs.GetTouchPoint(ViewportDescription.Viewport).Position;
                    HandlePointerUp(ptTouchPos);

                    // Cleared last so the next touch down can start a new drag.
                    m_refTouchDevice = null;
                }

                refArgs.Handled = true;
            }
        }

        #endregion

        #region Mouse Callbacks

        /// <summary>
        /// Same gating as touch. Capturing the mouse keeps move and up events coming to this
        /// element while the pointer is outside the mesh.
        /// </summary>
        protected void OnMouseDown(object sender, MouseButtonEventArgs refArgs)
        {
            if (TypedInterface.AllowInteraction || TypedInterface.IsTapBehaviorActive)
            {
                if (TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.SubContent || TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.Parent)
                {
                    (sender as IInputElement).CaptureMouse();

                    Point ptTouchPos = refArgs.GetPosition(ViewportDescription.Viewport);
                    ptTouchPos = HandlePointerDown(ptTouchPos);

                    refArgs.Handled = true;
                }
            }
        }

        /// <summary>
        /// Fires with or without a pressed button; rotation only happens while HandlePointerDown
        /// has set m_bHasContact.
        /// </summary>
        protected void OnMouseMove(object sender, MouseEventArgs refArgs)
        {
            if (TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.SubContent || TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.Parent)
            {
                Point ptTouchPos = refArgs.GetPosition(ViewportDescription.Viewport);
                ptTouchPos = HandlePointerMove(ptTouchPos);

                refArgs.Handled = true;
            }
        }

        /// <summary>
        /// Releases capture and ends the drag; an up without a preceding accepted down does nothing
        /// in HandlePointerUp.
        /// </summary>
        protected void OnMouseUp(object sender, MouseButtonEventArgs refArgs)
        {
            if (TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.SubContent || TypedInterface.ContainerContentRelation == Containers.ContainerContentRelations.Parent)
            {
                (sender as IInputElement).ReleaseMouseCapture();

                Point ptTouchPos = refArgs.GetPosition(ViewportDescription.Viewport);
                HandlePointerUp(ptTouchPos);

                refArgs.Handled = true;
            }
        }

        #endregion

        #endregion

        #region Methods

        #region Handling Callbacks

        /// <summary>
        /// Gets called by plug when the player touches down upon the mesh
        /// </summary>
        private Point HandlePointerDown(Point ptTouchPos)
        {
            // Contact is recorded even when only tap behavior is active. Moves then only track the
            // position and do not rotate.
            m_bHasContact = true;
            m_ptLastPosition = ptTouchPos;

            return ptTouchPos;
        }

        /// <summary>
        /// Gets called by plug when the player moves the touch upon the mesh
        /// </summary>
        private Point HandlePointerMove(Point ptTouchPos)
        {
            // Ignores moves that arrive without an accepted pointer down.
            if (m_bHasContact)
            {
                if (TypedInterface.AllowInteraction)
                {
                    // Vertical motion turns about X and horizontal motion turns about Y, one
                    // viewport unit per degree. Example: last position (100,50), new position
                    // (110,45), so CurrentXRotation changes by -5 and CurrentYRotation by +10.
                    TypedInterface.CurrentXRotation += ptTouchPos.Y - m_ptLastPosition.Y;
                    TypedInterface.CurrentYRotation += ptTouchPos.X - m_ptLastPosition.X;

                    // Applies the new angles immediately rather than waiting for the pointer to
                    // lift.
                    UpdateTransform();
                }
                // Updated even when interaction is off, so turning interaction on mid-drag does
                // not produce one large jump.
                m_ptLastPosition = ptTouchPos;
            }

            return ptTouchPos;
        }

        /// <summary>
        /// Gets called after the player has lifted off the touch from the mesh
        /// </summary>
        private void HandlePointerUp(Point ptTouchPos)
        {
            // The contact flag makes this run once per drag; a second up event finds it already
            // false.
            if (m_bHasContact)
            {
                m_bHasContact = false;

                if (TypedInterface.AllowInteraction)
                {
                    // Reports the final current rotations and zoom once per completed drag, and
                    // only when interaction is allowed. Zoom is passed through unchanged because
                    // nothing here alters it.
                    TypedInterface.RaiseViewportChanged(TypedInterface.CurrentXRotation, TypedInterface.CurrentYRotation, TypedInterface.CurrentZRotation, TypedInterface.CurrentZoom);
                }
            }
        }

        #endregion

        #region Updating

        /// <summary>
        /// The base runs first, then handlers move from the old view model to the new one. The old
        /// one therefore no longer drives this control, and the same handler is not added twice.
        /// </summary>
        protected override void HandleTypedInterfaceChanged(IFWDefaultObject3DViewVM refOldValue, IFWDefaultObject3DViewVM refNewValue)
        {
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.XRotationChanged -= OnTypedInterfaceRotationChanged;
                refOldValue.YRotationChanged -= OnTypedInterfaceRotationChanged;
                refOldValue.ZRotationChanged -= OnTypedInterfaceRotationChanged;
                refOldValue.CurrentXRotationChanged -= OnTypedInterfaceCurrentRotationChanged;
                refOldValue.CurrentYRotationChanged -= OnTypedInterfaceCurrentRotationChanged;
                refOldValue.CurrentZRotationChanged -= OnTypedInterfaceCurrentRotationChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.XRotationChanged += OnTypedInterfaceRotationChanged;
                refNewValue.YRotationChanged += OnTypedInterfaceRotationChanged;
                refNewValue.ZRotationChanged += OnTypedInterfaceRotationChanged;
                refNewValue.CurrentXRotationChanged += OnTypedInterfaceCurrentRotationChanged;
                refNewValue.CurrentYRotationChanged += OnTypedInterfaceCurrentRotationChanged;
                refNewValue.CurrentZRotationChanged += OnTypedInterfaceCurrentRotationChanged;
            }
        }

        /// <summary>
        /// Re-subscribes to source changes and reloads unconditionally. A null new component leaves
        /// the mesh root cleared, because UpdateMesh requires a domain component.
        /// </summary>
        protected override void HandleDomainComponentChanged(IIFWObject3DContract refOldValue, IIFWObject3DContract refNewValue)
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

            UpdateMesh();
        }

        /// <summary>
        /// A size change only refits the already loaded mesh; the file is not read again.
        /// </summary>
        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeXChanged(refOldValue, refNewValue);

            AdaptMeshSize();
        }

        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeYChanged(refOldValue, refNewValue);

            AdaptMeshSize();
        }

        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeZChanged(refOldValue, refNewValue);

            AdaptMeshSize();
        }

        /// <summary>
        /// The old viewport's mesh is cleared and a new one is built only when a new description
        /// exists. UpdateMesh itself refuses to load without a viewport description.
        /// </summary>
        protected override void HandleViewportDescriptionChanged(ViewportDescription refOldValue, ViewportDescription refNewValue)
        {
            base.HandleViewportDescriptionChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                CleanUpMesh();
            }
            if (refNewValue != null)
            {
                UpdateMesh();
            }
        }

        /// <summary>
        /// Empties the root but keeps the root itself, so it stays attached to Model and can be
        /// refilled. Its transform is left as is until AdaptMeshSize replaces it.
        /// </summary>
        protected void CleanUpMesh()
        {
            if (m_refMeshRoot != null)
            {
                // clean the involved visual tree
                m_refMeshRoot.Content = null;
                m_refMeshRoot.Children.Clear();
            }
        }

        /// <summary>
        /// Clears first and then loads. It returns early, leaving the root empty, when any
        /// prerequisite is missing, the path cannot be resolved, the file does not exist, import
        /// fails or the XAML reader returns null.
        /// </summary>
        protected void UpdateMesh()
        {
            // we clean everythign beforehand
            CleanUpMesh();

            // and then build a new visual tree
            if (m_refMeshRoot != null && TypedInterface != null && DomainComponent != null && DomainComponent.Source != null && ViewportDescription != null)
            {
                // get the entire mesh between .., ., and /
                string strLongURI = DomainComponent.Source.LocalPath;

                // adjust the URI so that we can load it directly
                try
                {
                    // If the path cannot be resolved, the load stops and leaves the mesh empty.
                    strLongURI = Path.GetFullPath(strLongURI);
                }
                catch (Exception)
                {
                    // Any failure to resolve the path leaves the already cleared mesh empty.
                    return;
                }

                // if we have a valid file path
                if (File.Exists(strLongURI))
                {
                    object refUIElement = null;

                    // The extension check is case-insensitive, so ".XAML" also goes to the XAML
                    // reader. Every other extension is handed to Assimp.
                    string strExtension = System.IO.Path.GetExtension(strLongURI);
                    if (strExtension.ToLower() == ".xaml")
                    {
                        refUIElement = SellaNex.Helpers.IFWXamlHelper.Read(strLongURI);
                    }
                    else
                    {
                        // The importer is configured before import. The smoothing angle of 80
                        // degrees limits which faces GenerateSmoothNormals blends together.
                        Assimp.AssimpImporter refAssimpContext = new Assimp.AssimpImporter();
                        refAssimpContext.SetConfig(new Assimp.Configs.TerragenComputeTexCoordsConfig(true));
                        refAssimpContext.SetConfig(new Assimp.Configs.NormalSmoothingAngleConfig(80));
                        refAssimpContext.SetConfig(new Assimp.Configs.MeasureTimeConfig(true));

                        Assimp.Scene refScene;
                        try
                        {
                            // The post-processing merges duplicate vertices, turns polygons into
                            // triangles, generates smooth normals, splits oversized meshes and
                            // groups meshes by primitive type before conversion.
                            refScene = refAssimpContext.ImportFile(strLongURI, Assimp.PostProcessSteps.JoinIdenticalVertices
                                                                                 | Assimp.PostProcessSteps.Triangulate
                                                                                 | Assimp.PostProcessSteps.GenerateSmoothNormals
                                                                                 | Assimp.PostProcessSteps.SplitLargeMeshes
                                                                                 | Assimp.PostProcessSteps.SortByPrimitiveType);
                        }
                        catch (Exception)
                        {
                            // Import errors are swallowed, leaving the mesh empty.
                            return;
                        }

                        Model3DGroup refModel3DGroup = new Model3DGroup();
                        
                        // Converts the Assimp scene into WPF content. A null result still yields
                        // an empty group, which goes through the rest of the pipeline.
                        var elem = SellaNex.Controls.Common.IFWAssimpHelper.FromAssimpScene(refScene, strLongURI, false);

                        if (elem != null)
                        {
                            refModel3DGroup.Children.Add(elem);
                        }

                        refUIElement = refModel3DGroup;
                    }

                    // Reached only from the XAML branch, since the Assimp branch always assigns a
                    // group.
                    if (refUIElement == null)
                    {
                        return;
                    }

                    // The loaded object decides where it goes: a Visual3D becomes a child, a
                    // Model3D (including every Assimp result) becomes the root's content, and a
                    // Viewport3D has its children moved over. Any other type is not attached, but
                    // the later passes still run.
                    if (refUIElement is Visual3D)
                    {
                        Visual3D refVisual3D = refUIElement as Visual3D;
                        // add our path geometries to our visual container
                        m_refMeshRoot.Children.Add(refVisual3D);
                    }

                    else if (refUIElement is Model3D)
                    {
                        // Setting Content replaces whatever model the root held; CleanUpMesh has
                        // already cleared it.
                        Model3D refModel3D = refUIElement as Model3D;
                        // add our path geometries to our visual container
                        m_refMeshRoot.Content = refModel3D;
                    }
                    else if (refUIElement is Viewport3D)
                    {
                        Viewport3D refViewport3D = refUIElement as Viewport3D;
                        // A Visual3D can only have one parent, so each child is removed from the
                        // loaded viewport before being added to the mesh root. The loop ends when
                        // the viewport is empty.
                        while (refViewport3D.Children.Count > 0)
                        {
                            Visual3D refVisual3D = refViewport3D.Children[0];
                            if (refVisual3D is ModelVisual3D)
                            {
                                // Done while the visual still sits in the loaded viewport, so the
                                // geometry properties are reassigned before the later Freeze pass.
                                BreakResourceReferences(refVisual3D as ModelVisual3D);
                            }
                            refViewport3D.Children.RemoveAt(0);
                            m_refMeshRoot.Children.Add(refVisual3D);
                        }
                    }

                    // remove any of the lights from the path itself
                    RemoveLights(m_refMeshRoot);

                    // update the materials from within the xaml
                    UpdateMaterials(m_refMeshRoot);

                    // adapt its size to the assets size
                    AdaptMeshSize();

                    // we sneakily freeze our mesh after everything has been set up
                    Freeze(m_refMeshRoot);
                }
            }
        }

        #endregion

        #region Visual3D

        /// <summary>
        /// Requires both Interface and Model. The root is stored in the field before UpdateMesh,
        /// because UpdateMesh skips loading while the field is null. The root joins Model only
        /// after loading, and the transform is applied last.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            if (Interface != null && Model != null)
            {
                Model.TouchDown += OnTouchDown;
                Model.TouchMove += OnTouchMove;
                Model.TouchUp += OnTouchUp;

                Model.MouseDown += OnMouseDown;
                Model.MouseMove += OnMouseMove;
                Model.MouseUp += OnMouseUp;

                ModelVisual3D refMeshRoot = new ModelVisual3D();
                m_refMeshRoot = refMeshRoot;
                UpdateMesh();

                Model.Children.Add(refMeshRoot);
                UpdateTransform();
            }
        }

        /// <summary>
        /// Clears the mesh first and nulls the root, so late events find nothing to update. Then it
        /// detaches every pointer handler added in InitializeModelVisual3D and removes the root
        /// from Model.
        /// </summary>
        protected override void CleanModelVisual3D()
        {
            // cleaning up the mesh makes things faster
            CleanUpMesh();
            m_refMeshRoot = null;

            if (Model != null)
            {
                Model.TouchDown -= OnTouchDown;
                Model.TouchMove -= OnTouchMove;
                Model.TouchUp -= OnTouchUp;

                Model.MouseDown -= OnMouseDown;
                Model.MouseMove -= OnMouseMove;
                Model.MouseUp -= OnMouseUp;

                Model.Children.Clear();
            }
        }

        /// <summary>
        /// Centers the mesh at the origin and scales it so its largest extent equals the asset's
        /// smallest dimension, which makes it fit in every direction. Example: bounds from (0,-1,0)
        /// with sizes 4, 2, 2 give a translation of (-2,0,-1); with asset sizes 1, 2, 3 the scale
        /// is 1/4 = 0.25. Translation comes first, so scaling and the rotation on Model act about
        /// the mesh center.
        /// </summary>
        protected void AdaptMeshSize()
        {
            if (m_refMeshRoot != null)
            {
                // for exact fitting, we have to determine the exact bounding box
                Rect3D refMeshBounds = VisualTreeHelper.GetDescendantBounds(m_refMeshRoot);

                // then, we map the asset's max size to exactly a mesh's 3 dimensions
                double dAssetSize = Math.Min(SizeX, Math.Min(SizeY, SizeZ));
                double dMeshSize = Math.Max(Math.Max(refMeshBounds.SizeX, refMeshBounds.SizeY), refMeshBounds.SizeZ);

                // before finally applying the target size, we retrieve a normalized box first
                var refTransformGroup = new Transform3DGroup();
                refTransformGroup.Children.Add(new TranslateTransform3D(-refMeshBounds.X - refMeshBounds.SizeX / 2, -refMeshBounds.Y - refMeshBounds.SizeY / 2, -refMeshBounds.Z - refMeshBounds.SizeZ / 2));
                refTransformGroup.Children.Add(new ScaleTransform3D(dAssetSize / dMeshSize, dAssetSize / dMeshSize, dAssetSize / dMeshSize));
                // Records the factor just applied, for example 0.25 in the case above.
                m_dMeshMaxSize = dAssetSize / dMeshSize;
                m_refMeshRoot.Transform = refTransformGroup;
            }
        }

        /// <summary>
        /// Walks a visual subtree, reaching every GeometryModel3D through content, nested model
        /// groups and child ModelVisual3D instances.
        /// </summary>
        protected void BreakResourceReferences(ModelVisual3D refVisual3D)
        {
            if (refVisual3D.Content is GeometryModel3D)
            {
                BreakResourceReferences(refVisual3D.Content as GeometryModel3D);
            }
            else if (refVisual3D.Content is Model3DGroup)
            {
                BreakResourceReferences(refVisual3D.Content as Model3DGroup);
            }

            foreach (Visual3D refChildVisual3D in refVisual3D.Children)
            {
                if (refChildVisual3D is ModelVisual3D)
                {
                    BreakResourceReferences(refChildVisual3D as ModelVisual3D);
                }
            }
        }

        /// <summary>
        /// Recurses through nested groups; lights and other model types are left alone.
        /// </summary>
        protected void BreakResourceReferences(Model3DGroup refModel3DGroup)
        {
            foreach (Model3D refModel3D in refModel3DGroup.Children)
            {
                if (refModel3D is GeometryModel3D)
                {
                    BreakResourceReferences(refModel3D as GeometryModel3D);
                }
                else if (refModel3D is Model3DGroup)
                {
                    BreakResourceReferences(refModel3D as Model3DGroup);
                }
            }
        }

        /// <summary>
        /// Each property is cleared and then set again to the same object it held, so each ends up
        /// as a directly assigned value on the model.
        /// </summary>
        protected void BreakResourceReferences(GeometryModel3D refGeometryModel3D)
        {
            // breaking references for freezing
            Geometry3D refGeometry = refGeometryModel3D.Geometry;
            Material refFrontMaterial = refGeometryModel3D.Material;
            Material refBackMaterial = refGeometryModel3D.BackMaterial;

            refGeometryModel3D.Geometry = null;
            refGeometryModel3D.Material = null;
            refGeometryModel3D.BackMaterial = null;

            refGeometryModel3D.Geometry = refGeometry;
            refGeometryModel3D.Material = refFrontMaterial;
            refGeometryModel3D.BackMaterial = refBackMaterial;
        }

        /// <summary>
        /// Light content on a visual is dropped entirely. Group content is searched recursively,
        /// and child visuals are visited the same way.
        /// </summary>
        protected void RemoveLights(ModelVisual3D refVisual3D)
        {
            if (refVisual3D.Content is Light)
            {
                refVisual3D.Content = null;
            }
            else if (refVisual3D.Content is Model3DGroup)
            {
                RemoveLights(refVisual3D.Content as Model3DGroup);

            }

            foreach (Visual3D refChildVisual3D in refVisual3D.Children)
            {
                if (refChildVisual3D is ModelVisual3D)
                {
                    RemoveLights(refChildVisual3D as ModelVisual3D);
                }
            }
        }

        protected void RemoveLights(Model3DGroup refModel3DGroup)
        {
            // Lights are collected first and removed afterwards, because changing Children inside
            // the foreach would break the enumeration. Nested groups are cleaned during the same
            // pass.
            List<Model3D> refRemoveList = new List<Model3D>();
            foreach (Model3D refModel3D in refModel3DGroup.Children)
            {
                if (refModel3D is Light)
                {
                    refRemoveList.Add(refModel3D);
                }
                else if (refModel3D is Model3DGroup)
                {
                    RemoveLights(refModel3D as Model3DGroup);
                }
            }
            foreach (Model3D refModel3D in refRemoveList)
            {
                refModel3DGroup.Children.Remove(refModel3D);
            }
        }

        /// <summary>
        /// Applies the material adjustment to every geometry in the subtree, using the same
        /// traversal as the other visual walks.
        /// </summary>
        protected void UpdateMaterials(ModelVisual3D refVisual3D)
        {
            if (refVisual3D.Content is GeometryModel3D)
            {
                UpdateMaterials(refVisual3D.Content as GeometryModel3D);
            }
            else if (refVisual3D.Content is Model3DGroup)
            {
                UpdateMaterials(refVisual3D.Content as Model3DGroup);
            }

            foreach (Visual3D refChildVisual3D in refVisual3D.Children)
            {
                if (refChildVisual3D is ModelVisual3D)
                {
                    UpdateMaterials(refChildVisual3D as ModelVisual3D);
                }
            }
        }

        protected void UpdateMaterials(Model3DGroup refModel3DGroup)
        {
            foreach (Model3D refModel3D in refModel3DGroup.Children)
            {
                if (refModel3D is GeometryModel3D)
                {
                    UpdateMaterials(refModel3D as GeometryModel3D);
                }
                else if (refModel3D is Model3DGroup)
                {
                    UpdateMaterials(refModel3D as Model3DGroup);
                }
            }
        }

        /// <summary>
        /// Both front and back materials are adjusted; a null material is skipped.
        /// </summary>
        protected void UpdateMaterials(GeometryModel3D refGeometryModel3D)
        {
            if (refGeometryModel3D.Material != null)
                UpdateMaterial(TextSearch.GetText(refGeometryModel3D), refGeometryModel3D.Material);
            if (refGeometryModel3D.BackMaterial != null)
                UpdateMaterial(TextSearch.GetText(refGeometryModel3D), refGeometryModel3D.BackMaterial);
        }

        /// <summary>
        /// Only DiffuseMaterial is changed, and MaterialGroup children are handled recursively.
        /// Emissive, specular and other materials pass through unchanged.
        /// </summary>
        private void UpdateMaterial(string strGeometryHostName, Material refMaterial)
        {
            if (refMaterial is DiffuseMaterial)
            {
                // brightnessCoef scales the red, green and blue channels of the ambient color.
                var conserveAlpha = false;
                var brightnessCoef = 0.2;
                if (conserveAlpha)
                {
                    Color ambiantColor = (refMaterial as DiffuseMaterial).AmbientColor;
                    ambiantColor.A = 0xFF;
                    ambiantColor.R = (byte)(ambiantColor.R * brightnessCoef);
                    ambiantColor.G = (byte)(ambiantColor.G * brightnessCoef);
                    ambiantColor.B = (byte)(ambiantColor.B * brightnessCoef);
                    (refMaterial as DiffuseMaterial).AmbientColor = ambiantColor;

                    Color color = (refMaterial as DiffuseMaterial).Color;
                    color.A = 0xFF;
                    (refMaterial as DiffuseMaterial).Color = color;

                    if ((refMaterial as DiffuseMaterial).Brush != null && (refMaterial as DiffuseMaterial).Brush is SolidColorBrush)
                    {
                        Color brushColor = ((refMaterial as DiffuseMaterial).Brush as SolidColorBrush).Color;
                        brushColor.A = 0xFF;
                        (refMaterial as DiffuseMaterial).Brush = new SolidColorBrush(brushColor);
                    }
                }
                else
                {
                    // Darkens the ambient color while keeping its alpha; the cast truncates.
                    // Example: ambient (A 255, R 200, G 100, B 7) becomes (255, 40, 20, 1),
                    // because 7 × 0.2 = 1.4 is truncated to 1.
                    Color ambiantColor = (refMaterial as DiffuseMaterial).AmbientColor;
                    ambiantColor.A = ambiantColor.A;
                    ambiantColor.R = (byte)(ambiantColor.R * brightnessCoef);
                    ambiantColor.G = (byte)(ambiantColor.G * brightnessCoef);
                    ambiantColor.B = (byte)(ambiantColor.B * brightnessCoef);
                    (refMaterial as DiffuseMaterial).AmbientColor = ambiantColor;

                    // Leaves the diffuse color and brush untouched in this branch.
                    return;
                }
            }
            else if (refMaterial is MaterialGroup)
            {
                // Each child material is processed with the same rules, so nested groups are
                // covered at any depth.
                foreach (Material refChildMaterial in (refMaterial as MaterialGroup).Children)
                {
                    UpdateMaterial(strGeometryHostName, refChildMaterial);
                }
            }
        }

        /// <summary>
        /// The rotation goes on Model, while centering and scaling stay on the mesh root inside it,
        /// so turning happens about the fitted mesh center. Angles are in degrees, applied about X,
        /// then Y, then Z. Without a mesh root or typed interface, Model is reset to identity.
        /// </summary>
        protected void UpdateTransform()
        {
            if (m_refMeshRoot != null && TypedInterface != null)
            {
                Transform3DGroup refTransformGroup = new Transform3DGroup();
                if (m_bHasCurrentRotationChanged)
                {
                    refTransformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), TypedInterface.CurrentXRotation)));
                    refTransformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), TypedInterface.CurrentYRotation)));
                    refTransformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), TypedInterface.CurrentZRotation)));
                }
                else
                {
                    refTransformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), TypedInterface.XRotation)));
                    refTransformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), TypedInterface.YRotation)));
                    refTransformGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), TypedInterface.ZRotation)));
                }
                Model.Transform = refTransformGroup;
            }
            else
            {
                Model.Transform = Transform3D.Identity;
            }
        }

        /// <summary>
        /// Works depth first: children are frozen before a visual's own content. Only content
        /// Model3D objects are frozen, since the visuals themselves are not frozen here. A freeze
        /// that throws is ignored, and that content stays mutable.
        /// </summary>
        protected void Freeze(Visual3D refVisual3D)
        {
            if (refVisual3D != null)
            {
                if (refVisual3D is ModelVisual3D)
                {
                    ModelVisual3D refModelVisual3D = refVisual3D as ModelVisual3D;
                    // The count is taken once before the loop, and the loop walks child indices 0
                    // to count-1.
                    int iCount = refModelVisual3D.Children.Count();
                    for (int iIndex = 0; iIndex != iCount; ++iIndex)
                    {
                        Freeze(refModelVisual3D.Children[iIndex]);
                    }

                    if (refModelVisual3D.Content != null)
                    {
                        if (refModelVisual3D.Content.CanFreeze)
                        {
                            try
                            {
                                refModelVisual3D.Content.Freeze();
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region To Clean

        /// <summary>
        /// Hit-test callback: it stops at the first ray hit on a MeshGeometry3D and continues past
        /// any other result.
        /// </summary>
        public HitTestResultBehavior ResultCallback(HitTestResult result)
        {
            // Did we hit 3D?
            RayHitTestResult rayResult = result as RayHitTestResult;
            if (rayResult != null)
            {
                // Did we hit a MeshGeometry3D?
                RayMeshGeometry3DHitTestResult rayMeshResult =
                    rayResult as RayMeshGeometry3DHitTestResult;

                if (rayMeshResult != null)
                {
                    // Yes we did!
                    return HitTestResultBehavior.Stop;
                }
            }
            return HitTestResultBehavior.Continue;
        }

        #endregion

        #endregion

        #region IFWObject members

        /// <summary>
        /// Drops the view model reference before the base class disposes; with TypedInterface null,
        /// a later UpdateTransform resets Model to identity instead of applying view-model
        /// rotations.
        /// </summary>
        public override void Dispose()
        {
            TypedInterface = null;
            base.Dispose();
        }

        #endregion
    }
}
