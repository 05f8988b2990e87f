/*
 * Holds accepted and refused update entries plus cached key/value properties, persisted as
 * AutoUpdate.xml inside the auto-update directory. Save writes this whole object and ignores any
 * failure. Load reads a fresh instance and copies its three collections onto this one, or starts
 * the update lists empty when the file is absent. The collections stay null until Load or a caller
 * sets them.
 */
using System;
using System.IO;

using CyleRex;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using System.Collections.ObjectModel;

namespace SellaNex.Network.AutoUpdate
{
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
	[Serializable]
    public class IFWAutoUpdateManifest
    {
        /// <summary>
        /// With XmlElement on a collection, each item becomes a repeated element named Updates
        /// directly under the root, with no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Updates")]
        public ObservableCollection<NetUpdateApplication> Updates { get; set; }

        [System.Xml.Serialization.XmlElement("RefusedUpdate")]
        public ObservableCollection<NetUpdateApplication> RefusedUpdates { get; set; }

        private ObservableCollection<CacheProperty> propertiesField;
        [System.Xml.Serialization.XmlElement("Properties")]
        public ObservableCollection<CacheProperty> Properties
        {
            get { return propertiesField; }
            set { propertiesField = value;}
        }

        public IFWAutoUpdateManifest()
        {
        }

        protected String GetManifestFilePath()
        {
            // The directory is asked for again on every call, so Save and Load follow any change
            // to it.
            return Path.GetFullPath(
                Path.Combine(IFWAutoUpdateService.GetAutoUpdateDirectory(), "AutoUpdate.xml"));
        }

        public void Save()
        {
            try
            {
                IFWXmlSerializer xmlSerializer = new IFWXmlSerializer();
                // The whole object is written out, so all three collections land in the one file.
                xmlSerializer.SaveToFile(GetManifestFilePath(), this);
            }
            catch (Exception)
            {
            }
        }

        public void Load()
        {
            if (File.Exists(GetManifestFilePath()))
            {
                IFWXmlSerializer xmlSerializer = new IFWXmlSerializer();

                IFWAutoUpdateManifest manifest;
                try
                {
                    manifest = xmlSerializer.LoadFromFile<IFWAutoUpdateManifest>(GetManifestFilePath());
                }
                catch (Exception)
                {
                    return;
                }

                Updates = manifest.Updates;
                RefusedUpdates = manifest.RefusedUpdates;
                Properties = manifest.Properties;
            }
            else
            {
                // Only the two update lists are reset here; Properties keeps whatever it held
                // before, null on a new instance.
                Updates = new ObservableCollection<NetUpdateApplication>();
                RefusedUpdates = new ObservableCollection<NetUpdateApplication>();
            }
        }
    }
}
