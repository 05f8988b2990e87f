/*
 * Keeps a property editor's Value in step with the background image of the owning SpaceModel, in
 * both directions. Reading goes through UpdateValueFromModel. It runs when the owner changes, when
 * the space swaps its background asset, and when the asset's Uri or resource properties change. It
 * yields a DesignResourceValueVM only when the asset points at a resource whose family is named
 * "Image". Writing goes through SetValue, UpdateModelFromValue and SetBackgroundImageAsset, which
 * rebuild the space's background asset around the chosen resource. m_bIgnoreModelChanges is raised
 * around these writes so the model events they cause do not feed back into Value.
 */
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Composer.Common.Services;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Model.Properties;
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundImagePropertyVM : DesignCompositePropertyVM
    {
        /// <summary>
        /// Backing field for the asset whose events this object is subscribed to; only the
        /// BackgroundAsset setter should replace it, so the subscriptions move with it.
        /// </summary>
        protected AssetModel m_refBackgroundAsset;

        public AssetModel BackgroundAsset
        {
            get { return this.m_refBackgroundAsset; }
            // Assigning the same reference again does nothing. Otherwise subscriptions are moved
            // from the old asset to the new one before listeners are notified, and a null on
            // either side just skips that half.
            set
            {
                AssetModel refOldValue = this.m_refBackgroundAsset;
                if (this.m_refBackgroundAsset != value)
                {
                    this.m_refBackgroundAsset = value;
                    HandleBackgroundAssetChanged(refOldValue, this.m_refBackgroundAsset);
                    this.NotifyPropertyChanged("BackgroundAsset");
                }
            }
        }

        public DesignBackgroundImagePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        { }

        /// <summary>
        /// True while this object is itself writing the model; the handlers below then skip
        /// UpdateValueFromModel, so a half-finished write is not read back into Value.
        /// </summary>
        private bool m_bIgnoreModelChanges = false;

        /// <summary>
        /// The tracked asset is updated even while the flag is set, so after the space swaps its
        /// asset the Uri and property subscriptions still follow the live one.
        /// </summary>
        protected void OnBackgroundAssetChanged(object sender, IFWPropertyChangedEventArgs<AssetModel> args)
        {
            this.BackgroundAsset = args.NewValue;
            if (!m_bIgnoreModelChanges)
            {
                UpdateValueFromModel();
            }
        }

        protected void OnBackgroundAssetUriChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            if (!m_bIgnoreModelChanges)
            {
                UpdateValueFromModel();
            }
        }

        /// <summary>
        /// Only modifications whose original source is a ResourcePropertyValueModel cause a
        /// re-read; other modified properties of the asset are ignored.
        /// </summary>
        protected void OnModelPropertyModified(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (!m_bIgnoreModelChanges && refArgs.OriginalSource is ResourcePropertyValueModel)
            {
                UpdateValueFromModel();
            }
        }

        /// <summary>
        /// Both owners are cast to SpaceModel unchecked, so an owner of another CompositeModel type
        /// makes the cast null and the event subscription throws. BackgroundAsset is cleared first,
        /// which drops the old asset's subscriptions before the base class switches the owner.
        /// </summary>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                this.BackgroundAsset = null;
                (refOldValue as SpaceModel).BackgroundAssetChanged -= OnBackgroundAssetChanged;
            }
            base.HandleOwnerModelChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                (refNewValue as SpaceModel).BackgroundAssetChanged += OnBackgroundAssetChanged;

                this.BackgroundAsset = (refNewValue as SpaceModel).BackgroundAsset;
            }
            UpdateValueFromModel();
        }

        protected virtual void HandleBackgroundAssetChanged(AssetModel refOldValue, AssetModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.UriChanged -= OnBackgroundAssetUriChanged;
                refOldValue.ModelPropertyModified -= OnModelPropertyModified;
            }
            if (refNewValue != null)
            {
                refNewValue.UriChanged += OnBackgroundAssetUriChanged;
                refNewValue.ModelPropertyModified += OnModelPropertyModified;
            }
        }

        /// <summary>
        /// Without an owner nothing happens. No asset, a Uri that is not a
        /// ResourcePropertyValueModel, or a resource whose family is missing or not named "Image"
        /// all give null. For example, if the family library maps the extension of a resource file
        /// "bg.png" to a family named "Image", Value becomes a DesignResourceValueVM wrapping that
        /// resource.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            if (this.OwnerModel != null)
            {
                SpaceModel refModel = this.OwnerModel as SpaceModel;
                if (refModel.BackgroundAsset != null)
                {
                    if (refModel.BackgroundAsset.Uri is ResourcePropertyValueModel)
                    {
                        // Uses the extension-based helper in DesignBackgroundTypePropertyVM, so
                        // both background properties classify the same asset alike.
                        DesignResourceFamily refResourceFamily = DesignBackgroundTypePropertyVM.GetResourceFamily(this.ServicesLocator, refModel.BackgroundAsset.Uri as ResourcePropertyValueModel);
                        if (refResourceFamily != null && refResourceFamily.Name == "Image")
                        {
                            ResourceModel refResourceModel = (refModel.BackgroundAsset.Uri as ResourcePropertyValueModel).Resource;
                            if (refResourceModel != null)
                            {
                                this.Value = new DesignResourceValueVM(refResourceModel);
                            }
                        }
                        else
                        {
                            this.Value = null;
                        }
                    }
                    else if (refModel.BackgroundAsset.Uri is CMSResourcePropertyValueModel)
                    {
                        throw new Exception("Invalid for now");
                    }
                    else
                    {
                        this.Value = null;
                    }
                }
                else
                {
                    this.Value = null;
                }
            }
        }

        /// <summary>
        /// A Value of any other DesignValueVM type writes nothing.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            this.m_bIgnoreModelChanges = true;

            // A null Value writes nothing here; choosing the default clears the background asset
            // in SetValue.
            if (this.Value != null)
            {
                if (this.Value is DesignResourceValueVM)
                {
                    SetBackgroundImageAsset((this.Value as DesignResourceValueVM).Resource);                    
                }
                else if (this.Value is DesignCmsResourceValueVM)
                {
                    SetBackgroundImageAsset((this.Value as DesignCmsResourceValueVM).Resource);
                }
            }

            this.m_bIgnoreModelChanges = false;
        }

        /// <summary>
        /// Detaches the resource from the current asset's Uri before dropping the asset from the
        /// space. It then asks the resources library service to refresh, if one is registered. A
        /// null space does nothing, and a space with no asset still gets the refresh.
        /// </summary>
        private void RemoveReferenceOnBackgroundAsset(SpaceModel refModel)
        {
            if (refModel != null)
            {
                if (refModel.BackgroundAsset != null)
                {
                    if (refModel.BackgroundAsset.Uri is ResourcePropertyValueModel)
                    {
                        (refModel.BackgroundAsset.Uri as ResourcePropertyValueModel).Resource = null;
                    }
                    refModel.BackgroundAsset = null;
                }
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IResourcesLibraryService>())
                {
                    this.ServicesLocator.Resolve<IResourcesLibraryService>().Refresh();
                }
            }
        }

        /// <summary>
        /// Replaces the space's background with an asset referencing refResourceModel; without an
        /// owner nothing happens.
        /// </summary>
        public void SetBackgroundImageAsset(ResourceModel refResourceModel)
        {
            if (this.OwnerModel != null)
            {
                SpaceModel refModel = this.OwnerModel as SpaceModel;
                // If another design composite is registered for this space under the "DBIP_SBIA"
                // key, its "Background" property is set to the explicit value "Image" and that
                // reference is removed, before the asset is rebuilt.
                DesignLocalCompositeVM otherDesignLocalComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refModel, "DBIP_SBIA");
                if (otherDesignLocalComposite != null)
                {
                    DesignPropertyVM refProperty = otherDesignLocalComposite.GetProperty("Background");					
                    if (refProperty != null)
					{
                        refProperty.SetValue(new DesignExplicityValueVM("Image"));						
					}
                    otherDesignLocalComposite.RemoveReference("DBIP_SBIA");
                }

                RemoveReferenceOnBackgroundAsset(refModel);

                // The removal above sets the asset to null, so a new one is normally created here,
                // named after the space: a space named "Lobby" gets an asset named
                // "Lobby-Background".
                if (refModel.BackgroundAsset == null)
                {
                    refModel.BackgroundAsset = new AssetModel();
                    refModel.BackgroundAsset.Name = refModel.Name + "-Background";
                }
                refModel.BackgroundAsset.Uri = new ResourcePropertyValueModel
                {
                    Resource = refResourceModel
                };
            }
        }


        /// <summary>
        /// Values that fail CheckValueValid, and any value while there is no owner, are ignored.
        /// Any other accepted value type leaves Value untouched but still runs
        /// UpdateModelFromValue, which rewrites the model from the current Value.
        /// </summary>
        public override void SetValue(DesignValueVM refProperty)
        {
            if (CheckValueValid(refProperty) && OwnerModel!=null)
            {
                if (refProperty is DesignResourceValueVM)
                {
                    this.Value = refProperty;
                }
                else if (refProperty is DesignCmsResourceValueVM)
                {
                    this.Value = refProperty;
                }
                else if (refProperty is DesignDefaultValueVM)
                {
                    // The default value clears Value and removes the background image it showed
                    // from the model; a background of another kind is left as it is.
                    if (this.Value != null)
                    {
                        this.Value = null;
                        this.m_bIgnoreModelChanges = true;
                        RemoveReferenceOnBackgroundAsset(this.OwnerModel as SpaceModel);
                        this.m_bIgnoreModelChanges = false;
                    }
                }
                UpdateModelFromValue();
            }
        }

        /// <summary>
        /// Removing this property is refused by throwing.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }
    }
}
