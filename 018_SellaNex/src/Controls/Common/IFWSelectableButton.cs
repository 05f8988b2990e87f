using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents a IFWSelectableButton control.
    /// </summary>
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "NotSelected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "SelectedAndPressed")]
    public class IFWSelectableButton : IFWButton, IDisposable
    {
        #region IsSelected

        /// <summary>
        /// IsSelected DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool),
                                                                                                   typeof(IFWSelectableButton), new FrameworkPropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Gets or sets the IsSelected property.  This dependency property 
        /// indicates if the button is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the IsSelected property.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWSelectableButton target = (IFWSelectableButton)d;
            bool oldIsSelected = (bool)e.OldValue;
            bool newIsSelected = target.IsSelected;
            target.OnIsSelectedChanged(oldIsSelected, newIsSelected);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle 
        /// changes to the IsSelected property.
        /// </summary>
        /// <param name="oldIsSelected">Old IFWSelectableButton control IsSelected state</param>
        /// <param name="newIsSelected">New IFWSelectableButton control IsSelected state</param>
        protected virtual void OnIsSelectedChanged(bool oldIsSelected, bool newIsSelected)
        {
            UpdateVisualStates();
        }
        #endregion IsSelected

        #region SelectOnClick

        /// <summary>
        /// SelectOnClick DependencyProperty
        /// </summary>
        public static readonly DependencyProperty SelectOnClickProperty = DependencyProperty.Register("SelectOnClick", typeof(bool),
                                                                                                      typeof(IFWSelectableButton), new FrameworkPropertyMetadata(false, OnSelectOnClickChanged));

        /// <summary>
        /// Gets or sets the SelectOnClick property.  This dependency property 
        /// indicates if the IFWSelectableButton is selected on it's gets clicked.
        /// </summary>
        public bool SelectOnClick
        {
            get
            {
                return (bool)GetValue(SelectOnClickProperty);
            }
            set
            {
                SetValue(SelectOnClickProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the SelectOnClick property.
        /// </summary>
        private static void OnSelectOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWSelectableButton target = (IFWSelectableButton)d;
            bool oldSelectOnClick = (bool)e.OldValue;
            bool newSelectOnClick = target.SelectOnClick;
            target.OnSelectOnClickChanged(oldSelectOnClick, newSelectOnClick);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle 
        /// changes to the SelectOnClick property.
        /// </summary>
        protected virtual void OnSelectOnClickChanged(bool oldSelectOnClick, bool newSelectOnClick)
        {
        }

        #endregion SelectOnClick

        #region constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static IFWSelectableButton()
        {
            Type owner = typeof(IFWSelectableButton);
            DefaultStyleKeyProperty.OverrideMetadata(owner, new FrameworkPropertyMetadata(owner));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWSelectableButton()
            : base()
        {
            // Both handlers are detached in Dispose, which must be called to drop the references
            // the events hold.
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Click += new RoutedEventHandler(OnClick);
        }

        #endregion constructors

        #region overridden members

        /// <summary>
        /// Implemented on IsPressed changed.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            // The visual state depends on both IsPressed and IsSelected, so it is refreshed
            // whenever either of them changes.
            UpdateVisualStates();
        }

        /// <summary>
        /// Implemented on Loaded event.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // States cannot be applied before the template exists, so they are reapplied once the
            // control has loaded.
            UpdateVisualStates();
        }

        /// <summary>
        /// Implemented on Click event.
        /// </summary>
        protected virtual void OnClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectOnClick)
            {
                // Click only ever selects; a second click never deselects, so clearing the
                // selection is left to other code.
                if (this.IsSelected == false)
                {
                    this.IsSelected = true;
                }
            }
        }

        #endregion overridden members

        #region protected  methods

        /// <summary>
        /// Updates the SelectableButton States.
        /// </summary>
        protected virtual void UpdateVisualStates()
        {
            if (this.IsSelected)
            {
                // A selected button shows SelectedAndPressed while held and Selected otherwise;
                // unselected buttons use NotSelected whatever the press state.
                VisualStateManager.GoToState(this, this.IsPressed ? "SelectedAndPressed" : "Selected", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "NotSelected", true);
            }
        }
        #endregion protected  methods

        #region IDisposable Members

        /// <summary>
        /// Dispose method (Unregister the event(s)).
        /// </summary>
        public virtual void Dispose()
        {
            // A new delegate wrapping the same instance method compares equal, so these lines
            // remove the handlers added in the constructor.
            this.Loaded -= new RoutedEventHandler(OnLoaded);
            this.Click -= new RoutedEventHandler(OnClick);
        }
        #endregion
    }
}
