/*
 * Base control for editing an ordered collection. It keeps one editor control per item in
 * ItemEditors, shown through the template part PART_ItemsControl, and subclasses supply the
 * mapping between items and editors. A new SourceCollection recreates every editor. Removing,
 * moving or editing an editor builds a fresh SourceCollection from the editors, and a flag stops
 * that assignment from recreating the editors. The PART_CreateItem button appends an item,
 * MinItemsCount and MaxItemsCount decide whether adding and removing are enabled, and
 * SourceCollection is always replaced rather than changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Events;
using SellaNex.SystemCore;


namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    /// <summary>
    /// T needs a parameterless constructor because every update builds a new collection instead of
    /// changing the current one.
    /// </summary>
    public abstract class OrderedItemsTypeEditor<T, U> : Control
        where T : IFWObservableCollection<U>, new()
        where U : class
    {
        #region Properties

        public T SourceCollection
        {
            get { return (T)GetValue(SourceCollectionProperty); }
            set { SetValue(SourceCollectionProperty, value); }
        }

        /// <summary>
        /// Read-only from outside, and replaced only through SetItemEditors. It becomes null when
        /// UpdateItemEditors runs while SourceCollection is null.
        /// </summary>
        public IFWObservableCollection<Control> ItemEditors
        {
            get { return (IFWObservableCollection<Control>)GetValue(ItemEditorsProperty); }
        }

        #endregion

        #region Protected properties

        protected Button m_refPARTCreateItem;
        protected OrderableItemsControl m_refPARTItemsControl;
        /// <summary>
        /// True only inside UpdateSourceCollectionFromEditors, so the collection it assigns does
        /// not recreate the editors it was built from.
        /// </summary>
        protected bool m_bIgnoreSourceCollectionChanges;

        protected abstract int MinItemsCount { get; }

        protected abstract int MaxItemsCount { get; }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty SourceCollectionProperty =
            DependencyProperty.Register("SourceCollection", typeof(T), typeof(OrderedItemsTypeEditor<T, U>), new FrameworkPropertyMetadata(default(T), new PropertyChangedCallback(OnSourceCollectionChanged)));

        private static readonly DependencyPropertyKey ItemEditorsPropertyKey =
            DependencyProperty.RegisterReadOnly("ItemEditors", typeof(IFWObservableCollection<Control>), typeof(OrderedItemsTypeEditor<T, U>), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemEditorsChanged)));
        public static readonly DependencyProperty ItemEditorsProperty = ItemEditorsPropertyKey.DependencyProperty;

        #endregion

        #region CLR callbacks

        private static void OnSourceCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OrderedItemsTypeEditor<T, U> that = (OrderedItemsTypeEditor<T, U>)d;
            T oldSourceCollection = (T)e.OldValue;
            T newSourceCollection = that.SourceCollection;
            that.OnSourceCollectionChanged(oldSourceCollection, newSourceCollection);

        }

        protected void SetItemEditors(IFWObservableCollection<Control> value)
        {
            SetValue(ItemEditorsPropertyKey, value);
        }

        private static void OnItemEditorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OrderedItemsTypeEditor<T, U> that = (OrderedItemsTypeEditor<T, U>)d;
            IFWObservableCollection<Control> oldItemEditors = (IFWObservableCollection<Control>)e.OldValue;
            IFWObservableCollection<Control> newItemEditors = that.ItemEditors;
            that.OnItemEditorsChanged(oldItemEditors, newItemEditors);
        }

        #endregion

        #region Constructors

        public OrderedItemsTypeEditor()
        {
            // Remove requests from the item containers bubble up to this handler.
            AddHandler(OrderableContentControl.RemoveRequestedEvent, new RoutedEventHandler(OnRemoveRequested));
        }

        #endregion

        #region Public members

        /// <summary>
        /// Detaches the handlers from the previous template parts before it looks up the new ones,
        /// so a template that is applied again does not leave the old parts wired. If a part is
        /// missing, its feature stays inactive.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (m_refPARTCreateItem != null)
            {
                m_refPARTCreateItem.Click -= new RoutedEventHandler(OnCreateItemClick);
            }

            if (m_refPARTItemsControl != null)
            {
                m_refPARTItemsControl.ItemMoved -= new IFWGenericRoutedEventHandler<int,int>(OnItemMoved);
            }

            m_refPARTCreateItem = GetTemplateChild("PART_CreateItem") as Button;
            m_refPARTItemsControl = GetTemplateChild("PART_ItemsControl") as OrderableItemsControl;

            if (m_refPARTCreateItem != null)
            {
                m_refPARTCreateItem.Click += new RoutedEventHandler(OnCreateItemClick);
            }

            if (m_refPARTItemsControl != null)
            {
                m_refPARTItemsControl.ItemMoved += new IFWGenericRoutedEventHandler<int, int>(OnItemMoved);
                m_refPARTItemsControl.ItemsSource = ItemEditors;
            }

            UpdateCreateItem();
            UpdateRemoveItems();
        }

        protected void OnRemoveRequested(object sender, RoutedEventArgs refArgs)
        {
            Control refOriginalSource = refArgs.OriginalSource as Control;
            // Maps the container that raised the request back to the editor it shows. Removal is
            // refused when the count is not above MinItemsCount; for example, a color list with
            // one entry keeps that entry.
            Control refEditor = m_refPARTItemsControl.ItemContainerGenerator.ItemFromContainer(refOriginalSource) as Control;
            if (ItemEditors.Count() > MinItemsCount)
            {
                ItemEditors.Remove(refEditor);
                UpdateSourceCollectionFromEditors();
                UpdateCreateItem();
                UpdateRemoveItems();
            }
        }

        /// <summary>
        /// Copies the current items into a new collection and appends one new item. The assignment
        /// is therefore a real property change, and it recreates all the editors.
        /// </summary>
        protected void OnCreateItemClick(object sender, RoutedEventArgs e)
        {
            T sourceCollection = new T();
            if (SourceCollection != null)
            {
                foreach (U item in SourceCollection)
                {
                    sourceCollection.Add(item);
                }
            }
            sourceCollection.Add(CreateNewSourceCollectionItem());
            SourceCollection = sourceCollection;
            UpdateCreateItem();
            UpdateRemoveItems();
        }

        protected void OnItemMoved(object sender, IFWGenericRoutedEventArgs<int, int> args)
        {
            if (args.FirstParam != args.SecondParam)
            {
                int iFrom = args.FirstParam;
                // When the target lies after the source, one is subtracted before the move. For
                // example, from 1 with target 4 becomes Move(1, 3), while from 3 with target 0
                // stays Move(3, 0), and equal indices do nothing.
                int iTo = (args.SecondParam > args.FirstParam) ? args.SecondParam - 1 : args.SecondParam;
                ItemEditors.Move(iFrom, iTo);
                UpdateSourceCollectionFromEditors();
                UpdateCreateItem();
                UpdateRemoveItems();
            }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Skipped when the change comes from the editors themselves. Otherwise every editor is
        /// created again from the items, and the previous controls are discarded.
        /// </summary>
        protected virtual void OnSourceCollectionChanged(T oldSourceCollection, T newSourceCollection)
        {
            if (m_bIgnoreSourceCollectionChanges == false)
            {
                UpdateItemEditors();
                UpdateCreateItem();
                UpdateRemoveItems();
            }
        }

        /// <summary>
        /// Lets the subclass release each editor of the replaced collection, then points the items
        /// control at the new collection, which may be null.
        /// </summary>
        protected virtual void OnItemEditorsChanged(IFWObservableCollection<Control> oldItemEditors, IFWObservableCollection<Control> newItemEditors)
        {
            if (oldItemEditors != null)
            {
                foreach (Control refEditor in oldItemEditors)
                {
                    ReleaseEditor(refEditor);
                }
            }

            if (m_refPARTItemsControl != null)
            {
                m_refPARTItemsControl.ItemsSource = ItemEditors;
            }
        }

        protected abstract Control CreateEditorForSourceCollectionItem(U refItem);

        protected abstract U CreateSourceCollectionItemForEditor(Control refEditor);

        protected abstract U CreateNewSourceCollectionItem();

        protected abstract void ReleaseEditor(Control refEditor);

        /// <summary>
        /// Runs after every editor value change, removal or move, and rebuilds the whole collection
        /// in editor order. The flag is set around the assignment, so subclass overrides of
        /// OnSourceCollectionChanged still run but the base does not recreate the editors.
        /// </summary>
        protected void UpdateSourceCollectionFromEditors()
        {
            m_bIgnoreSourceCollectionChanges = true;
            T sourceCollection = new T();
            foreach (Control refEditor in ItemEditors)
            {
                sourceCollection.Add(CreateSourceCollectionItemForEditor(refEditor));
            }
            SourceCollection = sourceCollection;
            m_bIgnoreSourceCollectionChanges = false;
        }

        protected void UpdateItemEditors()
        {
            if (SourceCollection != null)
            {
                // A new ItemEditors collection is set before it is filled. OnItemEditorsChanged
                // therefore releases the old editors and rebinds the items control first.
                SetItemEditors(new IFWObservableCollection<Control>());
                foreach (U refItem in SourceCollection)
                {
                    Control refEditor = CreateEditorForSourceCollectionItem(refItem);
                    ItemEditors.Add(refEditor);
                }
            }
            else
            {
                SetItemEditors(null);
            }
        }

        protected void UpdateCreateItem()
        {
            if (m_refPARTCreateItem != null && SourceCollection != null)
            {
                // Adding is allowed while the count is below the maximum; for example, an effects
                // list with 10 rows disables the button. Without the button or a collection, the
                // enabled state is left unchanged.
                m_refPARTCreateItem.IsEnabled = (SourceCollection.Count < MaxItemsCount);
            }
        }

        protected void UpdateRemoveItems()
        {
            if (ItemEditors != null && m_refPARTItemsControl != null)
            {
                foreach (Control item in ItemEditors)
                {
                    OrderableContentControl refContainer = m_refPARTItemsControl.ContainerFromElement(item) as OrderableContentControl;
                    if (refContainer != null)
                    {
                        // Each container allows removal only while the count exceeds the minimum.
                        // Editors for which no container is found are skipped.
                        refContainer.CanBeRemoved = (ItemEditors.Count > MinItemsCount);
                    }
                }
            }
        }

        #endregion
    }
}
