/*
 * Describes a product with metadata, media URIs, resources and items, and converts it to and from
 * an XML element tree rooted at "JalvaRixProduct". ToXml writes the scalar fields as attributes
 * and child elements, and lets each item and resource serialize itself. ParseXml reads the same
 * layout back from a stream. It builds the resource list before the items so that an item's Icon
 * attribute can be resolved to a resource by its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace LandeRa.JalvaRix
{
    public class JalvaRixProduct
    {
        #region Properties

        public string Id { get; set; }
        public int ApiNumber { get; set; }
        public string Name { get; set; }
        public DateTime LastModificationDate { get; set; }
        public bool Published { get; set; }

        public string Author { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }

        /// <summary>
        /// The setters are protected, so outside code changes these lists in place. The constructor
        /// creates all three so that ToXml can always iterate them.
        /// </summary>
        public List<Uri> Medias { get; protected set; }

        public List<JalvaRixProductItem> Items { get; protected set; }

        public List<JalvaRixProductResource> Resources { get; protected set; }

        #endregion // Properties

        #region Constructors

        public JalvaRixProduct()
        {
            Items = new List<JalvaRixProductItem>();
            Resources = new List<JalvaRixProductResource>();
            Medias = new List<Uri>();
        }


        #endregion // Constructors

        #region Methods

        /// <summary>
        /// SetAttributeValue and SetElementValue drop a null value, so a null Id, Name or Author
        /// produces XML that ParseXml cannot read back, while Description and Tags are optional
        /// there. Media URIs are written as their original strings.
        /// </summary>
        public XElement ToXml()
        {
            XElement root = new XElement("JalvaRixProduct");
            root.SetAttributeValue("Id", Id);
            root.SetAttributeValue("Name", Name);
            root.SetAttributeValue("Author", Author);
            root.SetAttributeValue("LastModificationDate", LastModificationDate);
            root.SetAttributeValue("Published", Published);
            root.SetAttributeValue("ApiNumber", ApiNumber);
            root.SetElementValue("Description", Description);
            root.SetElementValue("Tags", Tags);
            XElement media, medias = new XElement("Medias");
            foreach (Uri u in Medias)
            {
                media = new XElement("Media");
                media.SetAttributeValue("Uri", u.OriginalString);
                medias.Add(media);
            }
            root.Add(medias);

            XElement itemsXml = new XElement("Items");
            XElement item;
            foreach (JalvaRixProductItem it in Items)
            {
                item = it.ToXml();
                itemsXml.Add(item);
            }
            root.Add(itemsXml);

            XElement resourcesXml = new XElement("Resources");
            XElement elt;
            foreach (JalvaRixProductResource r in Resources)
            {
                elt = r.ToXml();
                resourcesXml.Add(elt);
            }
            root.Add(resourcesXml);


            return root;
        }


        #endregion // Methods

        #region Statics

        /// <summary>
        /// Throws InvalidOperationException on a wrong root name. A missing Id, Name, ApiNumber,
        /// Author, LastModificationDate or Published attribute fails on its .Value, and a malformed
        /// number, date or bool fails in Parse. Resources is always replaced, even by an empty
        /// list. Medias and Items are replaced only when their elements exist, and otherwise keep
        /// the constructor's empty lists.
        /// </summary>
        static public JalvaRixProduct ParseXml(Stream stream)
        {
            try
            {
                XDocument xDoc = XDocument.Load(stream);
                if ((xDoc == null) || (xDoc.Root == null))
                {
                    throw new InvalidOperationException("Stream is not a valid XML.");
                }

                if (xDoc.Root.Name != "JalvaRixProduct")
                {
                    throw new InvalidOperationException("XML root is not an JalvaRix product.");
                }

                JalvaRixProduct ip = new JalvaRixProduct();
                ip.Id = xDoc.Root.Attribute("Id").Value;
                ip.Name = xDoc.Root.Attribute("Name").Value;
                ip.ApiNumber = int.Parse(xDoc.Root.Attribute("ApiNumber").Value);
                ip.Author = xDoc.Root.Attribute("Author").Value;
                ip.LastModificationDate = DateTime.Parse(xDoc.Root.Attribute("LastModificationDate").Value);
                ip.Published = bool.Parse(xDoc.Root.Attribute("Published").Value);

                XElement elt = xDoc.Root.Element("Description");
                if (elt != null)
                {
                    ip.Description = elt.Value;
                }

                elt = xDoc.Root.Element("Tags");
                if (elt != null)
                {
                    ip.Tags = elt.Value;
                }

                elt = xDoc.Root.Element("Medias");
                if (elt != null)
                {
                    List<Uri> medias = new List<Uri>();
                    Uri uri;
                    XAttribute a;
                    // Media elements without a Uri attribute are skipped, and a relative URI
                    // throws.
                    foreach (XElement r in elt.Elements())
                    {
                        a = r.Attribute("Uri");
                        if (a != null)
                        {
                            uri = new Uri(a.Value, UriKind.Absolute);
                            medias.Add(uri);
                        }
                    }
                    ip.Medias = medias;
                }

                XElement eltResources = xDoc.Root.Element("Resources");
                List<JalvaRixProductResource> resources = new List<JalvaRixProductResource>();
                if (eltResources != null)
                {
                    JalvaRixProductResource r = null;
                    foreach (XElement rElt in eltResources.Elements())
                    {
                        // Resources that parse to null are left out.
                        r = JalvaRixProductResource.ParseXml(rElt);
                        if (r != null)
                        {
                            resources.Add(r);
                        }
                    }
                }
                ip.Resources = resources;

                XElement eltItems = xDoc.Root.Element("Items");
                if (eltItems != null)
                {
                    List<JalvaRixProductItem> items = new List<JalvaRixProductItem>();
                    JalvaRixProductItem item;
                    JalvaRixProductResource resource;
                    foreach (XElement itEtl in eltItems.Elements())
                    {
                        item = JalvaRixProductItem.ParseXml(itEtl);
                        if (item != null)
                        {

                            items.Add(item);
                            // This lookup depends on ip.Resources already being filled above. An
                            // Id with no match leaves the item's Icon as its own parse set it.
                            XAttribute iconAtt = itEtl.Attribute("Icon");     // Refers to an existing resource ID.
                            if (iconAtt != null)
                            {
                                resource = ip.Resources.FirstOrDefault(res => res.Id == iconAtt.Value);
                                if (resource != null)
                                {
                                    // THere is an existing resource corresponding to the icon. Adding it...
                                    item.Icon = resource;
                                }
                            }
                        }
                    }
                    ip.Items = items;
                }

                return ip;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion // Statics
    }
}
