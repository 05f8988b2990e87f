/*
 * Derives the background type of the owning SpaceModel. Value holds an explicit value naming the
 * resource family of the space's background asset, or "Color" when there is none. The same
 * subscriptions as in the image property trigger UpdateValueFromModel to recompute it: the space
 * swapping its asset, the asset's Uri changing, and a resource property being modified. Writing
 * acts only on "Color", for which UpdateModelFromValue strips the background asset from the space;
 * any other value changes Value alone. GetResourceFamily classifies a resource by the extension of
 * its file path and is shared with the image property.
 */
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Composer.Common.Services;
using SellaNex.Presentation.Model.Properties;
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Librairies;
using System.Linq;
using SellaNex.Presentation.Model;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundTypePropertyVM : DesignCompositePropertyVM
    {
        /// <summary>
        /// Backing field for the asset whose events this object is subscribed to; it is replaced
        /// only through the BackgroundAsset setter, so the subscriptions move with it.
        /// </summary>
        protected AssetModel m_refBackgroundAsset;

        public AssetModel BackgroundAsset
        {
            get { return this.m_refBackgroundAsset; }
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

        public DesignBackgroundTypePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        { }

        /// <summary>
        /// Raised by SetValue around UpdateModelFromValue, so the asset events caused by clearing
        /// the background do not recompute Value.
        /// </summary>
        private bool m_bIgnoreModelChanges = false;

        /// <summary>
        /// BackgroundAsset is updated even while the flag is set, so the Uri and property
        /// subscriptions keep following the space's live asset.
        /// </summary>
        protected void OnModelBackgroundAssetChanged(object sender, IFWPropertyChangedEventArgs<AssetModel> args)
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

        protected void OnModelPropertyModified(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (!m_bIgnoreModelChanges && refArgs.OriginalSource is ResourcePropertyValueModel)
            {
                UpdateValueFromModel();
            }
        }

        /// <summary>
        /// Here the base class switches the owner before the old space is unsubscribed. Both owners
        /// are cast to SpaceModel unchecked, so an owner of another CompositeModel type makes the
        /// cast null and the subscription throws.
        /// </summary>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleOwnerModelChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                this.BackgroundAsset = null;
                (refOldValue as SpaceModel).BackgroundAssetChanged -= OnModelBackgroundAssetChanged;
            }
            if (refNewValue != null)
            {
                (refNewValue as SpaceModel).BackgroundAssetChanged += OnModelBackgroundAssetChanged;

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
        /// A Uri that is a ResourcePropertyValueModel gives the name of its resource family, such
        /// as "Image". No asset, no Uri, another Uri type, or a family that cannot be found all
        /// give "Color". Without an owner Value is left unchanged.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            if (this.OwnerModel != null)
            {
                if ((this.OwnerModel as SpaceModel).BackgroundAsset != null &&
                    (this.OwnerModel as SpaceModel).BackgroundAsset.Uri != null &&
                    (this.OwnerModel as SpaceModel).BackgroundAsset.Uri is ResourcePropertyValueModel
                   )
                {
                    ResourcePropertyValueModel refImagePropertyValue = (this.OwnerModel as SpaceModel).BackgroundAsset.Uri as ResourcePropertyValueModel;
                    DesignResourceFamily refResourceFamily = GetResourceFamily(this.ServicesLocator, refImagePropertyValue);
                    if (refResourceFamily != null)
                    {
                        this.Value = new DesignExplicityValueVM(refResourceFamily.Name);
                    }
                    else
                    {
                        this.Value = new DesignExplicityValueVM("Color");
                    }
                }
                else
                {
                    this.Value = new DesignExplicityValueVM("Color");
                }
            }
        }

        /// <summary>
        /// Only an explicit "Color" value writes. The resource is detached from the asset's Uri,
        /// then the Uri and the asset are cleared, and the resources library refreshes when the
        /// service is registered. The refresh runs even when the space had no asset.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            if (this.OwnerModel != null && this.Value is DesignExplicityValueVM &&
                (this.Value as DesignExplicityValueVM).ExplicitValue.ToString() == "Color")
            {
                if ((this.OwnerModel as SpaceModel).BackgroundAsset != null)
                {
                    if ((this.OwnerModel as SpaceModel).BackgroundAsset.Uri is ResourcePropertyValueModel)
                    {
                        ((this.OwnerModel as SpaceModel).BackgroundAsset.Uri as ResourcePropertyValueModel).Resource = null;
                    }
                    (this.OwnerModel as SpaceModel).BackgroundAsset.Uri = null;
                    (this.OwnerModel as SpaceModel).BackgroundAsset = null;
                }
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IResourcesLibraryService>())
                {
                    this.ServicesLocator.Resolve<IResourcesLibraryService>().Refresh();
                }
            }
        }

        /// <summary>
        /// Values that fail CheckValueValid, and any value while there is no owner, are ignored. An
        /// explicit value replaces Value and the default clears it to null. Both then pass through
        /// UpdateModelFromValue with the flag raised, so only "Color" changes the model.
        /// </summary>
        public override void SetValue(DesignValueVM refProperty)
        {
            if (CheckValueValid(refProperty) && OwnerModel!=null)
            {
                if (refProperty is DesignExplicityValueVM)
                {
                    this.Value = refProperty;
                }
                else if (refProperty is DesignDefaultValueVM)
                {
                    this.Value = null;
                }
                this.m_bIgnoreModelChanges = true;
                UpdateModelFromValue();
                this.m_bIgnoreModelChanges = false;
            }
        }

        /// <summary>
        /// Removing this property is refused by throwing.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        #region utilities

        /// <summary>
        /// Returns the family that the IResourceFamilyLibrary service maps to the extension of the
        /// resource's default value. It returns null when the resource or its default value is
        /// missing, when the default is neither a DataUriValueModel nor an ExplicitUriValueModel,
        /// or when its path is blank or has no dot. refPropertyValue itself must not be null.
        /// </summary>
        public static DesignResourceFamily GetResourceFamily(IIFWServicesLocator refServicesLocator, ResourcePropertyValueModel refPropertyValue)
        {
            if (refPropertyValue.Resource != null && refPropertyValue.Resource.DefaultValue != null)
            {
                string sExtension = null;
                if (refPropertyValue.Resource.DefaultValue is DataUriValueModel &&
                    !string.IsNullOrWhiteSpace((refPropertyValue.Resource.DefaultValue as DataUriValueModel).DataRelativePath) &&
                    (refPropertyValue.Resource.DefaultValue as DataUriValueModel).DataRelativePath.Contains('.'))
                {
                    // The extension runs from the last dot to the end of the path, so
                    // "images/bg.png" gives ".png", while a dot only in a folder name, as in
                    // "v1.2/bg", gives ".2/bg".
                    sExtension = (refPropertyValue.Resource.DefaultValue as DataUriValueModel).DataRelativePath;
                    sExtension = sExtension.Substring(sExtension.LastIndexOf('.'));
                    return refServicesLocator.Resolve<IResourceFamilyLibrary>().GetResourceFamilyByExtension(sExtension);
                }
                else if (refPropertyValue.Resource.DefaultValue is ExplicitUriValueModel &&
                    (refPropertyValue.Resource.DefaultValue as ExplicitUriValueModel).ExplicitUri != null &&
                    !string.IsNullOrWhiteSpace((refPropertyValue.Resource.DefaultValue as ExplicitUriValueModel).ExplicitUri.LocalPath) &&
                    (refPropertyValue.Resource.DefaultValue as ExplicitUriValueModel).ExplicitUri.LocalPath.Contains('.'))
                {
                    // Only the URI's LocalPath is used, so a query string plays no part: a URI
                    // ending in "bg.jpg?x=1" gives ".jpg".
                    sExtension = (refPropertyValue.Resource.DefaultValue as ExplicitUriValueModel).ExplicitUri.LocalPath;
                    sExtension = sExtension.Substring(sExtension.LastIndexOf('.'));
                }
                if (sExtension != null)
                {
                    return refServicesLocator.Resolve<IResourceFamilyLibrary>().GetResourceFamilyByExtension(sExtension);
                }
            }
            return null;
        }

        #endregion
    }
}
