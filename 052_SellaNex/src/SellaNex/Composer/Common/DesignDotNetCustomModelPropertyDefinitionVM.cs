using System;
using System.ComponentModel;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Declares a new compositional model property.
    /// </summary>
    public class DesignDotNetCustomModelPropertyDefinitionVM : DesignDotNetModelPropertyDefinitionVM
    {
        /// <summary>
        /// Gets or sets the type of the default editor for this property.
        /// </summary>
        /// <value>
        /// The type of the editor.
        /// </value>
        public Type EditorType { get; set; }

        /// <summary>
        /// Gets or sets the D-Time default value.
        /// </summary>
        /// <value>
        /// The D-Time default value.
        /// </value>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDotNetCustomModelPropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="ePartEnumType">Specifies the target part in a model composite.</param>
        /// <param name="refPropertyInfos">The target property informations.</param>
        public DesignDotNetCustomModelPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
        }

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
            // Unlike the base class, ExplicitDesignPropertyType is ignored here, so custom
            // definitions always produce a DesignDotNetModelPropertyVM.
            DesignLocalCompositeVM refVM = refProvider as DesignLocalCompositeVM;
            return new DesignDotNetModelPropertyVM(refVM.ServicesLocator, (refVM.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM, (refVM.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        /// <summary>
        /// Lets a custom definition swap in its own editor without subclassing it.
        /// </summary>
        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            if (EditorType != null)
            {
                // EditorType needs a public constructor taking the services locator and the
                // property; if the created object is not a PropertyEditor, the "as" cast returns
                // null.
                return Activator.CreateInstance(EditorType,ServicesLocator, refProperty) as PropertyEditor;
            }
            // With no EditorType set, the editor choice of the base definition applies.
            return base.CreatePropertyEditor(refProperty);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion //Methods
    }
}
