/*
 * Presents one external asset of a catalog to the designer. The constructor takes the asset
 * summary and its owning catalog and derives the display name, icon, drop permission and design
 * accelerator file name from them. The icon comes from the summary when it has one. Otherwise it
 * comes from an "icons" entry of the catalog descriptor, resolved against the descriptor's source
 * location. When neither source applies, the field keeps its embedded default. Every property
 * raises a change notification only when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Web;

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Common.Helpers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Composer.Common
{
	public class DesignCatalogExternalAssetVM : IFWViewModel
	{
		protected IFWExternalAssetSummary m_refSummary = null;
		public IFWExternalAssetSummary Summary
		{
			get
			{
				return m_refSummary;
			}
			set
			{
				if (m_refSummary != value)
				{
                    m_refSummary = value;
					NotifyPropertyChanged("Summary");
				}
			}
		}
		protected string m_refName = null;
		public string Name
		{
			get
			{
				return m_refName;
			}
			set
			{
				if (m_refName != value)
				{
					m_refName = value;
					NotifyPropertyChanged("Name");
				}
			}
		}
		protected bool m_refIsConverter = false;
		public bool IsConverter
		{
			get { return m_refIsConverter; }
			set
			{
				if (m_refIsConverter != value)
				{
					m_refIsConverter = value;
					NotifyPropertyChanged("IsConverter");
				}
			}
		}
		/// <summary>
		/// Starts as the embedded default icon, so an asset with no icon from the summary or the
		/// descriptor still shows one.
		/// </summary>
		protected Uri m_refIcon = c_DEFAULT_EXTERNAL_ASSET_ICON;
		public Uri Icon
		{
			get
			{
				return m_refIcon;
			}
			set
			{
				if (m_refIcon != value)
				{
					m_refIcon = value;
					NotifyPropertyChanged("Icon");
				}
			}
		}
		protected bool m_refCanBeAddedToSpace = false;
		public bool CanBeAddedToSpace
		{
			get
			{
				return m_refCanBeAddedToSpace;
			}
			set
			{
				if (m_refCanBeAddedToSpace != value)
				{
					m_refCanBeAddedToSpace = value;
					NotifyPropertyChanged("CanBeAddedToSpace");
				}
			}
		}
  		protected string m_refTemplateDesignAcceleratorFileName = null;
		public string TemplateDesignAcceleratorFileName
		{
			get
			{
				return m_refTemplateDesignAcceleratorFileName;
			}
			set
			{
				if (m_refTemplateDesignAcceleratorFileName != value)
				{
					m_refTemplateDesignAcceleratorFileName = value;
					NotifyPropertyChanged("TemplateDesignAcceleratorFileName");
				}
			}
		}
		protected DesignCatalogVM m_refCatalog = null;
		public DesignCatalogVM Catalog
		{
			get
			{
				return m_refCatalog;
			}
			set
			{
				if (m_refCatalog != value)
				{
					m_refCatalog = value;
					NotifyPropertyChanged("Catalog");
				}
			}
		}

		/// <summary>
		/// Summary must be non-null because it is read right away. Catalog is assigned before the
		/// icon lookup because the fallback branch reads this.Catalog.Descriptor.
		/// </summary>
		public DesignCatalogExternalAssetVM(DesignCatalogVM refCatalog, IFWExternalAssetSummary refSummary)
		{
			// Summary
			Summary = refSummary;

			// Catalog
			Catalog = refCatalog;

			// Name
			if (Summary.DisplayName != null)
				Name = Summary.DisplayName;
			else
				Name = Summary.Name;

            if (Summary.Icon != null)
                Icon = Summary.Icon;
            else
            {
                // Each level is checked for null, and the key is checked for presence, so a
                // descriptor without an icons map leaves the default icon in place.
                if (this.Catalog.Descriptor != null && this.Catalog.Descriptor.PropertyValuesDictionnary != null &&
                    this.Catalog.Descriptor.PropertyValuesDictionnary.ContainsKey("icons"))
                {
                    // The icons entry is used only when it is a Dictionary<string, Object>; any
                    // other value type yields null and is skipped.
                    Dictionary<string, Object> dicIcons = this.Catalog.Descriptor.PropertyValuesDictionnary["icons"] as Dictionary<string, Object>;
                    if (dicIcons != null)
                    {
                        // The 16-pixel key wins over the 32-pixel one; if both are missing, Icon
                        // is left unchanged.
                        if (dicIcons.ContainsKey("x16"))
                        {
                            this.Icon = this.GetAbsoluteUriForPath(this.Catalog.Descriptor.Source, dicIcons["x16"].ToString());
                        }
                        else if (dicIcons.ContainsKey("x32"))
                        {
                            this.Icon = this.GetAbsoluteUriForPath(this.Catalog.Descriptor.Source, dicIcons["x32"].ToString());
                        }
                    }
                }
            }
			// CanBeAddedToSpace
			CanBeAddedToSpace = Summary.CanBeDroppedOnDesignScene;
			// TemplateDesignAcceleratorFileName
			TemplateDesignAcceleratorFileName = Summary.TemplateDesignAcceleratorFileName;
		}
       

        protected Uri GetAbsoluteUriForPath(Uri refSource, string path)
        {
            // Returns null for a null or empty path, and the caller stores that null in Icon,
            // replacing the default.
            if(String.IsNullOrEmpty(path))
                return null;

            if(refSource.IsFile)
            {
                String directory = System.IO.Path.GetDirectoryName(refSource.LocalPath);
                // RelativeOrAbsolute lets the combined string become a Uri without being validated
                // as absolute.
                return new Uri(directory + "\\" + path, UriKind.RelativeOrAbsolute);
            }
            
                return new Uri(path, UriKind.RelativeOrAbsolute);
        }

        #region protected
        protected static readonly Uri c_DEFAULT_EXTERNAL_ASSET_ICON = new Uri("pack://application:,,,/Sellanex.Composer.ExternalAssets;Component/Resources/Images/ipc_ico_external_asset_96_idle.png", UriKind.RelativeOrAbsolute);
	    
        #endregion
    }
}
