/*
 * Edits an ordered list of colors with one ComboColorPicker per entry and keeps between 1 and
 * 10000 entries. A SelectedColorChanged event from any picker bubbles to this control, which then
 * rebuilds the whole color collection from the pickers in their current order. A new entry is the
 * first color of a fixed five-color palette that the list lacks. Once the palette is used up, a
 * new entry is a random opaque color that the list also lacks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Controls;
using SellaNex.Common;

using SellaNex.Events;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    public class IFWColorCollectionTypeEditor : OrderedItemsTypeEditor<IFWColorCollection, IFWColor>
    {
        #region Properties

        protected override int MinItemsCount { get { return 1; } }

        protected override int MaxItemsCount { get { return 10000; } }

        #endregion

        #region Public members

        /// <summary>
        /// The palette is tried in order by CreateNewSourceCollectionItem, and an entry that
        /// SourceCollection.Contains reports as present is skipped.
        /// </summary>
        public static IFWColor[] s_arrDefaultColors = new IFWColor[] { new IFWColor("#FF1D71B8"), new IFWColor("#FF3C3C3B"), new IFWColor("#FF95C11F"), new IFWColor("#FFF9B233"), new IFWColor("#FFE6007E") };

        #endregion

        #region Constructors

        static IFWColorCollectionTypeEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWColorCollectionTypeEditor), new FrameworkPropertyMetadata(typeof(IFWColorCollectionTypeEditor)));
        }

        #endregion

        #region Protected properties

        protected Random m_rndGenerator = new Random();

        #endregion

        #region Public constructors

        public IFWColorCollectionTypeEditor()
        {
            // The handler is registered once on this control rather than on each picker, so
            // pickers that the base class creates later are covered by the routed event.
            AddHandler(ComboColorPicker.SelectedColorChangedEvent, new RoutedEventHandler(OnAnyEditorSelectedColorChanged));
        }

        #endregion

        #region Protected members

        protected void OnAnyEditorSelectedColorChanged(object sender, RoutedEventArgs e)
        {
            UpdateSourceCollectionFromEditors();
        }

        protected override Control CreateEditorForSourceCollectionItem(IFWColor refItem)
        {
            return new ComboColorPicker() { SelectedColor = refItem.ToColor() };
        }

        protected override IFWColor CreateSourceCollectionItemForEditor(Control refEditor)
        {
            ComboColorPicker refComboBasicColor = refEditor as ComboColorPicker;
            // Copies all four channels of the picker's color into a new item. The cast expects
            // each editor to be one made by CreateEditorForSourceCollectionItem.
            return new IFWColor() { A = refComboBasicColor.SelectedColor.A, B = refComboBasicColor.SelectedColor.B, G = refComboBasicColor.SelectedColor.G, R = refComboBasicColor.SelectedColor.R };
        }

        protected override IFWColor CreateNewSourceCollectionItem()
        {
            foreach (IFWColor refCandidate in s_arrDefaultColors)
            {
                if (!SourceCollection.Contains(refCandidate))
                {
                    return new IFWColor(refCandidate.ToString());
                }
            }

            // Once the palette is exhausted, the loop draws random RGB values with alpha 255 until
            // Contains finds no match. Next(255) returns 0 to 254, so a random channel never
            // reaches 255.
            IFWColor refColor;
            do
            {
                refColor = new IFWColor();
                refColor.R = (byte)m_rndGenerator.Next(255);
                refColor.G = (byte)m_rndGenerator.Next(255);
                refColor.B = (byte)m_rndGenerator.Next(255);
                refColor.A = 255;
            } while (SourceCollection.Contains(refColor));

            return new IFWColor(refColor.ToString());
        }

        protected override void ReleaseEditor(Control refEditor)
        {
        }

        #endregion
    }
}
