/*
 * Base class for conditions that carry a list of name/value composer extensions. The
 * ComposerExtensions setter attaches item added and removed handlers to each collection it
 * receives and detaches them from the one it replaces, so per-item changes are passed on as
 * collection notifications naming the property. The constructor installs an empty collection
 * through that setter. SetExtensionValue, GetExtensionValue and RemoveExtensionValue treat the
 * collection as a lookup keyed by Name and act on the first match. FillPropertiesFrom rebuilds the
 * collection from cloned items.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Linq;

namespace SellaNex.Presentation.Model.Conditions
{
    public abstract class ConditionModel : AbstractModel
    {
        /// <summary>
        /// Backing field; the item event subscriptions follow whichever collection is assigned
        /// through the property.
        /// </summary>
        protected IFWObservableCollectionEx<ComposerExtensionModel> m_refComposerExtensions;

        [IFWRegisterChildrenCollection()]
        public IFWObservableCollectionEx<ComposerExtensionModel> ComposerExtensions
        {
            get { return m_refComposerExtensions; }
            set
            {
                IFWObservableCollectionEx<ComposerExtensionModel> refOldValue = m_refComposerExtensions;

                if (this.ValidateComposerExtensionsChange(refOldValue, value))
                {
                    m_refComposerExtensions = value;
                    this.HandleComposerExtensionsChanged(refOldValue, m_refComposerExtensions);
                    // Subscriptions are already moved to the new collection before listeners hear
                    // of the swap.
                    this.NotifyPropertyChanged("ComposerExtensions", refOldValue, value);
                    this.RaiseComposerExtensionsChanged(refOldValue, m_refComposerExtensions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ComposerExtensionModel>> ComposerExtensionsChanged;

        protected void RaiseComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
            if (this.ComposerExtensionsChanged != null)
            {
                IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ComposerExtensionModel>> eventArgs = new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ComposerExtensionModel>>(refOldValue, refNewValue);
                this.ComposerExtensionsChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Assigning through the setter, not the field, is what wires the item add and remove
        /// handlers for the first collection.
        /// </summary>
        public ConditionModel()
        {
            this.ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
        }

        /// <summary>
        /// Passes the removed item and its position on as a collection notification naming the
        /// ComposerExtensions property.
        /// </summary>
        protected void OnComposerExtensionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            this.NotifyItemRemovedFromCollection(nameof(ComposerExtensions), e.Item, e.Position);
        }

        protected void OnComposerExtensionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            this.NotifyItemAddedInCollection(nameof(ComposerExtensions), e.Item, e.Position);
        }

        protected virtual bool ValidateComposerExtensionsChange(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Detaching from the old collection first means edits made to a collection after it has
        /// been replaced no longer produce notifications from this model.
        /// </summary>
        protected virtual void HandleComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= new System.EventHandler<IFWItemRemovedWithExtendedInfosEventArgs>(this.OnComposerExtensionsItemRemoved);
                refOldValue.ItemAddedWithExtendedInfos -= new System.EventHandler<IFWItemAddedWithExtendedInfosEventArgs>(this.OnComposerExtensionsItemAdded);
            }
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += new System.EventHandler<IFWItemRemovedWithExtendedInfosEventArgs>(this.OnComposerExtensionsItemRemoved);
                refNewValue.ItemAddedWithExtendedInfos += new System.EventHandler<IFWItemAddedWithExtendedInfosEventArgs>(this.OnComposerExtensionsItemAdded);
            }
        }

        /// <summary>
        /// Upsert by name: calling ("k","1") then ("k","2") leaves a single entry "k" with value
        /// "2", and only the second call adds nothing. With duplicate names, only the first match
        /// is updated.
        /// </summary>
        public void SetExtensionValue(string strValueToken, string strValue)
        {
            var existingExtension = ComposerExtensions.Where(item => item.Name == strValueToken).FirstOrDefault();
            if (existingExtension != null)
                existingExtension.Value = strValue;
            else
                ComposerExtensions.Add(new ComposerExtensionModel() { Name = strValueToken, Value = strValue });
        }

        /// <summary>
        /// Returns null both when no entry has this name and when the entry's own Value is null, so
        /// callers cannot tell those two cases apart.
        /// </summary>
        public string GetExtensionValue(string strValueToken)
        {
            var existingExtension = ComposerExtensions.Where(item => item.Name == strValueToken).FirstOrDefault();
            if (existingExtension != null)
                return existingExtension.Value;
            return null;
        }

        /// <summary>
        /// Removes only the first entry with the name and returns true; it returns false if none
        /// matches. The removal raises the item-removed notification through the subscribed
        /// handler.
        /// </summary>
        public bool RemoveExtensionValue(string strValueToken)
        {
            var existingExtension = ComposerExtensions.Where(item => item.Name == strValueToken).FirstOrDefault();
            if (existingExtension != null)
            {
                ComposerExtensions.Remove(existingExtension);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The base data is copied first; then the extension list is replaced rather than merged.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ConditionModel)
            {
                var refModel = refObj as ConditionModel;

                // Assigned through the setter, so handlers move from the previous collection to
                // this new one before any cloned items are added, and each Add raises an
                // item-added notification.
                this.ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
                // A null source collection leaves this model with an empty collection rather than
                // a null one.
                if (refModel.ComposerExtensions != null)
                {
                    // Each extension is cloned, so the two models never share
                    // ComposerExtensionModel instances.
                    foreach (var extension in refModel.ComposerExtensions)
                        this.ComposerExtensions.Add(extension.Clone(refServicesLocator) as ComposerExtensionModel);
                }
            }
        }
    }
}
