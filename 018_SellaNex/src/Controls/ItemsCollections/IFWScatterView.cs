using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Extensions;

namespace SellaNex.Controls.ItemsCollections
{
    public class IFWScatterView : ItemsControl, IDisposable
    {
        #region Members

        #region Public Members

        public static readonly DependencyProperty ItemCenterCoercerProperty;

        #endregion // Public Members

        #endregion // Members

        #region Constructor

        static IFWScatterView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWScatterView), new FrameworkPropertyMetadata(typeof(IFWScatterView)));

            // ItemCenterCoercer
            ItemCenterCoercerProperty = DependencyProperty.Register("ItemCenterCoercer", typeof(IFWDelegates.CoerceCenterDelegate), typeof(IFWScatterView),
                                                                    new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemCenterCoerceDelegateChanged)));
        }

        public IFWScatterView()
        {
            // Binding Commands - Command to remove an item
            CommandBinding refCommandBindingRemoveItem = new CommandBinding(IFWItemContainerCommands.RemoveItem, ExecuteRemoveItem);
            CommandBindings.Add(refCommandBindingRemoveItem);

            // Binding Commands - Command to clear the SV
            CommandBinding refCommandBindingClear = new CommandBinding(IFWCommonCommands.Clear, ExecuteClear);
            CommandBindings.Add(refCommandBindingClear);

            Loaded += IFWScatterView_Loaded;
        }

        #endregion // Constructor

        #region Properties

        public IFWDelegates.CoerceCenterDelegate ItemCenterCoercer
        {
            get { return (IFWDelegates.CoerceCenterDelegate)GetValue(ItemCenterCoercerProperty); }
            set { SetValue(ItemCenterCoercerProperty, value); }
        }

        #endregion // Properties

        #region Methods

        private static void OnItemCenterCoerceDelegateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWScatterView)d).OnItemCenterCoerceDelegateChanged(e);
        }

        protected virtual void OnItemCenterCoerceDelegateChanged(DependencyPropertyChangedEventArgs e)
        {
            // The canvas exists only once the template has produced the items panel; before that
            // nothing is set here, and the Loaded handler pushes the value.
            IFWScatterCanvas refIFWScatterCanvas = this.FindItemsPanel<IFWScatterCanvas>(this);
            if (refIFWScatterCanvas != null)
            {
                refIFWScatterCanvas.ItemCenterCoercer = ItemCenterCoercer;
            }
        }

        /// <summary>
        /// Called on execute RemoveCmd
        /// Attempts to removes the SV that contains the specified UI element 
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="eventArgs">Event Routed Arguments</param>
        protected virtual void ExecuteRemoveItem(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            Console.WriteLine("ExecuteRemoveItem");

            if (eventArgs.Parameter != null)
            {
                // Items can be edited only when ItemsSource is null; otherwise the change has to
                // go to the bound list.
                if (ItemsSource == null)
                {
                    // DataContext
                    if (Items.Contains(eventArgs.Parameter))
                    {
                        Items.Remove(eventArgs.Parameter);
                    }
                    else if (eventArgs.Parameter is FrameworkElement
                            && Items.Contains((eventArgs.Parameter as FrameworkElement).DataContext))
                    {
                        Items.Remove((eventArgs.Parameter as FrameworkElement).DataContext);
                    }
                    else if (eventArgs.Parameter is ContentControl
                            && Items.Contains((eventArgs.Parameter as ContentControl).Content))
                    {
                        Items.Remove((eventArgs.Parameter as ContentControl).Content);
                    }
                }
                else
                {
                    // A bound source that is not an IList cannot be edited here, so the command
                    // does nothing for it.
                    if (ItemsSource is System.Collections.IList)
                    {
                        System.Collections.IList refIList = ItemsSource as System.Collections.IList;

                        // DataContext
                        if (refIList.Contains(eventArgs.Parameter))
                        {
                            refIList.Remove(eventArgs.Parameter);
                        }
                        else if (eventArgs.Parameter is FrameworkElement
                                && refIList.Contains((eventArgs.Parameter as FrameworkElement).DataContext))
                        {
                            refIList.Remove((eventArgs.Parameter as FrameworkElement).DataContext);
                        }
                        else if (eventArgs.Parameter is ContentControl
                                && refIList.Contains((eventArgs.Parameter as ContentControl).Content))
                        {
                            refIList.Remove((eventArgs.Parameter as ContentControl).Content);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on execute ClearCmd
        /// Clears the SV
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="eventArgs">Event Routed Arguments</param>
        protected virtual void ExecuteClear(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            Clear();
        }

        #region IFWScatterView Specific

        /// <summary>
        /// Create or identify an element that will be used to display the given item.
        /// </summary>
        /// <returns>The element to display the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IFWScatterViewItem();
        }

        /// <summary>
        /// Items that are already IFWScatterViewItem instances are used directly and do not get a
        /// generated container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is IFWScatterViewItem);
        }

        /// <summary>
        /// Called when an item has been removed from the list.
        /// </summary>
        /// <param name="element">The container element.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Call base method
            base.ClearContainerForItemOverride(element, item);

            // Repair behaviors if any. This is usually done by PreparingContainerForItemOverride. But since
            // cloned Styles and Templates are not available there yet, Behaviors should be repaired here. 
            // Otherwise when Style/Template is refreshed, behaviors will be surelly crashed.
            BehaviorCollection OldBehaviours = Interaction.GetBehaviors(element);
            if (OldBehaviours != null)
            {
                OldBehaviours.Detach();
                OldBehaviours.Clear();
            }
        }

        #endregion // IFWScatterView Specific

        #endregion // Methods

        #region Events Handlers

        /// <summary>
        /// Called when the FrameworkElement has been constructed and added to the object tree.
        /// </summary>
        private void IFWScatterView_Loaded(object sender, RoutedEventArgs e)
        {
            // We reinitialize the center coercer when the item is loaded in case it was unset
            if (ItemCenterCoercer != null)
            {
                // A coercer that was set before the template was applied never reached the canvas,
                // so it is pushed again on load.
                IFWScatterCanvas refIFWScatterCanvas = this.FindItemsPanel<IFWScatterCanvas>(this);
                if (refIFWScatterCanvas != null)
                {
                    refIFWScatterCanvas.ItemCenterCoercer = ItemCenterCoercer;
                }
            }
        }

        #endregion // Events Handlers

        #region Public Methods

        /// <summary>
        /// Activates the specified item.
        /// Ex. Set it to the foreground if not.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Activate(object item)
        {
            // Get the corresponding item container
            IFWScatterViewItem refItemContainer = ItemContainerGenerator.ContainerFromItem(item) as IFWScatterViewItem;

            // Set IsActive
            if (refItemContainer != null)
            {
                refItemContainer.IsActive = true;
            }
        }

        /// <summary>
        /// Deactivates the specified item. 
        /// </summary>
        /// <param name="item">The item.</param>
        public void Deactivate(object item)
        {
            // Get the corresponding item container
            IFWScatterViewItem refItemContainer = ItemContainerGenerator.ContainerFromItem(item) as IFWScatterViewItem;

            // Set IsActive
            if (refItemContainer != null)
            {
                refItemContainer.IsActive = false;
            }
        }

        /// <summary>
        /// Clears the IFWScatterView
        /// </summary>
        public void Clear()
        {
            // The count is captured first because each pass removes Items[0].
            int nInitialItemsCount = this.Items.Count;
            for (int i = 0; i < nInitialItemsCount; ++i)
            {
                // Find the item container
                IFWScatterViewItem refItemContainer = ItemContainerGenerator.ContainerFromItem(Items[0]) as IFWScatterViewItem;

                if (refItemContainer != null)
                {
                    // Dispose
                    refItemContainer.Dispose();

                    // Remove the item
                    bool bRemoved = this.Remove(refItemContainer);
                    if (bRemoved)
                    {
                        Console.WriteLine("SVI has been removed");
                    }
                }
            }
        }

        public bool Remove(IFWScatterViewItem refSVI)
        {
            // Look for the underlying data
            if(ItemsSource != null)
            {
                System.Collections.IList refIList = ItemsSource as System.Collections.IList;

                if (refIList != null)
                {
                    // Remove the item from the list if it can be found
                    if (refIList.Contains(refSVI))
                    {
                        refIList.Remove(refSVI);
                        return true;
                    }
                    // If the item is an FE, remove the DataContext
                    else if (refSVI != null && refIList.Contains(refSVI.DataContext))
                    {
                        refIList.Remove(refSVI.DataContext);
                        return true;
                    }
                    // If the item is a CC, remove the Content
                    else if (refSVI != null && refIList.Contains(refSVI.Content))
                    {
                        refIList.Remove(refSVI.Content);
                        return true;
                    }
                }
            }
            else
            {
                // Remove the item from the list if it can be found
                if (Items.Contains(refSVI))
                {
                    Items.Remove(refSVI);
                    return true;
                }
                // If the item is an FE, remove the DataContext
                else if (refSVI != null && Items.Contains(refSVI.DataContext))
                {
                    Items.Remove(refSVI.DataContext);
                    return true;
                }
                // If the item is a CC, remove the Content
                else if (refSVI != null && Items.Contains(refSVI.Content))
                {
                    Items.Remove(refSVI.Content);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Move the given item on foreground
        /// </summary>
        /// <param name="refIFWScatterViewItem">Item to move on foreground</param>
        public void SetOnForeground(IFWScatterViewItem refIFWScatterViewItem)
        {
            IFWScatterCanvas refCurrentIFWScatterCanvas = this.FindItemsPanel<IFWScatterCanvas>(this);
            if (refCurrentIFWScatterCanvas != null) refCurrentIFWScatterCanvas.SetOnForeground(refIFWScatterViewItem);
        }

        /// <summary>
        /// Release internal resources.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("Dispose SV");

            // Dispose
            FrameworkElement refFEParent = this;
            // Disposal of the element runs before Clear, which in turn disposes and removes each
            // item container.
            if (refFEParent != null) refFEParent.DisposeGeneric();

            Clear();

            // Unhooking Loaded keeps a disposed view from pushing the coercer again if it is
            // loaded later.
            Loaded -= IFWScatterView_Loaded;
        }

        #endregion // Public Methods
    }
}
