/*
 * Builds the folder layout of a presentation on disk and turns absolute file locations into paths
 * relative to its resources folder. A presentation folder is the root, a resources root folder
 * sits under it, and each kind of asset has a sub-folder below that. The GetAbsolute methods join
 * these names with Path.Combine each time they are called, so a property change shows up in the
 * next call without any cached value. Some folder-name setters raise a typed old/new event and
 * call a virtual hook; others only raise the generic property notification.
 */
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using System;
using System.IO;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Holds the folder names as view-model properties so that bindings and listeners can follow
    /// changes to them.
    /// </summary>
    public class FoldersDefinition : IFWViewModel
    {
        #region PresentationFileName
        /// <summary>
        /// Null until set.
        /// </summary>
        protected string m_refPresentationFileName;
        public string PresentationFileName
        {
            get
            {
                return m_refPresentationFileName;
            }
            set
            {
                // The old value is kept before the field is overwritten so that the hook and the
                // typed event both get the pair.
                string refOldValue = m_refPresentationFileName;

                // String inequality compares content, so assigning an equal value, or null over
                // null, changes nothing and notifies no one.
                if (m_refPresentationFileName != value)
                {
                    // Modification de la valeur.
                    m_refPresentationFileName = value;

                    // Traitement de la modification.
                    HandlePresentationFileNameChanged(refOldValue, m_refPresentationFileName);

                    // On signale la modification.
                    NotifyPropertyChanged("PresentationFileName");
                    // Runs after the hook and the generic notification, so handlers of the typed
                    // event see a value that subclasses have already processed.
                    RaisePresentationFileNameChanged(refOldValue, m_refPresentationFileName);
                }
            }
        }
        /// <summary>
        /// Raised only on a real change, with the old and new file names in its arguments.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PresentationFileNameChanged;
        protected void RaisePresentationFileNameChanged(string refOldValue, string refNewValue)
        {
            if (PresentationFileNameChanged != null)
            {
                PresentationFileNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Empty here; subclasses override it to react before any listener is told of the change.
        /// </summary>
        protected virtual void HandlePresentationFileNameChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region PresentationFolder
        /// <summary>
        /// Null by default and no default is applied, so it must be set to an absolute path before
        /// any GetAbsolute method or GetRelativePathToData is called.
        /// </summary>
        protected string m_refPresentationFolder;
        public string PresentationFolder
        {
            get
            {
                return m_refPresentationFolder;
            }
            set
            {
                string refOldValue = m_refPresentationFolder;

                // Same change pattern as PresentationFileName: store, call the hook, send the
                // generic notification, then raise the typed event.
                if (m_refPresentationFolder != value)
                {
                    // Modification de la valeur.
                    m_refPresentationFolder = value;

                    // Traitement de la modification.
                    HandlePresentationFolderChanged(refOldValue, m_refPresentationFolder);

                    // On signale la modification.
                    NotifyPropertyChanged("PresentationFolder");
                    RaisePresentationFolderChanged(refOldValue, m_refPresentationFolder);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> PresentationFolderChanged;
        protected void RaisePresentationFolderChanged(string refOldValue, string refNewValue)
        {
            if (PresentationFolderChanged != null)
            {
                PresentationFolderChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Runs before listeners hear of the change, with the field already holding the new value.
        /// </summary>
        protected virtual void HandlePresentationFolderChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region PlugInsFolder
        protected string m_refPlugInsFolder;
        public string PlugInsFolder
        {
            get
            {
                return m_refPlugInsFolder;
            }
            set
            {
                string refOldValue = m_refPlugInsFolder;

                if (m_refPlugInsFolder != value)
                {
                    // Modification de la valeur.
                    m_refPlugInsFolder = value;

                    // Traitement de la modification.
                    HandlePlugInsFolderChanged(refOldValue, m_refPlugInsFolder);

                    // On signale la modification.
                    NotifyPropertyChanged("PlugInsFolder");
                    RaisePlugInsFolderChanged(refOldValue, m_refPlugInsFolder);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> PlugInsFolderChanged;
        protected void RaisePlugInsFolderChanged(string refOldValue, string refNewValue)
        {
            if (PlugInsFolderChanged != null)
            {
                PlugInsFolderChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandlePlugInsFolderChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region ResourcesRootFolder
        /// <summary>
        /// Default name of the resources folder under the presentation folder; every other asset
        /// folder is built below it.
        /// </summary>
        protected string m_refResourcesRootFolder = "Files";
        public string ResourcesRootFolder
        {
            get
            {
                return m_refResourcesRootFolder;
            }
            set
            {
                string refOldValue = m_refResourcesRootFolder;

                if (m_refResourcesRootFolder != value)
                {
                    // Modification de la valeur.
                    m_refResourcesRootFolder = value;

                    // Traitement de la modification.
                    HandleResourcesRootFolderChanged(refOldValue, m_refResourcesRootFolder);

                    // On signale la modification.
                    NotifyPropertyChanged("ResourcesRootFolder");
                    RaiseResourcesRootFolderChanged(refOldValue, m_refResourcesRootFolder);
                }
            }
        }
        /// <summary>
        /// Only the typed events carry the old value; the generic notification carries just the
        /// property name.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ResourcesRootFolderChanged;
        protected void RaiseResourcesRootFolderChanged(string refOldValue, string refNewValue)
        {
            if (ResourcesRootFolderChanged != null)
            {
                ResourcesRootFolderChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleResourcesRootFolderChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region ExternalAssetsRootFolder
        /// <summary>
        /// Unlike the other folder names it has no default, so it stays null until assigned, and
        /// Path.Combine rejects a null part.
        /// </summary>
        protected string m_refExternalAssetsRootFolder;
        public string ExternalAssetsRootFolder
        {
            get
            {
                return m_refExternalAssetsRootFolder;
            }
            set
            {
                string refOldValue = m_refExternalAssetsRootFolder;

                if (m_refExternalAssetsRootFolder != value)
                {
                    // Modification de la valeur.
                    m_refExternalAssetsRootFolder = value;

                    // Traitement de la modification.
                    HandleExternalAssetsRootFolderChanged(refOldValue, m_refExternalAssetsRootFolder);

                    // On signale la modification.
                    NotifyPropertyChanged("ExternalAssetsRootFolder");
                    RaiseExternalAssetsRootFolderChanged(refOldValue, m_refExternalAssetsRootFolder);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ExternalAssetsRootFolderChanged;
        protected void RaiseExternalAssetsRootFolderChanged(string refOldValue, string refNewValue)
        {
            if (ExternalAssetsRootFolderChanged != null)
            {
                ExternalAssetsRootFolderChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleExternalAssetsRootFolderChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region FontsRootFolder
        /// <summary>
        /// These four folder names have defaults and a setter that only sends the generic
        /// notification, with no typed event and no virtual hook.
        /// </summary>
        protected string m_refFontsRootFolder = "Contents";
        public string FontsRootFolder
        {
            get
            {
                return m_refFontsRootFolder;
            }
            set
            {
                // On n'utilise pas d'événement à lever, car pour l'instant, aucune modification n'est autorisée après l'initialisation.

                if (m_refFontsRootFolder != value)
                {
                    // Modification de la valeur.
                    m_refFontsRootFolder = value;

                    // On signale la modification.
                    NotifyPropertyChanged("FontsRootFolder");
                }
            }
        }
        #endregion

        #region StyleIconsRootFolder
        protected string m_refStyleIconsRootFolder = "Icons";
        public string StyleIconsRootFolder
        {
            get
            {
                return m_refStyleIconsRootFolder;
            }
            set
            {
                // On n'utilise pas d'événement à lever, car pour l'instant, aucune modification n'est autorisée après l'initialisation.

                if (m_refStyleIconsRootFolder != value)
                {
                    // Modification de la valeur.
                    m_refStyleIconsRootFolder = value;

                    // On signale la modification.
                    NotifyPropertyChanged("StyleIconsRootFolder");
                }
            }
        }
        #endregion

        #region PhotoshopRootFolder
        protected string m_refPhotoshopRootFolder = "Photoshop";
        public string PhotoshopRootFolder
        {
            get
            {
                return m_refPhotoshopRootFolder;
            }
            set
            {
                // On n'utilise pas d'événement à lever, car pour l'instant, aucune modification n'est autorisée après l'initialisation.

                if (m_refPhotoshopRootFolder != value)
                {
                    // Modification de la valeur.
                    m_refPhotoshopRootFolder = value;

                    // On signale la modification.
                    NotifyPropertyChanged("PhotoshopRootFolder");
                }
            }
        }
        #endregion

        #region CMSRootFolder
        protected string m_refCMSRootFolder = "CMS";
        public string CMSRootFolder
        {
            get
            {
                return m_refCMSRootFolder;
            }
            set
            {
                // On n'utilise pas d'événement à lever, car pour l'instant, aucune modification n'est autorisée après l'initialisation.

                if (m_refCMSRootFolder != value)
                {
                    // Modification de la valeur.
                    m_refCMSRootFolder = value;

                    // On signale la modification.
                    NotifyPropertyChanged("CMSRootFolder");
                }
            }
        }
        #endregion

        /// <summary>
        /// Example: PresentationFolder "C:\Pres" gives "C:\Pres\Files" with the default resources
        /// name. Path.Combine drops the earlier parts if a later part is rooted, so a rooted
        /// ResourcesRootFolder replaces the presentation folder.
        /// </summary>
        public string GetAbsoluteResourcesFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder
                );
        }

        /// <summary>
        /// Throws through Path.Combine while PresentationFolder or ExternalAssetsRootFolder is
        /// still null.
        /// </summary>
        public string GetAbsoluteExternalAssetsFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                ExternalAssetsRootFolder
                );
        }

        /// <summary>
        /// With PresentationFolder "C:\Pres" and the defaults this returns
        /// "C:\Pres\Files\Contents".
        /// </summary>
        public string GetAbsoluteFontsFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                FontsRootFolder
                );
        }

        public string GetAbsoluteStyleIconsFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                StyleIconsRootFolder
                );
        }

        public string GetAbsolutePhotoshopFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                PhotoshopRootFolder
                );
        }

        public string GetAbsoluteCMSFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                CMSRootFolder
                );
        }

        /// <summary>
        /// Uses a fixed sub-folder name, so it cannot be changed through a property the way the
        /// other asset folders can.
        /// </summary>
        public string GetAbsoluteGeneratedResourcesFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                "Generated"
                );
        }

        /// <summary>
        /// Also uses a fixed sub-folder name under the resources folder.
        /// </summary>
        public string GetAbsoluteSnapshotsFolder()
        {
            return Path.Combine(
                PresentationFolder,
                ResourcesRootFolder,
                "Snapshots"
                );
        }

        #region Paths Preprocessing

        /// <summary>
        /// Returns the path of a file URI relative to the resources folder, or null when the URI is
        /// missing, not absolute, not a file URI or outside that folder.
        /// </summary>
        public string GetRelativePathToData(Uri dataUri)
        {
            if (dataUri == null)
            {
                return null;
            }

            // Relative or non-file URIs have no LocalPath to compare, so they are turned away
            // before any folder is built.
            if (!dataUri.IsAbsoluteUri || !dataUri.IsFile)
            {
                return null;
            }

            // The trailing separator makes the Uri treat the resources folder as a directory.
            // Without it MakeRelativeUri would treat the last segment as a file name and the
            // result would keep that folder name, as in "Files/img/a.png" instead of "img/a.png".
            string refDataRootFoler = GetAbsoluteResourcesFolder() + Path.DirectorySeparatorChar;

            // Only a path that the helper reports as inside the resources folder is converted;
            // anything else takes the null branch. Building the root Uri below throws if
            // PresentationFolder is not absolute.
            if (IFWFileHelper.IsPathIncluded(refDataRootFoler, dataUri.LocalPath))
            {
                // Chemin relatif à la racine de Data obtenu via chemins absolus
                Uri refRootDataUri = new Uri(refDataRootFoler);

                // Conversion du chemin en chemin relatif à la racine des datas
                Uri refrelativeDataUri = refRootDataUri.MakeRelativeUri(dataUri);

                // The result uses forward slashes and URI escaping, so "C:\Pres\Files\img\a b.png"
                // comes back as "img/a%20b.png", not as a Windows path.
                return refrelativeDataUri.OriginalString;
            }
            else
            {
                // Le chemin ne correspond pas à un fichier de Data
                return null;
            }
        }

        /// <summary>
        /// Accepts a plain string, such as "C:\Pres\Files\img\a.png", and sends it through the Uri
        /// overload, so all of that method's checks still apply.
        /// </summary>
        public string GetRelativePathToData(string dataPath)
        {
            // Null, empty and blank input return null without trying to parse.
            if (string.IsNullOrWhiteSpace(dataPath))
            {
                return null;
            }

            // Détection de chemins locaux inclus dans Data
            Uri refDataUri;
            // A rooted local path parses as an absolute file URI. A relative path such as
            // "img\a.png" fails to parse and falls through to null.
            if (Uri.TryCreate(dataPath, UriKind.Absolute, out refDataUri))
            {
                return GetRelativePathToData(refDataUri);
            }

            return null;
        }

        #endregion
    }
}
