using System;
using System.Linq;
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
    public class DesignSpaceLayersPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether this property can be bound from the editor ("bind to..." display).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this property is bindable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsBindable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the name of the layer.
        /// </summary>
        /// <value>
        /// The name of the layer.
        /// </value>
        public string LayerPropertyName { get; protected set; }

        /// <summary>
        /// Gets or sets the type of the property editor.
        /// </summary>
        /// <value>
        /// The type of the property editor.
        /// </value>
        public Type PropertyEditorType { get; protected set; }

        /// <summary>
        /// Gets or sets the composer information.
        /// </summary>
        /// <value>
        /// The composer information.
        /// </value>
        public IFWComposerInfo ComposerInfos { get; protected set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignSpaceLayersPropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="propertyName">Name of the property in the model.</param>
        /// <param name="propertyDisplayName">Name of the property display.</param>
        /// <param name="description">Description of the property</param>
        /// <param name="type">typeof property</param>
        /// <param name="propertyEditorType">Editor to associate to the property.</param>
        /// <param name="composerInfos">The Composer informations.</param>
        public DesignSpaceLayersPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, string propertyName, string propertyDisplayName, string description, DesignTypeVM type, 
            Type propertyEditorType = null, IFWComposerInfo composerInfos = null)
            : base(refServicesLocator)
        {
            // LayerPropertyName is the name in the model, while Name is only the display label.
            LayerPropertyName = propertyName;
            Name = propertyDisplayName;
            Description = description;
            ValueType = type;
            PropertyEditorType = propertyEditorType;
            // Only used for a range editor, to read its Min, Max and Precision.
            ComposerInfos = composerInfos;
        }
        #endregion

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
            var refVM = refProvider as DesignLocalCompositeVM;
            return new DesignSpaceLayersPropertyVM(refVM.ServicesLocator, (refVM.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM, 
                (refVM.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            if (this.PropertyEditorType != null)
            {
                // A range editor needs limits, so it is built directly instead of through the
                // two-argument reflection path.
                if (this.PropertyEditorType == typeof(RangePropertyEditor))
                {
                    // Without a range constraint, min, max and precision all stay 0, which gives a
                    // zero-width range.
                    double dMinValue = 0;
                    double dMaxValue = 0;
                    double dValuePrecision = 0;
                    if (this.ComposerInfos != null && this.ComposerInfos.Constraint is IFWComposerRangeConstraintInfo)
                    {
                        dMinValue = (this.ComposerInfos.Constraint as IFWComposerRangeConstraintInfo).Min;
                        dMaxValue = (this.ComposerInfos.Constraint as IFWComposerRangeConstraintInfo).Max;
                        dValuePrecision = (this.ComposerInfos.Constraint as IFWComposerRangeConstraintInfo).Precision;
                    }
                    return new RangePropertyEditor(this.ServicesLocator, refProperty, dMinValue, dMaxValue, dValuePrecision);


                }
                // Any other editor type must have a public constructor taking the services locator
                // and the property.
                return Activator.CreateInstance(this.PropertyEditorType, ServicesLocator, refProperty)
                    as PropertyEditor;
            }
            return base.CreatePropertyEditor(refProperty);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion //Methods
    }
}
