/*
 * Builds a set of property values that can be merged. Each entry is keyed by a name together with
 * an optional family, and a null family is a key of its own. `SetPropertyValue` updates an
 * existing entry or adds a new one. `Merge` applies another set on top of this one.
 */
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A single entry in the set. `Name` and `Family` are fixed once built, but `Value` can be
    /// replaced.
    /// </summary>
    public class DesignPropertyInSet
    {
        public string Name
        {
            get;
            protected set;
        }
        public string Family
        {
            get;
            protected set;
        }
        public DesignValueVM Value
        {
            get;
            set;
        }

        public DesignPropertyInSet(string strPropertyName)
        {
            Name = strPropertyName;
            Family = null;
            Value = null;
        }
        public DesignPropertyInSet(string strPropertyName, string strFamily)
        {
            Name = strPropertyName;
            Family = strFamily;
            Value = null;
        }
        public DesignPropertyInSet(string strPropertyName, DesignValueVM refValue)
        {
            Name = strPropertyName;
            Family = null;
            Value = refValue;
        }
        public DesignPropertyInSet(string strPropertyName, string strFamily, DesignValueVM refValue)
        {
            Name = strPropertyName;
            Family = strFamily;
            Value = refValue;
        }
    }

    /// <summary>
    /// `Container` and `ContainerStyle` are optional and may be null. `Properties` keeps entries in
    /// the order they were first added.
    /// </summary>
    public class DesignPropertiesSet
    {
        public string Container
        {
            get;
            set;
        }
        public string ContainerStyle
        {
            get;
            set;
        }
        public List<DesignPropertyInSet> Properties
        {
            get;
            protected set;
        }

        public DesignPropertiesSet()
        {
            Container = null;
            ContainerStyle = null;
            Properties = new List<DesignPropertyInSet>();
        }

        public void SetPropertyValue(string strPropertyName, DesignValueVM refValue)
        {
            this.SetPropertyValue(strPropertyName, null, refValue);
        }
        /// <summary>
        /// Example: setting ("Width", null, v1) and then ("Width", "Layout", v2) gives two entries.
        /// A later ("Width", v3) replaces v1 and leaves v2 alone. Only the value is replaced, so
        /// the entry keeps its position in the list.
        /// </summary>
        public void SetPropertyValue(string strPropertyName, string strPropertyFamily, DesignValueVM refValue)
        {
            DesignPropertyInSet l_refItem = GetProperty(strPropertyName, strPropertyFamily);
            if (l_refItem == null)
            {
                if (strPropertyFamily != null)
                    l_refItem = new DesignPropertyInSet(strPropertyName, strPropertyFamily);
                else
                    l_refItem = new DesignPropertyInSet(strPropertyName);
                Properties.Add(l_refItem);
            }
            l_refItem.Value = refValue;
        }
        /// <summary>
        /// Wraps the raw object in an explicit value before storing it.
        /// </summary>
        public void SetExplicitPropertyValue(string strPropertyName, string strPropertyFamily, object refValue)
        {
            this.SetPropertyValue(strPropertyName, strPropertyFamily, new DesignExplicityValueVM(refValue));
        }
        public void SetExplicitPropertyValue(string strPropertyName, object refValue)
        {
            this.SetPropertyValue(strPropertyName, null, new DesignExplicityValueVM(refValue));
        }

        /// <summary>
        /// The incoming container and style override these ones only when they are not null.
        /// Properties are applied in the source's order, and a null source value still overwrites
        /// the matching entry. The `DesignValueVM` objects are assigned by reference, not copied.
        /// </summary>
        public void Merge(DesignPropertiesSet refPropertiesSet)
        {
            if (refPropertiesSet.Container != null)
                Container = refPropertiesSet.Container;
            if (refPropertiesSet.ContainerStyle != null)
                ContainerStyle = refPropertiesSet.ContainerStyle;
            foreach (DesignPropertyInSet l_refInSet in refPropertiesSet.Properties)
            {
                SetPropertyValue(l_refInSet.Name, l_refInSet.Family, l_refInSet.Value);
            }
        }

        protected DesignPropertyInSet GetProperty(string strPropertyName, string strFamily)
        {
            // The comparison uses exact, case-sensitive string equality, and a null family matches
            // only null. `SetPropertyValue` never adds duplicates. If duplicates are added
            // directly to the list, the earliest one is returned.
            return Properties.Where(item => item.Name == strPropertyName && item.Family == strFamily).FirstOrDefault();
        }
    }
}
