using System.IO;
using System.Xml;
using System;
using System.Collections.Generic;

namespace PlayerConnectorConfig.Configuration
{
    /// <summary>
    /// Méthodes utiles pour la configuration de la station.
    /// </summary>
    internal class LocalConfigurationManager
    {
        /// <summary>
        /// This class manages the configuration of a player
        /// </summary>
        /// <param name="configFile">player configuration file</param>
        public LocalConfigurationManager(string configFile)
        {
            // The path is only stored here; the file is read fresh on every get, set and remove,
            // so edits made by other tools between calls are seen.
            this.configFile = configFile;
        }

        /// <summary>
        /// Retrieves actions port for a remote player
        /// </summary>
        /// <returns>remote actions port for a local player, returns -1 in case of error</returns>
        public int GetRemoteActionsPort()
        {
            XmlDocument currentConfig = GetLocalConfig();
            if (currentConfig != null)
            {
                XmlNode xmlnode = currentConfig.DocumentElement;
                // The descendant search finds the section at any depth, while the set path only
                // looks under the root's SellaNex child.
                XmlNode pConfig = xmlnode.SelectSingleNode("//" + PLAYER_CONFIG_TAG);
                if (pConfig != null)
                {
                    foreach (XmlAttribute attrib in pConfig.Attributes)
                    {
                        if (attrib.Name.Equals(PLAYER_REMOTE_PORT_PARAMETER))
                        {
                            // int.Parse throws on a non-numeric value instead of returning -1, so
                            // -1 only means a missing file, section or attribute.
                            return int.Parse(attrib.Value);
                        }
                    }
                }
            }
            return -1;
        }


		/// <summary>
		/// Sets the remote actions port in the configuration file
		/// </summary>
		/// <param name="portNumber">tcp listening port number for remote actions</param>
		public void SetRemoteActionsPort(int portNumber)
		{
			// get the configuration file
			XmlDocument currentConfig = GetLocalConfig();
			if (currentConfig == null)
			{
				// create a base document
				currentConfig = new XmlDocument();
				// A missing file gets a fresh document; Save at the end then creates the file.
				XmlDeclaration xmldecl = currentConfig.CreateXmlDeclaration("1.0", null, null);
				currentConfig.AppendChild(xmldecl);
			}

			// get the configuration element
			XmlNode xmlnode = currentConfig.DocumentElement;
			if (xmlnode == null)
			{
				XmlElement xmlelem = currentConfig.CreateElement("configuration");
				currentConfig.AppendChild(xmlelem);
				xmlnode = xmlelem;
			}

			// check if configSections exist
			XmlNode xmlconfigSections = xmlnode.SelectSingleNode("configSections");
			if (xmlconfigSections == null)
			{
				// configSections must be the first child of the root element.
				xmlconfigSections = currentConfig.CreateElement("configSections");
				xmlnode.PrependChild(xmlconfigSections);
			}

			if (xmlconfigSections.SelectSingleNode("sectionGroup[@name='SellaNex']/section[@name='" + PLAYER_CONFIG_TAG + "']") == null)
			{
				// The section registration must come before the section itself, because the
				// configuration loader rejects sections that are not declared in configSections.
				XmlNode xmlsectionGroup = xmlconfigSections.SelectSingleNode("sectionGroup[@name='SellaNex']");
				XmlAttribute xmlName;
				if (xmlsectionGroup == null)
				{
					xmlsectionGroup = currentConfig.CreateElement("sectionGroup");
					xmlName = currentConfig.CreateAttribute("name");
					xmlName.Value = "SellaNex";
					xmlsectionGroup.Attributes.Append(xmlName);
					xmlconfigSections.AppendChild(xmlsectionGroup);
				}

				XmlElement xmlsection = currentConfig.CreateElement("section");
				xmlName = currentConfig.CreateAttribute("name");
				xmlName.Value = PLAYER_CONFIG_TAG;
				xmlsection.Attributes.Append(xmlName);
				XmlAttribute xmlAssembly = currentConfig.CreateAttribute("type");
				// The type string names the handler class and its assembly, in the "Type,Assembly"
				// form.
				xmlAssembly.Value = "SellaNex.Common.IFWApplicationConfiguration,IFWBase";
				xmlsection.Attributes.Append(xmlAssembly);

				xmlsectionGroup.AppendChild(xmlsection);
			}

			XmlNode xmlselected = xmlnode.SelectSingleNode("SellaNex");
			if (xmlselected == null)
			{
				// create node
				XmlElement xmlnewNode = currentConfig.CreateElement("SellaNex");
				xmlnode.AppendChild(xmlnewNode);
				// Re-selecting after the append returns the node that was just added, so later
				// steps always work on a node attached to the document.
				xmlselected = xmlnode.SelectSingleNode("SellaNex");
			}

			XmlNode xmlselectedd = xmlselected.SelectSingleNode(PLAYER_CONFIG_TAG);
			if (xmlselectedd == null)
			{
				// create node
				XmlElement xmlnewNode = currentConfig.CreateElement(PLAYER_CONFIG_TAG);
				xmlselected.AppendChild(xmlnewNode);
				xmlselectedd = xmlselected.SelectSingleNode(PLAYER_CONFIG_TAG);
			}

			bool attributeExist = false;
			// If the attribute is found, its value is changed in place so the other attributes
			// keep their order.
			foreach (XmlAttribute attrib in xmlselectedd.Attributes)
			{
				if (attrib.Name.Equals(PLAYER_REMOTE_PORT_PARAMETER))
				{
					attrib.Value = portNumber.ToString();
					attributeExist = true;
					break;
				}
			}

			if (!attributeExist)
			{
				XmlAttribute attrib = currentConfig.CreateAttribute(PLAYER_REMOTE_PORT_PARAMETER);
				attrib.Value = portNumber.ToString();
				xmlselectedd.Attributes.Append(attrib);
			}

			// save the document
			currentConfig.Save(configFile);
		}


		/// <summary>
		/// Removes the remote actions port from the configuration file
		/// </summary>		
		public void RemoveRemoteActionsPort()
		{
			// get the configuration file
			XmlDocument currentConfig = GetLocalConfig();
			if (currentConfig != null)
			{
				XmlNode ApplicationConfigurationNode = currentConfig.SelectSingleNode("//" + PLAYER_CONFIG_TAG);
				if (ApplicationConfigurationNode != null)
				{
                    foreach (XmlAttribute AttributePort in ApplicationConfigurationNode.Attributes)
					{
						if (AttributePort.Name.Equals(PLAYER_REMOTE_PORT_PARAMETER))
						{
                            // Removing an item changes the collection being enumerated, so the
                            // loop must break straight away; the save is done before that break.
                            ApplicationConfigurationNode.Attributes.Remove(AttributePort);
							currentConfig.Save(configFile);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets configuration file content
		/// </summary>
		/// <returns>An XMLDocument of the configuration</returns>
		private XmlDocument GetLocalConfig()
		{
			FileInfo configFileInfo = new FileInfo(configFile);
			if (configFileInfo.Exists)
			{
				XmlDocument xmlconfig = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while loading.
				xmlconfig.XmlResolver = null;
				xmlconfig.Load(configFileInfo.FullName);
				return xmlconfig;
			}
			return null;
		}

		private string configFile;

		private const string PLAYER_CONFIG_TAG = "IFWApplicationConfiguration";
		private const string PLAYER_REMOTE_PORT_PARAMETER = "RemoteControlPort";
	}
}
