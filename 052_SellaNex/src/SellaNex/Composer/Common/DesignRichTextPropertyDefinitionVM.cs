using System;
using System.Linq;
using System.Windows;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Declares a new compositional model property.
    /// </summary>
    public class DesignRichTextPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        /// <summary>
        /// Rich Text Property Name
        /// </summary>
        public static string PROPERTY_NAME = "HTML Text";

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignRichTextPropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        public DesignRichTextPropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // PROPERTY_NAME is a public, non-readonly static, so changing it at run time also
            // changes the name of every definition created later.
            Name = PROPERTY_NAME;
            Description = "Change the HTML text content";
            // The HTML is kept and edited as a plain string.
            ValueType = new DesignExplicitTypeVM(typeof(string));
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Gets the property binding name.
        /// </summary>
        /// <value>
        /// The name of the property binding.
        /// </value>
        public override string BindingName { get { return "DomainComponent/Text"; } }

        /// <summary>
        /// Gets a value indicating whether this property can be bound from the editor ("bind to..." display).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this property is bindable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsBindable { get { return true; } }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Creates a new design-time property.
        /// </summary>
        /// <param name="refProvider">The target properties provider.</param>
        /// <returns>
        /// The newly build design-time property.
        /// </returns>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM refVM = refProvider as DesignLocalCompositeVM;
            // Unlike the other definitions, the provider itself is passed on to the rich-text
            // property.
            return new DesignRichTextPropertyVM(refVM.ServicesLocator, (refVM.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as Assets.Composites.IFWCompositeVM, (refVM.Definition as DesignLocalCompositeDefinitionVM).Model, refVM, this);
        }


        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // Expects a DesignDotNetPropertyVM; any other property type reaches the editor as
            // null.
            return new XMLPropertyEditor(ServicesLocator, refProperty as DesignDotNetPropertyVM);
        }

        /// <summary>
        /// Rich text is edited one component at a time and never across a multiple selection.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return false;
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion //Methods
    }
}
