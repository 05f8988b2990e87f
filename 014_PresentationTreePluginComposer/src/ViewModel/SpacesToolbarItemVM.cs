/*
 * Supplies a toolbar item, exported through MEF, that hosts a PresentationTreeVM and follows the
 * space chosen in the selection service. Load must run first: it creates and loads the tree,
 * subscribes to selection changes and seeds the current selection. Every property setter runs the
 * same sequence: validate against the old value, store, run the Handle hook, notify bindings, then
 * raise the typed changed event. The hooks keep a tagged reference on the selected space and tie
 * the notification badge to the tree's notification count and the popup's open state. Dispose
 * clears both objects and unsubscribes.
 */
#region Using directives

using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Controls;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.ComponentModel.Composition;
using System.Windows;

#endregion Using directives

namespace PresentationTree.Plugin.Composer.ViewModel
{
    [Export(typeof(ToolbarItemVM))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class SpacesToolbarItemVM : ToolbarItemVM, IIFWServicesClient
    {
        #region Constructor

        public SpacesToolbarItemVM()
            : base()
        {
            Index = 16;
            // Takes three star shares of the toolbar row's free width, clamped between 220 and 300
            // device-independent units.
            Width = new GridLength(3, GridUnitType.Star);
            MinWidth = 220;
            MaxWidth = 300;
            // Setting the delegate through its property also raises the change notification, and
            // EvaluateShowPopup is what gets installed.
            EvaluateShowPopupDelegate = EvaluateShowPopup;
        }

        #endregion Constructor

        #region IIFWServicesClient Members

        public IIFWServicesLocator ServicesLocator { get; set; }

        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);

            ServicesLocator = services;

            // The tree is loaded before it is assigned, so HandlePresentationTreeChanged
            // subscribes to it and reads its NotificationCount only after Load has run.
            var spaceTree = new PresentationTreeVM();
            spaceTree.Load(services);
            PresentationTree = spaceTree;

            m_refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            m_refSelectionService.SelectedSequenceOrSpaceChanged += OnSelectionServiceSelectedSequenceOrSpaceChanged;
            // Seeding from GetSelectedSpace covers a space that was selected before this item
            // subscribed.
            UpdateSelectedSpace(m_refSelectionService.GetSelectedSpace());

            m_refPopupWindow = new SpacesPopupVM();
        }

        private void OnSelectionServiceSelectedSequenceOrSpaceChanged(object sender, SelectionEventArgs selectionEventArgs)
        {
            // The new selection may be a sequence rather than a space; then the cast yields null
            // and SelectedSpace is cleared.
            var spaceModel = selectionEventArgs.NewValue as SpaceModel;
            UpdateSelectedSpace(spaceModel);
        }

        private void UpdateSelectedSpace(SpaceModel spaceModel)
        {
            if (spaceModel != null)
            {
                var refDesignService = ServicesLocator.Resolve<IDesignCompositeManager>();
                // The composite is fetched under the temporary tag "SpaceToolbar_Get". Assigning
                // SelectedSpace adds the lasting "SpaceToolbar_ref" reference, and only then is
                // the temporary one released, so the space keeps a reference from this item
                // throughout. If the composite is not a DesignLocalSpaceVM, SelectedSpace becomes
                // null and only the temporary reference is dropped.
                var refSelectedSpace = refDesignService.GetDesignComposite(spaceModel, "SpaceToolbar_Get");
                SelectedSpace = refSelectedSpace as DesignLocalSpaceVM;

                refSelectedSpace.RemoveReference("SpaceToolbar_Get");
            }
            else
            {
                SelectedSpace = null;
            }
        }

        #endregion IIFWServicesClient Members

        #region Properties

        protected PresentationTreeVM m_refPresentationTree;

        public PresentationTreeVM PresentationTree
        {
            get
            {
                return m_refPresentationTree;
            }
            set
            {
                PresentationTreeVM refOldValue = m_refPresentationTree;
                // Assigning the instance already held fails validation, so the old tree is neither
                // disposed nor subscribed a second time.
                if (ValidatePresentationTreeChange(refOldValue, value))
                {
                    m_refPresentationTree = value;
                    HandlePresentationTreeChanged(refOldValue, m_refPresentationTree);
                    NotifyPropertyChanged("PresentationTree");
                    RaisePresentationTreeChanged(refOldValue, m_refPresentationTree);
                }
            }
        } // PresentationTree

        public event IFWPropertyChangedEventHandler<PresentationTreeVM> PresentationTreeChanged;

        protected void RaisePresentationTreeChanged(PresentationTreeVM refOldValue, PresentationTreeVM refNewValue)
        {
            if (null != PresentationTreeChanged)
            {
                PresentationTreeChanged(this, new IFWPropertyChangedEventArgs<PresentationTreeVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidatePresentationTreeChange(PresentationTreeVM refOldValue, PresentationTreeVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// The item owns its tree. Replacing the tree, or setting it to null as Dispose does,
        /// unsubscribes from the old tree and disposes it.
        /// </summary>
        protected virtual void HandlePresentationTreeChanged(PresentationTreeVM refOldValue, PresentationTreeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.NotificationCountChanged -= OnNotificationCountChanged;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                refNewValue.NotificationCountChanged += OnNotificationCountChanged;
                // The badge starts visible only when the popup is closed and the new tree already
                // has notifications, for example a count of 2 with the popup closed.
                IsNotificationDisplayed = (!IsPopupOpen && refNewValue.NotificationCount > 0);
            }
        }

        protected DesignLocalSpaceVM m_refSelectedSpace;

        public DesignLocalSpaceVM SelectedSpace
        {
            get
            {
                return m_refSelectedSpace;
            }
            set
            {
                DesignLocalSpaceVM refOldValue = m_refSelectedSpace;
                if (ValidateSelectedSpaceChange(refOldValue, value))
                {
                    m_refSelectedSpace = value;
                    HandleSelectedSpaceChanged(refOldValue, m_refSelectedSpace);
                    NotifyPropertyChanged("SelectedSpace");
                    RaiseSelectedSpaceChanged(refOldValue, m_refSelectedSpace);
                }
            }
        } // SelectedSpace

        public event IFWPropertyChangedEventHandler<DesignLocalSpaceVM> SelectedSpaceChanged;

        protected void RaiseSelectedSpaceChanged(DesignLocalSpaceVM refOldValue, DesignLocalSpaceVM refNewValue)
        {
            if (null != SelectedSpaceChanged)
            {
                SelectedSpaceChanged(this, new IFWPropertyChangedEventArgs<DesignLocalSpaceVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSelectedSpaceChange(DesignLocalSpaceVM refOldValue, DesignLocalSpaceVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Each selected space holds exactly one "SpaceToolbar_ref" reference from this item while
        /// it is selected. Changing the selection moves that reference, and setting the value to
        /// null releases it.
        /// </summary>
        protected virtual void HandleSelectedSpaceChanged(DesignLocalSpaceVM refOldValue, DesignLocalSpaceVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("SpaceToolbar_ref");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("SpaceToolbar_ref");
            }
        }

        protected EvaluateShowingValueDelegate m_refEvaluateShowPopupDelegate;

        public EvaluateShowingValueDelegate EvaluateShowPopupDelegate
        {
            get
            {
                return m_refEvaluateShowPopupDelegate;
            }
            set
            {
                EvaluateShowingValueDelegate refOldValue = m_refEvaluateShowPopupDelegate;
                if (ValidateEvaluateShowPopupDelegateChange(refOldValue, value))
                {
                    m_refEvaluateShowPopupDelegate = value;
                    HandleEvaluateShowPopupDelegateChanged(refOldValue, m_refEvaluateShowPopupDelegate);
                    NotifyPropertyChanged("EvaluateShowPopupDelegate");
                    RaiseEvaluateShowPopupDelegateChanged(refOldValue, m_refEvaluateShowPopupDelegate);
                }
            }
        } // EvaluateShowPopupDelegate

        public event IFWPropertyChangedEventHandler<EvaluateShowingValueDelegate> EvaluateShowPopupDelegateChanged;

        protected void RaiseEvaluateShowPopupDelegateChanged(EvaluateShowingValueDelegate refOldValue, EvaluateShowingValueDelegate refNewValue)
        {
            if (null != EvaluateShowPopupDelegateChanged)
            {
                EvaluateShowPopupDelegateChanged(this, new IFWPropertyChangedEventArgs<EvaluateShowingValueDelegate>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateEvaluateShowPopupDelegateChange(EvaluateShowingValueDelegate refOldValue, EvaluateShowingValueDelegate refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// This hook has no behaviour here; derived classes can override it.
        /// </summary>
        protected virtual void HandleEvaluateShowPopupDelegateChanged(EvaluateShowingValueDelegate refOldValue, EvaluateShowingValueDelegate refNewValue)
        {
        }

        protected bool m_refIsNotificationDisplayed;

        public bool IsNotificationDisplayed
        {
            get
            {
                return m_refIsNotificationDisplayed;
            }
            set
            {
                bool refOldValue = m_refIsNotificationDisplayed;
                if (ValidateIsNotificationDisplayedChange(refOldValue, value))
                {
                    m_refIsNotificationDisplayed = value;
                    HandleIsNotificationDisplayedChanged(refOldValue, m_refIsNotificationDisplayed);
                    NotifyPropertyChanged("IsNotificationDisplayed");
                    RaiseIsNotificationDisplayedChanged(refOldValue, m_refIsNotificationDisplayed);
                }
            }
        } // IsNotificationDisplayed

        public event IFWPropertyChangedEventHandler<bool> IsNotificationDisplayedChanged;

        protected void RaiseIsNotificationDisplayedChanged(bool refOldValue, bool refNewValue)
        {
            if (null != IsNotificationDisplayedChanged)
            {
                IsNotificationDisplayedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsNotificationDisplayedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// This hook has no behaviour here; derived classes can override it.
        /// </summary>
        protected virtual void HandleIsNotificationDisplayedChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected bool m_refIsPopupOpen;

        public bool IsPopupOpen
        {
            get
            {
                return m_refIsPopupOpen;
            }
            set
            {
                bool refOldValue = m_refIsPopupOpen;
                if (ValidateIsPopupOpenChange(refOldValue, value))
                {
                    m_refIsPopupOpen = value;
                    HandleIsPopupOpenChanged(refOldValue, m_refIsPopupOpen);
                    NotifyPropertyChanged("IsPopupOpen");
                    RaiseIsPopupOpenChanged(refOldValue, m_refIsPopupOpen);
                }
            }
        } // IsPopupOpen

        public event IFWPropertyChangedEventHandler<bool> IsPopupOpenChanged;

        protected void RaiseIsPopupOpenChanged(bool refOldValue, bool refNewValue)
        {
            if (null != IsPopupOpenChanged)
            {
                IsPopupOpenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsPopupOpenChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Opening the popup clears the tree's notifications because they are now on screen.
        /// Closing it recomputes the badge from whatever count remains. IsPopupOpen is already
        /// stored when this runs, so if clearing raises NotificationCountChanged,
        /// OnNotificationCountChanged takes its popup-open branch.
        /// </summary>
        protected virtual void HandleIsPopupOpenChanged(bool refOldValue, bool refNewValue)
        {
            if (PresentationTree != null)
            {
                if (refNewValue)
                {
                    PresentationTree.ClearNotification();
                }
                else
                {
                    IsNotificationDisplayed = PresentationTree.NotificationCount > 0;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Installed through EvaluateShowPopupDelegate. It returns true while the tree reports a
        /// selected sequence and otherwise passes the proposed value through unchanged.
        /// </summary>
        private bool EvaluateShowPopup(bool candidateValue)
        {
            if (PresentationTree != null && PresentationTree.IsSequenceSelected)
            {
                return true;
            }
            return candidateValue;
        }

        /// <summary>
        /// With the popup closed, the badge follows the count: 3 shows it and 0 hides it. With the
        /// popup open, any positive count is cleared at once, and a count of 0 hides the badge.
        /// </summary>
        private void OnNotificationCountChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            if (!IsPopupOpen)
            {
                IsNotificationDisplayed = args.NewValue > 0;
            }
            else
            {
                if (args.NewValue > 0)
                {
                    if (PresentationTree != null)
                    {
                        PresentationTree.ClearNotification();
                    }
                }
                else
                {
                    IsNotificationDisplayed = false;
                }
            }
        }

        public override void Dispose()
        {
            // Clearing SelectedSpace releases the "SpaceToolbar_ref" reference through its Handle
            // hook. Clearing PresentationTree unsubscribes from the tree and disposes it.
            SelectedSpace = null;
            PresentationTree = null;

            // Detaching from the selection service stops later selection changes from resolving
            // services through a disposed item.
            m_refSelectionService.SelectedSequenceOrSpaceChanged -= OnSelectionServiceSelectedSequenceOrSpaceChanged;
            m_refSelectionService = null;

            base.Dispose();
        }

        #endregion Methods

        #region Data

        /// <summary>
        /// Resolved in Load and used until Dispose detaches the handler.
        /// </summary>
        private ISelectionService m_refSelectionService;
        private SpacesPopupVM m_refPopupWindow;

        #endregion Data
    }
}
