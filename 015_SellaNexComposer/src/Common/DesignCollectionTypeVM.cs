/*
 * Models a collection type at design time. The constructor fixes SystemType to object and builds
 * the item type from the collection descriptor through DesignTypeVM.ConvertType. On a real change,
 * each property setter stores the value, runs its virtual handler, sends the property notification
 * and then raises its typed event with the old and new values. Changing ItemsType moves a
 * reference token from the old item type view model to the new one. Dispose clears ItemsType
 * before disposing the base, which releases that token.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignCollectionTypeVM : DesignTypeVM
    {
        #region Properties

        protected Type m_refSystemType;
        /// <summary>
        /// Overrides the abstract base property; the setter is protected, so only this class and
        /// derived classes can change the type.
        /// </summary>
        public override Type SystemType
        {
            get
            {
                return m_refSystemType;
            }
            protected set
            {
                 Type refOldValue = m_refSystemType;
                // Assigning the same Type is ignored: no handler runs and no notification or event
                // is raised.
                if (m_refSystemType != value)
                {
                    m_refSystemType = value;
                    HandleSystemTypeChanged(refOldValue, m_refSystemType);
                    NotifyPropertyChanged("SystemType");
                    RaiseSystemTypeChanged(refOldValue, m_refSystemType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Type> SystemTypeChanged;
        protected void RaiseSystemTypeChanged(Type refOldValue, Type refNewValue)
        {
            #region Code

            if(SystemTypeChanged != null)
            {
                SystemTypeChanged(this, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
            }

            #endregion
        }

                protected DesignTypeVM m_refItemsType;
        public DesignTypeVM ItemsType
        {
            get
            {
                return m_refItemsType;
            }
            set
            {
                 DesignTypeVM refOldValue = m_refItemsType;
                if (m_refItemsType != value)
                {
                    // The field is updated before the handler runs, so the handler and any
                    // listeners already see the new value.
                    m_refItemsType = value;
                    HandleItemsTypeChanged(refOldValue, m_refItemsType);
                    NotifyPropertyChanged("ItemsType");
                    RaiseItemsTypeChanged(refOldValue, m_refItemsType);
                }
            }
        }

        public IIFWServicesLocator ServicesLocator { get; protected set; }


        public event IFWPropertyChangedEventHandler<DesignTypeVM> ItemsTypeChanged;
        protected void RaiseItemsTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            #region Code

            if(ItemsTypeChanged != null)
            {
                ItemsTypeChanged(this, new IFWPropertyChangedEventArgs<DesignTypeVM>(refOldValue, refNewValue));
            }

            #endregion
        }

        #endregion

        #region Constructors

        public DesignCollectionTypeVM(IIFWServicesLocator refServicesLocator, IFWDynamicCollectionTypeDescriptor refTypeDescriptor)
        {
            #region Code

            ServicesLocator = refServicesLocator;
            SystemType = typeof(object);
            // SystemType is set first; assigning ItemsType then runs HandleItemsTypeChanged, which
            // adds the reference token to the converted item type. ConvertType throws for
            // descriptor kinds it does not handle.
            ItemsType = DesignTypeVM.ConvertType(ServicesLocator, refTypeDescriptor.GetCollectionItemsType());
           
            #endregion
        }

        #endregion

        #region Event handlers

        protected virtual void HandleSystemTypeChanged(Type refOldValue, Type refNewValue)
        {
            #region Code
            #endregion
        }

        protected virtual void HandleItemsTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            #region Code

            // The same token string is used for removal and addition; the two must stay identical
            // or the old item type keeps a reference.
            if (refOldValue != null) refOldValue.RemoveReference("DColT_IT");
            if (refNewValue != null) refNewValue.AddReference("DColT_IT");

            #endregion
        }

        #endregion

        #region Methods

        public override void Dispose()
        {
            #region Code

            // Going through the setter rather than the field lets HandleItemsTypeChanged remove
            // the token from the current item type and raise events with null as the new value.
            ItemsType = null;

            base.Dispose();

            #endregion
        }

        #endregion
    }

}
