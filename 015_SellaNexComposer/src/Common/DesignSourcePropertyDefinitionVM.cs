/*
 * Defines a model property whose value is a resource URI, linking it to a resource family such as
 * "Image", "Video" or "Audio". The constructor resolves that family, either from an explicit name
 * or from the property's "Composer" metadata role, and may rename a "Content" property after it.
 * The family and an icon flag then choose the editor, an optional filter keeps icons out of plain
 * image pickers, and multi-selection editing requires assets from one domain component.
 */
using System;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Uris;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Services;
using SellaNex.Composer.Extensibility.Librairies;

namespace SellaNex.Composer.Common
{
    public class DesignSourcePropertyDefinitionVM : DesignModelPropertyDefinitionVM, IResourcePropertyDefinition
    {
        // Fields
        protected bool m_bIsEditable;
        protected UriValueModel m_refDefaultUri;
        protected string m_strExplicitResourceFamilyName;
        /// <summary>
        /// True only when the metadata role is Icon; it selects IconSourcePropertyEditor.
        /// </summary>
        protected bool bIsIconProperty;

        // Properties
        public string AssociatedResourceFamilyName { get; protected set; }
        /// <summary>
        /// Set only for the Image role, to IsNotIconResource; otherwise left null.
        /// </summary>
        public ResourceFilterDelegate AssociatedResourceFilter { get; protected set; }

        public bool IsEditable
        {
            get
            {
                return m_bIsEditable;
            }
            protected set
            {
                if (m_bIsEditable != value)
                {
                    m_bIsEditable = value;
                }
            }
        }

        public UriValueModel DefaultUri
        {
            get
            {
                return m_refDefaultUri;
            }
            protected set
            {
                if (m_refDefaultUri != value)
                {
                    m_refDefaultUri = value;
                }
            }
        }

        // Constructors
        public DesignSourcePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartType, IFWPropertyInfo refPropertyInfos, UriValueModel refDefaultUri, string strRequestedResourceFamilyName, bool bEditable = false)
            : base(refServicesLocator, ePartType, refPropertyInfos)
        {
            this.IsEditable = bEditable;
            this.DefaultUri = refDefaultUri;
            // The family must be resolved before the rename below, which copies it into Name.
            // Example: a "Content" property with the Video role ends up named "Video".
            this.UpdateAssociatedResourceFamilyName(strRequestedResourceFamilyName);

            if (Name == "Content")
                Name = AssociatedResourceFamilyName;
        }

        // Methods
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM refComposite = refProvider as DesignLocalCompositeVM;

            // Unlike the background definitions, the model comes from the composite's Definition,
            // which must be a DesignLocalCompositeDefinitionVM; the provider itself must be a
            // DesignLocalCompositeVM.
            return new DesignSourcePropertyVM(refComposite.ServicesLocator, (refComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // An explicitly requested family clears the icon flag, so such properties always get
            // SourcePropertyEditor.
            if (AssociatedResourceFamilyName == "Image" && bIsIconProperty)
                return new IconSourcePropertyEditor(this.ServicesLocator, refProperty);

            return new SourcePropertyEditor(this.ServicesLocator, refProperty);
        }

        /// <summary>
        /// Allows editing several items together only if the provider is a
        /// CompositesSelectionAgregateVM and each composite is a DesignLocalAssetVM with the same
        /// DomainComponentName. A null domain name leaves the common name unset, so null, "X", "X"
        /// gives true while "X", "Y" gives false; an empty selection gives true.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            if (refProvider is CompositesSelectionAgregateVM)
            {
                CompositesSelectionAgregateVM refAgregate = refProvider as CompositesSelectionAgregateVM;
                string strCommonDomainName = null;
                foreach (DesignLocalCompositeVM refComposite in refAgregate.Composites)
                {
                    if (refComposite is DesignLocalAssetVM)
                    {
                        string strDomainName = ((refComposite as DesignLocalAssetVM).Definition as DesignLocalAssetDefinitionVM).DomainComponentName;
                        if (strCommonDomainName == null)
                            strCommonDomainName = strDomainName;
                        else if (strCommonDomainName != strDomainName)
                            return false;
                    }
                    else
                        return false;
                }
                return true;
            }
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected void UpdateAssociatedResourceFamilyName(string strRequestedResourceFamilyName = null)
        {
            // Both values are reset first so an explicit family name leaves no icon flag behind.
            AssociatedResourceFamilyName = null;
            bIsIconProperty = false;

            // An explicit family name wins and the metadata is not consulted at all.
            if (strRequestedResourceFamilyName != null)
            {
                this.AssociatedResourceFamilyName = strRequestedResourceFamilyName;
                return;
            }

            // Without an IFWComposerInfo under "Composer", or with role None, the constructor
            // fails with the exception below.
            var refComposerInfo = PropertyInfos.GetMetadata("Composer") as IFWComposerInfo;
            if (refComposerInfo != null && refComposerInfo.Role != IFWComposerResourceRole.None)
            {
                switch (refComposerInfo.Role)
                {
                    case IFWComposerResourceRole.Image:
                        AssociatedResourceFamilyName = "Image";
                        AssociatedResourceFilter = new ResourceFilterDelegate(IsNotIconResource);
                        break;
                    case IFWComposerResourceRole.Icon:
                        AssociatedResourceFamilyName = "Image";
                        bIsIconProperty = true;
                        break;
                    case IFWComposerResourceRole.Video:
                        AssociatedResourceFamilyName = "Video";
                        break;
                    case IFWComposerResourceRole.Document:
                        AssociatedResourceFamilyName = "Document";
                        break;
                    case IFWComposerResourceRole.Sound:
                        AssociatedResourceFamilyName = "Audio";
                        break;
                    case IFWComposerResourceRole.DeepZoom:
                        AssociatedResourceFamilyName = "Deep Zoom image";
                        break;
                    case IFWComposerResourceRole.Object3D:
                        AssociatedResourceFamilyName = "3D Model";
                        break;
                    case IFWComposerResourceRole.UnityApplication:
                        AssociatedResourceFamilyName = "Unity application";
                        break;
                    // Roles not listed leave AssociatedResourceFamilyName null without an error.
                    default:
                        break;
                }
            }
            else { throw new System.Exception("Invalid source definition !"); }
        }

        private bool IsIconResource(DesignResourceDefinition resource)
        {
            return resource.IsIconResource;
        }

        /// <summary>
        /// Used as the Image role's resource filter so icon resources are excluded.
        /// </summary>
        private bool IsNotIconResource(DesignResourceDefinition resource)
        {
            return !IsIconResource(resource);
        }
    }
}
