/*
 * Marker attribute with no data, which a class can carry at most once and which derived classes do
 * not inherit.
 */
using System;

namespace SellaNex.Composer.Extensibility.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CompositeDesignInfosAttribute : Attribute
    {
        #region constructor
        public CompositeDesignInfosAttribute() { }
        #endregion
    }
}
