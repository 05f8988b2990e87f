/*
 * Keeps a list of attachment view-models tied to one owning composite view-model. Adding an item
 * copies the owner's services locator onto it, sets the owner as its AttachedObject and calls
 * AddReference. Removing an item clears its owner and calls RemoveReference. IFWAttachmentVM holds
 * the back-reference and calls a detach hook for the old owner before an attach hook for the new
 * one. UpdateServicesLocator pushes the owner's current locator to every item already in the list.
 */
using System.ComponentModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Common;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;
using SellaNex.Assets.Composites;
using SellaNex.Attributes;


namespace SellaNex.Assets.Attachments
{
    public class IFWAttachments : IFWObservableCollection<IFWAttachmentVM>
    {
        #region Class constructors

        /// <summary>
        /// Initializes a new instance of the IFWAttachments class.
        /// </summary>
        /// <param name="refAttachedObject">View-model on which the attachments are.</param>
        public IFWAttachments(IFWCompositeVM refAttachedObject)
        {
            AttachedObject = refAttachedObject;

            // Handlers are subscribed in the constructor, so even the first added item goes
            // through OnItemAdded.
            this.ItemAdded += OnItemAdded;
            this.ItemRemoved += OnItemRemoved;
        }

        /// <summary>
        /// Initializes a new instance of the IFWAttachments class.
        /// </summary>
        public IFWAttachments()
        {          
            // Without an owner AttachedObject stays null, so OnItemAdded only calls AddReference
            // and leaves each item's locator and owner untouched.
            this.ItemAdded += OnItemAdded;
            this.ItemRemoved += OnItemRemoved;
        }
        #endregion

        #region Attached objects management

        /// <summary>
        /// Updates specific properties of the attachments.
        /// </summary>
        public void UpdateServicesLocator()
        {
            if (AttachedObject == null)
                return;

            var servicesLocator = AttachedObject.ServicesLocator;
            // The loop runs over a snapshot, so a locator setter that changes this list cannot
            // break the enumeration.
            var attachments = this.ToList();

            foreach (var attachment in attachments)
            {
                attachment.ServicesLocator = servicesLocator;
            }
        }

        #endregion

        #region IFWAttachments


        private IFWCompositeVM m_AttachedObject = null;
        /// <summary>
        /// Gets the view-model on which the attachments are.
        /// </summary>
        public IFWCompositeVM AttachedObject
        {
            get { return m_AttachedObject; }
            // Only this class or a subclass can change the owner, and PropertyChanged is raised
            // only when the reference actually changes.
            protected set
            {
                if (value != m_AttachedObject)
                {
                    m_AttachedObject = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("AttachedObject"));
                }
            }
        }
        #endregion

        #region Callbacks

        // An item has been added to list
        protected void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // The cast throws InvalidCastException if the event carries anything other than an
            // IFWAttachmentVM.
            var attachment = (IFWAttachmentVM)e.Param;

            if (AttachedObject != null)
            {
                attachment.ServicesLocator = AttachedObject.ServicesLocator;
                // The locator is set before the owner, so a HandleAttachmentAttached override
                // already sees the new locator.
                attachment.AttachedObject = AttachedObject;
            }

            // The reference is added whether or not an owner exists.
            attachment.AddReference();
        }

        // An item has been removed from list
        protected void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            var attachment = (IFWAttachmentVM)e.Param;
            // Clearing the owner runs HandleAttachmentDetached on the old owner before the
            // reference is released.
            attachment.AttachedObject = null;
            attachment.RemoveReference();
        }
        #endregion

        #region IFWDisposableObject

        /// <summary>
        /// Releases any resources used by the IFWAttachments.
        /// </summary>
        public override void Dispose()
        {
            // Clear runs while the handlers are still subscribed, so any removal notifications it
            // raises still detach and release items.
            this.Clear();

            this.ItemAdded -= OnItemAdded;
            this.ItemRemoved -= OnItemRemoved;

            AttachedObject = null;

            base.Dispose();
        }


        #endregion
    }

    /// <summary>
    /// Abstract base for attachments; subclasses react to owner changes by overriding the two hooks
    /// below.
    /// </summary>
    public abstract class IFWAttachmentVM : IFWTreeViewModel, IIFWServicesClient
    {

        #region IIFWAttachment

        protected IIFWAttachable m_refAttachedObject;
        public IIFWAttachable AttachedObject
        {
            get { return m_refAttachedObject; }
            set
            {
                // This is a reference comparison, so assigning the same owner again fires neither
                // hook nor notification.
                if (m_refAttachedObject != value)
                {
                    if (m_refAttachedObject != null)
                    {
                        // The detach hook runs while the field still holds the old owner.
                        HandleAttachmentDetached(m_refAttachedObject);
                    }

                    m_refAttachedObject = value;
                    // Listeners see the new owner before the attach hook has run.
                    NotifyPropertyChanged("AttachedObject");

                    if (m_refAttachedObject != null)
                    {
                        HandleAttachmentAttached(m_refAttachedObject);
                    }
                }
            }
        }

        #region Callbacks

        protected virtual void HandleAttachmentAttached(IIFWAttachable refAttachable)
        { }

        protected virtual void HandleAttachmentDetached(IIFWAttachable refAttachable)
        { }
        #endregion
        #endregion

        #region IIFWServicesClient

        [IstarSync(skip = true)]
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion


        #region IFWDisposableObject

        /// <summary>
        /// Releases any resources used by the IFWAttachmentVM.
        /// </summary>
        public override void Dispose()
        {
            // The locator reference is dropped before the base disposal runs.
            this.ServicesLocator = null;
            base.Dispose();
        }

        #endregion 
    }
}
