/*
 * Lets the user pick a font and typeface from a popup, with a text box that filters the font list
 * by name prefix. Each time the popup opens, the filtered view over IFWFontHelper.AvailableFonts
 * is rebuilt, and the current typeface from Editor is selected and scrolled to. The font name is
 * then put in the text box without refreshing the filter. Typing refreshes the filter. A
 * double-click on a typeface or the OK button closes the popup, and unchecking the toggle button
 * restores the font from the typeface when needed and clears the filter text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using SellaNex.Composer.Common;
using SellaNex.Helpers;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Interaction logic for FontEditorControl.xaml
    /// </summary>
    public partial class FontEditorControl : UserControl
    {
        /// <summary>
        /// Cached filtered view. It is set to null on unload, on each opening and on closing, so
        /// GetAvailableFonts builds it again next time.
        /// </summary>
        private ICollectionView _availableFonts;
        /// <summary>
        /// Set by a double-click on a typeface that is not yet selected, so that the following
        /// selection change closes the popup.
        /// </summary>
        private bool _closeAfterSelection;
        /// <summary>
        /// True only around text writes made by this control, so those writes do not refresh the
        /// filter.
        /// </summary>
        private bool _ignoreTextChanges;

        public FontEditorControl()
        {
            InitializeComponent();

            refPopup.Opened += OnPopupOpened;
            tgbOpenPopup.Unchecked += OnToggleButtonUnchecked;
            btnOK.Click += OnOkButtonClicked;
            PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            FontsList.SelectionChanged += OnFontsListSelectionChanged;
            FontTypefacesList.SelectionChanged += OnFontTypefacesListSelectionChanged;
            EditTextBox.TextChanged += OnEditTextBoxTextChanged;
            Unloaded += OnUnloaded;
        }

        public static readonly DependencyProperty EditorProperty =
            DependencyProperty.Register("Editor", typeof(IFontEditor), typeof(FontEditorControl),
                new FrameworkPropertyMetadata(null, OnEditorChanged));

        public IFontEditor Editor
        {
            get { return (IFontEditor)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        private static void OnEditorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refObject = (FontEditorControl)d;
            var refOldValue = (IFontEditor)e.OldValue;
            IFontEditor refNewValue = refObject.Editor;

            refObject.OnEditorChanged(refOldValue, refNewValue);
        }

        protected virtual void OnEditorChanged(IFontEditor oldEditor, IFontEditor newEditor)
        { }

        protected ICollectionView GetAvailableFonts()
        {
            if (_availableFonts == null)
            {
                // GetDefaultView returns the collection's shared default view, so the filter is
                // attached to that view rather than to a private copy.
                _availableFonts = CollectionViewSource.GetDefaultView(IFWFontHelper.AvailableFonts);
                _availableFonts.Filter = FilterFont;
            }
            return _availableFonts;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _availableFonts = null;
        }

        private void OnPopupOpened(object sender, System.EventArgs eventArgs)
        {
            _availableFonts = null;
            FontsList.ItemsSource = GetAvailableFonts();

            // Editor must be set before the popup opens, since it is read here without a null
            // check.
            FontTypefacesList.SelectedItem = Editor.SelectedTypeface;

            if (FontsList.SelectedItem != null)
            {
                // The row index comes from Editor.AvailableFonts and is used directly as the
                // vertical offset.
                int rowInd = Editor.AvailableFonts.IndexOf((IFWFontInfo)FontsList.SelectedItem);
                ScrollViewer scrollViewer = IFWVisualHelper.FindDescendants<ScrollViewer>(FontsList);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(rowInd);
                }

                if (FontTypefacesList.SelectedItem != null)
                {
                    int rowInd2 = Editor.SelectedFont.Typefaces.IndexOf((IFWTypeface)FontTypefacesList.SelectedItem);
                    var item = FontTypefacesList.ItemContainerGenerator.ContainerFromItem(FontTypefacesList.SelectedItem) as FrameworkElement;
                    if (item != null)
                    {
                        IScrollInfo scrollInfo = IFWVisualHelper.FindAncestor<IScrollInfo>(item);
                        scrollInfo.SetVerticalOffset(rowInd2);
                    }
                }
            }

            if (Editor.SelectedTypeface != null && Editor.SelectedTypeface.Font != null)
            {
                // Without the guard, writing "Arial" would refresh the filter and narrow the list
                // to fonts whose names start with "Arial".
                _ignoreTextChanges = true;
                EditTextBox.Text = Editor.SelectedTypeface.Font.Name;
                _ignoreTextChanges = false;

                EditTextBox.Focus();
                EditTextBox.SelectAll();
            }
        }

        private void OnEditTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            if (_ignoreTextChanges)
            {
                return;
            }
            // Runs FilterFont again over every font with the current text.
            GetAvailableFonts().Refresh();
        }

        private void OnToggleButtonUnchecked(object sender, RoutedEventArgs args)
        {
            var typeface = Editor.SelectedTypeface;
            // When no font is selected but a typeface is, the font is restored from the typeface,
            // and the typeface is then assigned again after the font.
            if (Editor.SelectedFont == null && typeface != null)
            {
                Editor.SelectedFont = typeface.Font;
                Editor.SelectedTypeface = typeface;
            }
            // Clearing the text fires TextChanged outside the guard. This refreshes the view so
            // all fonts pass again, before the cache is dropped.
            EditTextBox.Text = string.Empty;

            _availableFonts = null;
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            refPopup.IsOpen = false;
        }

        private void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            var frameworkElement = args.OriginalSource as FrameworkElement;
            if (frameworkElement != null)
            {
                var typeface = frameworkElement.DataContext as IFWTypeface;
                if (typeface != null)
                {
                    // A double-click on a typeface that is not yet selected defers the close to
                    // the selection change. A double-click on the already-selected typeface closes
                    // the popup at once.
                    if (FontTypefacesList.SelectedItem != frameworkElement.DataContext)
                    {
                        _closeAfterSelection = true;
                    }
                    else
                    {
                        refPopup.IsOpen = false;
                    }
                }
            }
        }

        private void OnFontTypefacesListSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (_closeAfterSelection && FontTypefacesList.SelectedItem != null)
            {
                // The flag is cleared once used, so later selection changes leave the popup open.
                refPopup.IsOpen = false;
                _closeAfterSelection = false;
            }
        }

        private void OnFontsListSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var fontFamily = FontsList.SelectedItem as IFWFontInfo;
            if (fontFamily != null)
            {
                _ignoreTextChanges = true;
                // Shows the chosen font's name in the text box under the guard, so picking a font
                // keeps the full list visible.
                EditTextBox.Text = fontFamily.Name;
                _ignoreTextChanges = false;
            }
        }

        private bool FilterFont(object o)
        {
            // Empty or whitespace-only text lets every item through.
            if (string.IsNullOrWhiteSpace(EditTextBox.Text))
            {
                return true;
            }
            var fontFamily = o as IFWFontInfo;
            // Case-insensitive prefix match: "ar" keeps "Arial" but not "Candara". Items that are
            // not IFWFontInfo are dropped.
            return fontFamily != null && fontFamily.Name.StartsWith(EditTextBox.Text, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
