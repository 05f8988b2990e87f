/*
 * A marker attribute with no data, allowed once per property and inherited by overriding
 * properties.
 */
using System;

namespace SellaNex.MVVM.ViewModel.TreeViewModel.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class IFWRegisterChildAttribute : Attribute
    {
        public IFWRegisterChildAttribute() {}
    }
}
