using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Common;
using SellaNex.Composer.Controls;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    /// <summary>
    /// <see cref="T:SellaNex.Common.IFWStrokeInfoCollection"/> type editor for PropertyInspector.
    /// @ingroup PropertyInspectorComposerPluginControlsTypeEditors classes
    /// </summary>
    public class IFWStrokeInfoCollectionTypeEditor : OrderedItemsTypeEditor<IFWStrokeInfoCollection, IFWStrokeInfo>
    {
        #region Properties

        /// <summary>
        /// Gets the minimum number of value items.
        /// </summary>
        protected override int MinItemsCount
        {
            // Lower bound on items reported to the base editor.
            get { return 1; }
        }

        /// <summary>
        /// Gets the maximum number of value items.
        /// </summary>
        protected override int MaxItemsCount
        {
            // Upper bound equals the number of defined strokes because each stroke may appear at
            // most once. With 5 defined strokes, a sixth item would have no unreferenced stroke
            // left and CreateNewSourceCollectionItem would throw.
            get { return ComboStrokeDefinition.AvailableStrokes.Count; }
        }

        /// <summary>
        /// Flag indicating stroke changes event should not be handled.
        /// </summary>
        protected bool m_bIgnoreStrokeChangesEvent;

        #endregion

        #region Constructors

        /// <summary>
        /// Static constructor to initialize class globals.
        /// </summary>
        static IFWStrokeInfoCollectionTypeEditor()
        {
            // Makes the editor use the style keyed by its own type instead of the base editor's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStrokeInfoCollectionTypeEditor), new FrameworkPropertyMetadata(typeof(IFWStrokeInfoCollectionTypeEditor)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWStrokeInfoCollectionTypeEditor"/> class.
        /// </summary>
        public IFWStrokeInfoCollectionTypeEditor()
        {
            // CurrentStrokeChanged is a routed event, so this one handler also covers pickers
            // created later.
            AddHandler(ComboStrokePicker.CurrentStrokeChangedEvent, new RoutedEventHandler(OnAnyEditorCurrentStrokeChanged));
        }

        protected List<ComboStrokeDefinition> m_lstReferencedStrokes = new List<ComboStrokeDefinition>();

        /// <summary>
        /// Called when any type editor current stroke has changed.
        /// </summary>
        protected void OnAnyEditorCurrentStrokeChanged(object sender, RoutedEventArgs e)
        {
            // Setting AvailableStrokes and CurrentStroke on the pickers below raises
            // CurrentStrokeChanged again. This flag keeps those nested events from re-running the
            // whole update.
            if (m_bIgnoreStrokeChangesEvent == false)
            {
                // Update the source collection
                UpdateSourceCollectionFromEditors();

                // Update strokes referenced
                UpdateReferencedStrokes();

                m_bIgnoreStrokeChangesEvent = true;
                // Update stroke availability in all type editors
                foreach (ComboStrokePicker strokePicker in ItemEditors)
                {
                    // Saved before the list is swapped so the picker's selection can be put back
                    // afterwards.
                    ComboStrokeDefinition currentStroke = strokePicker.CurrentStroke;

                    var availableStrokes = new ObservableCollection<ComboStrokeDefinition>();
                    foreach (ComboStrokeDefinition definition in ComboStrokeDefinition.AvailableStrokes)
                    {
                        // A picker offers its own stroke plus every unreferenced one. With strokes
                        // A, B and C and items using A and B, the A picker offers A and C, and the
                        // B picker offers B and C. Definitions are compared by reference here, but
                        // UpdateStrokeEditorAvailableStrokes compares them with AreEquals.
                        if (strokePicker.CurrentStroke == definition ||
                            (m_lstReferencedStrokes.Contains(definition) == false))
                        {
                            availableStrokes.Add(definition);
                        }
                    }
                    strokePicker.AvailableStrokes = availableStrokes;
                    strokePicker.CurrentStroke = currentStroke;
                }
                m_bIgnoreStrokeChangesEvent = false;
            }
        }

        /// <summary>
        /// Handles source collection changes.
        /// </summary>
        protected override void OnSourceCollectionChanged(IFWStrokeInfoCollection oldSourceCollection, IFWStrokeInfoCollection newSourceCollection)
        {
            // Update strokes referenced by the collection
            UpdateReferencedStrokes();

            // Update the available strokes in all type editors
            if (ItemEditors != null)
            {
                foreach (Control control in ItemEditors)
                {
                    var strokeTypeEditor = control as ComboStrokePicker;
                    // A picker with no current stroke passes null as its item.
                    UpdateStrokeEditorAvailableStrokes(strokeTypeEditor, (strokeTypeEditor.CurrentStroke != null) ? strokeTypeEditor.CurrentStroke.StrokeInfo : null);
                }
            }

            // Call base
            base.OnSourceCollectionChanged(oldSourceCollection, newSourceCollection);
        }

        /// <summary>
        /// Must create and initialize an <see cref="ComboStrokePicker"/> to edit the specified <paramref name="refItem"/>.
        /// </summary>
        protected override Control CreateEditorForSourceCollectionItem(IFWStrokeInfo refItem)
        {
            var refStrokeTypeEditor = new ComboStrokePicker();

            // Update the available strokes
            UpdateStrokeEditorAvailableStrokes(refStrokeTypeEditor, refItem);

            // Set the current stroke
            refStrokeTypeEditor.SelectItemForStrokeInfo(refItem);

            // Return the type editor
            return refStrokeTypeEditor;
        }

        /// <summary>
        /// Updates the specified <paramref name="refStrokeTypeEditor"/>'s <see cref="ComboStrokePicker.AvailableStrokes"/> field.
        /// </summary>
        private void UpdateStrokeEditorAvailableStrokes(ComboStrokePicker refStrokeTypeEditor, IFWStrokeInfo refItem)
        {
            var availableStrokes = new ObservableCollection<ComboStrokeDefinition>();
            foreach (ComboStrokeDefinition definition in ComboStrokeDefinition.AvailableStrokes)
            {
                if (definition.StrokeInfo.AreEquals(refItem) ||
                        (m_lstReferencedStrokes.Contains(definition) == false))
                {
                    availableStrokes.Add(definition);
                }
            }
            refStrokeTypeEditor.AvailableStrokes = availableStrokes;
        }

        /// <summary>
        /// When implemented, must return a new item to be inserted in the source collection, using informations extracted from the specified <paramref name="refEditor"/>.
        /// </summary>
        protected override IFWStrokeInfo CreateSourceCollectionItemForEditor(Control refEditor)
        {
            var refStrokeTypeEditor = refEditor as ComboStrokePicker;

            if (refStrokeTypeEditor.CurrentStroke != null)
            {
                // Create a new stroke info item according to the current stroke
                return new IFWStrokeInfo(refStrokeTypeEditor.CurrentStroke.StrokeInfo.ToString());
            }

            // A picker with no selection yields a default-constructed stroke info.
            return new IFWStrokeInfo();
        }

        /// <summary>
        /// Called when a new stroke info must be automatically added into the source collection.
        /// </summary>
        protected override IFWStrokeInfo CreateNewSourceCollectionItem()
        {
            // Use the first unreferenced stroke
            foreach (ComboStrokeDefinition definition in ComboStrokeDefinition.AvailableStrokes)
            {
                // Picks the first stroke in AvailableStrokes order that no item uses yet.
                if (!m_lstReferencedStrokes.Contains(definition))
                {
                    return new IFWStrokeInfo(definition.StrokeInfo.ToString());
                }
            }

            throw new System.Exception("Cannot create a new stroke item !");
        }
        #endregion

        /// <summary>
        /// Will be called when a type editor will be removed from the items editor. Must do anything about the specified <paramref name="refEditor"/> initialized by <see cref="CreateEditorForSourceCollectionItem"/>.
        /// </summary>
        protected override void ReleaseEditor(Control refEditor)
        {
        }

        #region Methods

        /// <summary>
        /// Updates the collection of referenced strokes.
        /// </summary>
        protected void UpdateReferencedStrokes()
        {
            // Clear the list of referenced strokes
            m_lstReferencedStrokes = new List<ComboStrokeDefinition>();

            // A null source leaves the list empty, so every stroke is offered.
            if (SourceCollection != null)
            {
                // Fetch each referenced stroke
                foreach (IFWStrokeInfo refStrokeInfo in SourceCollection)
                {
                    foreach (ComboStrokeDefinition refAvailableStroke in ComboStrokeDefinition.AvailableStrokes)
                    {
                        // A source item matching no definition adds nothing. Duplicate items add
                        // the same definition twice, which Contains tolerates.
                        if (refAvailableStroke.StrokeInfo.AreEquals(refStrokeInfo))
                        {
                            m_lstReferencedStrokes.Add(refAvailableStroke);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
