/*
 * Keeps the pool of external asset catalogs found under the configured external assets folder. At
 * construction the folder and its immediate subfolders are scanned for .ifd and .ifi descriptor
 * files, and each file is wrapped in a DesignCatalogVM that records its folder relative to the
 * root. The pool listens to every catalog's DescriptorChanged and relays it as CatalogUpdated.
 * Lookups find a catalog by name, an asset by its summary, or an asset from a saved model's
 * descriptor URI and asset name. Unregistering and disposal detach, dispose and remove catalogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Composer.Common
{
	public class DesignCatalogsPoolVM : IFWViewModel
	{
		protected FoldersDefinition m_refFoldersDefinition = null;
		/// <summary>
		/// Supplies the external assets root that the scan, catalog registration and model lookup
		/// all derive paths from.
		/// </summary>
		public FoldersDefinition FoldersDefinition
		{
			get
			{
				return m_refFoldersDefinition;
			}
			set
			{
				if (m_refFoldersDefinition != value)
				{
					m_refFoldersDefinition = value;
					NotifyPropertyChanged("FoldersDefinition");
				}
			}
		}

		protected IFWObservableCollection<DesignCatalogVM> m_refAvailableCatalogs = null;
		public IFWObservableCollection<DesignCatalogVM> AvailableCatalogs
		{
			get
			{
				return m_refAvailableCatalogs;
			}
			// Order on change: the overridable hook runs first, then the property notification,
			// then AvailableCatalogsChanged with the old and new collections.
			set
			{
				IFWObservableCollection<DesignCatalogVM> refOldValue = m_refAvailableCatalogs;
				if (m_refAvailableCatalogs != value)
				{
					m_refAvailableCatalogs = value;
					HandleAvailableCatalogsChanged(refOldValue, m_refAvailableCatalogs);
					NotifyPropertyChanged("AvailableCatalogs");
					RaiseAvailableCatalogsChanged(refOldValue, m_refAvailableCatalogs);
				}
			}
		}
		protected IIFWServicesLocator m_refServicesLocator = null;

		/// <summary>
		/// FoldersDefinition and an empty collection must both be set before
		/// InitializeAvailableCatalogs, because the scan reads the folder and registration adds to
		/// the collection.
		/// </summary>
		public DesignCatalogsPoolVM(IIFWServicesLocator refServicesLocator, FoldersDefinition refFoldersDefinition)
		{
			m_refServicesLocator = refServicesLocator;

			// FoldersDefinition
			FoldersDefinition = refFoldersDefinition;

			// AvailableCatalogs
			AvailableCatalogs = new IFWObservableCollection<DesignCatalogVM>();

			InitializeAvailableCatalogs();
		}

		/// <summary>
		/// Relays a catalog's descriptor change as CatalogUpdated for that catalog; senders of any
		/// other type are ignored.
		/// </summary>
		protected void OnCatalogDescriptorChanged(Object sender, IFWPropertyChangedEventArgs<IIFWExternalAssetDescriptor> args)
		{
			DesignCatalogVM refCatalog = sender as DesignCatalogVM;
			if (refCatalog != null)
			{
				RaiseCatalogUpdated(refCatalog);
			}	
		}

		protected void InitializeAvailableCatalogs()
		{
			// The list holds only the external assets root.
			List<String> lstFoldersPath = new List<string>();
			lstFoldersPath.Add(FoldersDefinition.GetAbsoluteExternalAssetsFolder());

			foreach (String strFolderPath in lstFoldersPath)
			{
				// A missing root folder is skipped silently, which leaves the pool empty.
				if (Directory.Exists(strFolderPath))
				{
					List<String> lstFiles = new List<String>();

					// Each pattern is gathered separately, so an exception for one pattern is
					// logged and the other patterns are still collected.
					foreach (String strExtension in m_arrExtensions)
					{
						try
						{
							String[] arrFiles = GetFiles(strFolderPath, strExtension);
							
							// add these files to the list
							lstFiles.AddRange(arrFiles);
						}
						catch (Exception refExcep)
						{
							IFWLoggerHelper.WriteErrorEntry(null, "Unable to parse directory " + strFolderPath, refExcep, IFWLogPriority.Medium);
							continue;
						}
					}
						
					// Files are registered only after every pattern has been gathered. A file that
					// fails to register is logged inside RegisterAvailableCatalog and does not
					// stop the rest.
					foreach (String strFile in lstFiles)
					{
						RegisterAvailableCatalog(strFile);
					}
				}
			}
		}

		/// <summary>
		/// Searches the folder plus its direct subfolders, one level deep. root/a.ifd and
		/// root/Maps/b.ifd are found, but root/Maps/Old/c.ifd is not.
		/// </summary>
		private static String[] GetFiles(String folder, String strExtension)
		{
			// Folder paths ending in "_old" are logged as ignored and return null instead of an
			// array.
			if (folder.EndsWith("_old"))
			{
				IFWLoggerHelper.WriteGeneralEntry(null,"Ignoring folder " + folder, IFWLogPriority.Medium);
				return null;
			}
			else
			{
        List<string> files = Directory.GetFiles(folder, strExtension).ToList();
        foreach (string subfolder in Directory.GetDirectories(folder))
        {
          files.AddRange(Directory.GetFiles(subfolder, strExtension));
        }

				return files.ToArray();        
			}
		}

		protected string[] m_arrExtensions = { "*.ifd", "*.ifi" };
		/// <summary>
		/// Computes the descriptor folder relative to the root, builds the catalog, subscribes to
		/// it and adds it. Returns null after logging if any step throws, and the catalog is then
		/// not added.
		/// </summary>
		public DesignCatalogVM RegisterAvailableCatalog(String strFileName)
		{
			// Prepare root part (base URI is a folder URI)
			String strBaseUri = FoldersDefinition.GetAbsoluteExternalAssetsFolder() + System.IO.Path.DirectorySeparatorChar;
			// The trailing separator makes the base a folder URI, so MakeRelativeUri produces a
			// path beneath it rather than beside it.
			Uri refBaseUri = new Uri(strBaseUri, UriKind.RelativeOrAbsolute);
			try
			{
				// Prepare directory part (base relative URI is a folder URI)
				Uri refSpecUri = new Uri(System.IO.Path.GetDirectoryName(strFileName) + System.IO.Path.DirectorySeparatorChar, UriKind.RelativeOrAbsolute);

				// Make relative
				Uri refRelativeUri = refBaseUri.MakeRelativeUri(refSpecUri);

				// Convert to local
				string strRelativePath = HttpUtility.UrlDecode(refRelativeUri.OriginalString);
				// An empty relative path stays empty, so catalogs in the root have LocalPath ""
				// and every other catalog's path ends with "/". The model lookup builds its key in
				// the same form.
				if (!String.IsNullOrEmpty(strRelativePath) && !strRelativePath.EndsWith(@"/"))
					strRelativePath += @"/";
				
				// Fill in Available assets ("remote" part is folder uri)
                DesignCatalogVM refDesignCatalog = new DesignCatalogVM(m_refServicesLocator, strFileName, strRelativePath);

                // Catch Descriptor changed
                refDesignCatalog.DescriptorChanged += OnCatalogDescriptorChanged;
				
                // Register
				AvailableCatalogs.Add(refDesignCatalog);
                

                return refDesignCatalog;
			}
			catch (Exception refExcep)
			{
				IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "Error reading descriptor", refExcep, IFWLogPriority.Medium);
				return null;
			}
		}

		/// <summary>
		/// Detaches the handler first, so descriptor changes raised while the catalog is disposed
		/// no longer reach CatalogUpdated. The catalog is then disposed and removed.
		/// </summary>
		public void UnregisterAvailableCatalog(DesignCatalogVM refDesignCatalog)
		{
			// Uncatch descriptor changed
			refDesignCatalog.DescriptorChanged -= OnCatalogDescriptorChanged;

			// Dispose external asset
			refDesignCatalog.Dispose();

			// Unregister
			AvailableCatalogs.Remove(refDesignCatalog);
		}


		/// <summary>
		/// Returns the first catalog whose Name equals the argument exactly (case-sensitive), or
		/// null if none matches.
		/// </summary>
		public DesignCatalogVM GetDesignCatalogByName(String strCatalogName)
		{
			foreach (DesignCatalogVM item in AvailableCatalogs)
			{
				if (item.Name == strCatalogName)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Scans catalogs in order and returns the first asset whose Summary compares equal with
		/// ==, or null.
		/// </summary>
		public DesignCatalogExternalAssetVM GetDesignCatalogExternalAssetForSummary(IFWExternalAssetSummary refSummary)
		{
			foreach (DesignCatalogVM itemCatalog in AvailableCatalogs)
			{
				DesignCatalogExternalAssetVM refDesignCatalogExternalAssetVM = itemCatalog.ExternalAssets.Where(item => item.Summary == refSummary).FirstOrDefault();

				if (refDesignCatalogExternalAssetVM != null)
				{
					return refDesignCatalogExternalAssetVM;
				}
			}
			return null;
		}

        /// <summary>
        /// Resolves a saved model back to a loaded asset. Returns null when the model has no Uri
        /// descriptor path or no asset name, when the descriptor lies outside the external assets
        /// root, or when no catalog matches.
        /// </summary>
        public DesignCatalogExternalAssetVM GetDesignCatalogExternalAssetForModel(ExternalAssetModel refExternalAssetModel)
        {
            if (AvailableCatalogs != null)
            {
                // Check if descriptor path is in folders path
                Uri refDescriptorUri = refExternalAssetModel.DescriptorPath.Data as Uri;
                String strExternalAssetName = refExternalAssetModel.ExternalAssetName;

                if (refDescriptorUri != null && strExternalAssetName != null)
                {
                    // A trailing separator again marks the root as a folder, so both the relative
                    // URI and the prefix test below treat it as a directory.
                    Uri refWorkingFolderUri = new Uri(FoldersDefinition.GetAbsoluteExternalAssetsFolder() + System.IO.Path.DirectorySeparatorChar);
                    // Both paths are URL-decoded so that escaped and unescaped characters, such as
                    // %20 and a space, compare as the same text.
                    string strDescriptorAbsolutePath = HttpUtility.UrlDecode(refDescriptorUri.AbsolutePath);
                    string strWorkingFolderAbsolutePath = HttpUtility.UrlDecode(refWorkingFolderUri.AbsolutePath);
                    if (strDescriptorAbsolutePath.StartsWith(strWorkingFolderAbsolutePath))
                    {
                        // Relative descriptor path
                        Uri refLocalDescriptorUri = refWorkingFolderUri.MakeRelativeUri(refDescriptorUri);
                        string strLocalDescriptorDirectoryName = HttpUtility.UrlDecode(refLocalDescriptorUri.OriginalString);
                        // Example: a relative "Maps/a.ifd" yields "Maps" here, then "Maps/" with
                        // file name "a.ifd". A relative "a.ifd" yields "", which matches catalogs
                        // registered from the root.
                        strLocalDescriptorDirectoryName = System.IO.Path.GetDirectoryName(strLocalDescriptorDirectoryName);
                        if (!String.IsNullOrEmpty(strLocalDescriptorDirectoryName) && !strLocalDescriptorDirectoryName.EndsWith(@"/"))
                            strLocalDescriptorDirectoryName += @"/";
                        string strLocalDescriptorFileName = System.IO.Path.GetFileName(strDescriptorAbsolutePath);

                        // Find catalog for descriptor
                        DesignCatalogVM refDesignCatalogVM = AvailableCatalogs.Where(item => item.LocalPath.ToUpper() == strLocalDescriptorDirectoryName.ToUpper() && item.FileName.ToUpper() == strLocalDescriptorFileName.ToUpper()).FirstOrDefault();
                        if (refDesignCatalogVM != null)
                        {
                            return refDesignCatalogVM.GetExternalAsset(strExternalAssetName);
                        }
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// Works on a copied list because each unregister removes from AvailableCatalogs, which
		/// must not change under the running loop.
		/// </summary>
		public override void Dispose()
		{
			// Force dispose of all external asset
            List<DesignCatalogVM> lstItems = AvailableCatalogs.ToList();
			foreach (DesignCatalogVM item in lstItems)
			{
				UnregisterAvailableCatalog(item);
			}

			base.Dispose();
		}


        #region PROPERTIES AVAILABLECATALOGS
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignCatalogVM>> AvailableCatalogsChanged;
        protected void RaiseAvailableCatalogsChanged(IFWObservableCollection<DesignCatalogVM> refOldValue, IFWObservableCollection<DesignCatalogVM> refNewValue)
        {
            if (AvailableCatalogsChanged != null)
            {
                AvailableCatalogsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignCatalogVM>>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Empty hook for derived classes; it runs before the notification and the event.
        /// </summary>
        protected virtual void HandleAvailableCatalogsChanged(IFWObservableCollection<DesignCatalogVM> refOldValue, IFWObservableCollection<DesignCatalogVM> refNewValue)
        { }
        #endregion

        #region EVENT CATALOGUPDATED
        /// <summary>
        /// Raised with the affected catalog whenever one registered catalog reports a descriptor
        /// change.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<DesignCatalogVM>> CatalogUpdated;
        protected void RaiseCatalogUpdated(DesignCatalogVM refArgument)
        {
            if (CatalogUpdated != null)
            {
                CatalogUpdated(this, new IFWGenericEventArgs<DesignCatalogVM>(refArgument));
            }
        }
        #endregion
	}
}
