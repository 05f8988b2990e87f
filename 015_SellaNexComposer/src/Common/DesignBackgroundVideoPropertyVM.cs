/*
 * Presents a space's video background as a resource value and keeps that value and the space model
 * in step. When the owner changes, it follows the space's BackgroundAssetChanged event and the
 * current asset's Uri and property-modified events, and each of these re-reads Value through
 * UpdateValueFromModel unless m_bIgnoreModelChanges is set. SetValue accepts a resource value or a
 * default value, then UpdateModelFromValue rebuilds the background asset from the resource and the
 * current loop and volume settings. It keeps the flag set while doing so, so the model's own
 * change events don't feed back into Value. Loop and volume edits are also pushed straight to the
 * presentation service.
 */
using System;
using System.Globalization;
using System.Linq;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model.Properties;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Display a "Video" background with its properties.
    /// </summary>
    public class DesignBackgroundVideoPropertyVM : DesignCompositePropertyVM
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignBackgroundVideoPropertyVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refOwnerModel">Associated space model</param>
        /// <param name="refDefinition">Associated definition</param>
        public DesignBackgroundVideoPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Raised only while this class writes to the model itself (UpdateModelFromValue and the
        /// default branch of SetValue), so the change events its own writes trigger skip
        /// UpdateValueFromModel in the middle of the rewrite.
        /// </summary>
        private bool m_bIgnoreModelChanges;

        /// <summary>
        /// Gets or sets the background asset.
        /// </summary>
        /// <value>The background asset.</value>
        public AssetModel BackgroundAsset
        {
            get
            {
                return m_refBackgroundAsset;
            }

            // Only a different reference does anything; HandleBackgroundAssetChanged then moves
            // the Uri and property-modified subscriptions from the old asset to the new one before
            // the notification.
            set
            {
                AssetModel refOldValue = m_refBackgroundAsset;

                if (m_refBackgroundAsset != value)
                {
                    m_refBackgroundAsset = value;

                    HandleBackgroundAssetChanged(refOldValue, m_refBackgroundAsset);

                    this.NotifyPropertyChanged("BackgroundAsset");
                }
            }
        }

        protected AssetModel m_refBackgroundAsset;

        /// <summary>
        /// Gets or sets the is loop play video.
        /// </summary>
        /// <value>The is loop play video.</value>
        public bool IsLoopPlayVideo
        {
            get
            {
                return m_refIsLoopPlayVideo;
            }

            // The change is kept only if ValidateIsLoopPlayVideoChange accepts it, and it is sent
            // to the presentation service before listeners are notified.
            set
            {
                bool bOldValue = m_refIsLoopPlayVideo;

                if (ValidateIsLoopPlayVideoChange(bOldValue, value))
                {
                    m_refIsLoopPlayVideo = value;
                    HandleIsLoopPlayVideoChanged(bOldValue, m_refIsLoopPlayVideo);
                    this.NotifyPropertyChanged("IsLoopPlayVideo");
                }
            }
        }

        protected bool m_refIsLoopPlayVideo = true;

        protected virtual bool ValidateIsLoopPlayVideoChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets or sets the volume video.
        /// </summary>
        /// <value>The volume video.</value>
        public double VolumeVideo
        {
            get
            {
                return m_refVolumeVideo;
            }

            set
            {
                double dOldValue = m_refVolumeVideo;

                if (ValidateVolumeVideoChange(dOldValue, value))
                {
                    m_refVolumeVideo = value;
                    HandleVolumeVideoChanged(dOldValue, m_refVolumeVideo);
                    this.NotifyPropertyChanged("VolumeVideo");
                }
            }
        }

        protected double m_refVolumeVideo = 0.5;

        /// <summary>
        /// Accepts the request only when it differs from the stored value and is at most 1. For
        /// example, with 0.5 stored, 1.2 is rejected and nothing is sent or notified, while 0.8 is
        /// stored and pushed to the presentation service.
        /// </summary>
        protected virtual bool ValidateVolumeVideoChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue && refRequestedValue<=1;
        }

        /// <summary>
        /// Called when background asset changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The instance containing the event data.</param>
        protected void OnBackgroundAssetChanged(object sender, IFWPropertyChangedEventArgs<AssetModel> args)
        {
            // The new asset is tracked first, so the event subscriptions follow it even when the
            // refresh below is suppressed.
            this.BackgroundAsset = args.NewValue;

            if (!m_bIgnoreModelChanges)
                this.UpdateValueFromModel();
        }

        /// <summary>
        /// Called when background asset URI changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The instance containing the event data.</param>
        protected void OnBackgroundAssetUriChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            if (!m_bIgnoreModelChanges)
                this.UpdateValueFromModel();
        }

        /// <summary>
        /// Called when a property of the model is modified.
        /// </summary>
        /// <param name="refSource">The source.</param>
        /// <param name="refArgs">The instance containing the event data.</param>
        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Only modifications whose original source is a resource property value cause a
            // refresh; other edits to the asset's properties leave Value alone.
            if(!m_bIgnoreModelChanges && refArgs.OriginalSource is ResourcePropertyValueModel)
                this.UpdateValueFromModel();
        }

        /// <summary>
        /// Handles OwnerModel changed.
        /// Align every functions handling that modification.
        /// </summary>
        /// <param name="refOldValue">Old value of OwnerModel</param>
        /// <param name="refNewValue">New value of OwnerModel</param>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // Clearing BackgroundAsset through its setter unhooks the old asset's events before
            // the space subscription itself is removed.
            if (refOldValue != null)
            {
                this.BackgroundAsset = null;

                (refOldValue as SpaceModel).BackgroundAssetChanged -= this.OnBackgroundAssetChanged;
            }

            // Runs between unhooking the old owner and hooking the new one.
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                (refNewValue as SpaceModel).BackgroundAssetChanged += this.OnBackgroundAssetChanged;

                // Adopting the new space's current asset through the setter hooks that asset's Uri
                // and property events.
                this.BackgroundAsset = (refNewValue as SpaceModel).BackgroundAsset;
            }

            this.UpdateValueFromModel();
        }

        /// <summary>
        /// Handles background asset changes.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleBackgroundAssetChanged(AssetModel refOldValue, AssetModel refNewValue)
        {
            // Every subscription added for an asset is removed when it stops being the tracked
            // asset, so a replaced asset no longer triggers refreshes here.
            if (refOldValue != null)
            {
                refOldValue.UriChanged -= this.OnBackgroundAssetUriChanged;
                refOldValue.ModelPropertyModified -= this.OnModelPropertyModified;
            }

            if (refNewValue != null)
            {
                refNewValue.UriChanged += this.OnBackgroundAssetUriChanged;
                refNewValue.ModelPropertyModified += this.OnModelPropertyModified;
            }
        }

        /// <summary>
        /// Handles the volume video changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleVolumeVideoChanged(double refOldValue, double refNewValue)
        {
            // Writes to the asset the space holds now, not to m_refBackgroundAsset, and sends
            // nothing if the owner, the locator, the service or the asset is missing. The
            // invariant culture keeps 0.5 as "0.5" under locales that use a decimal comma.
            if (OwnerModel != null)
            {
                var model = (OwnerModel) as SpaceModel;
                if (ServicesLocator != null)
                {
                    var presentationService = ServicesLocator.Resolve<IPresentationService>();
                    if (presentationService != null && model.BackgroundAsset != null)
                    {
                        presentationService.SetVisualProperty(model.BackgroundAsset, "Volume", refNewValue.ToString(CultureInfo.InvariantCulture),true);

                    }
                }
            }
        }

        /// <summary>
        /// Handles the loop play video changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleIsLoopPlayVideoChanged(bool refOldValue, bool refNewValue)
        {
            if (OwnerModel != null)
            {
                var model = (OwnerModel) as SpaceModel;
                if (ServicesLocator != null)
                {
                    var presentationService = ServicesLocator.Resolve<IPresentationService>();
                    if (presentationService != null && model.BackgroundAsset != null)
                    {
                        // bool.ToString gives "True" or "False", the same form
                        // SetBackgroundVideoAsset stores for PlayLoop.
                        presentationService.SetVisualProperty(model.BackgroundAsset, "PlayLoop", refNewValue.ToString(),true);

                    }
                }
            }
        }

        /// <summary>
        /// Updates value from model.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            // Value becomes a resource value only when the asset's Uri is a resource property
            // whose family, resolved through DesignBackgroundTypePropertyVM.GetResourceFamily, is
            // named "Video". A family with another name, a Uri of a different kind or no asset
            // sets Value to null.
            if (OwnerModel != null)
            {
                var model = (OwnerModel) as SpaceModel;

                if (model.BackgroundAsset != null)
                {
                    if (model.BackgroundAsset.Uri is ResourcePropertyValueModel)
                    {
                        DesignResourceFamily ftype = DesignBackgroundTypePropertyVM.GetResourceFamily(ServicesLocator,
                                                                                                      model.
                                                                                                          BackgroundAsset.
                                                                                                          Uri as
                                                                                                      ResourcePropertyValueModel);

                        if (ftype != null && ftype.Name == "Video")
                        {
                            ResourceModel refResource = (model.BackgroundAsset.Uri as ResourcePropertyValueModel).Resource;

                            // A "Video" family whose resource is null leaves the previous Value in
                            // place rather than clearing it.
                            if (refResource != null)
                            {
                                Value = new DesignResourceValueVM(refResource);
                            }
                        }
                        else
                            Value = null;
                    }
                    else if (model.BackgroundAsset.Uri is CMSResourcePropertyValueModel)
                    {
                        throw new Exception("Invalid for now");
                    }
                    else
                        Value = null;
                }
                else
                    Value = null;
            }
        }

        /// <summary>
        /// Updates model from value.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            // Set for the whole rewrite because SetBackgroundVideoAsset replaces the space's asset
            // and Uri, which raise the events this class listens to.
            m_bIgnoreModelChanges = true;

            // A null or unrecognised Value writes nothing; picking the default value removes the
            // video in SetValue.
            if (Value != null)
            {
                if (Value is DesignResourceValueVM)
                {
                    // Both resource kinds go through the same asset rebuild and carry the current
                    // loop and volume settings.
                    SetBackgroundVideoAsset((Value as DesignResourceValueVM).Resource, IsLoopPlayVideo, VolumeVideo);
                }
                else if (Value is DesignCmsResourceValueVM)
                {
                    SetBackgroundVideoAsset((Value as DesignCmsResourceValueVM).Resource, IsLoopPlayVideo, VolumeVideo);
                } 
            }
            
            m_bIgnoreModelChanges = false;
        }

        /// <summary>
        /// The resource is detached from the asset's Uri before the asset is dropped from the
        /// space. Afterwards the resources library is refreshed if that service is registered, even
        /// when there was no asset to remove.
        /// </summary>
        private void RemoveReferenceOnBackgroundAsset(SpaceModel refModel)
        {
            if (refModel != null)
            {
                if( refModel.BackgroundAsset!=null )
                {
                    if (refModel.BackgroundAsset.Uri is ResourcePropertyValueModel)
                        (refModel.BackgroundAsset.Uri as ResourcePropertyValueModel).Resource = null;

                    refModel.BackgroundAsset = null;
                }

                if (ServicesLocator != null && ServicesLocator.HasService<IResourcesLibraryService>())
                    ServicesLocator.Resolve<IResourcesLibraryService>().Refresh();
            }
        }

        /// <summary>
        /// Replaces the value of the first property that matches both the name and the part type,
        /// or appends a new one, so repeated calls with "Volume" keep a single entry. Returns that
        /// property, or null when refModel is null.
        /// </summary>
        private PropertyModel SetProperty(VisualModel refModel, string strPropertyName, PartEnumType ePartType, string strPropertyValue)
        {
            if (refModel != null)
            {
                var elem = refModel.Properties.Where(element => element.Name == strPropertyName && element.Type == ePartType).FirstOrDefault();

                if (elem != null)
                {
                    elem.Value = new ValuePropertyValueModel { ExplicitValue = strPropertyValue };
                }
                else
                {
                    elem = new PropertyModel
                    {
                        Name = strPropertyName,
                        Type = ePartType,
                        Value = new ValuePropertyValueModel { ExplicitValue = strPropertyValue }
                    };
                        
                    refModel.Properties.Add(elem);
                }

                return elem;
            }
            else
                return null;
        }

        /// <summary>
        /// The order matters: the space's "Background" composite property is first switched to the
        /// explicit "Video" choice, then the old asset is removed. Because that removal clears
        /// BackgroundAsset, the check below then builds a new AssetModel, and the Uri is attached
        /// only after its properties are set.
        /// </summary>
        protected void SetBackgroundVideoAsset(ResourceModel refResourceModel, bool loop, double volume)
        {
            if (OwnerModel != null)
            {
                var model = OwnerModel as SpaceModel; 
              
                // The composite is released with the same tag through RemoveReference once its
                // "Background" property has been set.
                var refComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(model, "DBVP_SBVA");

                if (refComposite != null)
                {
                    var refComposition = refComposite.GetProperty("Background");
                    if (refComposition != null)
                    {
                        refComposition.SetValue( new DesignExplicityValueVM("Video"));
                    }

                    refComposite.RemoveReference("DBVP_SBVA");
                }

                RemoveReferenceOnBackgroundAsset(model);

                if (model.BackgroundAsset == null)
                {
                    model.BackgroundAsset = new AssetModel();
                }

                // The asset is built with autoplay on and controls hidden. For example, loop true
                // with volume 0.75 stores "True" and "0.75".
                SetProperty(model.BackgroundAsset, "Autoplay", PartEnumType.Static, "true");
                SetProperty(model.BackgroundAsset, "PlayLoop",PartEnumType.Static, loop.ToString());
                SetProperty(model.BackgroundAsset, "Volume", PartEnumType.Static, volume.ToString(CultureInfo.InvariantCulture));
                SetProperty(model.BackgroundAsset, "ShowControls", PartEnumType.Static, "false");

                ResourcePropertyValueModel resource = new ResourcePropertyValueModel();
                resource.Resource = refResourceModel;
                // A space named "Home" gets an asset named "Home-Background".
                model.BackgroundAsset.Name = model.Name + "-Background";
                model.BackgroundAsset.Uri = resource;
                
            }
        }

        #endregion

        #region Overridden behaviors

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="refProperty">Value.</param>
        public override void SetValue(DesignValueVM refProperty)
        {
            // Nothing happens unless CheckValueValid passes and there is an owner. A default value
            // acts only when Value is set. UpdateModelFromValue runs afterwards in every accepted
            // case, so setting the same resource again still rebuilds the asset.
            if (CheckValueValid(refProperty) && OwnerModel != null)
            {
                if (refProperty is DesignResourceValueVM)
                {
                    Value = refProperty;
                }
                else if (refProperty is DesignCmsResourceValueVM)
                {
                    Value = refProperty;
                }
                else if (refProperty is DesignDefaultValueVM)
                {
                    // Choosing the default clears Value and removes the video it showed from the
                    // model; a background of another kind is left as it is.
                    if (Value != null)
                    {
                        Value = null;
                        // Suppresses the refreshes that removing the asset from the space would
                        // otherwise trigger.
                        m_bIgnoreModelChanges = true;
                        RemoveReferenceOnBackgroundAsset(OwnerModel as SpaceModel);
                        m_bIgnoreModelChanges = false;
                    }
                }

                UpdateModelFromValue();
            }
        }

        /// <summary>
        /// Performs property removing.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            // Callers that try to remove this property always get an exception.
            throw new Exception("Cannot remove this property.");
        }

        #endregion
    }
}
