/*
 * Holds the four status texts shown by a USB export activity view and exposes a snapshot tree
 * event. The constructor fills each text from the localized resources. Each text is then a
 * bindable property that raises a change notification only when the assigned value differs. The
 * SnapshotTaken event stores and removes its handlers in the base class's tree-event registry,
 * keyed by SNAPSHOT_TAKEN, instead of in a delegate field of this class. That registry is what
 * lets the event take part in the bubbling route that its attribute declares.
 */
#region Using

using System;
using System.Diagnostics;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Properties;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;


#endregion

namespace SellaNex.Assets.Activities.AssetViews
{
	/// <summary>
	/// This class denotes the default implementation of the View View Model of an IFWExportToUSBActivityVM.
	/// It uses a standard <see cref="IIFWExportToUSBActivityContract"/> and is accessible through an <see cref="IFWAssetViewDefinitionAttribute"/> defined as "DefaultUSBExport".
	/// </summary>
	[IFWAssetViewDefinition(Name = "DefaultUSBExport", ContractType = typeof(IIFWExportToUSBActivityContract))]
	[IFWComposer(DisplayedName = "Default",
	IsBrowsable = false,
	Description = "Default Asset View VM for Export to USB Activity contract")]
	public class IFWDefaultExportToUSBActivityViewVM : IFWAssetViewVM<IIFWExportToUSBActivityContract>
	{
		#region Constructor

		/// <summary>
		/// Field initializers run before this body, so each message briefly starts as String.Empty
		/// and is then replaced by its resource text. Because the setters are used here, each
		/// assignment that changes a value also raises its notification.
		/// </summary>
		public IFWDefaultExportToUSBActivityViewVM()
		{
			DoneMessage = Resources.DONE;
			AccessDeniedMessage = Resources.ACCESS_DENIED;
			KeyRemovedMessage = Resources.KEY_REMOVED;
			RequestAbortedMessage = Resources.REQUEST_ABORTED;
		}

		#endregion

        #region Tree events

        /// <summary>
        /// Raised when a snapshot is taken.
        /// </summary>
		 [IFWComposer(DisplayedName = "Snapshot is taken",
		 Category = "Snapshot",
		 Description = "Raised when a snapshot is taken",
		 IsBrowsable = false)]		  
	    [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            // A subscription goes to the shared tree-event store under the SNAPSHOT_TAKEN key.
            // Removing must use the same key and delegate, or the handler stays registered.
            add
            {
                AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
        }

        #endregion

		#region Public properties

        public string AccessDeniedMessage
        {
            get { return m_refAccessDeniedMessage; }
            set
            {
                // String != compares by content, so assigning equal text again leaves the field
                // alone and raises no PropertyChanged. The same guard applies to the other three
                // messages.
                if (m_refAccessDeniedMessage != value)
                {
                    m_refAccessDeniedMessage = value;

                    NotifyPropertyChanged("AccessDeniedMessage");
                }
            }
        }

        public string KeyRemovedMessage
        {
            get { return m_refKeyRemovedMessage; }
            set
            {
                if (m_refKeyRemovedMessage != value)
                {
                    m_refKeyRemovedMessage = value;
                    
                    NotifyPropertyChanged("KeyRemovedMessage");
                }
            }
        }

        public string RequestAbortedMessage
        {
            get { return m_refRequestAbortedMessage; }
            set
            {
				if (m_refRequestAbortedMessage != value)
				{
					m_refRequestAbortedMessage = value;

					NotifyPropertyChanged("RequestAbortedMessage");
				}
			}
		}

		public string DoneMessage
		{
			get { return m_refDoneMessage; }
			set
			{
				if (m_refDoneMessage != value)
				{
					m_refDoneMessage = value;

					NotifyPropertyChanged("DoneMessage");
				}
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The backing fields are protected, so a subclass that writes them directly skips the
		/// change notification that the public setters raise.
		/// </summary>
		protected String m_refAccessDeniedMessage = String.Empty;

		protected String m_refKeyRemovedMessage = String.Empty;

		protected String m_refRequestAbortedMessage = String.Empty;

		protected String m_refDoneMessage = String.Empty;

		#endregion
	}
}
