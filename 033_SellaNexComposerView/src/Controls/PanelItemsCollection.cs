/*
 * Shows a panel view model's items or categories in a draggable items control, and keeps the
 * panel's item-size settings and the chosen items-panel template in step with the control.
 * Assigning Panel takes a reference on the view model and pushes its size settings through
 * UpdateItemsSizeAndPanelTemplate. It then subscribes to the settings and item events and points
 * ItemsSource at Categories or Items; reassigning detaches all of this from the old panel. Sizes
 * flow both ways: settings events call UpdateItemsSizeAndPanelTemplate, which writes inherited
 * attached properties, and their change callbacks write back into the settings. Two template
 * buttons get context menus built from the panel's option items and its sort and filter modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.View.Controls
{
    /// <summary>
    /// Items control that needs both a Panel and an applied template before its two buttons get
    /// menus, since either can arrive first. Both named parts are optional: a template without them
    /// leaves the matching field null and its menu is never built.
    /// </summary>
    [TemplatePart(Name = "PART_OptionsButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_SortFilterButton", Type = typeof(Button))]
    public class PanelItemsCollection : DraggablePanelItemsControl
    {
        #region Members

        /// <summary>
        /// Set in OnApplyTemplate; null before the template is applied or when the template has no
        /// part of that name, and UpdateOptionsButton checks for that.
        /// </summary>
        protected Button m_refPARTOptionsButton = null;
        /// <summary>
        /// Same lifetime as the options button field; UpdateSortAndFilterButton does nothing while
        /// it is null.
        /// </summary>
        protected Button m_refPARTSortFilterButton = null;

        #endregion

        #region Properties

        #region Attached Properties

        #region ItemsSize

        /// <summary>
        /// Inherited attached property, so the value set on this control also reaches its
        /// descendants, which can read it through GetItemsSize. The default of 50 matches the
        /// MinItemSize default, so an unconfigured control counts as being at its minimum size.
        /// </summary>
        public static readonly DependencyProperty ItemsSizeProperty = DependencyProperty.RegisterAttached("ItemsSize", typeof(double), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.Inherits, OnItemsSizeChanged));
        public static double GetItemsSize(DependencyObject d)
        {
            return (double)d.GetValue(ItemsSizeProperty);
        }
        public static void SetItemsSize(DependencyObject d, double value)
        {
            d.SetValue(ItemsSizeProperty, value);
        }
        /// <summary>
        /// Because the value is inherited, this callback also runs for descendants that are not
        /// PanelItemsCollection; the as-cast and return skip them, so only the control itself
        /// forwards the change.
        /// </summary>
        private static void OnItemsSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection oControl = d as PanelItemsCollection;

            if (oControl == null)
                return;

            double dOldValue = (double)e.OldValue;
            double dNewValue = (double)e.NewValue;

            oControl.OnItemsSizeChanged(dOldValue, dNewValue);
        }
        /// <summary>
        /// Writes the new size back into the panel's settings; with no Panel yet the value only
        /// lives on the control. UpdateItemsSizeAndPanelTemplate, which sets this property,
        /// therefore also round-trips into the settings.
        /// </summary>
        protected virtual void OnItemsSizeChanged(double oldItemSize, double newItemSize)
        {
            if (this.Panel == null)
                return;

            this.Panel.Settings.ItemsSettings.ItemsSize = newItemSize;
        }
        #endregion

        #region MinItemSize

        /// <summary>
        /// Inherited like ItemsSize, with the same default of 50; UpdateItemsSizeAndPanelTemplate
        /// compares the size against it to pick the list template.
        /// </summary>
        public static readonly DependencyProperty MinItemSizeProperty = DependencyProperty.RegisterAttached("MinItemSize", typeof(double), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.Inherits, OnMinItemSizeChanged));
        public static double GetMinItemSize(DependencyObject d)
        {
            return (double)d.GetValue(MinItemSizeProperty);
        }
        public static void SetMinItemSize(DependencyObject d, double value)
        {
            d.SetValue(MinItemSizeProperty, value);
        }

        private static void OnMinItemSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection oControl = d as PanelItemsCollection;

            if (oControl == null)
                return;

            double dOldValue = (double)e.OldValue;
            double dNewValue = (double)e.NewValue;

            oControl.OnMinItemSizeChanged(dOldValue, dNewValue);
        }
        /// <summary>
        /// Forwards the new minimum into the panel settings, mirroring OnItemsSizeChanged; ignored
        /// while no Panel is set.
        /// </summary>
        protected virtual void OnMinItemSizeChanged(double oldMinItemSize, double newMinItemSize)
        {
            if (this.Panel == null)
                return;

            this.Panel.Settings.ItemsSettings.MinItemSize = newMinItemSize;
        }

        #endregion

        #region MaxItemSize

        /// <summary>
        /// Inherited maximum size, default 85; a size equal to it selects
        /// CategoryFullDetailsItemsPanel in UpdateItemsSizeAndPanelTemplate.
        /// </summary>
        public static readonly DependencyProperty MaxItemSizeProperty = DependencyProperty.RegisterAttached("MaxItemSize", typeof(double), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(85.0, FrameworkPropertyMetadataOptions.Inherits, OnMaxItemSizeChanged));
        public static double GetMaxItemSize(DependencyObject d)
        {
            return (double)d.GetValue(MaxItemSizeProperty);
        }
        public static void SetMaxItemSize(DependencyObject d, double value)
        {
            d.SetValue(MaxItemSizeProperty, value);
        }

        private static void OnMaxItemSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection oControl = d as PanelItemsCollection;

            if (oControl == null)
                return;

            double dOldValue = (double)e.OldValue;
            double dNewValue = (double)e.NewValue;

            oControl.OnMaxItemSizeChanged(dOldValue, dNewValue);
        }
        /// <summary>
        /// Forwards the new maximum into the panel settings, mirroring the other size callbacks;
        /// ignored while no Panel is set.
        /// </summary>
        protected virtual void OnMaxItemSizeChanged(double oldMaxItemSize, double newMaxItemSize)
        {
            if (this.Panel == null)
                return;

            this.Panel.Settings.ItemsSettings.MaxItemSize = newMaxItemSize;
        }
        #endregion

        #region CategoryItemsPanel

        /// <summary>
        /// Inherited attached template that carries the currently chosen items-panel layout down to
        /// descendants. UpdateItemsSizeAndPanelTemplate sets it on every size or template change,
        /// and OnCategoryNormalItemsPanelChanged sets it when there is no Panel.
        /// </summary>
        public static readonly DependencyProperty CategoryItemsPanelProperty = DependencyProperty.RegisterAttached("CategoryItemsPanel", typeof(ItemsPanelTemplate), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnCategoryItemsPanelChanged));
        public static ItemsPanelTemplate GetCategoryItemsPanel(DependencyObject d)
        {
            return (ItemsPanelTemplate)d.GetValue(CategoryItemsPanelProperty);
        }
        public static void SetCategoryItemsPanel(DependencyObject d, ItemsPanelTemplate value)
        {
            d.SetValue(CategoryItemsPanelProperty, value);
        }

        private static void OnCategoryItemsPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsPanelTemplate oldValue = (ItemsPanelTemplate)e.OldValue;
            ItemsPanelTemplate newValue = (ItemsPanelTemplate)d.GetValue(CategoryItemsPanelProperty);
        }

        #endregion

        #region Panel

        /// <summary>
        /// The view model being displayed; every other part of the control reads its settings,
        /// items and menu sources from here.
        /// </summary>
        public PanelItemsCollectionVM Panel
        {
            get { return (PanelItemsCollectionVM)GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Panel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PanelProperty = DependencyProperty.Register("Panel", typeof(PanelItemsCollectionVM), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null, OnPanelChanged));

        /// <summary>
        /// The new value is read back from the Panel property rather than from the event args;
        /// after the set completes, both hold the same object.
        /// </summary>
        private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection refSource = (PanelItemsCollection)d;
            PanelItemsCollectionVM refTypedOldValue = (PanelItemsCollectionVM)e.OldValue;
            PanelItemsCollectionVM refTypedNewValue = refSource.Panel;

            refSource.OnPanelChanged(refTypedOldValue, refTypedNewValue);
        }
        /// <summary>
        /// Teardown of the old panel runs before setup of the new one, so handlers are never
        /// attached to two panels at once. Within setup, UpdateItemsSizeAndPanelTemplate runs
        /// before the settings events are subscribed: its attached-property writes flow back into
        /// the new panel's settings, and this control's own handlers are not yet listening to react
        /// to them.
        /// </summary>
        protected virtual void OnPanelChanged(PanelItemsCollectionVM oldPanel, PanelItemsCollectionVM newPanel)
        {
            if (oldPanel != null)
            {
                oldPanel.ItemsChanged -= OnPanelItemsChanged;

                oldPanel.Settings.ItemsSettings.ItemsSizeChanged -= OnSettingsItemSizeChanged;
                oldPanel.Settings.ItemsSettings.MinItemSizeChanged -= OnSettingsMinItemSizeChanged;
                oldPanel.Settings.ItemsSettings.MaxItemSizeChanged -= OnSettingsMaxItemSizeChanged;

                // ItemsSource is detached from the old panel's collection before its reference is
                // released.
                this.ItemsSource = null;

                oldPanel.RemoveReference(null);
            }

            if (newPanel != null)
            {
                // Pairs with the RemoveReference call made when this panel is later replaced or
                // cleared.
                newPanel.AddReference(null);
                
                // Update ItemsSize and ItemsPanel
                UpdateItemsSizeAndPanelTemplate(newPanel.Settings.ItemsSettings.ItemsSize, newPanel.Settings.ItemsSettings.MinItemSize, newPanel.Settings.ItemsSettings.MaxItemSize);

                newPanel.Settings.ItemsSettings.ItemsSizeChanged += OnSettingsItemSizeChanged;
                newPanel.Settings.ItemsSettings.MinItemSizeChanged += OnSettingsMinItemSizeChanged;
                newPanel.Settings.ItemsSettings.MaxItemSizeChanged += OnSettingsMaxItemSizeChanged;

                // With categories the control shows category objects, which
                // PrepareContainerForItemOverride marks as not selectable; otherwise it shows the
                // flat item list.
                if(newPanel.UseCategories)
                    this.ItemsSource = newPanel.Categories;
                else
                    this.ItemsSource = newPanel.Items;

                // Subscribed last, so the ItemsSource set just above is not followed by an
                // immediate re-selection from this handler.
                newPanel.ItemsChanged += OnPanelItemsChanged;

                // Rebuilt here as well as in OnApplyTemplate; if the template was applied before
                // Panel was set, the buttons had no menu until now.
                UpdateOptionsButton();
                UpdateSortAndFilterButton();
            }
        }

        #endregion

        #region CustomHeader (Panel Item)

        /// <summary>
        /// Object available to the control template for a custom header; the class itself does not
        /// read it.
        /// </summary>
        public object CustomHeader
        {
            get { return GetValue(CustomHeaderProperty); }
            set { SetValue(CustomHeaderProperty, value); }
        }

        public static readonly DependencyProperty CustomHeaderProperty = DependencyProperty.Register("CustomHeader", typeof(object), typeof(PanelItemsCollection), new FrameworkPropertyMetadata((object)null));

        #endregion

        #region HelpTemplate

        /// <summary>
        /// Template available to the control template for help content; not read by the class
        /// itself.
        /// </summary>
        public DataTemplate HelpTemplate
        {
            get { return (DataTemplate)GetValue(HelpTemplateProperty); }
            set { SetValue(HelpTemplateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HelpTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HelpTemplateProperty = DependencyProperty.Register("HelpTemplate", typeof(DataTemplate), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null));

        #endregion

        #region CategoryNormalItemsPanel

        /// <summary>
        /// Default layout, used when the size is at neither the minimum nor the maximum, or when
        /// the matching list or full-details template is null.
        /// </summary>
        public ItemsPanelTemplate CategoryNormalItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(CategoryNormalItemsPanelProperty); }
            set { SetValue(CategoryNormalItemsPanelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CategoryNormalItemsPanel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CategoryNormalItemsPanelProperty = DependencyProperty.Register("CategoryNormalItemsPanel", typeof(ItemsPanelTemplate), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null, OnCategoryNormalItemsPanelChanged));
        private static void OnCategoryNormalItemsPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection refSource = (PanelItemsCollection)d;
            ItemsPanelTemplate oldCategoryNormalItemsPanel = (ItemsPanelTemplate)e.OldValue;
            ItemsPanelTemplate newCategoryNormalItemsPanel = refSource.CategoryNormalItemsPanel;
            refSource.OnCategoryNormalItemsPanelChanged(oldCategoryNormalItemsPanel, newCategoryNormalItemsPanel);
        }
        /// <summary>
        /// With settings available, the choice between the three templates is re-run against the
        /// current sizes. Without a Panel, the normal template is published directly so descendants
        /// still get a layout.
        /// </summary>
        protected virtual void OnCategoryNormalItemsPanelChanged(ItemsPanelTemplate oldCategoryNormalItemsPanel, ItemsPanelTemplate newCategoryNormalItemsPanel)
        {
            if (this.Panel != null 
                && this.Panel.Settings != null 
                && this.Panel.Settings.ItemsSettings != null)
                UpdateItemsSizeAndPanelTemplate(this.Panel.Settings.ItemsSettings.ItemsSize, this.Panel.Settings.ItemsSettings.MinItemSize, this.Panel.Settings.ItemsSettings.MaxItemSize);
            else
                SetCategoryItemsPanel(this, newCategoryNormalItemsPanel);
        }

        #endregion

        #region CategoryListItemsPanel

        /// <summary>
        /// Layout chosen when the size equals the minimum size; it is only considered when
        /// non-null.
        /// </summary>
        public ItemsPanelTemplate CategoryListItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(CategoryListItemsPanelProperty); }
            set { SetValue(CategoryListItemsPanelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CategoryListItemsPanel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CategoryListItemsPanelProperty = DependencyProperty.Register("CategoryListItemsPanel", typeof(ItemsPanelTemplate), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null, OnCategoryListItemsPanelChanged));
        private static void OnCategoryListItemsPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection refSource = (PanelItemsCollection)d;
            ItemsPanelTemplate oldCategoryListItemsPanel = (ItemsPanelTemplate)e.OldValue;
            ItemsPanelTemplate newCategoryListItemsPanel = refSource.CategoryListItemsPanel;
            refSource.OnCategoryListItemsPanelChanged(oldCategoryListItemsPanel, newCategoryListItemsPanel);
        }
        /// <summary>
        /// Re-runs the template choice when a Panel exists; without one the value waits until a
        /// Panel is assigned.
        /// </summary>
        protected virtual void OnCategoryListItemsPanelChanged(ItemsPanelTemplate oldCategoryListItemsPanel, ItemsPanelTemplate newCategoryListItemsPanel)
        {
            if (this.Panel != null)
                UpdateItemsSizeAndPanelTemplate(this.Panel.Settings.ItemsSettings.ItemsSize, this.Panel.Settings.ItemsSettings.MinItemSize, this.Panel.Settings.ItemsSettings.MaxItemSize);
        }

        #endregion

        #region CategoryFullDetailsItemsPanel

        /// <summary>
        /// Layout chosen when the size equals the maximum size and the list case did not already
        /// match; only considered when non-null.
        /// </summary>
        public ItemsPanelTemplate CategoryFullDetailsItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(CategoryFullDetailsItemsPanelProperty); }
            set { SetValue(CategoryFullDetailsItemsPanelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CategoryFullDetailsItemsPanel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CategoryFullDetailsItemsPanelProperty = DependencyProperty.Register("CategoryFullDetailsItemsPanel", typeof(ItemsPanelTemplate), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null, OnCategoryFullDetailsItemsPanelChanged));
        private static void OnCategoryFullDetailsItemsPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PanelItemsCollection refSource = (PanelItemsCollection)d;
            ItemsPanelTemplate oldCategoryFullDetailsItemsPanel = (ItemsPanelTemplate)e.OldValue;
            ItemsPanelTemplate newCategoryFullDetailsItemsPanel = refSource.CategoryFullDetailsItemsPanel;
            refSource.OnCategoryFullDetailsItemsPanelChanged(oldCategoryFullDetailsItemsPanel, newCategoryFullDetailsItemsPanel);
        }
        /// <summary>
        /// Re-runs the template choice when a Panel exists, like the list-template callback.
        /// </summary>
        protected virtual void OnCategoryFullDetailsItemsPanelChanged(ItemsPanelTemplate oldCategoryFullDetailsItemsPanel, ItemsPanelTemplate newCategoryFullDetailsItemsPanel)
        {
            if (this.Panel != null)
                UpdateItemsSizeAndPanelTemplate(this.Panel.Settings.ItemsSettings.ItemsSize, this.Panel.Settings.ItemsSettings.MinItemSize, this.Panel.Settings.ItemsSettings.MaxItemSize);
        }

        #endregion

        #region PanelFooterStyle

        /// <summary>
        /// Style available to the control template for the footer; not read by the class itself.
        /// </summary>
        public Style PanelFooterStyle
        {
            get { return (Style)GetValue(PanelFooterStyleProperty); }
            set { SetValue(PanelFooterStyleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PanelFooterStyle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PanelFooterStyleProperty = DependencyProperty.Register("PanelFooterStyle", typeof(Style), typeof(PanelItemsCollection), new FrameworkPropertyMetadata(null));

        #endregion

        #endregion

        #endregion

        #region Methods

        #region Overrides of Control

        /// <summary>
        /// Looks up the named buttons, then builds their menus. If Panel is not yet set, both
        /// Update methods return early and OnPanelChanged builds the menus later.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPARTOptionsButton = this.GetTemplateChild("PART_OptionsButton") as Button;
            m_refPARTSortFilterButton = this.GetTemplateChild("PART_SortFilterButton") as Button;

            UpdateOptionsButton();
            UpdateSortAndFilterButton();
        }

        #endregion

        #region Overrides of ItemsControl

        /// <summary>
        /// Prepares the specified element to display the specified item. 
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">Specified item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Runs for each generated container, category or item.
            base.PrepareContainerForItemOverride(element, item);

            DraggablePanelItem refPanelItem = element as DraggablePanelItem;
            if (refPanelItem != null)
            {
                // Category headers are containers too, but only leaf items may be selected.
                if (item is IPanelItemsCategoryVM)
                {
                    refPanelItem.CanBeSelected = false;
                }
                else
                {
                    refPanelItem.CanBeSelected = true;
                }
            }
        }

        /// <summary>
        /// Any exception thrown by the base clearing is caught and discarded, so it never leaves
        /// this override.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            try
            {
                base.ClearContainerForItemOverride(element, item);
            }
            catch (Exception)
            { }      
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        #endregion

        /// <summary>
        /// Picks the items-panel template and publishes all three sizes. The list check runs first,
        /// so when size, minimum and maximum coincide the list template wins. Example with min 50
        /// and max 85: a size of 50 selects CategoryListItemsPanel, 85 selects
        /// CategoryFullDetailsItemsPanel, and 60 keeps CategoryNormalItemsPanel. The comparisons
        /// pass 0.1 to IFWMathHelper.Equal alongside the two sizes.
        /// </summary>
        protected void UpdateItemsSizeAndPanelTemplate(double settingsSize, double settingsMinSize, double settingsMaxSize)
        {
            // Update ItemsPanel
            ItemsPanelTemplate itemsPanelTemplate = this.CategoryNormalItemsPanel;
            if (this.CategoryListItemsPanel != null && IFWMathHelper.Equal(settingsSize, settingsMinSize, 0.1))
                itemsPanelTemplate = this.CategoryListItemsPanel;
            else if (this.CategoryFullDetailsItemsPanel != null && IFWMathHelper.Equal(settingsSize, settingsMaxSize, 0.1))
                itemsPanelTemplate = this.CategoryFullDetailsItemsPanel;
        
            // The chosen template always goes to the inherited attached property, but it becomes
            // this control's own ItemsPanel only in flat mode; with categories the control's own
            // ItemsPanel is left as it is.
            PanelItemsCollection.SetCategoryItemsPanel(this, itemsPanelTemplate);
            if (this.Panel != null && !this.Panel.UseCategories)
                this.ItemsPanel = itemsPanelTemplate;

            // Update ItemsSize
            PanelItemsCollection.SetItemsSize(this, settingsSize);
            // Setting the attached sizes triggers their change callbacks when the value differs,
            // and those write the values back into the panel settings.
            PanelItemsCollection.SetMinItemSize(this, settingsMinSize);
            PanelItemsCollection.SetMaxItemSize(this, settingsMaxSize);
        }

        /// <summary>
        /// Builds the options menu once per call, each time replacing any earlier menu on the
        /// button.
        /// </summary>
        protected void UpdateOptionsButton()
        {
            //      Context Menu généré à partir de l'objet AbstractPanel
            if(this.Panel != null && m_refPARTOptionsButton != null)
            {               
                ContextMenu refContextMenu = new ContextMenu();
                {
                    // The synchronized collection is given the panel, the "OptionsMenuItems"
                    // property name and three callbacks. EvaluationOptionsMenuItem filters out
                    // sort/filter options, CreateControlForContextMenuItem makes the controls, and
                    // FinalizeRemoveContextMenuControl cleans up removed ones.
                    refContextMenu.ItemsSource = new IFWSynchronizedCollection<PanelOptionsMenuItem, Control>(
                        this.Panel,
                        "OptionsMenuItems",
                        EvaluationOptionsMenuItem,
                        CreateControlForContextMenuItem,
                        FinalizeRemoveContextMenuControl);
                }

                m_refPARTOptionsButton.ContextMenu = refContextMenu;
            }
        }

        /// <summary>
        /// Builds a static menu from the panel's sort modes, filter modes and sort/filter option
        /// items as they are at call time; it is rebuilt only when this method runs again.
        /// </summary>
        protected void UpdateSortAndFilterButton()
        {
            //      Context Menu de SortAndFilter généré à partir de l'objet AbstractPanel
            if(this.Panel != null && m_refPARTSortFilterButton != null)
            {               
                ContextMenu refContextMenu = new ContextMenu();
                {
                    // Ajout des tris
                    if (this.Panel.SortModes.Count > 1)
                    {
                        // Sort modes are listed only when there are at least two to choose
                        // between. With a single mode the group is omitted entirely.
                        foreach (PanelSortMode refSortMode in this.Panel.SortModes)
                        {
                            MenuItem refMenuItem = new MenuItem()
                            {
                                DataContext = refSortMode,
                                IsCheckable = true,
                            };
                            
                            // Two-way binding, so checking the menu item sets the mode's IsActive
                            // and changes to IsActive update the check mark.
                            Binding refIsActiveBinding = new Binding()
                            {
                                Path = new PropertyPath("IsActive"),
                                Source = refSortMode,
                                Mode = BindingMode.TwoWay
                            };
                            BindingOperations.SetBinding(refMenuItem, MenuItem.IsCheckedProperty, refIsActiveBinding);
                
                            // One-way header binding keeps the caption following DisplayedHeader
                            // without the menu writing back.
                            Binding refHeaderBinding = new Binding()
                            {
                                Path = new PropertyPath("DisplayedHeader"),
                                Source = refSortMode,
                                Mode = BindingMode.OneWay
                            };
                            BindingOperations.SetBinding(refMenuItem, HeaderedItemsControl.HeaderProperty, refHeaderBinding);
                
                            refContextMenu.Items.Add(refMenuItem);
                        }
                    }

                    // Ajout des filtres
                    if (this.Panel.FilterModes.Count > 1)
                    {
                        // A separator is added only when a sort group precedes this group.
                        // Example: one sort mode and three filter modes give three filter items
                        // with no separator.
                        if (refContextMenu.Items.Count > 0)
                            refContextMenu.Items.Add(new Separator());

                        // Filter modes use the same two-way IsActive and one-way header bindings
                        // as the sort modes.
                        foreach (PanelFilterMode refFilterMode in this.Panel.FilterModes)
                        {
                            MenuItem refMenuItem = new MenuItem()
                            {
                                DataContext = refFilterMode,
                                IsCheckable = true,
                            };

                            Binding refIsActiveBinding = new Binding()
                            {
                                Path = new PropertyPath("IsActive"),
                                Source = refFilterMode,
                                Mode = BindingMode.TwoWay
                            };
                            BindingOperations.SetBinding(refMenuItem, MenuItem.IsCheckedProperty, refIsActiveBinding);

                            Binding refHeaderBinding = new Binding()
                            {
                                Path = new PropertyPath("DisplayedHeader"),
                                Source = refFilterMode,
                                Mode = BindingMode.OneWay
                            };
                            BindingOperations.SetBinding(refMenuItem, HeaderedItemsControl.HeaderProperty, refHeaderBinding);

                            refContextMenu.Items.Add(refMenuItem);
                        }
                    }

                    if (this.Panel.OptionsMenuItems != null)
                    {
                        // Only items flagged IsSortFilterOption go here; EvaluationOptionsMenuItem
                        // keeps the rest for the options button, so each option item shows in one
                        // menu.
                        List<PanelOptionsMenuItem> sortedItems = this.Panel.OptionsMenuItems.Where((item) => item.IsSortFilterOption).ToList();
                        if (sortedItems.Count > 0)
                        {
                            if (refContextMenu.Items.Count > 0)
                                refContextMenu.Items.Add(new Separator());
                        
                            foreach (PanelOptionsMenuItem refPanelOptionsMenuItem in sortedItems)
                            {
                                // Uses the same factory as the options menu, so separators and
                                // check bindings behave the same. These controls are added
                                // directly, and FinalizeRemoveContextMenuControl is not called for
                                // them.
                                Control refControl = CreateControlForContextMenuItem(refPanelOptionsMenuItem);

                                refContextMenu.Items.Add(refControl);
                            }
                        }
                    }
                }

                m_refPARTSortFilterButton.ContextMenu = refContextMenu;
            }
        }

        /// <summary>
        /// Filter for the options menu: true for items that are not sort/filter options, the
        /// complement of the selection made in UpdateSortAndFilterButton.
        /// </summary>
        protected virtual bool EvaluationOptionsMenuItem(PanelOptionsMenuItem refSource)
        {
            return !refSource.IsSortFilterOption;
        }
        /// <summary>
        /// Header, Command and IsCheckable are copied once when the control is created, while
        /// IsChecked stays bound two-way to the item. Separator items become a plain Separator with
        /// no bindings.
        /// </summary>
        protected virtual Control CreateControlForContextMenuItem(PanelOptionsMenuItem item)
        {
            if (item.IsSeparator)
            {
                return new Separator();
            }

            MenuItem refMenuItem = new MenuItem()
            {
                DataContext = item,

                Header = item.Header,
                Command = item.Command,
                IsCheckable = item.IsCheckable,
            };

            Binding refIsCheckedBinding = new Binding()
            {
                Path = new PropertyPath("IsChecked"),
                Source = item,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(refMenuItem, MenuItem.IsCheckedProperty, refIsCheckedBinding);
            
            return refMenuItem;
        }

        /// <summary>
        /// Removes the bindings set up in CreateControlForContextMenuItem from a removed menu
        /// control.
        /// </summary>
        protected virtual void FinalizeRemoveContextMenuControl(Control control)
        {
            BindingOperations.ClearAllBindings(control);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Attached only to the current panel's settings and detached in OnPanelChanged when Panel
        /// changes, so this.Panel is that panel whenever it fires. The new size comes from the
        /// event args and the other two from the settings.
        /// </summary>
        protected void OnSettingsItemSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateItemsSizeAndPanelTemplate(args.NewValue, this.Panel.Settings.ItemsSettings.MinItemSize, this.Panel.Settings.ItemsSettings.MaxItemSize);
        }
        /// <summary>
        /// Same pattern with the new minimum from the event args; a minimum change can switch the
        /// chosen template even when the size itself is unchanged.
        /// </summary>
        protected void OnSettingsMinItemSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateItemsSizeAndPanelTemplate(this.Panel.Settings.ItemsSettings.ItemsSize, args.NewValue, this.Panel.Settings.ItemsSettings.MaxItemSize);
        }
        /// <summary>
        /// Same pattern with the new maximum from the event args, which can move the size into or
        /// out of the full-details case.
        /// </summary>
        protected void OnSettingsMaxItemSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateItemsSizeAndPanelTemplate(this.Panel.Settings.ItemsSettings.ItemsSize, this.Panel.Settings.ItemsSettings.MinItemSize, args.NewValue);
        }

        /// <summary>
        /// Runs when the panel reports its items changed. It re-reads UseCategories and repoints
        /// ItemsSource, so a switch between categorized and flat display is picked up here.
        /// </summary>
        private void OnPanelItemsChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<IPanelItemVM>> args)
        {
            if (this.Panel != null)
            {
                if (this.Panel.UseCategories)
                    this.ItemsSource = this.Panel.Categories;
                else
                    this.ItemsSource = this.Panel.Items;
            }
        } 

        #endregion
    }
}
