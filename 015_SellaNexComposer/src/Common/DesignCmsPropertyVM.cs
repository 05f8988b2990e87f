/*
 * Shows a CMS resource as a read-only design property. The constructor builds a matching
 * DesignCmsPropertyDefinitionVM for the base class and then assigns ResourceModel. That setter
 * rebuilds PropertyStructure from the resource's place in the category tree and reloads Value and
 * CurrentValue from the resource's default value, then raises change notifications. Setting a
 * value or removing the property always throws.
 */
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignCmsPropertyVM : DesignPropertyVM
    {
        #region Var...private

        /// <summary>
        /// Backing field, written only through the ResourceModel setter so the handler and events
        /// fire.
        /// </summary>
        protected CMSResourceModel m_refResourceModel;

        #endregion

        #region Var...public

        public CMSResourceModel ResourceModel
        {
            get { return m_refResourceModel; }
            protected set
            {
                var refOldValue = m_refResourceModel;
                // Reassigning the same instance skips the rebuild and raises no events.
                if (m_refResourceModel != value)
                {
                    m_refResourceModel = value;

                    HandleResourceModelChanged(refOldValue, m_refResourceModel);

                    NotifyPropertyChanged("ResourceModel");
                    RaiseResourceModelChanged(refOldValue, m_refResourceModel);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<CMSResourceModel> ResourceModelChanged;
        protected void RaiseResourceModelChanged(CMSResourceModel refOldValue,
            CMSResourceModel refNewValue)
        {
            if (ResourceModelChanged != null)
            {
                ResourceModelChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<CMSResourceModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Construction/Destruction

        public DesignCmsPropertyVM(IIFWServicesLocator refServicesLocator,
            CMSResourceModel refResourceModel)
            : base(refServicesLocator, new DesignCmsPropertyDefinitionVM(refServicesLocator, refResourceModel))
        {
            // The handler reads Definition.Name, so this assignment comes after the base
            // constructor has received the definition built above.
            ResourceModel = refResourceModel;
        }
        #endregion

        #region Var...

        protected virtual void HandleResourceModelChanged(CMSResourceModel refOldValue,
            CMSResourceModel refNewValue)
        {
            if (refOldValue != null)
            {
                PropertyStructure = null;
            }

            if (refNewValue != null)
            {
                // Stays 0 when the resource's parent is not a CMSCategoryModel. Otherwise it holds
                // whatever RootResources.IndexOf returns for the resource.
                int pos = 0;
                CMSCategoryModel refCategory = refNewValue.Parent as CMSCategoryModel;
                CMSCategoryModel refSubCategory = null;

                if (refCategory != null)
                {
                    pos = refCategory.RootResources.IndexOf(refNewValue);
                    // Climbs until the parent is no longer a category, keeping the last child
                    // visited. For resource in C, C under B, B under A, and A under a
                    // non-category, the loop ends with Category A and SubCategory B. A resource
                    // directly under A leaves the subcategory null.
                    while (refCategory != null)
                    {
                        if (refCategory.Parent is CMSCategoryModel)
                        {
                            refSubCategory = refCategory;
                            refCategory = refCategory.Parent as CMSCategoryModel;
                        }
                        else
                            break;
                    }
                }

                // With no category, Category is named "Default". With no subcategory, SubCategory
                // is given an empty name.
                PropertyStructure = new PropertyStructure()
                                {
                                    Position = pos,

                                    Category = new CategoryStructure()
                                    {
                                        CategoryName = refCategory == null ? "Default" : refCategory.CategoryName
                                    },
                                    SubCategory = new SubCategoryStructure()
                                    {
                                        SubCategoryName = refSubCategory == null ? "" : refSubCategory.CategoryName
                                    },

                                    PropertyName = Definition.Name
                                };
            }

            // Runs even when the new resource is null, which resets Value and CurrentValue to
            // null.
            UpdateValueFromModel();
        }

        protected void UpdateValueFromModel()
        {
            if (ResourceModel != null)
            {
                // Only a ValuePropertyValueModel default yields an explicit value. A null or other
                // default shows as DesignDefaultValueVM with a null CurrentValue.
                if (ResourceModel.DefaultValue != null && ResourceModel.DefaultValue is ValuePropertyValueModel)
                {
                    var strValue = (ResourceModel.DefaultValue as ValuePropertyValueModel).ExplicitValue;
                    Value = new DesignExplicityValueVM(strValue);
                    CurrentValue = strValue;
                }
                else
                {
                    Value = new DesignDefaultValueVM();
                    CurrentValue = null;
                }
            }
            else
            {
                Value = null;
                CurrentValue = null;
            }
        }
        #endregion

        #region Override PropertyVM ...

        public override void SetValue(DesignValueVM refValue)
        {
            // These properties are read-only, so any attempt to set a value throws.
            throw new Exception("Cannot currently set a value to a CMS property !");
        }

        public override void PerformPropertyRemoving()
        {
            // Removal is refused unconditionally.
            throw new Exception("Cannot remove this property.");
        }

        public override void Dispose()
        {
            // Adds nothing beyond the base cleanup.
            base.Dispose();
        }
        #endregion
    }
}
