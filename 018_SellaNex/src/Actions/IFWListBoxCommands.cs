/*
 * Provides four trigger actions that change the selection of the ListBox they are attached to by
 * delegating to the SelectFirst, SelectLast, SelectNext and SelectPrevious extension methods. The
 * actions hold no state of their own. The next and previous actions forward a WrapValue dependency
 * property, which defaults to false and can be set or bound in XAML. All four ignore the parameter
 * passed by their trigger.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using SellaNex.Extensions;

namespace SellaNex.Actions
{
    public class IFWListBoxSelectFirstItem : TriggerAction<ListBox>
    {
        #region Constructor & Destructor
        public IFWListBoxSelectFirstItem()
        {
            
        }
        #endregion

        #region Methods
        /// <summary>
        /// The trigger parameter is not used; the action works on AssociatedObject, which the
        /// interactivity framework sets when the action is attached to a ListBox.
        /// </summary>
        protected override void Invoke(object o)
        {
            AssociatedObject.SelectFirst();
        }
        #endregion
    }

    public class IFWListBoxSelectLastItem : TriggerAction<ListBox>
    {
        #region Constructor & Destructor
        public IFWListBoxSelectLastItem()
        {
            
        }
        #endregion

        #region Methods
        protected override void Invoke(object o)
        {
            AssociatedObject.SelectLast();
        }
        #endregion
    }

    /// <summary>
    /// Registers its own WrapValue property under this owner type, separate from the identically
    /// named property on the previous-item action.
    /// </summary>
    public class IFWListBoxSelectNextItem : TriggerAction<ListBox>
    {
        #region Dependency properties
        /// <summary>
        /// WrapValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty WrapValueProperty = DependencyProperty.Register(
            "WrapValue",
            typeof(bool),
            typeof(IFWListBoxSelectNextItem),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the WrapValue property.
        /// </summary>
        [Description("This property indicates that the list will wrap : When stepping over last item, go to first item. Otherwhise, stay to last item.")]
        public bool WrapValue
        {
            // GetValue returns the effective value, so a binding, a style setter or the registered
            // default of false is honoured.
            get { return (bool)GetValue(WrapValueProperty); }
            set { SetValue(WrapValueProperty, value); }
        }
        #endregion

        #region Constructor & Destructor
        public IFWListBoxSelectNextItem()
        {
            
        }
        #endregion

        #region Methods
        protected override void Invoke(object o)
        {
            // WrapValue is read on each invocation, so a bound value that changes takes effect on
            // the next trigger.
            AssociatedObject.SelectNext(WrapValue);
        }
        #endregion
    }

    public class IFWListBoxSelectPreviousItem : TriggerAction<ListBox>
    {
        #region Dependency properties
        /// <summary>
        /// WrapValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty WrapValueProperty = DependencyProperty.Register(
            "WrapValue",
            typeof(bool),
            typeof(IFWListBoxSelectPreviousItem),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the WrapValue property.
        /// </summary>
        [Description("This property indicates that the list will wrap : When stepping over last item, go to first item. Otherwhise, stay to last item.")]
        public bool WrapValue
        {
            get { return (bool)GetValue(WrapValueProperty); }
            set { SetValue(WrapValueProperty, value); }
        }
        #endregion

        #region Constructor & Destructor
        public IFWListBoxSelectPreviousItem()
        {
            
        }
        #endregion

        #region Methods
        protected override void Invoke(object o)
        {
            // Forwards the flag as is; what wrapping means is decided entirely by SelectPrevious.
            AssociatedObject.SelectPrevious(WrapValue);
        }
        #endregion
    }
}
