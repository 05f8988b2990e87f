using System;

namespace SellaNex.Events
{
    /// <summary>
    /// Marks a CLR event as the wrapper of a routed event, naming the static field that holds the
    /// RoutedEvent and the type that declares it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event, AllowMultiple = false)]
    public class IFWEventRoutedEventAttribute : Attribute
    {
        /// <summary>
        /// Name of the static field holding the routed event.
        /// </summary>
        public string RoutedEventFieldName { get; private set; }

        /// <summary>
        /// Type declaring the field.
        /// </summary>
        public Type OwnerType { get; private set; }

        public IFWEventRoutedEventAttribute(string strRoutedEventFieldName, Type refOwnerType)
        {
            RoutedEventFieldName = strRoutedEventFieldName;
            OwnerType = refOwnerType;
        }
    }
}
