/*
 * Tree item for a contract model in the selector, showing the contract's name (also used as its
 * category) and icons taken from its design definition. The definition is reference-counted by
 * tag: the constructor fetches it under a temporary tag, and assigning it to Definition adds the
 * item's own tag and subscribes to icon changes. The constructor then drops its temporary tag.
 * Dispose clears Definition, which unsubscribes and releases the item's tag through the same
 * setter path.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class LocalSharedContractTreeItemVM : TreeItemVM
    {
        #region Fields
        protected DesignCompositeDefinitionVM m_refDefinition;
        protected String m_refName;
        protected String m_refCategory;
        #endregion


        #region Properties

        public DesignCompositeDefinitionVM Definition
        {
            get
            {
                return m_refDefinition;
            }

            protected set
            {
                // The old value is captured first so that the hook and the typed event both
                // receive the old and new definitions.
                DesignCompositeDefinitionVM refOldValue = m_refDefinition;
                if (m_refDefinition != value)
                {
                    m_refDefinition = value;
                    // The hook runs before the notifications, so references and icons are already
                    // updated when listeners react.
                    HandleDefinitionChanged(refOldValue, m_refDefinition);
                    NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignCompositeDefinitionVM> DefinitionChanged;

        protected void RaiseDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignCompositeDefinitionVM>(refOldValue, refNewValue));
            }
        }

        public String Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public String Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }

        #endregion


        #region Constructors

        public LocalSharedContractTreeItemVM(ContractModel refAssetModel, IIFWServicesLocator refServiceLocator)
            : base(refAssetModel, refServiceLocator)
        {
            // Any exception thrown while reading the model or resolving the definition is caught
            // and dropped, so the item can end up with only some properties set, for example a
            // Name but no Definition.
            try
            {
                // The base constructor has already assigned both values, and both setters ignore
                // an unchanged value, so these two lines raise no further notifications.
                ServicesLocator = refServiceLocator;
                Model = refAssetModel;
                Name = refAssetModel.Name;
                // The category is the same string as the name, for example "Invoice" for both.
                Category = Name;
                // Assigning through the property makes HandleDefinitionChanged add the
                // "LoSCTrIt_Def" reference and hook icon changes.
                Definition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refAssetModel, "LoSCTrIt_Ctor");
                if (Definition != null)
                {
                    // Releasing the lookup tag leaves the item holding only its "LoSCTrIt_Def"
                    // reference.
                    Definition.RemoveReference("LoSCTrIt_Ctor");
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion


        #region Handlers
        /// <summary>
        /// Re-reads the icons whenever the definition's icon set is replaced.
        /// </summary>
        protected void OnDefinitionIconsSetChanged(Object sender, IFWPropertyChangedEventArgs<IconsSetDefinition> args)
        {
            UpdateIcons();
        }
        #endregion


        #region Handling value changes

        protected virtual void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            // The old definition is unhooked and released before the new one is taken, so the item
            // never listens to two definitions.
            if (refOldValue != null)
            {
                refOldValue.IconsSetChanged -= OnDefinitionIconsSetChanged;
                refOldValue.RemoveReference("LoSCTrIt_Def");
            }			
			if (refNewValue != null)
            {
                refNewValue.AddReference("LoSCTrIt_Def");
                refNewValue.IconsSetChanged += OnDefinitionIconsSetChanged;
            }
            UpdateIcons();
        }

        protected void UpdateIcons()
        {
            // Without a definition or icon set, the current icons are kept: either the base
            // defaults or whatever was last shown.
            if (Definition != null && Definition.IconsSet != null)
            {
                Icon = Definition.IconsSet.SmallIcon;
                IconOver = Definition.IconsSet.SmallIconOver;
            }
        }

        #endregion


        #region IDisposable override

        public override void Dispose()
        {
            base.Dispose();
            // Goes through the setter, so the definition is unhooked and its reference released,
            // and Definition change notifications are raised.
            Definition = null;
        }

        #endregion
    }
}
