/*
 * Holds the state of a shared presentation view: a shift offset, a size, the list of shared items
 * and the current navigation step. Every setter stores the value and raises a property-change
 * notification only when the value differs from the current one. The double properties use
 * IFWMathHelper.Equal for that test, and the others use !=. SpaceChange also raises the typed
 * SpaceChangeChanged event, after its plain notification, carrying both the old and the new
 * NavigationEvent. The nested NavigationEvent groups a target screen name, a screen transition and
 * a navigation type, and follows the same change-only rule.
 */
namespace SellaNex.Presentation.Sharing
{
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Transitions.ScreenTransitions;
    using SellaNex.SystemCore;

    public class PresentationSharingVM : IFWViewModel
    {
        /// <summary>
        /// Created at construction, so ItemSharingList starts as an empty collection rather than
        /// null; the setter can still replace it with null.
        /// </summary>
        protected IFWObservableCollection<ItemSharingVM> m_ItemSharingList = new IFWObservableCollection<ItemSharingVM>();

        protected double m_ShiftX;

        protected double m_ShiftY;

        protected double m_Width;

        protected double m_Height;

        private NavigationEvent m_SpaceChange;

        public virtual double ShiftX
        {
            get
            {
                return m_ShiftX;
            }

            // Stores and notifies only when IFWMathHelper.Equal reports a difference, so assigning
            // the current value again raises nothing; ShiftY, Width and Height follow the same
            // rule.
            set
            {
                if (!IFWMathHelper.Equal(m_ShiftX, value))
                {
                    m_ShiftX = value;
                    NotifyPropertyChanged("ShiftX");
                }
            }
        }

        public virtual double ShiftY
        {
            get
            {
                return m_ShiftY;
            }

            set
            {
                if (!IFWMathHelper.Equal(m_ShiftY, value))
                {
                    m_ShiftY = value;
                    NotifyPropertyChanged("ShiftY");
                }
            }
        }

        public virtual double Width
        {
            get
            {
                return m_Width;
            }

            set
            {
                if (!IFWMathHelper.Equal(m_Width, value))
                {
                    m_Width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        public virtual double Height
        {
            get
            {
                return m_Height;
            }

            set
            {
                if (!IFWMathHelper.Equal(m_Height, value))
                {
                    m_Height = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        public virtual IFWObservableCollection<ItemSharingVM> ItemSharingList
        {
            get
            {
                return m_ItemSharingList;
            }

            // Compared by reference: assigning a different collection instance notifies bindings,
            // while adding to or removing from the current collection never passes through this
            // setter.
            set
            {
                if (m_ItemSharingList != value)
                {
                    m_ItemSharingList = value;
                    NotifyPropertyChanged("ItemSharingList");
                }
            }
        }

        /// <summary>
        /// Raised after the plain SpaceChange notification, with the previous and the new
        /// NavigationEvent, so listeners can compare where navigation came from and where it goes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NavigationEvent> SpaceChangeChanged;

        protected void RaiseCurrentSpaceNameChanged(NavigationEvent refOldValue, NavigationEvent refNewValue)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            IFWPropertyChangedEventHandler<NavigationEvent> lHandler = SpaceChangeChanged;
            if (lHandler != null)
            {
                lHandler(this, new IFWPropertyChangedEventArgs<NavigationEvent>(refOldValue, refNewValue));
            }
        }

        public NavigationEvent SpaceChange
        {
            get
            {
                return m_SpaceChange;
            }

            // Only assigning a different NavigationEvent instance triggers these notifications;
            // editing TargetScreenName on the current instance notifies only on that instance, and
            // SpaceChangeChanged does not fire.
            set
            {
                if (value != m_SpaceChange)
                {
                    // The old value is captured before the field is overwritten so both can be
                    // reported; for example, going from event A to event B raises SpaceChange,
                    // then SpaceChangeChanged with (A, B).
                    var lOldValue = m_SpaceChange;
                    m_SpaceChange = value;
                    NotifyPropertyChanged("SpaceChange");
                    RaiseCurrentSpaceNameChanged(lOldValue, value);
                }
            }
        }

        /// <summary>
        /// Disposes this viewmodel instance
        /// </summary>
        public override void Dispose()
        {
            // Releases only what the base class handles; the items in ItemSharingList and the
            // SpaceChange object are not disposed here.
            base.Dispose();
        }

        /// <summary>
        /// Describes one navigation step: the screen to show, the transition to play and the kind
        /// of navigation.
        /// </summary>
        public class NavigationEvent : IFWViewModel
        {
            protected string m_TargetScreenName;

            protected AbstractScreenTransition m_ScreenTransition;

            protected NavigationType m_NavigationType;

            public string TargetScreenName
            {
                get
                {
                    return m_TargetScreenName;
                }

                set
                {
                    // String inequality compares contents, so assigning an equal name held in a
                    // different string object raises no notification.
                    if (value != m_TargetScreenName)
                    {
                        m_TargetScreenName = value;
                        NotifyPropertyChanged("TargetScreenName");
                    }
                }
            }

            public AbstractScreenTransition ScreenTransition
            {
                get
                {
                    return m_ScreenTransition;
                }

                set
                {
                    if (value != m_ScreenTransition)
                    {
                        m_ScreenTransition = value;
                        NotifyPropertyChanged("ScreenTransition");
                    }
                }
            }

            public NavigationType NavigationType
            {
                get
                {
                    return m_NavigationType;
                }

                set
                {
                    if (value != m_NavigationType)
                    {
                        m_NavigationType = value;
                        NotifyPropertyChanged("NavigationType");
                    }
                }
            }
        }
    }
}
