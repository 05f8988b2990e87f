using System;
using System.Linq;

namespace SellaNex.Attributes
{
    using System.Windows;

    /// <summary>
    /// Dictates if a property or a field should be shown to the composer.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class IFWComposerAttribute : Attribute
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWComposerAttribute()
        {
            // Every string starts empty rather than null, so readers can test text without a null
            // check.
            Description = "";
            DisplayedName = "";

            // 2.9.0 fields
            Category = "";
            SubCategory = "";
            // OldCategory is kept alongside Category and also starts empty; a reader of either
            // sees no category until one is set.
            OldCategory = "";
            //<< 2.9.0 fields

            Family = "";
            // Hidden by default, so the parameterless form does not show a member in the property
            // explorer; pass browsable true to show it.
            IsBrowsable = false;
        }

        /// <summary>
        /// Set the displayed name in the property explorer of the component.
        /// </summary>
        /// <param name="displayedName">
        /// The displayed name.
        /// </param>
        /// <param name="browsable">
        /// A boolean true if the property should be visible from the composer. None visible properties should eventually be used to handle interface changes.
        /// </param>
        public IFWComposerAttribute(string displayedName, bool browsable) :
            this()
        {
            // The chained default constructor runs first, so every field not given here keeps its
            // empty or false default.
            DisplayedName = displayedName;
            IsBrowsable = browsable;
        }

        #endregion

        /// <summary>
        /// Description of the field or the property.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Displayed name of the field or the property.
        /// </summary>
        public string DisplayedName { get; set; }

        /// <summary>
        /// Category of the field or the property.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Subcategory of the field or the property.
        /// </summary>
        public string SubCategory { get; set; }

        /// <summary>
        /// Obsolete. Used for compatibility. Same as Category.
        /// </summary>
        public string OldCategory { get; set; }

        /// <summary>
        /// Family of the which contains either this property or the method containing with this attribute.
        /// </summary>
        public string Family { get; set; }
        /// <summary>
        /// Role of the resource used by IFWComposer to display corresponding interface in Architecture Edition mode.
        /// </summary>
        public SellaNex.SystemCore.Reflection.IFWComposerResourceRole Role
        {
            // Role has no initializer, so it holds the enum's zero value unless set.
            get;
            set;
        }

        /// <summary>
        /// Is it normally visible.
        /// </summary>
        public bool IsBrowsable { get; set; }
        
        /// <summary>
        /// Is it read-only?
        /// </summary>
        public bool IsReadOnly
        {
            get;
            set;
        }
    }
}
