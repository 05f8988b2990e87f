/*
 * ListBox subclass that wraps items in IFWListBoxItem containers, records the previous
 * SelectedIndex in a read-only OldSelectedIndex property, and can scroll the selected item into
 * view. Four routed commands from IFWItemsListCommands are bound in the constructor to
 * SelectPrevious, SelectNext, SelectFirst and SelectLast, and the first two read an optional
 * scroll flag from the command parameter. OldSelectedIndex is written only from OnPropertyChanged
 * when SelectedIndex changes, and its change callback feeds a virtual hook for subclasses.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SellaNex.Extensions;
using SellaNex.Events;
using SellaNex.Commands;
using SellaNex.Controls.Common;

namespace SellaNex.Controls.ItemsCollections
{
    /// <summary>
    /// Represents a selectable list of items.
    /// </summary>
    public class IFWListBox : ListBox
    {
        #region Fields

        #region OldSelectedIndex
        /// <summary>
        /// The key is private, so only this class and subclasses can write the value, through
        /// SetOldSelectedIndex; the default of -1 matches ListBox's index for no selection.
        /// </summary>
        private static readonly DependencyPropertyKey OldSelectedIndexPropertyKey = DependencyProperty.RegisterReadOnly(
                    "OldSelectedIndex",
                    typeof(int),
                    typeof(IFWListBox),
                    new FrameworkPropertyMetadata(-1, OnOldSelectedIndexChanged)
                );
        public static readonly DependencyProperty OldSelectedIndexProperty = OldSelectedIndexPropertyKey.DependencyProperty;
        #endregion OldSelectedIndex

        #region Orientation
        /// <summary>
        /// Defaults to Vertical; the code in this class only stores the value.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                    "Orientation",
                    typeof(Orientation),
                    typeof(IFWListBox),
                    new FrameworkPropertyMetadata(Orientation.Vertical)
                );
        #endregion Orientation

        #region ScrollToSelectedItem
        /// <summary>
        /// Defaults to false; when true, the selected item is scrolled into view after the template
        /// is applied and after each selection change.
        /// </summary>
        public static readonly DependencyProperty ScrollToSelectedItemProperty = DependencyProperty.Register(
                    "ScrollToSelectedItem",
                    typeof(bool),
                    typeof(IFWListBox),
                    new UIPropertyMetadata(false)
                );
        #endregion ScrollToSelectedItem

        #endregion Fields

        #region Constructor
        static IFWListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWListBox), new FrameworkPropertyMetadata(typeof(IFWListBox)));
            // Sets the default PanningMode for this type to Both, allowing touch panning in both
            // directions unless overridden.
            ScrollViewer.PanningModeProperty.OverrideMetadata(typeof(IFWListBox), new FrameworkPropertyMetadata(PanningMode.Both));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWListBox"/> class.
        /// </summary>
        public IFWListBox()
            : base()
        {
            // The bindings belong to this instance, so the commands run when they are routed to or
            // through this list.
            CommandBinding binding = new CommandBinding(IFWItemsListCommands.SelectPrevious, ExecuteSelectPrevious);
            CommandBindings.Add(binding);

            binding = new CommandBinding(IFWItemsListCommands.SelectNext, ExecuteSelectNext);
            CommandBindings.Add(binding);

            binding = new CommandBinding(IFWItemsListCommands.SelectFirst, ExecuteSelectFirst);
            CommandBindings.Add(binding);

            binding = new CommandBinding(IFWItemsListCommands.SelectLast, ExecuteSelectLast);
            CommandBindings.Add(binding);

        }
        #endregion Constructor

        #region Properties
        public int OldSelectedIndex
        {
            get { return (int)GetValue(OldSelectedIndexProperty); }
        }

        /// <summary>
        /// Writes through the private key; in this class the only caller is OnPropertyChanged.
        /// </summary>
        protected void SetOldSelectedIndex(int value)
        {
            SetValue(OldSelectedIndexPropertyKey, value);
        }

        private static void OnOldSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWListBox listb = (IFWListBox)d;
            var oldOldSelectedIndex = (int)e.OldValue;
            // Reads the new value back from the property, which equals e.NewValue at this point.
            int newOldSelectedIndex = listb.OldSelectedIndex;
            listb.OnOldSelectedIndexChanged(oldOldSelectedIndex, newOldSelectedIndex);
        }

        /// <summary>
        /// Empty hook for subclasses; it receives the previous and the current OldSelectedIndex.
        /// </summary>
        protected virtual void OnOldSelectedIndexChanged(int oldOldSelectedIndex, int newOldSelectedIndex)
        {
        }


        #region Layout
        [Category("IFWListBox Properties")]
        [Description("Gets or sets the Orientation property. This dependency property indicates the orientation of the list box.")]
        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        public bool ScrollToSelectedItem
        {
            get { return (bool)this.GetValue(ScrollToSelectedItemProperty); }
            set { this.SetValue(ScrollToSelectedItemProperty, value); }
        }

        #endregion Layout

        #endregion Properties

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Covers a selection that was set before the template existed.
            if (this.ScrollToSelectedItem)
            {
                ScrollIntoView(SelectedItem);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IFWListBoxItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Items that are already IFWListBoxItem serve as their own containers; any other item gets
        /// a new IFWListBoxItem from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is IFWListBoxItem;
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // Returning null means no automation peer is created for this list.
            return null;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Example: when the selection moves from index 2 to 5, OldSelectedIndex becomes 2;
            // clearing the selection from 5 to -1 then sets it to 5.
            if (e.Property.Name == "SelectedIndex")
            {
                SetOldSelectedIndex((int)e.OldValue);
            }
        }

        #region Handlers
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (this.ScrollToSelectedItem)
            {
                ScrollIntoView(SelectedItem);
            }
        }

        private void ExecuteSelectPrevious(object sender, ExecutedRoutedEventArgs e)
        {
            bool scroll = false;
            // The parameter may be null (no scroll), a bool, or a string that bool.Parse accepts,
            // such as "True" or "false" in any case; any other string throws FormatException, and
            // any other type throws InvalidCastException.
            if (e.Parameter != null)
            {
                if (e.Parameter is String)
                {
                    scroll = bool.Parse((String)e.Parameter);
                }
                else
                {
                    scroll = (bool)e.Parameter;
                }
            }
            this.SelectPrevious(scroll);
        }

        private void ExecuteSelectNext(object sender, ExecutedRoutedEventArgs e)
        {
            bool scroll = false;
            // Uses the same parameter rules as ExecuteSelectPrevious.
            if (e.Parameter != null)
            {
                if (e.Parameter is String)
                {
                    scroll = bool.Parse((String)e.Parameter);
                }
                else
                {
                    scroll = (bool)e.Parameter;
                }
            }
            this.SelectNext(scroll);
        }

        private void ExecuteSelectFirst(object sender, ExecutedRoutedEventArgs e)
        {
            // Ignores the command parameter.
            this.SelectFirst();
        }

        private void ExecuteSelectLast(object sender, ExecutedRoutedEventArgs e)
        {
            this.SelectLast();
        }
        #endregion Handlers
    }
}
