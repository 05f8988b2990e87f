/*
 * Creates a new visual (an asset or a nested collection) and drops it into a target collection
 * when the action fires. Invoke works out the target collection from the action model, the
 * attached screen or the attached collection, then hands it to the static CreateAsset. CreateAsset
 * picks the source domain component and view from the trigger arguments, builds the clone, and
 * then runs four helpers in turn. Those helpers choose the container variation, add the clone to
 * the collection, size its container, and place and rotate it, reading optional entries from the
 * arguments' attribute map.
 */
using System;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Triggers;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.ViewModel.Controls;
using SellaNex.Presentation.ViewModel.Master;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Assets.Services;
using CollectionVM = SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM;
using System.Windows;
using SellaNex.Services;
using SellaNex.Presentation.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Services.TemporaryVisuals;


namespace SellaNex.Presentation.Actions
{
    /// <summary>
	/// Action to create a new asset.
    /// The asset will be added to the <see cref="CollectionVM"/> attached to the action.
	/// </summary>
	public class CreateAssetActionVM : AbstractActionVM
	{
        // ///////////////////////////////////////////////////////
        // CONSTRUCTORS
        // ///////////////////////////////////////////////////////

        public CreateAssetActionVM()
        {
		}

        // ///////////////////////////////////////////////////////
        // AbstractActionVM IMPLEMENTATION
        // ///////////////////////////////////////////////////////

        public override void Invoke( SellaNex.Presentation.Triggers.ActionArgumentsInterfaces.IActionArguments refArguments )
		{
            // The cast yields null when the attached model is some other action model, and the
            // explicit target lookup is then skipped.
            CreateAssetModel modelCreateAssetAction = Model as CreateAssetModel;
            CollectionVM collectionTarget = null;

            if (modelCreateAssetAction != null && modelCreateAssetAction.Target != null)
            {
                object objTargetObject = null;
                // A full visual property path and a relative binding path are both resolved
                // against the attached object seen as a composite. Any other kind of target model
                // leaves objTargetObject null.
                if (modelCreateAssetAction.Target is VisualPropertyValueModel)
                {
                    objTargetObject = PresentationHelper.GetValueFromFullVisualPropertyPath(modelCreateAssetAction.Target as VisualPropertyValueModel, AttachedObject as SellaNex.Assets.Composites.IIFWComposite);
                }
                //BindingPropertyValueModel
                else if (modelCreateAssetAction.Target is BindingPropertyValueModel)
                {
                    objTargetObject = PresentationHelper.GetValueFromRelativeVisualPropertyPath(modelCreateAssetAction.Target as BindingPropertyValueModel, AttachedObject as SellaNex.Assets.Composites.IIFWComposite);
                }

                // A resolved value that is not a CollectionVM counts as no target, so the
                // fallbacks below apply.
                collectionTarget = objTargetObject as CollectionVM;
            }

            // Order of precedence: the collection named by the model's target, then the attached
            // screen's middle layer, then the attached object itself if it is a collection. If
            // none applies, Invoke does nothing.
            CollectionVM visualsCollectionTarget;
            if (collectionTarget != null)
            {
                visualsCollectionTarget = collectionTarget;
            }
            else if( AttachedObject is ScreenVM )
            {
                ScreenVM screen = (ScreenVM)AttachedObject;
                visualsCollectionTarget = screen.MiddleLayer;
            }
            else
            {
                visualsCollectionTarget = AttachedObject as CollectionVM;
            }

            if (visualsCollectionTarget != null)
            {
                // The action's own services locator is passed in, but the visuals built inside are
                // created with the target collection's services locator.
                CreateAsset(this.ServicesLocator, visualsCollectionTarget, refArguments);
            }
		}

        // ///////////////////////////////////////////////////////
        // STATIC METHODS
        // ///////////////////////////////////////////////////////
        
        public static void CreateAsset(IIFWServicesLocator refServicesLocator, CollectionVM refTargetVisualsCollection, SellaNex.Presentation.Triggers.ActionArgumentsInterfaces.IActionArguments refArguments)
        {
            // Arguments that carry no domain component end the method here, even if they hold a
            // dropped container or snapshot data.
            IDomainComponentActionArguments domainComponentArgs = refArguments as IDomainComponentActionArguments;

            if (domainComponentArgs != null)
            {
                IFWDomainComponentVM cloneDomainComponent = null;
                IFWAbstractViewVM cloneView = null;

                IFWVisualVM visualParent = null;
                IFWVisualVM cloneVisualParent = null;

                // The attribute map is optional. Later steps that read it return early or skip
                // their work when it is null, and the snapshot path can only be taken when it is
                // present.
                IAttributesMapArguments argumentsMap = refArguments as IAttributesMapArguments;
                bool bHasViewAndDc = false;
                bool bIsSnapshot = false;

                if( argumentsMap != null )
                {
                    // A dropped container supplies both the domain component and the view. The
                    // flag is set even when the nested view is not an asset view, in which case
                    // cloneView stays null.
                    if(    argumentsMap.MapAttributeNamesToValues.ContainsKey( "ItemDropped" )
                        && argumentsMap.MapAttributeNamesToValues["ItemDropped"] != null
                        && argumentsMap.MapAttributeNamesToValues["ItemDropped"] is IFWContainerVM )
                    {
                        IFWContainerVM containerVM = argumentsMap.MapAttributeNamesToValues["ItemDropped"] as IFWContainerVM;
                        if( containerVM != null )
                        {
                            cloneDomainComponent = containerVM.NestedDomainComponent;
                            cloneView = containerVM.NestedView as IFWAssetViewVM;
                            bHasViewAndDc = true;
                        }
                    }
                    // Only a non-null Snapshot entry triggers this path. The snapshot domain
                    // component replaces any component taken from a dropped container, but the
                    // view taken from that container is kept.
                    if (    argumentsMap.MapAttributeNamesToValues.ContainsKey( "Snapshot" )
                        && argumentsMap.MapAttributeNamesToValues["Snapshot"] != null )
                    {
                        object objSnapshotUri = argumentsMap.MapAttributeNamesToValues["SnapshotUri"];
                        object objSnapshotSourceName = argumentsMap.MapAttributeNamesToValues["SnapshotSourceName"];

                        // If the library has no Snapshot infos, neither flag is set. Without a
                        // dropped container, the fallback below then uses the arguments' own
                        // domain component.
                        IFWDomainComponentInfos snapshotInfos = refServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos("Snapshot");
                        if (snapshotInfos != null)
                        {
                            cloneDomainComponent = refServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(snapshotInfos);
                            cloneDomainComponent.SetProperty("SnapshotSourceName", objSnapshotSourceName);
                            cloneDomainComponent.SetProperty("Source", objSnapshotUri);
                            bHasViewAndDc = true;
                            bIsSnapshot = true;
                        }
                    }
                }                

                // Fallback path: the domain component and the optional view come straight from the
                // arguments. This is the only path that records the view's parent and grandparent
                // visuals.
                if( !bHasViewAndDc )
                {
                    IViewActionArguments viewArgs = refArguments as IViewActionArguments;

                    cloneDomainComponent = domainComponentArgs.DomainComponent;
                    cloneView = viewArgs != null ? viewArgs.View : null;
                    if (cloneView != null)
                    {
                        visualParent = cloneView.ParentVisual;
                        if (visualParent != null)
                        {
                            // The grandparent visual is kept so the clone can later be registered
                            // as a temporary visual under it.
                            cloneVisualParent = visualParent.Parent as SellaNex.Assets.Visuals.IFWVisualVM;
                        }
                    }
                }                

                // create visual to drop
                IFWContainableVisualVM clone = null;

                // The collection view check comes first, so a collection view from a dropped
                // container wins over snapshot handling.
                if (cloneView is IFWCollectionViewVM)
                {
                    CollectionVM originalCollection = (cloneView as IFWCollectionViewVM).Collection as CollectionVM;
                    if(originalCollection != null)
                    {
                        // The new collection shares the original collection's model rather than
                        // copying the visuals in it.
                        clone = new CollectionVM(refTargetVisualsCollection.ServicesLocator){ Model = originalCollection.Model };
                    }
                }
                else if (bIsSnapshot)
                {
                    clone = new AssetVM(refTargetVisualsCollection.ServicesLocator) { DomainComponent = cloneDomainComponent };

                    AssetVM cloneAssetVM = clone as AssetVM;
                    if(cloneView != null)
                    {
                        // cloneView can only be set here when a dropped container supplied it
                        // alongside the snapshot. Its view name then drives the asset's visual.
                        cloneAssetVM.UpdateVisual( cloneView.Infos.Name );
                    }
                    else if( cloneAssetVM.View != null )
                    {
                        IFWStyleInfos styleInfos = refTargetVisualsCollection.ServicesLocator.Resolve<IIFWStylesLibrary>().GetDefaultStyle( cloneAssetVM.AssetView.GetType() );
                        if( styleInfos != null )
                        {
                            cloneAssetVM.AssetView.Style = styleInfos;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteWarningEntry(refTargetVisualsCollection.ServicesLocator, String.Format("The  default image style can't be found for the '{0}' renderer interface of asset '{1}'.", cloneAssetVM.AssetView.Infos.Name, cloneDomainComponent.Infos.Name), IFWLogPriority.Medium);
                        }
                    }
                }                
                else if (cloneView is IFWAssetViewVM) 
                {
                    // The new asset shares the model and binding context of the asset that owns
                    // the source view, and no domain component is assigned here.
                    AssetVM mt = ((cloneView as IFWAssetViewVM).ParentVisual as AssetVM);
                    if (mt != null)
                    {
                        clone = new AssetVM(refTargetVisualsCollection.ServicesLocator);
                        //ajout du binding context du visuel qui est déplacé au nouveau infocomponent
                        clone.SetLocalBindingContext(mt.BindingContext);
                        ((AssetVM)clone).Model = mt.Model;
                    }
                }


                // Reached when no branch above built a clone, for example when there is no view,
                // when a collection view holds no CollectionVM, or when an asset view's parent is
                // not an AssetVM.
                if (clone == null && cloneDomainComponent != null)
                {
                    //instanciate new visual
                    // if the dropped asset has at least a DC or a View, we can instantiate an Asset
                    clone = new AssetVM(refTargetVisualsCollection.ServicesLocator) { DomainComponent = cloneDomainComponent };

                    if (cloneView != null)// si une vue est spécifiée, on utilise cette vue
                    {
                        // For a master view, the master model is read from the parent visual
                        // recorded in the fallback path. It is applied to the new asset only when
                        // one is found.
                        if (cloneView is MasterViewVM)
                        {// cas vue master
                            //utilisation de la méthode existante de master pour evaluer le Model de la Pensée Mère
                            PropertyValueModel md = MasterHelper.GetMasterModelFromVisualVM(visualParent);
                            if (md != null)
                            {//on initialise la Pensée Mère de la nouvelle pensée avec le model validé du clonage
                                MasterHelper.SetMasterToAssetFromMasterModel(clone as IFWAssetVM, md);
                            }
                        }
                        else
                        {
                            (clone as AssetVM).UpdateVisual(cloneView.Infos.Name);
                        }
                    }
                }                 

                // The sizing and positioning steps read the clone's ContainerInterface and return
                // early when it is null.
                if (clone != null)
                {
                    SetPinContainerForDroppedVisual(clone, refTargetVisualsCollection);

                    AddDroppedVisualToTargetVisualsCollection(clone, refTargetVisualsCollection);

                    SetContainerPropertiesForDroppedVisual(clone, argumentsMap, bIsSnapshot);

                    // If the target's visual control is not an IVisualsCollectionControl, the cast
                    // yields null and positioning is skipped entirely.
                    SetPositionOrientationForDroppedVisual(clone, argumentsMap, refTargetVisualsCollection.VisualControl as IVisualsCollectionControl);

                    // cloneVisualParent is non-null only on the fallback path when the source
                    // view's parent had a visual parent of its own.
                    if( cloneVisualParent != null )
                    {
                        IFWTemporaryVisualsMappingServiceHelper.AddTemporaryVisual( clone.ServicesLocator, cloneVisualParent, clone );
                    }
                }
            }
        }

        /// <summary>
        /// Chooses between the Pin and Default container variations by the kind of visual and the
        /// names of its domain component and view.
        /// </summary>
        protected static void SetPinContainerForDroppedVisual(IFWContainableVisualVM refDroppedVisualVM, CollectionVM refTargetVisualsCollection)
        {
            if(refDroppedVisualVM == null)
            {
                return;
            }

            bool bPinMapRequired = false;

            if (refDroppedVisualVM is AssetVM)
            {
                // Only the names listed below request a pin, so an AssetVM whose domain component
                // infos are missing gets the Default variation.
                IFWDomainComponentInfos domainComponentInfos = (refDroppedVisualVM as AssetVM).DomainComponent.Infos as IFWDomainComponentInfos;

                bPinMapRequired = domainComponentInfos != null &&
                                  (
                                    domainComponentInfos.Name == "PDF Document" ||
                                    domainComponentInfos.Name == "Virtualizable PDF Document" ||
                                    domainComponentInfos.Name == "Xps Document" ||
                                    domainComponentInfos.Name == "Document" ||
                                    domainComponentInfos.Name == "3DModel" ||
                                    domainComponentInfos.Name == "FlashAnimation" ||
                                    domainComponentInfos.Name == "WebBrowser" ||
                                    domainComponentInfos.Name == "DeepZoomImage" ||
                                    domainComponentInfos.Name == "BingMaps" ||
                                    domainComponentInfos.Name == "GoogleMaps" ||
                                    domainComponentInfos.Name == "FileMap" ||
                                    domainComponentInfos.Name == "Map"
                                  );

                // A book document view overrides the name match. For example, a "PDF Document"
                // component shown through "BookDocument" ends up with the Default variation.
                if( refDroppedVisualVM.View != null)
                {
                    IFWViewInfos viewInfos = refDroppedVisualVM.View.Infos as IFWViewInfos;
                    if(    viewInfos != null
                        && (viewInfos.Name == "BookDocument" || viewInfos.Name == "Book Document") )
                    {
                        bPinMapRequired = false;
                    }
                }
            }
            else if(refDroppedVisualVM is CollectionVM)
            {
                // A collection is pinned unless it has a view named "Group". A collection with no
                // view at all is pinned.
                if( refDroppedVisualVM.View == null || refDroppedVisualVM.View.Infos.Name != "Group" )
                {
                    bPinMapRequired = true;
                }
            }

            if (bPinMapRequired)
            {
                // If the containers library has no Pin variation, DesiredContainerVariation keeps
                // whatever value it already had.
                IFWContainerVariationInfos containerVariationInfos = refTargetVisualsCollection.ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos("Pin");
                if(containerVariationInfos != null)
                {
                    refDroppedVisualVM.DesiredContainerVariation = containerVariationInfos.Type;
                }
            }
            else
            {
                // The same applies when no Default variation is registered.
                IFWContainerVariationInfos containerVariationInfos = refTargetVisualsCollection.ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos("Default");
                if (containerVariationInfos != null)
                {
                    refDroppedVisualVM.DesiredContainerVariation = containerVariationInfos.Type;
                }
            }
        }

        /// <summary>
        /// Wraps the visual in a new item provider in the collection and also registers it with the
        /// collection as a temporary visual.
        /// </summary>
        protected static void AddDroppedVisualToTargetVisualsCollection(IFWContainableVisualVM refDroppedVisualVM, CollectionVM refTargetVisualsCollection)
        {
            if( refDroppedVisualVM == null || refTargetVisualsCollection == null )
            {
                return;
            }

            // Each call adds a new provider, so calling this twice with the same visual adds it
            // twice.
            refTargetVisualsCollection.Providers.Add( new VisualCollectionItemProviderVM() { Visual = refDroppedVisualVM } );

            refTargetVisualsCollection.RegisterTemporaryVisualVM( refDroppedVisualVM );
        }

        /// <summary>
        /// Sets the container's close button, and its size from snapshot dimensions or from the
        /// optional Width and Height entries.
        /// </summary>
        protected static void SetContainerPropertiesForDroppedVisual(IFWContainableVisualVM refDroppedVisualVM, IAttributesMapArguments refArgumentsMap, bool bIsSnapshot)
        {
            if( refDroppedVisualVM == null || refDroppedVisualVM.ContainerInterface == null)
            {
                return;
            }

            // The close button is turned on for every dropped visual that has a container,
            // whatever else applies.
            refDroppedVisualVM.ContainerInterface.SetProperty("ShowCloseButton", true);

            if( bIsSnapshot )                
            {
                // The snapshot size is read from the SnapshotWidth and SnapshotHeight entries of
                // the map.
                Size elementSize = new Size((double)refArgumentsMap.MapAttributeNamesToValues["SnapshotWidth"], (double)refArgumentsMap.MapAttributeNamesToValues["SnapshotHeight"]);
                
                // Without a player navigation service, or with no presentation, the snapshot keeps
                // its raw size.
                if (refDroppedVisualVM.ServicesLocator.HasService<IPlayerNavigationService>())
                {
                    // check the width and height of the screenshot is not bigger than 50% of the width and height of the application
                    //      --> resize snapshot with ratio kept
                    PresentationVM presentation = refDroppedVisualVM.ServicesLocator.Resolve<IPlayerNavigationService>().PresentationVM;
                    if (presentation != null)
                    {
                        // The limit is half the presentation's width and height, for example 960
                        // by 540 for a 1920 by 1080 presentation.
                        Size maxSizeInParentApplication = new Size(presentation.Width * 0.5, presentation.Height * 0.5);

                        Size ratio = IFWVisualHelper.ComputeUniformRatio(elementSize, maxSizeInParentApplication);

                        // Scaling happens only when both ratio components are below 1, and each
                        // axis uses its own component. For example, a ratio of (0.5, 0.5) turns
                        // 1920 by 1200 into 960 by 600.
                        if (ratio.Width < 1 && ratio.Height < 1)
                        {
                            elementSize.Width = elementSize.Width * ratio.Width;
                            elementSize.Height = elementSize.Height * ratio.Height;
                        }
                    }
                }
                
                refDroppedVisualVM.ContainerInterface.SetProperty( "Width", elementSize.Width );
                refDroppedVisualVM.ContainerInterface.SetProperty( "Height", elementSize.Height);

                AssetVM assetVM = refDroppedVisualVM as AssetVM;
                if( assetVM != null && assetVM.AssetView != null )
                {
                    // Only snapshot assets with an asset view get the export button.
                    assetVM.AssetView.SetProperty("ShowExportButton", true);
                }
            }            
            else if (refArgumentsMap != null)
            {
                // Width and Height are handled separately. A missing entry, a value that cannot be
                // converted, or a value equal to zero leaves that dimension unchanged.
                double containerWidth;
                if (refArgumentsMap.MapAttributeNamesToValues.ContainsKey( "Width" ) && 
                    IFWMathHelper.TryConvertToDouble(refArgumentsMap.MapAttributeNamesToValues["Width"], out containerWidth, null, System.Globalization.NumberStyles.Any) &&
                    !IFWMathHelper.Equal(containerWidth, 0.0))
                {
                    refDroppedVisualVM.ContainerInterface.SetProperty("Width", containerWidth);
                }

                double containerHeight;
                if (refArgumentsMap.MapAttributeNamesToValues.ContainsKey("Height") &&
                    IFWMathHelper.TryConvertToDouble(refArgumentsMap.MapAttributeNamesToValues["Height"], out containerHeight, null, System.Globalization.NumberStyles.Any) &&
                    !IFWMathHelper.Equal(containerHeight, 0.0) )
                {
                    refDroppedVisualVM.ContainerInterface.SetProperty("Height", containerHeight);
                }
            }
        }

        /// <summary>
        /// Places and rotates the container from the X, Y and Orientation entries, converting
        /// screen values into the target control's local space.
        /// </summary>
        protected static void SetPositionOrientationForDroppedVisual(IFWContainableVisualVM refDroppedVisualVM, IAttributesMapArguments refArgumentsMap, IVisualsCollectionControl refTargetVisualsCollectionControl)
        {
            if( refDroppedVisualVM == null || refTargetVisualsCollectionControl == null || refDroppedVisualVM.ContainerInterface == null || refArgumentsMap == null )
            {
                return;
            }

            // Both X and Y must be present, or the position is left untouched.
            if( refArgumentsMap.MapAttributeNamesToValues.ContainsKey("X") && refArgumentsMap.MapAttributeNamesToValues.ContainsKey("Y") )
            {
                Point position = new Point((double)refArgumentsMap.MapAttributeNamesToValues["X"], (double)refArgumentsMap.MapAttributeNamesToValues["Y"]);

                Point localPosition;

                // A true LocalPosition flag means X and Y are already in the collection's local
                // coordinates, so no conversion is done.
                if (refArgumentsMap.MapAttributeNamesToValues.ContainsKey("LocalPosition") &&
                    refArgumentsMap.MapAttributeNamesToValues["LocalPosition"] != null &&
                    (bool)refArgumentsMap.MapAttributeNamesToValues["LocalPosition"] == true)
                {
                    localPosition = position;
                }
                else
                {
                    localPosition = refTargetVisualsCollectionControl.GetLocalPositionFromScreenPosition(position);
                }

                refDroppedVisualVM.ContainerInterface.SetProperty( "X", localPosition.X );
                refDroppedVisualVM.ContainerInterface.SetProperty( "Y", localPosition.Y );
            }

            // Orientation is converted and set even when no position was given.
            if (refArgumentsMap.MapAttributeNamesToValues.ContainsKey("Orientation"))
            {
                double screenOrientation = (double)refArgumentsMap.MapAttributeNamesToValues["Orientation"];

                double localOrientation = refTargetVisualsCollectionControl.GetLocalOrientationFromScreenOrientation(screenOrientation);

                refDroppedVisualVM.ContainerInterface.SetProperty( "Orientation", localOrientation );
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The model is cleared after base disposal so the action no longer holds its
            // CreateAssetModel.
            this.Model = null;
        }

        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            // No extra handling is added here, and the base class does all the work of a model
            // change.
            base.HandleModelChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Constructor for the XML reader.
        /// </summary>
        /// <param name="refServicesLocator">
        /// The services locator, where you can access to different services.
        /// </param>
        /// <param name="refAttachedObject">
        /// The Object which will be get the target.
        /// </param>
        /// <param name="refModel">
        /// The ActionModel associated.
        /// </param>
        public CreateAssetActionVM( IIFWServicesLocator refServicesLocator, 
                                    SellaNex.Assets.Attachments.IIFWAttachable refAttachedObject,
                                    CreateAssetModel refModel )
            : base( refServicesLocator, refAttachedObject, refModel )
        {
        }
	}
}
