// Stands in for the Farseers toolkit's generic XML serializer: an object becomes an element named
// after its type, with one child element per public field; list fields hold one element per item.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Farseers.Toolkit.Serializer
{
    public static class GenericSerializer
    {
        public static XElement Serialize(object refObject)
        {
            Type typObject = refObject.GetType();
            XElement refElement = new XElement(typObject.Name);
            foreach (FieldInfo refField in typObject.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object refValue = refField.GetValue(refObject);
                if (refValue == null)
                {
                    continue;
                }
                XElement refFieldElement = new XElement(refField.Name);
                if (refValue is IList && !(refValue is string))
                {
                    foreach (object refItem in (IList)refValue)
                    {
                        refFieldElement.Add(Serialize(refItem));
                    }
                }
                else
                {
                    refFieldElement.Value = Convert.ToString(refValue, CultureInfo.InvariantCulture);
                }
                refElement.Add(refFieldElement);
            }
            return refElement;
        }
    }

    public static class GenericDeserializer
    {
        /// <summary>
        /// Builds the object that an element describes; its type is the public type of that name
        /// in the assembly. Null when the assembly has no such type.
        /// </summary>
        public static object Deserialize(XElement refElement, Assembly refAssembly)
        {
            Type typObject = refAssembly.GetTypes().FirstOrDefault(item => item.IsPublic && item.Name == refElement.Name.LocalName);
            if (typObject == null)
            {
                return null;
            }
            object refObject = Activator.CreateInstance(typObject);
            foreach (XElement refFieldElement in refElement.Elements())
            {
                FieldInfo refField = typObject.GetField(refFieldElement.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (refField == null)
                {
                    continue;
                }
                if (typeof(IList).IsAssignableFrom(refField.FieldType) && refField.FieldType != typeof(string))
                {
                    IList lstItems = (IList)refField.GetValue(refObject) ?? (IList)Activator.CreateInstance(refField.FieldType);
                    foreach (XElement refItemElement in refFieldElement.Elements())
                    {
                        lstItems.Add(Deserialize(refItemElement, refAssembly));
                    }
                    refField.SetValue(refObject, lstItems);
                }
                else
                {
                    refField.SetValue(refObject, Convert.ChangeType(refFieldElement.Value, refField.FieldType, CultureInfo.InvariantCulture));
                }
            }
            return refObject;
        }
    }
}
