/*
 * Describes a gesture on a class; a class may carry several, and subclasses inherit them. The
 * constructor sets every string to empty rather than null, HasSpecifications to false and
 * IsBrowsable to true, so a usage names only the properties that differ.
 */
using System;

namespace SellaNex.Assets.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class IFWGestureDefinitionAttribute : Attribute
    {
        public bool HasSpecifications { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String DisplayedName { get; set; }
        public String SpecificationDisplayedName { get; set; }
        public String Category { get; set; }

        public bool IsBrowsable { get; set; }


        public IFWGestureDefinitionAttribute()
        {
            Name = "";
            Description = "";
            DisplayedName = "";
            SpecificationDisplayedName = "";
            Category = "";
            HasSpecifications = false;
            IsBrowsable = true;
        }
    }
}
