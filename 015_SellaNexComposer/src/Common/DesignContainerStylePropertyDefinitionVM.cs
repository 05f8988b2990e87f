/*
 * Defines the "Container" property that lets a visual item switch container style, typed as
 * AbstractDesignContainerStyleDefinition. A DesignLocalCompositeVM provider yields a
 * DesignContainerStylePropertyVM, edited by a ContainerStylePropertyEditor, and multi-selection
 * editing is allowed only when every selected item sits in the same parent collection view.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Xml.Serialization;

namespace SellaNex.Composer.Common
{
    public class DesignContainerStylePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of DesignContainerStylePropertyDefinitionVM.
        /// </summary>
        public DesignContainerStylePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.Name = "Container";
            this.Description = "Change this item's container";
            this.ValueType = new DesignExplicitTypeVM(typeof(AbstractDesignContainerStyleDefinition));
        }
        #endregion

        #region Methods
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider must be a DesignLocalCompositeVM, or the as-cast gives null and the
            // next line throws.
            var refComposite = refProvider as DesignLocalCompositeVM;

            return new DesignContainerStylePropertyVM(refComposite.ServicesLocator, refComposite.Model, this);
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            return new ContainerStylePropertyEditor(this.ServicesLocator, refProperty);
        }

        /// <summary>
        /// Returns true only for a CompositesSelectionAgregateVM whose composites are all
        /// DesignLocalContainableVisualVM with the same non-null parent collection view name.
        /// Example: names "A", "A" give true; "A", "B" return false on the second item; one null
        /// name returns false at once. An empty selection returns true because the loop never runs.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            if (refProvider is CompositesSelectionAgregateVM)
            {
                CompositesSelectionAgregateVM refAgregate = refProvider as CompositesSelectionAgregateVM;
                // Null here means no parent collection view name has been seen yet; the first item
                // fixes it.
                string strCommonParentCollectionViewName = null;
                foreach (DesignLocalCompositeVM refComposite in refAgregate.Composites)
                {
                    if (refComposite is DesignLocalContainableVisualVM)
                    {
                        string strParentCollectionViewName = (refComposite as DesignLocalContainableVisualVM).GetParentCollectionViewName();
                        if (strParentCollectionViewName != null)
                        {
                            if (strCommonParentCollectionViewName == null)
                                strCommonParentCollectionViewName = strParentCollectionViewName;
                            else if (strCommonParentCollectionViewName != strParentCollectionViewName)
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
