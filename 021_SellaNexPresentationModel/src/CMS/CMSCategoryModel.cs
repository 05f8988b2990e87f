/*
 * Models a content category that has a name, a collection of resources and a collection of nested
 * categories. Each property setter follows one sequence: validate against the old value, store,
 * run an overridable handler, notify through the base class, then raise a typed event. The
 * collection handlers move add/remove subscriptions from the old collection to the new one, so
 * item-level changes are forwarded under the property's name. The constructor assigns empty
 * collections through the setters so those subscriptions exist from the start. FillPropertiesFrom
 * copies another category by filling fresh collections with clones of its children.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.CMS;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.CMS
{
    /// <summary>
    /// A category is mainly composed of a list of resources and of sub-categories.
    /// </summary>
    public class CMSCategoryModel : AbstractModel
    {

        #region Properties

        // CategoryName

        protected string m_strCategoryName;

        /// <summary>
        /// The old value is captured before assignment so the handler, the base notification and
        /// the event all receive both values. If validation fails, nothing is stored and nothing
        /// fires.
        /// </summary>
        public string CategoryName
        {
            get
            {
                return m_strCategoryName;
            }
            set
            {
                string refOldValue = m_strCategoryName;

                if (ValidateCategoryNameChange(refOldValue, value))
                {
                    // Non-null names are interned so equal names share one instance; null is kept
                    // as null because String.Intern does not accept null.
                    m_strCategoryName = value != null ? string.Intern(value) : null;

                    // The handler runs before notification and the event, so derived state is
                    // already updated when outside listeners react.
                    HandleCategoryNameChanged(refOldValue, m_strCategoryName);
                    NotifyPropertyChanged("CategoryName", refOldValue, m_strCategoryName);
                    RaiseCategoryNameChanged(refOldValue, m_strCategoryName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<String> CategoryNameChanged;

        /// <summary>
        /// The event is only invoked when it has subscribers; the arguments carry the old and new
        /// values unchanged.
        /// </summary>
        protected void RaiseCategoryNameChanged(string refOldValue, string refNewValue)
        {
            if (CategoryNameChanged != null)
            {
                CategoryNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        // RootResources

        protected IFWObservableCollectionEx<CMSResourceModel> m_refRootResources;

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<CMSResourceModel> RootResources
        {
            get
            {
                return m_refRootResources;
            }
            set
            {
                IFWObservableCollectionEx<CMSResourceModel> refOldValue = m_refRootResources;

                // Validation compares references, so assigning the same collection instance again
                // is ignored even if its contents changed.
                if (this.ValidateRootResourcesChange(refOldValue, value))
                {
                    m_refRootResources = value;

                    // Subscriptions are moved to the new collection before listeners are told, so
                    // a listener that adds items right away is already forwarded.
                    HandleRootResourcesChanged(refOldValue, m_refRootResources);
                    NotifyPropertyChanged("RootResources", refOldValue, value);
                    RaiseRootResourcesChanged(refOldValue, m_refRootResources);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<CMSResourceModel>> RootResourcesChanged;

        protected void RaiseRootResourcesChanged(IFWObservableCollectionEx<CMSResourceModel> refOldValue, IFWObservableCollectionEx<CMSResourceModel> refNewValue)
        {
            if (RootResourcesChanged != null)
            {
                RootResourcesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<CMSResourceModel>>(refOldValue, refNewValue));
            }
        }

        // SubCategories

        protected IFWObservableCollectionEx<CMSCategoryModel> m_refSubCategories;

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<CMSCategoryModel> SubCategories
        {
            get
            {
                return m_refSubCategories;
            }
            set
            {
                IFWObservableCollectionEx<CMSCategoryModel> refOldValue = m_refSubCategories;

                // Same rule as RootResources: only a different collection reference passes, and
                // null is accepted as a new value.
                if (this.ValidateSubCategoriesChange(refOldValue, value))
                {
                    m_refSubCategories = value;

                    HandleSubCategoriesChanged(refOldValue, m_refSubCategories);
                    NotifyPropertyChanged("SubCategories", refOldValue, value);
                    RaiseSubCategoriesChanged(refOldValue, m_refSubCategories);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<CMSCategoryModel>> SubCategoriesChanged;

        protected void RaiseSubCategoriesChanged(IFWObservableCollectionEx<CMSCategoryModel> refOldValue, IFWObservableCollectionEx<CMSCategoryModel> refNewValue)
        {
            if (SubCategoriesChanged != null)
            {
                SubCategoriesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<CMSCategoryModel>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Construction/destruction

        /// <summary>
        /// Both collections are set through the setters, so the old value is null, validation
        /// passes, and the handlers only subscribe to the new empty collections.
        /// </summary>
        public CMSCategoryModel()
            : base()
        {
            RootResources = new IFWObservableCollectionEx<CMSResourceModel>();
            SubCategories = new IFWObservableCollectionEx<CMSCategoryModel>();
        }

        #endregion

        #region Collections Management

        /// <summary>
        /// Forwards an item added to the current RootResources collection, with its position, to
        /// the base notification under the property name.
        /// </summary>
        protected void OnRootResourcesItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("RootResources", e.Item, e.Position);
        }

        protected void OnRootResourcesItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            NotifyItemRemovedFromCollection("RootResources", e.Item, e.Position);
        }

        protected void OnSubCategoriesItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("SubCategories", e.Item, e.Position);
        }

        /// <summary>
        /// Only fires for the collection currently held, because the handlers detach these methods
        /// from any replaced collection.
        /// </summary>
        protected void OnSubCategoriesItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            NotifyItemRemovedFromCollection("SubCategories", e.Item, e.Position);
        }

        #endregion

        #region Validations

        /// <summary>
        /// Strings compare by value here, so setting a different string instance with the same
        /// text, for example "News" to "News", is rejected and raises nothing. Overrides can add
        /// further checks.
        /// </summary>
        protected virtual bool ValidateCategoryNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Collections compare by reference, so a new empty collection always passes, while
        /// reassigning the same instance does not.
        /// </summary>
        protected virtual bool ValidateRootResourcesChange(IFWObservableCollectionEx<CMSResourceModel> refOldValue, IFWObservableCollectionEx<CMSResourceModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateSubCategoriesChange(IFWObservableCollectionEx<CMSCategoryModel> refOldValue, IFWObservableCollectionEx<CMSCategoryModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Called after the new name is stored and before notification; the base version does
        /// nothing.
        /// </summary>
        protected virtual void HandleCategoryNameChanged(string refOldValue, string refNewValue)
        {
            // To override
        }

        /// <summary>
        /// Detaching the old collection stops its later changes from being reported as changes of
        /// this category. Either side may be null: setting the property to null only detaches, and
        /// the first assignment from the constructor only attaches.
        /// </summary>
        protected virtual void HandleRootResourcesChanged(IFWObservableCollectionEx<CMSResourceModel> refOldValue, IFWObservableCollectionEx<CMSResourceModel> refNewValue)
        {
            if (refOldValue != null)
            {
                // unregister old list
                refOldValue.ItemAddedWithExtendedInfos -= OnRootResourcesItemAdded;
                refOldValue.ItemRemovedWithExtendedInfos -= OnRootResourcesItemRemoved;
            }

            if (refNewValue != null)
            {
                // register new list
                refNewValue.ItemAddedWithExtendedInfos += OnRootResourcesItemAdded;
                refNewValue.ItemRemovedWithExtendedInfos += OnRootResourcesItemRemoved;
            }
        }

        /// <summary>
        /// Mirrors the RootResources handler for the sub-category collection, with the same
        /// handling of null old and new values.
        /// </summary>
        protected virtual void HandleSubCategoriesChanged(IFWObservableCollectionEx<CMSCategoryModel> refOldValue, IFWObservableCollectionEx<CMSCategoryModel> refNewValue)
        {
            if (refOldValue != null)
            {
                // unregister old list
                refOldValue.ItemAddedWithExtendedInfos -= OnSubCategoriesItemAdded;
                refOldValue.ItemRemovedWithExtendedInfos -= OnSubCategoriesItemRemoved;
            }

            if (refNewValue != null)
            {
                // register new list
                refNewValue.ItemAddedWithExtendedInfos += OnSubCategoriesItemAdded;
                refNewValue.ItemRemovedWithExtendedInfos += OnSubCategoriesItemRemoved;
            }
        }

        #endregion

        /// <summary>
        /// The base copy runs first. The rest applies only when the source is a CMSCategoryModel;
        /// for any other object only the base properties are copied.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is CMSCategoryModel)
            {
                var refOtherCategory = refObj as CMSCategoryModel;

                // Goes through the setter, so an equal name raises no change.
                CategoryName = refOtherCategory.CategoryName;

                // A new collection always replaces the current one, so children are never shared
                // with the source, and the setter moves the subscriptions to it.
                RootResources = new IFWObservableCollectionEx<CMSResourceModel>();
                // When the source collection is null, this category keeps an empty collection
                // rather than null.
                if (refOtherCategory.RootResources != null)
                {
                    foreach (var refResource in refOtherCategory.RootResources)
                    {
                        // Each child is cloned with the same services locator and added one at a
                        // time, so each add raises an item-added notification at its position.
                        RootResources.Add(refResource.Clone(refServicesLocator) as CMSResourceModel);
                    }
                }

                SubCategories = new IFWObservableCollectionEx<CMSCategoryModel>();
                if (refOtherCategory.SubCategories != null)
                {
                    foreach (var refCategory in refOtherCategory.SubCategories)
                    {
                        // Sub-categories are copied by calling Clone on each one, in the source's
                        // order.
                        SubCategories.Add(refCategory.Clone(refServicesLocator) as CMSCategoryModel);
                    }
                }
            }
        }
    }
}
