// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.TraceListenerDataCollection
// of Enterprise Library: the listeners element. Each <add> becomes the class named by its
// listenerDataType attribute (a class of this assembly, found by its full name whatever the version
// given), or a plain TraceListenerData when it names none of them.
using System;
using System.Configuration;
using System.Xml;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class TraceListenerDataCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TraceListenerData();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TraceListenerData)element).Name;
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            if (elementName != AddElementName)
                return base.OnDeserializeUnrecognizedElement(elementName, reader);

            TraceListenerData element = CreateListenerData(reader.GetAttribute("listenerDataType"));
            element.Deserialize(reader);
            BaseAdd(element);
            return true;
        }

        private static TraceListenerData CreateListenerData(string listenerDataType)
        {
            Type type = null;
            if (!string.IsNullOrEmpty(listenerDataType))
                type = typeof(TraceListenerData).Assembly.GetType(listenerDataType.Split(',')[0].Trim(), false);
            if (type == null || !typeof(TraceListenerData).IsAssignableFrom(type))
                type = typeof(TraceListenerData);
            return (TraceListenerData)Activator.CreateInstance(type);
        }
    }
}
