/*
 * Builds the design-time view model for a local external asset and generates presentation
 * templates from the asset's data definition. CreateStructure picks the definition's properties: a
 * "Rows" property if there is one, otherwise every bindable one. Each property goes through
 * CreateVisualForProperty, which dispatches by type to text, image, video, document, group or
 * collection builders; the group and collection builders recurse into nested types. Sample values,
 * taken from the first item of a collection, decide whether a field becomes a media asset or plain
 * text. AddViewToSelection and AddViewWithPosition either inject a mashup from the asset type's
 * template file or insert the generated structure through the presentation service.
 * GetExternalAssetPopUpMenu fills ExcelFilePath and ExcelContainingFolder, which the two Excel
 * commands read, and every part builder shares the instance counter nNextItemId to name unnamed
 * parts.
 */
#region Usings declaration

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Protocols.Excel;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Referencing;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Dynamic;
using SellaNex.Interfaces;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.XmlModel.Interfaces;

#endregion Usings declaration

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Presentation item linked to an <see cref="ExternalAssetModel"/>.
    /// </summary>
    public class DesignLocalExternalAssetVM : DesignLocalCompositeVM
    {
        #region Constants declaration

        /// <summary>
        /// Alias for external asset.
        /// </summary>
        public static string c_strALIAS_ASSOCIATED_IA = "ASSOCIATED_IA";

        #endregion Constants declaration

        #region Enums definition

        #endregion Enums definition

        #region Fields declaration

        /// <summary>
        /// Counter used to name generated items.
        /// </summary>
        private long nNextItemId;

        /// <summary>
        /// Extensions of values displayed as images.
        /// </summary>
        private static string[] IMAGE_EXTENSIONS = new string[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        /// <summary>
        /// Extensions of values displayed as videos.
        /// </summary>
        private static string[] VIDEO_EXTENSIONS = new string[] { ".wmv", ".avi", ".mp4", ".webm", ".mkv", ".flv", ".mov" };

        /// <summary>
        /// Extensions of values displayed as documents.
        /// </summary>
        private static string[] DOCUMENT_EXTENSIONS = new string[] { ".xps", ".pdf" };

        #endregion Fields declaration

        #region Properties declaration

        #region ExternalAssetType
        /// <summary>
        /// Backing field for ExternalAssetType; in this class it is written only by the setter
        /// below, so each change runs the hook and both notifications.
        /// </summary>
        protected DesignCatalogExternalAssetVM m_refExternalAssetType;
        /// <summary>
        /// External asset type.
        /// </summary>
        public DesignCatalogExternalAssetVM ExternalAssetType
        {
            set
            {
                // The old value is captured before assignment so both the hook and the typed event
                // receive the previous type.
                DesignCatalogExternalAssetVM refOldValue = m_refExternalAssetType;
                // Assigning the value already held is a no-op: no hook call and no notifications.
                if (m_refExternalAssetType != value)
                {
                    m_refExternalAssetType = value;
                    // Order matters: the virtual hook runs first with the new value already
                    // stored, then the binding notification, then the typed event with old and new
                    // values.
                    HandleExternalAssetTypeChanged(refOldValue, m_refExternalAssetType);
                    NotifyPropertyChanged("ExternalAssetType");
                    RaiseExternalAssetTypeChanged(refOldValue, m_refExternalAssetType);
                }
            }
            get
            {
                return m_refExternalAssetType;
            }
        }
        /// <summary>
        /// Occurs when <see cref="ExternalAssetType"/> changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignCatalogExternalAssetVM> ExternalAssetTypeChanged;
        /// <summary>
        /// Sends old and new values to ExternalAssetTypeChanged subscribers; with none attached
        /// nothing happens.
        /// </summary>
        protected void RaiseExternalAssetTypeChanged(DesignCatalogExternalAssetVM refOldValue, DesignCatalogExternalAssetVM refNewValue)
        {
            if (ExternalAssetTypeChanged != null)
            {
                ExternalAssetTypeChanged(this, new IFWPropertyChangedEventArgs<DesignCatalogExternalAssetVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        
        #region ReferencesAggregator
        /// <summary>
        /// Backing field for ReferencesAggregator; its setter follows the same compare, hook,
        /// notify, raise order as ExternalAssetType.
        /// </summary>
        protected DesignReferencesAggregatorVM m_refReferencesAggregator;
        /// <summary>
        /// References aggregator of this item.
        /// </summary>
        public DesignReferencesAggregatorVM ReferencesAggregator
        {
            set
            {
                DesignReferencesAggregatorVM refOldValue = m_refReferencesAggregator;
                if (m_refReferencesAggregator != value)
                {
                    m_refReferencesAggregator = value;
                    // The hook sees the new value already stored, before listeners are notified.
                    HandleReferencesAggregatorChanged(refOldValue, m_refReferencesAggregator);
                    NotifyPropertyChanged("ReferencesAggregator");
                    RaiseReferencesAggregatorChanged(refOldValue, m_refReferencesAggregator);
                }
            }
            get
            {
                return m_refReferencesAggregator;
            }
        }
        /// <summary>
        /// Occurs when <see cref="ReferencesAggregator"/> changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignReferencesAggregatorVM> ReferencesAggregatorChanged;
        /// <summary>
        /// Sends old and new values to ReferencesAggregatorChanged subscribers; nothing happens
        /// when there are none.
        /// </summary>
        protected void RaiseReferencesAggregatorChanged(DesignReferencesAggregatorVM refOldValue, DesignReferencesAggregatorVM refNewValue)
        {
            if (ReferencesAggregatorChanged != null)
            {
                ReferencesAggregatorChanged(this, new IFWPropertyChangedEventArgs<DesignReferencesAggregatorVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ExcelFilePath

        /// <summary>
        /// Starts empty rather than null; GetExternalAssetPopUpMenu resets and refills it, and
        /// CanExecuteEditInExcel reads it.
        /// </summary>
        protected string m_refExcelFilePath = "";
        /// <summary>
        /// Path to the excel file linked to this asset.
        /// </summary>
        public string ExcelFilePath
        {
            set
            {
                if (m_refExcelFilePath != value)
                {
                    m_refExcelFilePath = value;
                    NotifyPropertyChanged("ExcelFilePath");
                }
            }
            get
            {
                return m_refExcelFilePath;
            }
        }

        #endregion
        #region ExcelContainingFolder

        /// <summary>
        /// Starts empty; it is filled with the directory part of ExcelFilePath and read by the
        /// open-location command.
        /// </summary>
        protected string m_refExcelContainingFolder = "";
        /// <summary>
        /// Folder containing the excel file linked to this asset.
        /// </summary>
        public string ExcelContainingFolder
        {
            set
            {
                if (m_refExcelContainingFolder != value)
                {
                    m_refExcelContainingFolder = value;
                    NotifyPropertyChanged("ExcelContainingFolder");
                }
            }
            get
            {
                return m_refExcelContainingFolder;
            }
        }

        #endregion

        #region EditInExcelCommand

        /// <summary>
        /// Command to edit excel file linked to this asset.
        /// </summary>
        public IFWDelegateCommand EditInExcel
        {
            // Assigned once in the constructor; the protected setter lets subclasses replace the
            // command.
            get;
            protected set;
        }

        #endregion
        #region OpenFileLocationCommand

        /// <summary>
        /// Command to open the folder containing the excel file linked to this asset.
        /// </summary>
        public IFWDelegateCommand OpenExcelFileLocation
        {
            get;
            protected set;
        }

        #endregion

        #endregion Properties declaration

        #region Construction

        /// <summary>
        /// Creates both Excel commands with their execute and can-execute delegates. The paths they
        /// read stay empty until GetExternalAssetPopUpMenu fills them, so until then neither
        /// command can execute.
        /// </summary>
        public DesignLocalExternalAssetVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            EditInExcel = new IFWDelegateCommand(ExecuteEditInExcel, CanExecuteEditInExcel);
            OpenExcelFileLocation = new IFWDelegateCommand(ExecuteOpenExcelFileLocation, CanExecuteOpenExcelFileLocation);
        }

        #endregion Construction

        #region Commands
        /// <summary>
        /// Hands the stored file path to Process.Start. Any failure is logged at high priority and
        /// not rethrown, including a file removed after the can-execute check.
        /// </summary>
        protected void ExecuteEditInExcel(object param)
        {
            try
            {
                Process.Start(ExcelFilePath);
            }
            catch (Exception e)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, e.Message, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
        }
        /// <summary>
        /// Enabled only when a path is set and the file exists at the moment of the check.
        /// </summary>
        protected bool CanExecuteEditInExcel(object param)
        {
            return !String.IsNullOrEmpty(ExcelFilePath) && File.Exists(ExcelFilePath);
        }
        /// <summary>
        /// Same pattern as ExecuteEditInExcel, but starts the containing folder instead of the
        /// file.
        /// </summary>
        protected void ExecuteOpenExcelFileLocation(object param)
        {
            try
            {
                Process.Start(ExcelContainingFolder);
            }
            catch (Exception e)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, e.Message, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
        }
        /// <summary>
        /// Enabled only when the folder path is set and the folder exists on disk.
        /// </summary>
        protected bool CanExecuteOpenExcelFileLocation(object param)
        {
            return !String.IsNullOrEmpty(ExcelContainingFolder) && Directory.Exists(ExcelContainingFolder);
        }
        #endregion
        #region Handlers appli

        /// <summary>
        /// Keeps ExternalAssetType in step with the composite definition. The old type is cleared
        /// first, then the type is copied from the new definition, which is read as a
        /// DesignLocalExternalAssetDefinitionVM. Both assignments go through the property setter,
        /// so listeners can see the clear and the new value as separate changes. The base handler
        /// runs last.
        /// </summary>
        protected override void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                ExternalAssetType = null;
            }

            if (refNewValue != null)
            {
                ExternalAssetType = (refNewValue as DesignLocalExternalAssetDefinitionVM).ExternalAssetType;
            }

            base.HandleDefinitionChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// Passes straight through to the base handler.
        /// </summary>
        protected override void HandleModelChanged(SellaNex.Presentation.Model.Common.CompositeModel refOldValue, SellaNex.Presentation.Model.Common.CompositeModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// Empty hook for subclasses; the ExternalAssetType setter calls it after storing the field
        /// and before raising notifications.
        /// </summary>
        protected virtual void HandleExternalAssetTypeChanged(DesignCatalogExternalAssetVM refOldValue, DesignCatalogExternalAssetVM refNewValue)
        {
        }
        /// <summary>
        /// Empty hook for subclasses; the ReferencesAggregator setter calls it after the field
        /// changes.
        /// </summary>
        protected virtual void HandleReferencesAggregatorChanged(DesignReferencesAggregatorVM refOldValue, DesignReferencesAggregatorVM refNewValue)
        {

        }
        /// <summary>
        /// Passes straight through to the base handler.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
           
            base.HandleIsSelectedChanged(refOldValue, refNewValue);
        }
        #endregion Handlers appli

        #region Methods appli
        /// <summary>
        /// Builds the default view for this asset from its definition. The properties used are the
        /// one named "Rows" when the definition has it, otherwise every bindable property. With
        /// exactly one property, its generated visual is returned on its own. Otherwise each
        /// property becomes a provider in an "AssetGrid" collection, and with no properties the
        /// empty grid is returned. Callers branch on whether the result is an AssetModel or a
        /// CollectionModel.
        /// </summary>
        protected VisualModel CreateStructure()
        {
            // Create group
            CollectionModel refContainerModel = new CollectionModel();
            // The name embeds the asset's Name; an asset called Products gives "Template for
            // <Products>".
            refContainerModel.Name = "Template for <" + Name + ">";
            refContainerModel.Visual = "AssetGrid";
            refContainerModel.Container = "Static";

            // Create axis
            PropertyModel refPropertyAxis = new PropertyModel() { Name = "Axis", Type = PartEnumType.String, ServicesLocator = ServicesLocator };
            // These shared layout property models are built once and then attached either to the
            // single child or to the grid below.
            refPropertyAxis.Value = new ValuePropertyValueModel() { ExplicitValue = "Vertical", ServicesLocator = ServicesLocator };

            // Size and item size

            PropertyModel refPropertyWidth = new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator };
            // The default layout is 800 by 600, with 800-by-50 items on a vertical axis; the same
            // 800 and 600 are passed to CreateVisualForProperty below.
            refPropertyWidth.Value = new ValuePropertyValueModel() { ExplicitValue = "800", ServicesLocator = ServicesLocator };

            PropertyModel refPropertyHeight = new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator };
            refPropertyHeight.Value = new ValuePropertyValueModel() { ExplicitValue = "600", ServicesLocator = ServicesLocator };

            PropertyModel refPropertyItemWidth = new PropertyModel() { Name = "ItemWidth", Type = PartEnumType.String, ServicesLocator = ServicesLocator };
            refPropertyItemWidth.Value = new ValuePropertyValueModel() { ExplicitValue = "800", ServicesLocator = ServicesLocator };
            PropertyModel refPropertyItemHeight = new PropertyModel() { Name = "ItemHeight", Type = PartEnumType.String, ServicesLocator = ServicesLocator };
            refPropertyItemHeight.Value = new ValuePropertyValueModel() { ExplicitValue = "50", ServicesLocator = ServicesLocator };

            // Background
            PropertyModel refPropertyBackgroundFlat = new PropertyModel() { Name = "BackgroundFlat", Type = PartEnumType.String, ServicesLocator = ServicesLocator };
            // Width and Height are typed Int, while ItemWidth, ItemHeight and BackgroundFlat are
            // typed String; all values are stored as strings.
            refPropertyBackgroundFlat.Value = new ValuePropertyValueModel() { ExplicitValue = "True", ServicesLocator = ServicesLocator };

            // Init parameters
            List<DesignPropertyDefinitionVM> lstProperties = new List<DesignPropertyDefinitionVM>();
            // A "Rows" property wins over all others, bindable or not; the bindable properties are
            // gathered only when there is none. If several properties share the name, First takes
            // the earliest.
            if (Definition.Properties.Count(item => item.Name == "Rows") != 0)
            {
                lstProperties.Add(Definition.Properties.First(item => item.Name == "Rows"));
            }
            else
            {
                foreach (DesignPropertyDefinitionVM refDescriptor in Definition.Properties)
                {
                    // Non-bindable properties are left out of the generated view.
                    if (!refDescriptor.IsBindable) continue;
                    lstProperties.Add(refDescriptor);
                }
            }

            // If only one property, no need to display a list
            if (lstProperties.Count == 1)
            {
                // Single-property case: the property's own visual is returned directly, with no
                // wrapping grid.
                string strBindingName = lstProperties[0].BindingName;
                // A binding stored with a "DomainComponent/" prefix is reduced to the part after
                // it, so "DomainComponent/Rows" becomes "Rows". The builders use the bare path for
                // external-asset values and add the prefix back only when they create binding
                // values.
                if (strBindingName.StartsWith("DomainComponent/"))
                {
                    String strPath = "DomainComponent/";

                    strBindingName = strBindingName.Substring(strPath.Length);
                }

                ContainableVisualModel refChildModel = CreateVisualForProperty(lstProperties[0].Name, strBindingName, lstProperties[0].ValueType, Model as ExternalAssetModel, "", null, 800, 600);
                refChildModel.Container = "Static";

                // For an asset named Products with a collection property Rows, a non-Excel asset
                // gives "Products - Rows" and an Excel asset gives "Products - Data".
                if (IsExcelExternalAsset() == false)
                {
                    refChildModel.Name = Name + " - " + refChildModel.Name;
                }
                else
                {
                    refChildModel.Name = Name + " - Data";
                }

                // Credit initial width/weight to child
                if (refChildModel.Visual != "DefaultText" && refChildModel.Visual != "DefaultRichText")
                {
                    // Text visuals keep the properties their builder set. Any other visual has its
                    // property list replaced by the six shared layout properties, so the width,
                    // height and other values its builder added are not kept.
                    refChildModel.Properties = new IFWObservableCollectionEx<PropertyModel>();

                    refChildModel.Properties.Add(refPropertyAxis);
                    refChildModel.Properties.Add(refPropertyWidth);
                    refChildModel.Properties.Add(refPropertyHeight);
                    refChildModel.Properties.Add(refPropertyItemWidth);
                    refChildModel.Properties.Add(refPropertyItemHeight);
                    refChildModel.Properties.Add(refPropertyBackgroundFlat);
                }

                // Returning here means the grid built above is discarded in this case.
                return refChildModel;
            }

            // Multi-property case: each property gets its own provider in the grid, with the same
            // prefix trimming as above.
            foreach (DesignPropertyDefinitionVM refDescriptor in lstProperties)
            {
                VisualCollectionItemProviderModel refProvider = new VisualCollectionItemProviderModel();

                string strBindingName = refDescriptor.BindingName;

                if (strBindingName.StartsWith("DomainComponent/"))
                {
                    String strPath = "DomainComponent/";

                    strBindingName = strBindingName.Substring(strPath.Length);
                }

                // Every child is built at the full 800 by 600, and CreateVisualForProperty returns
                // null for an unsupported type.
                refProvider.Visual = CreateVisualForProperty(refDescriptor.Name, strBindingName, refDescriptor.ValueType, Model as ExternalAssetModel, "", null, 800, 600);


                refContainerModel.Providers.Add(refProvider);
            }

            // The grid receives the axis, item size and flat background, but not the 800-by-600
            // Width and Height used in the single-child case.
            refContainerModel.Properties = new IFWObservableCollectionEx<PropertyModel>();
            refContainerModel.Properties.Add(refPropertyAxis);
            refContainerModel.Properties.Add(refPropertyItemWidth);
            refContainerModel.Properties.Add(refPropertyItemHeight);
            refContainerModel.Properties.Add(refPropertyBackgroundFlat);

            return refContainerModel;
        }

        /// <summary>
        /// Create template panel for property.
        /// </summary>
        /// <param name="strPropertyName">Name of the property.</param>
        /// <param name="strBindingName">Binding name of the property.</param>
        /// <param name="refPropertyType">Type of the property.</param>
        /// <param name="refExternalAsset">External asset linked to the panel.</param>
        /// <param name="strCurrentPath">Current path for this branch.</param>
        /// <param name="sampleData">Sample data set.</param>
        /// <param name="nWidth">Width of the panel.</param>
        /// <param name="nHeight">Height of the panel.</param>
        /// <returns>The created panel, or null if the type is not supported.</returns>
        protected ContainableVisualModel CreateVisualForProperty(string strPropertyName, string strBindingName, DesignTypeVM refPropertyType, ExternalAssetModel refExternalAsset, string strCurrentPath, object sampleData, int nWidth, int nHeight)
        {
            // Compute path
            string strPath = strCurrentPath;
            // Joins the parent path and this binding name with a slash only when a parent exists:
            // "" and "Price" give "Price", while "Rows" and "Price" give "Rows/Price". A null
            // binding name with an empty parent leaves the path empty, which is how collection
            // item templates are built.
            if (!String.IsNullOrEmpty(strPath))
            {
                strPath += "/";
            }
            strPath += strBindingName;

            // Dispatch is by the design type's runtime class: explicit (leaf) types, then complex
            // types, then collections, with the first match winning.
            DesignExplicitTypeVM refExplicit = refPropertyType as DesignExplicitTypeVM;

            if (refExplicit != null)
            {
                // Leaves go through extension matching on the sample value to choose text, image,
                // video or document.
                return CreateAssetForExplicitType(refExplicit, strPropertyName, strPath, refExternalAsset, sampleData, nWidth, nHeight);
            }

            DesignComplexTypeVM refComplex = refPropertyType as DesignComplexTypeVM;
            if (refComplex != null)
            {
                // Complex types become a group, recursing into their properties with strPath as
                // the new parent path.
                return CreateAssetForComplexType(refComplex, strPropertyName, strPath, refExternalAsset, sampleData, nWidth, nHeight);
            }

            DesignCollectionTypeVM refCollection = refPropertyType as DesignCollectionTypeVM;
            if (refCollection != null)
            {
                // Collections become an AssetGrid whose item template comes from a further
                // recursive call.
                return CreateAssetForCollection(refCollection, strPropertyName, strPath, refExternalAsset, sampleData, nWidth, nHeight);
            }

            // Any other design type gets no visual, and the null is returned to the caller.
            return null;
        }

        /// <summary>
        /// Chooses the asset kind for a leaf value from the sample data. A dynamic sample has the
        /// named property read from it; any other sample is used through ToString. If the resulting
        /// text contains a dot, the part from the last dot onward is looked up in the three
        /// extension lists. A match picks image, video or document, and everything else becomes
        /// text, including a missing name or sample.
        /// </summary>
        private AssetModel CreateAssetForExplicitType(DesignExplicitTypeVM refPropertyType, string strPropertyName, String strPropertyPath, ExternalAssetModel refExternalAsset, object sampleData, int nWidth, int nHeight)
        {
            // First let's try with file name
            if (!String.IsNullOrEmpty(strPropertyName) && sampleData != null)
            {
                string strValue = null;

                if (sampleData is IIFWDynamicType)
                {
                    object objectValue = null;

                    // A failed lookup or a null value leaves strValue null, which falls through to
                    // text.
                    if ((sampleData as IIFWDynamicType).GetDynamicPropertyValue(strPropertyName, out objectValue) && objectValue != null)
                    {
                        // Values are lowercased so extension matching ignores case.
                        strValue = objectValue.ToString().ToLower();
                    }
                }
                else
                {
                    strValue = sampleData.ToString().ToLower();
                }

                if (strValue != null && strValue.IndexOf('.') > -1)
                {
                    // The last dot is used, so "clip.final.mp4" gives ".mp4" and
                    // "photos/cover.jpg" gives ".jpg". A value such as "1.5" gives ".5", which
                    // matches no list and stays text.
                    string strExtension = strValue.Substring(strValue.LastIndexOf('.'));

                    if (IMAGE_EXTENSIONS.Contains(strExtension))
                    {
                        return CreateImageAssetForExplicitType(refPropertyType, strPropertyName, strPropertyPath, refExternalAsset, nWidth, nHeight);
                    }
                    if (VIDEO_EXTENSIONS.Contains(strExtension))
                    {
                        // Only ".wmv" selects the default video visual; every other listed video
                        // extension takes the VLC visual.
                        return CreateVideoAssetForExplicitType(refPropertyType, strPropertyName, strPropertyPath, refExternalAsset, (strExtension == ".wmv") ? true : false, nWidth, nHeight);
                    }
                    if (DOCUMENT_EXTENSIONS.Contains(strExtension))
                    {
                        // ".pdf" marks a PDF document and ".xps" an XPS document.
                        return CreateDocumentAssetForExplicitType(refPropertyType, strPropertyName, strPropertyPath, refExternalAsset, (strExtension == ".pdf") ? true : false, nWidth, nHeight);
                    }
                }
            }

            // Text is the fallback for a missing name, a missing sample, a failed lookup, no dot,
            // or an unlisted extension.
            return CreateTextAssetForExplicitType(refPropertyType, strPropertyName, strPropertyPath, refExternalAsset, nWidth, nHeight);
        }

        /// <summary>
        /// Builds a text asset with the fixed domain "Text" and visual "DefaultText". It adds a
        /// "Text" property holding the value, then the default font, size 20, a fixed colour,
        /// vertical centring and the given width and height.
        /// </summary>
        private AssetModel CreateTextAssetForExplicitType(DesignExplicitTypeVM refPropertyType, string strPropertyName, string strPropertyPath, ExternalAssetModel refExternalAsset, int nWidth, int nHeight)
        {
            AssetModel refChildModel = new AssetModel() { ServicesLocator = ServicesLocator };

            if (!String.IsNullOrEmpty(strPropertyName))
            {
                refChildModel.Name = strPropertyName;
            }
            else
            {
                // Unnamed parts get "GeneratedAsset" plus the counter, such as "GeneratedAsset0"
                // and then "GeneratedAsset1". Every builder on this instance shares the counter
                // and nothing resets it, so the numbers keep rising across calls.
                refChildModel.Name = "GeneratedAsset" + (nNextItemId++).ToString();
            }

            refChildModel.Domain = new ValuePropertyValueModel() { ExplicitValue = "Text", ServicesLocator = ServicesLocator };

            refChildModel.Visual = "DefaultText";
            refChildModel.Properties = new IFWObservableCollectionEx<PropertyModel>();

            PropertyModel refTextProperty = new PropertyModel() { Name = "Text", Type = PartEnumType.Url, ServicesLocator = ServicesLocator };
            if (refExternalAsset != null)
            {
                refTextProperty.Value = new ExternalAssetPropertyValueModel() { Composite = refExternalAsset, PropertyPath = strPropertyPath, ServicesLocator = ServicesLocator };
            }
            else
            {
                refTextProperty.Value = new BindingPropertyValueModel() { BindingOriginalString = "current://DomainComponent/" + strPropertyPath, PropertyPath = "DomainComponent/" + strPropertyPath, ServicesLocator = ServicesLocator };
            }

            refChildModel.Properties.Add(refTextProperty);
            // The font comes from the helper's default typeface, serialized to a string.
            refChildModel.Properties.Add(new PropertyModel() { Name = "Font", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = SellaNex.Helpers.IFWFontHelper.DefaultTypeface.Serialize().ToString(), ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "FontSize", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "20", ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "FontColor", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "#FF262626", ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "VerticalAlignment", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "Center", ServicesLocator = ServicesLocator } });
            // Sizes are written with the invariant culture so the stored strings do not depend on
            // the machine's number format.
            refChildModel.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });

            return refChildModel;
        }

        /// <summary>
        /// Same shape as the text builder, but with domain "Image", visual "DefaultImage" and a
        /// "Source" property, followed only by width and height.
        /// </summary>
        private AssetModel CreateImageAssetForExplicitType(DesignExplicitTypeVM refPropertyType, string strPropertyName, string strPropertyPath, ExternalAssetModel refExternalAsset, int nWidth, int nHeight)
        {
            AssetModel refChildModel = new AssetModel() { ServicesLocator = ServicesLocator };

            if (!String.IsNullOrEmpty(strPropertyName))
            {
                refChildModel.Name = strPropertyName;
            }
            else
            {
                refChildModel.Name = "GeneratedAsset" + (nNextItemId++).ToString();
            }

            refChildModel.Domain = new ValuePropertyValueModel() { ExplicitValue = "Image", ServicesLocator = ServicesLocator };

            refChildModel.Visual = "DefaultImage";
            refChildModel.Properties = new IFWObservableCollectionEx<PropertyModel>();

            PropertyModel refSourceProperty = new PropertyModel() { Name = "Source", Type = PartEnumType.Url, ServicesLocator = ServicesLocator };
            if (refExternalAsset != null)
            {
                refSourceProperty.Value = new ExternalAssetPropertyValueModel() { Composite = refExternalAsset, PropertyPath = strPropertyPath, ServicesLocator = ServicesLocator };
            }
            else
            {
                refSourceProperty.Value = new BindingPropertyValueModel() { BindingOriginalString = "current://DomainComponent/" + strPropertyPath, PropertyPath = "DomainComponent/" + strPropertyPath, ServicesLocator = ServicesLocator };
            }

            refChildModel.Properties.Add(refSourceProperty);
            refChildModel.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });

            return refChildModel;
        }

        /// <summary>
        /// Video counterpart of the image builder; bWmvVideo chooses between the default and the
        /// VLC visual.
        /// </summary>
        private AssetModel CreateVideoAssetForExplicitType(DesignExplicitTypeVM refPropertyType, string strPropertyName, string strPropertyPath, ExternalAssetModel refExternalAsset, bool bWmvVideo, int nWidth, int nHeight)
        {
            AssetModel refChildModel = new AssetModel() { ServicesLocator = ServicesLocator };

            if (!String.IsNullOrEmpty(strPropertyName))
            {
                refChildModel.Name = strPropertyName;
            }
            else
            {
                refChildModel.Name = "GeneratedAsset" + (nNextItemId++).ToString();
            }

            refChildModel.Domain = new ValuePropertyValueModel() { ExplicitValue = "Video", ServicesLocator = ServicesLocator };

            refChildModel.Visual = bWmvVideo ? "DefaultVideo" : "VlcVideo";
            refChildModel.Properties = new IFWObservableCollectionEx<PropertyModel>();

            PropertyModel refSourceProperty = new PropertyModel() { Name = "Source", Type = PartEnumType.Url, ServicesLocator = ServicesLocator };
            if (refExternalAsset != null)
            {
                refSourceProperty.Value = new ExternalAssetPropertyValueModel() { Composite = refExternalAsset, PropertyPath = strPropertyPath, ServicesLocator = ServicesLocator };
            }
            else
            {
                refSourceProperty.Value = new BindingPropertyValueModel() { BindingOriginalString = "current://DomainComponent/" + strPropertyPath, PropertyPath = "DomainComponent/" + strPropertyPath, ServicesLocator = ServicesLocator };
            }

            refChildModel.Properties.Add(refSourceProperty);
            refChildModel.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });

            return refChildModel;
        }

        /// <summary>
        /// Document counterpart of the image builder; bPdfDocument sets only the domain name, and
        /// PDF and XPS share the same visual.
        /// </summary>
        private AssetModel CreateDocumentAssetForExplicitType(DesignExplicitTypeVM refPropertyType, string strPropertyName, string strPropertyPath, ExternalAssetModel refExternalAsset, bool bPdfDocument, int nWidth, int nHeight)
        {
            AssetModel refChildModel = new AssetModel() { ServicesLocator = ServicesLocator };

            if (!String.IsNullOrEmpty(strPropertyName))
            {
                refChildModel.Name = strPropertyName;
            }
            else
            {
                refChildModel.Name = "GeneratedAsset" + (nNextItemId++).ToString();
            }

            refChildModel.Domain = new ValuePropertyValueModel() { ExplicitValue = (bPdfDocument) ? "PDF Document" : "XPS Document", ServicesLocator = ServicesLocator };

            refChildModel.Visual = "Horizontal Document";
            refChildModel.Properties = new IFWObservableCollectionEx<PropertyModel>();

            PropertyModel refSourceProperty = new PropertyModel() { Name = "Source", Type = PartEnumType.Url, ServicesLocator = ServicesLocator };
            if (refExternalAsset != null)
            {
                refSourceProperty.Value = new ExternalAssetPropertyValueModel() { Composite = refExternalAsset, PropertyPath = strPropertyPath, ServicesLocator = ServicesLocator };
            }
            else
            {
                refSourceProperty.Value = new BindingPropertyValueModel() { BindingOriginalString = "current://DomainComponent/" + strPropertyPath, PropertyPath = "DomainComponent/" + strPropertyPath, ServicesLocator = ServicesLocator };
            }

            refChildModel.Properties.Add(refSourceProperty);
            refChildModel.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refChildModel.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });

            return refChildModel;
        }

        /// <summary>
        /// Builds a group for a complex type. Its name comes from the property name, else from the
        /// type descriptor (a fixed row-template name for Excel assets), else a generated name.
        /// Only the type's bindable properties are used. With exactly one, the group is dropped and
        /// that property's visual is returned under a combined name. With several, each becomes a
        /// provider laid out as equal-width columns across the group.
        /// </summary>
        private ContainableVisualModel CreateAssetForComplexType(DesignComplexTypeVM refPropertyType, string strPropertyName, string strPropertyPath, ExternalAssetModel refExternalAsset, object sampleData, int nWidth, int nHeight)
        {
            DesignClassDefinitionVM refDescriptor = refPropertyType.ComplexType;

            CollectionModel refContainerModel = new CollectionModel() { ServicesLocator = ServicesLocator };

            if (!String.IsNullOrEmpty(strPropertyName))
            {
                refContainerModel.Name = strPropertyName;
            }
            else
            {
                DesignComplexTypeDefinitionVM refTypeDefinition = refDescriptor as DesignComplexTypeDefinitionVM;

                // A null name arrives from CreateAssetForCollection, which builds item templates
                // without one.
                if (refTypeDefinition != null && refTypeDefinition.TypeDescriptor != null && refTypeDefinition.TypeDescriptor.Name != null)
                {
                    // Excel assets get a fixed row-template name instead of the type's own name.
                    if (IsExcelExternalAsset())
                    {
                        refContainerModel.Name = "Data Template for each Row";
                    }
                    else
                    {
                        refContainerModel.Name = refTypeDefinition.TypeDescriptor.Name;
                    }
                }
                else
                {
                    refContainerModel.Name = "GeneratedComplexAsset" + (nNextItemId++).ToString();
                }
            }

            refContainerModel.Visual = "Group";

            refContainerModel.Properties = new IFWObservableCollectionEx<PropertyModel>();
            // Width and Height are Int properties, while InitialWidth and InitialHeight repeat the
            // same numbers as strings.
            refContainerModel.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refContainerModel.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refContainerModel.Properties.Add(new PropertyModel() { Name = "InitialWidth", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refContainerModel.Properties.Add(new PropertyModel() { Name = "InitialHeight", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });

            List<DesignPropertyDefinitionVM> lstProperties = new List<DesignPropertyDefinitionVM>();

            foreach (DesignPropertyDefinitionVM refDescriptorProp in refDescriptor.Properties)
            {
                if (!refDescriptorProp.IsBindable) continue;
                lstProperties.Add(refDescriptorProp);
            }

            // Sample data is usable only as a dynamic object; otherwise every child gets a null
            // sample and its leaves become text.
            IIFWDynamicType refDynamic = sampleData as IIFWDynamicType;

            if (lstProperties.Count == 1)
            {
                ContainableVisualModel refModel = null;
                object valueSample = null;

                if (refDynamic != null)
                {
                    // The property's value in the sample item steers the child's kind; an item
                    // whose Photo value is "a.png" makes Photo an image.
                    if (!refDynamic.GetDynamicPropertyValue(lstProperties[0].Name, out valueSample))
                    {
                        valueSample = null;
                    }
                }
                else
                {
                    valueSample = null;
                }


                // The group's path is passed as the parent, so the child's path nests under it;
                // the binding name is used as is, without the prefix trimming done in
                // CreateStructure.
                refModel = CreateVisualForProperty(lstProperties[0].Name, lstProperties[0].BindingName, lstProperties[0].ValueType, refExternalAsset, strPropertyPath, valueSample, nWidth, nHeight);
                refModel.Container = "Static";
                
                // With the group name "Data Template for each Row" and a property Name, the result
                // is "Data Template for each Row - Name".
                refModel.Name = refContainerModel.Name + " - " + refModel.Name;

                // Non-text children get an empty property list, dropping what their builder added;
                // text children keep theirs.
                if (refModel.Visual != "DefaultText" && refModel.Visual != "DefaultRichText")
                {
                    refModel.Properties = new IFWObservableCollectionEx<PropertyModel>();
                }


                return refModel;
            }
            else
            {
                // valueSample is shared across loop passes but reset on every branch, so no value
                // carries over from one property to the next.
                object valueSample = null;
                // With no bindable properties, nNb is zero and the group gets no columns.
                int nNb = lstProperties.Count;


                // Each column gets nWidth divided by the count of bindable properties.
                // Example: 800 wide with 4 properties
                // gives 200 per column, and each child is built 196 wide.
                int nSizes = (nNb > 0) ? nWidth / nNb : nWidth;



                // Counts columns so each child can be placed at the centre of its own column.
                int nColumnIndex = 0;
                // This loop walks the bindable-only list built above.
                foreach (DesignPropertyDefinitionVM refDescriptorProp in lstProperties)
                {
                    if (refDynamic != null)
                    {
                        if (!refDynamic.GetDynamicPropertyValue(refDescriptorProp.Name, out valueSample))
                        {
                            valueSample = null;
                        }
                    }
                    else
                    {
                        valueSample = null;
                    }

                    VisualCollectionItemProviderModel refProvider = new VisualCollectionItemProviderModel();

                    // Each child is built 4 narrower than its column, which leaves a gap between
                    // neighbours, and takes the group's full height.
                    refProvider.Visual = CreateVisualForProperty(refDescriptorProp.Name, refDescriptorProp.BindingName, refDescriptorProp.ValueType, refExternalAsset, strPropertyPath, valueSample, nSizes - 4, nHeight);

                    // The X and Y values are column centres within the group. Example: with nSizes
                    // 200 and nHeight 50, the third column (nColumnIndex = 2) sits at X = 2 * 200 + 100 = 500
                    // and Y = 25.
                    int nX = nColumnIndex * nSizes + nSizes / 2;
                    int nY = nHeight / 2;

                    // The child gets a "Resize" container, and its X and Y properties are appended
                    // after the builder's own properties.
                    refProvider.Visual.Container = "Resize";
                    refProvider.Visual.Properties.Add(new PropertyModel() { Name = "X", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nX.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
                    refProvider.Visual.Properties.Add(new PropertyModel() { Name = "Y", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nY.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });

                    refContainerModel.Providers.Add(refProvider);

                    nColumnIndex++;
                }

                return refContainerModel;
            }
        }

        /// <summary>
        /// Builds an AssetGrid for a collection property. Its data source reads the collection
        /// either from the external asset by path or through a binding on the current item. Its
        /// master template is the item type built recursively with no name or path, sized to the
        /// grid's item width by 50. The first item is fetched as sample data to choose media kinds
        /// for item fields: from the live asset when there is one, else from the sample passed in.
        /// </summary>
        private ContainableVisualModel CreateAssetForCollection(
            DesignCollectionTypeVM refCollectionType, string strPropertyName, string strPropertyPath, ExternalAssetModel refExternalAsset, object sampleData, int nWidth, int nHeight)
        {
            CollectionModel refCollectionModel = new CollectionModel() { ServicesLocator = ServicesLocator };

            if (!String.IsNullOrEmpty(strPropertyName))
            {
                refCollectionModel.Name = strPropertyName;
            }
            else
            {
                refCollectionModel.Name = "GeneratedCollection" + (nNextItemId++).ToString();
            }

            refCollectionModel.Visual = "AssetGrid";

            // Default dims to create products
            int iCollectionItemWidth = (int)(nWidth * 0.975);

            // Item width is 97.5% of the grid width, truncated: 800 gives 780, and 333 gives 324
            // from 324.675.
            refCollectionModel.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refCollectionModel.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Int, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = nHeight.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            refCollectionModel.Properties.Add(new PropertyModel() { Name = "ItemWidth", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = iCollectionItemWidth.ToString(CultureInfo.InvariantCulture), ServicesLocator = ServicesLocator } });
            // Items are 50 high on a vertical axis, matching the 50 used for the master template
            // below.
            refCollectionModel.Properties.Add(new PropertyModel() { Name = "ItemHeight", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "50", ServicesLocator = ServicesLocator } });
            refCollectionModel.Properties.Add(new PropertyModel() { Name = "Axis", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "Vertical", ServicesLocator = ServicesLocator } });

            refCollectionModel.Properties.Add(new PropertyModel() { Name = "InitialScrollEffect", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "False", ServicesLocator = ServicesLocator } });

            refCollectionModel.Properties.Add(new PropertyModel() { Name = "BackgroundFlat", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "True", ServicesLocator = ServicesLocator } });
            refCollectionModel.Properties.Add(new PropertyModel() { Name = "ShowControls", Type = PartEnumType.String, ServicesLocator = ServicesLocator, Value = new ValuePropertyValueModel() { ExplicitValue = "False", ServicesLocator = ServicesLocator } });

            // A single data-source provider supplies all items; its data source and master
            // template are set below before it is added.
            DataSourceCollectionItemProviderModel refProvider = new DataSourceCollectionItemProviderModel();

            if (refExternalAsset != null)
            {
                ExternalAssetPropertyValueModel refUriProperty = new ExternalAssetPropertyValueModel() { Composite = refExternalAsset, PropertyPath = strPropertyPath, ServicesLocator = ServicesLocator };

                // The contract holds the asset and path as its Uri value, the same pairing the
                // leaf builders use.
                refProvider.DataSource = new ContractModel() { Uri = refUriProperty, ServicesLocator = ServicesLocator };
            }
            else
            {
                // Without an asset, the Uri is a binding on the current item, as for nested
                // collections inside item templates.
                BindingPropertyValueModel refUriProperty = new BindingPropertyValueModel() { BindingOriginalString = "current://DomainComponent/" + strPropertyPath, PropertyPath = "DomainComponent/" + strPropertyPath, ServicesLocator = ServicesLocator };
                refProvider.DataSource = new ContractModel() { Uri = refUriProperty };

            }

            IIFWDynamicType refCollection = null;

            if (refExternalAsset != null)
            {
                // GetFirstDataForCollection looks up the property name, not strPropertyPath.
                refCollection = GetFirstDataForCollection(refExternalAsset.Name, strPropertyName);
            }
            else if (sampleData != null && sampleData is IIFWItemsCollection)
            {
                IIFWItemsCollection refSample = sampleData as IIFWItemsCollection;

                // Only a non-empty sample collection yields a first item, read at its StartIndex;
                // a non-dynamic item leaves the sample null.
                if (refSample.Count >= 1)
                {
                    object objValue = refSample.GetItemAt(refSample.StartIndex);

                    refCollection = objValue as IIFWDynamicType;
                }
            }

            // A null name and binding name with an empty parent give an empty path, so the item
            // template binds from the item itself. Passing null as the external asset makes all
            // its values bindings on the current item, and unnamed parts take generated names.
            VisualModel refMasterTemplate = CreateVisualForProperty(null, null, refCollectionType.ItemsType, null, "", refCollection, iCollectionItemWidth, 50);

            // A null template, from an unsupported item type, leaves the provider without a
            // master; the provider is added either way.
            if (refMasterTemplate != null)
            {
                refProvider.Master = new VisualPropertyValueModel() { Composite = refMasterTemplate, IsBinding = false, ServicesLocator = ServicesLocator };
            }

            refCollectionModel.Providers.Add(refProvider);

            return refCollectionModel;
        }

        /// <summary>
        /// Fetches the first item of a collection property from a live external asset so templates
        /// can be shaped by real values. It needs the presentation service, the asset found by
        /// name, the property found by path, and a non-null current value that is a non-empty items
        /// collection with a non-null first item. Any missing step returns null, and only the first
        /// two are logged. The result is that item as a dynamic object, or null if it is not one.
        /// </summary>
        private IIFWDynamicType GetFirstDataForCollection(string strExternalAssetName, string strPropertyPath)
        {
            // Get current value
            if (!ServicesLocator.HasService<IPresentationService>())
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No presentation service available !",SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return null;
            }

            IPresentationService refService = ServicesLocator.Resolve<IPresentationService>();
            // The asset is looked up by name through the presentation, so the instance read is the
            // one registered there.
            DesignLocalExternalAssetVM refIA = refService.Presentation.GetExternalAsset(strExternalAssetName);

            if (refIA == null)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unable to find service available !",SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return null;
            }

            DesignPropertyVM refProperty = refIA.GetProperty(strPropertyPath);
            if (refProperty == null || refProperty.CurrentValue == null)
            {
                return null;
            }

            IIFWItemsCollection refValues = refProperty.CurrentValue as IIFWItemsCollection;

            // Count is checked first so the read at StartIndex has an item to return.
            if (refValues == null || refValues.Count < 1)
            {
                return null;
            }

            object refValue = refValues.GetItemAt(refValues.StartIndex);

            if (refValue == null)
            {
                return null;
            }

            return refValue as IIFWDynamicType;
        }
        
        #endregion Methods appli
        #region Methods override

        /// <summary>
        /// Accepts only an ExternalAssetModel; any other composite model throws before base
        /// initialisation runs.
        /// </summary>
        public override void Initialise(CompositeModel refCompositeModel)
        {
            ExternalAssetModel refIAModel = refCompositeModel as ExternalAssetModel;
            if (refIAModel != null)
            {
                base.Initialise(refCompositeModel);
            }
            else
            {
                throw new Exception("Not an external asset model !");
            }
        }
        #endregion Methods override


        #region Methods
        /// <summary>
        /// Adds a view of this external asset to the current selection.
        /// </summary>
        public void AddViewToSelection()
        {
            IPresentationService refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();

            // The target is the last selected composite; when nothing is selected, or the
            // selection is itself an external asset, the selected space is used instead.
            CompositeModel refContainerModel = refSelectionService.GetLastSelectedModel<CompositeModel>();

            if (refContainerModel == null || refContainerModel is ExternalAssetModel)
            {
                refContainerModel = refSelectionService.GetSelectedSpace();
            }

            // A template file on the asset type takes precedence over the generated structure. The
            // file path joins the external-assets folder, the catalog's local path and the file
            // name with backslashes.
            if (refContainerModel != null && ExternalAssetType != null && ExternalAssetType.TemplateDesignAcceleratorFileName != null)
            {
                FoldersDefinition refFolders = refPresentationService.PresentationFolders;

                string strFile = refFolders.GetAbsoluteExternalAssetsFolder() + @"\" + ExternalAssetType.Catalog.LocalPath + @"\" + ExternalAssetType.TemplateDesignAcceleratorFileName;

                // Only names ending in "dax", in any case, are loaded as mashups; any other
                // template file name adds nothing and goes straight to the refresh.
                if (strFile.ToLower().EndsWith("dax"))
                {
                    ModelsMashupModel refMashup = ServicesLocator.Resolve<IStencilsService>().LoadMashup(strFile);

                    if (refContainerModel != null && refMashup != null)
                    {
                        Dictionary<string, AbstractModel> dicAssociations = new Dictionary<string, AbstractModel>();

                        // The mashup receives this asset's model under the ASSOCIATED_IA alias
                        // key.
                        dicAssociations[c_strALIAS_ASSOCIATED_IA] = Model;

                        ServicesLocator.Resolve<IStencilsService>().InjectMashup(refContainerModel, refMashup, dicAssociations, false);
                    }
                }
            }
            else
            {
                // Without a template file, the generated structure is added with index -1: an
                // AssetModel through AddAsset, a CollectionModel through
                // AddCollectionModelToINamedModel; any other result is not added.
                VisualModel refDefaultTemplateModel = CreateStructure();

                if (refDefaultTemplateModel is AssetModel)
                {
                    refPresentationService.AddAsset(refDefaultTemplateModel as AssetModel, refContainerModel, -1);
                }
                else if (refDefaultTemplateModel is CollectionModel)
                {
                    refPresentationService.AddCollectionModelToINamedModel(refDefaultTemplateModel as CollectionModel, refContainerModel, -1);
                }
            }

            // Force refresh to uncheck all booleans and update the business rule display
            ServicesLocator.Resolve<IDesignCompositeManager>().RefreshComposites();
        }

        /// <summary>
        /// Makes the same choice as AddViewToSelection but targets a given container at a given
        /// point and does not refresh composites afterwards. It returns at once when no services
        /// locator is set.
        /// </summary>
        public void AddViewWithPosition(INamedModel refContainerModel, Point ptPosition)
        {
            if (ServicesLocator == null) return;

            IPresentationService refPresentationService = ServicesLocator.Resolve<IPresentationService>();

            if (ExternalAssetType != null && ExternalAssetType.TemplateDesignAcceleratorFileName != null)
            {
                FoldersDefinition refFolders = refPresentationService.PresentationFolders;

                string strFile = refFolders.GetAbsoluteExternalAssetsFolder() + @"\" + ExternalAssetType.Catalog.LocalPath + @"\" + ExternalAssetType.TemplateDesignAcceleratorFileName;

                if (strFile.ToLower().EndsWith("dax"))
                {
                    ModelsMashupModel refMashup = ServicesLocator.Resolve<IStencilsService>().LoadMashup(strFile);

                    // The mashup path requires the container to be a CompositeModel; any other
                    // container adds nothing.
                    if (refContainerModel != null && refContainerModel is CompositeModel && refMashup != null)
                    {
                        Dictionary<string, AbstractModel> dicAssociations = new Dictionary<string, AbstractModel>();

                        dicAssociations[c_strALIAS_ASSOCIATED_IA] = Model;

                        List<AbstractModel> lstInjectedModels = ServicesLocator.Resolve<IStencilsService>().InjectMashup(refContainerModel as CompositeModel, refMashup, dicAssociations, false);

                        if (lstInjectedModels != null)
                        {
                            // Every injected containable visual is placed at the same point; other
                            // injected models are skipped.
                            foreach (ContainableVisualModel refChildModel in lstInjectedModels.OfType<ContainableVisualModel>())
                            {
                                ServicesLocator.Resolve<IPresentationService>().ConfigureContainableAtPosition(refChildModel, ptPosition);
                            }
                        }
                    }
                }
            }
            else
            {
                VisualModel refDefaultTemplateModel = CreateStructure();

                if (refDefaultTemplateModel is AssetModel)
                {
                    // The generated structure is placed at the point, with width and height
                    // arguments of 0.
                    refPresentationService.AddAssetWithPosition(refDefaultTemplateModel as AssetModel, refContainerModel as AbstractModel, ptPosition.X, ptPosition.Y, 0, 0);
                }
                else if (refDefaultTemplateModel is CollectionModel)
                {
                    refPresentationService.AddCollectionModelToINamedModelWithPosition(refDefaultTemplateModel as CollectionModel, refContainerModel, ptPosition, 0, 0);
                }


            }
        }

        /// <summary>
        /// Resolves the next selection before deleting. When a space is selected, the composite
        /// with the given reference tag in that space is looked up and returned; with no selected
        /// space the result is null. The asset is removed from the presentation in both cases.
        /// </summary>
        public override ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            ISelectableObject refSelected = null;

            SpaceModel refSelectedSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();

            if (refSelectedSpace != null)
            {
                refSelected = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSelectedSpace, strNewSelectionReferenceTag);
            }
            ServicesLocator.Resolve<IPresentationService>().Presentation.DeleteExternalAsset(this);

            return refSelected;

        }

        /// <summary>
        /// Check if external asset is an excel protocol.
        /// </summary>
        /// <returns>true if protocol is excel.</returns>
        public bool IsExcelExternalAsset()
        {
            // Each link of the chain is null-checked, so a missing type, catalog, descriptor or
            // protocol counts as not Excel; the protocol name is compared without regard to case.
            if (ExternalAssetType != null && ExternalAssetType.Catalog != null
                && ExternalAssetType.Catalog.Descriptor != null
                && ExternalAssetType.Catalog.Descriptor.Protocol != null
                && ExternalAssetType.Catalog.Descriptor.Protocol.ToLower() == "excel")
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Builds context-menu entries for Excel assets and returns an empty list for every other
        /// asset. It also refreshes ExcelFilePath and ExcelContainingFolder, which the two menu
        /// commands read, so it must run before those commands are used.
        /// </summary>
        public List<PopUpMenuItemInfos> GetExternalAssetPopUpMenu()
        {
            List<PopUpMenuItemInfos> popUpMenu = new List<PopUpMenuItemInfos>();


            if (IsExcelExternalAsset() && ExternalAssetType != null && ExternalAssetType.Catalog != null && ExternalAssetType.Catalog.Descriptor is IFWExternalAssetDescriptor)
            {
                // Both paths are cleared first so a location from an earlier call never remains
                // after a failed lookup.
                ExcelFilePath = "";
                ExcelContainingFolder = "";

                IFWExternalAssetDescriptor desc = (ExternalAssetType.Catalog.Descriptor as IFWExternalAssetDescriptor);

                try
                {
                    // The Excel location is read from the descriptor; a null result leaves both
                    // paths empty.
                    Uri excelLocationUri = IFWExternalAssetExcelProtocol.GetExcelFile(desc);
                    if (excelLocationUri != null)
                    {
                        ExcelFilePath = excelLocationUri.LocalPath;
                        // A file at Data\Products.xlsx gives the folder Data.
                        ExcelContainingFolder = Path.GetDirectoryName(ExcelFilePath);
                    }
                }
                catch (Exception e)
                {
                    // A failure is logged and the menu is still built; with empty paths, both
                    // commands then report that they cannot execute.
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not find excel location.", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }

                // Entries are ordered by IndexInMenu: edit at 0, open location at 1, then a
                // separator at 2.
                PopUpMenuItemInfos editInExcel = new PopUpMenuItemInfos();
                editInExcel.Header = "Edit in Excel";
                editInExcel.IndexInMenu = 0;
                editInExcel.Commands.Add(EditInExcel);
                popUpMenu.Add(editInExcel);

                PopUpMenuItemInfos openFileLocation = new PopUpMenuItemInfos();
                openFileLocation.Header = "Open file location";
                openFileLocation.IndexInMenu = 1;
                openFileLocation.Commands.Add(OpenExcelFileLocation);
                popUpMenu.Add(openFileLocation);

                PopUpMenuItemInfos separator = new PopUpMenuItemInfos();
                separator.IsSeparator = true;
                separator.IndexInMenu = 2;
                popUpMenu.Add(separator);
            }

            return popUpMenu;
        }

        /// <summary>
        /// Clearing ExternalAssetType through its setter runs the change hook and raises both
        /// notifications before the base disposes.
        /// </summary>
        public override void Dispose()
        {
            ExternalAssetType = null;
            base.Dispose();
        }
        #endregion Methods

        #region Events declaration

        #endregion Events declaration

        #region Events handling

        #endregion Events handling
    }
}
