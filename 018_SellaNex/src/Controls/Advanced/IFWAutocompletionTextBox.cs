/*
 * A WPF text box that filters a string list by the typed prefix and shows the matches in a popup
 * taken from its control template. Each text change re-filters GlobalSuggestions into Suggestions.
 * The Suggestions change callback caps the result at MaxSuggestions in EffectiveSuggestions, and
 * then the popup's visibility and list height are recomputed. OnApplyTemplate must fill the shared
 * part fields before any popup logic has an effect. Loaded hooks the host window's mouse-down,
 * touch-down and deactivation so the popup closes when input lands outside the box and list, and
 * Unloaded unhooks them. Picking an item copies it into Text, closes the popup and commits the
 * Text binding.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SellaNex.Controls.Common;
using System.Linq;
using System.Collections.ObjectModel;
using SellaNex.Helpers;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Input;


namespace SellaNex.Controls.Advanced
{
    /// <summary>
    /// OnApplyTemplate fetches these parts by name; a part that is missing or of another type
    /// leaves its field null.
    /// </summary>
    [TemplatePart(Name = "PART_SuggestionsList", Type = typeof(Selector))]
    [TemplatePart(Name = "PART_SuggestionsPopup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_Message", Type = typeof(FrameworkElement))]
    public class IFWAutocompletionTextBox : IFWTextBox
    {
        #region Controls

        protected Popup m_PARTSuggestionsPopup;
        protected Selector m_PARTSuggestionsList;
        protected FrameworkElement m_PARTMessage;
        #endregion

        #region Member

        /// <summary>
        /// The window whose preview input and Deactivated events are hooked in OnLoaded, kept so
        /// that OnUnloaded removes the handlers from the same instance.
        /// </summary>
        protected Window m_refWindow;
        #endregion

        #region Public Dependency Properties


        /// <summary>
        ///   Source collection used for auto-completion
        /// </summary>
        public static readonly DependencyProperty SuggestionsProperty =
            DependencyProperty.Register("Suggestions", typeof(IEnumerable<string>), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(null, OnSuggestionsChanged));

        /// <summary>
        ///   Effective suggestions displayed in the popup (read-only property).
        ///   Effectively means taking MaxSuggestions items in Suggestions.
        /// </summary>
        private static readonly DependencyPropertyKey EffectiveSuggestionsPropertyKey =
            DependencyProperty.RegisterReadOnly("EffectiveSuggestions", typeof(ObservableCollection<string>), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Public identifier of a read-only property: only SetEffectiveSuggestions, through the
        /// private key, can write it.
        /// </summary>
        public static readonly DependencyProperty EffectiveSuggestionsProperty =
            EffectiveSuggestionsPropertyKey.DependencyProperty;

        /// <summary>
        ///   Global source collection used for auto-completion
        /// </summary>
        public static readonly DependencyProperty GlobalSuggestionsProperty =
            DependencyProperty.Register("GlobalSuggestions", typeof(IEnumerable<string>), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(null, OnGlobalSuggestionsChanged));

        /// <summary>
        ///   The number of characters needed to show the suggestions popup.
        /// </summary>
        public static readonly DependencyProperty MinCharactersForSuggestionsProperty =
            DependencyProperty.Register("MinCharactersForSuggestions", typeof(int), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(2));

        /// <summary>
        ///   Max suggestions displayed in the popup before showing the scrollbar.
        /// </summary>
        public static readonly DependencyProperty MaxVisibleSuggestionsProperty =
            DependencyProperty.Register("MaxVisibleSuggestions", typeof(int), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(7));

        /// <summary>
        ///   Max suggestions from the Suggestions collection.
        /// </summary>
        public static readonly DependencyProperty MaxSuggestionsProperty =
            DependencyProperty.Register("MaxSuggestions", typeof(int), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(15, OnMaxSuggestionsChanged));

        /// <summary>
        ///   Position for the suggestion popup list: Top or Bottom (of the textbox).
        /// </summary>
        public static readonly DependencyProperty SuggestionsPositionProperty =
            DependencyProperty.Register("SuggestionsPosition", typeof(SuggestionsPosition), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(SuggestionsPosition.Top, OnSuggestionsPositionChanged));

        /// <summary>
        ///   The error message displayed in the popup when no suggestions are available.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata("Sorry no suggestions found."));

        /// <summary>
        ///   Status indicated if the error should be shown (no suggestion available and MinCarachtersForSuggestions has been reached).
        /// </summary>
        public static readonly DependencyProperty IsErrorVisibleProperty =
            DependencyProperty.Register("IsErrorVisible", typeof(bool), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(true));

        /// <summary>
        ///   Allow to disactivate pop-up text modification.
        /// </summary>
        public static readonly DependencyProperty DisablePopupComputingProperty =
            DependencyProperty.Register("DisablePopupComputing", typeof(bool), typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(false));
        #endregion

        #region Public Properties


        public IEnumerable<string> Suggestions
        {
            get { return (IEnumerable<string>)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        /// <summary>
        /// The static callback forwards to the virtual overload; at this point reading Suggestions
        /// yields the same value as e.NewValue.
        /// </summary>
        private static void OnSuggestionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (IFWAutocompletionTextBox)d;
            var oldValue = (IEnumerable<string>)e.OldValue;
            var newValue = ctrl.Suggestions;
            ctrl.OnSuggestionsChanged(oldValue, newValue);
        }

        /// <summary>
        /// Every assignment, including each filtered query built from the text, rebuilds
        /// EffectiveSuggestions synchronously, so it is current before the popup logic in
        /// OnTextChanged runs.
        /// </summary>
        protected virtual void OnSuggestionsChanged(IEnumerable<string> oldSuggestions, IEnumerable<string> newSuggestions)
        {
            UpdateEffectiveValues();
        }


        public ObservableCollection<string> EffectiveSuggestions
        {
            get { return (ObservableCollection<string>)GetValue(EffectiveSuggestionsProperty); }
        }

        protected void SetEffectiveSuggestions(ObservableCollection<string> value)
        {
            SetValue(EffectiveSuggestionsPropertyKey, value);
        }


        public IEnumerable<string> GlobalSuggestions
        {
            get { return (IEnumerable<string>)GetValue(GlobalSuggestionsProperty); }
            set { SetValue(GlobalSuggestionsProperty, value); }
        }

        private static void OnGlobalSuggestionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (IFWAutocompletionTextBox)d;
            var oldValue = (IEnumerable<string>)e.OldValue;
            var newValue = ctrl.GlobalSuggestions;
            ctrl.OnGlobalSuggestionsChanged(oldValue, newValue);
        }

        /// <summary>
        /// With non-empty Text the new list is filtered by a case-insensitive prefix test using
        /// ToLower; for example Text "Pa" keeps "paris" and "Panama" but drops "Spain". With empty
        /// Text, or a null list, the list (or null) passes through unfiltered. The query is
        /// deferred, so Text is read each time it is enumerated.
        /// </summary>
        protected virtual void OnGlobalSuggestionsChanged(IEnumerable<string> oldGlobalSuggestions, IEnumerable<string> newGlobalSuggestions)
        {
            if (newGlobalSuggestions != null && !string.IsNullOrEmpty(Text))
            {
                this.Suggestions = from s in newGlobalSuggestions
                                   where s.ToLower().StartsWith(Text.ToLower())
                                   select s;
            }
            else
            {
                this.Suggestions = newGlobalSuggestions;
            }
        }


        public int MinCharactersForSuggestions
        {
            get { return (int)GetValue(MinCharactersForSuggestionsProperty); }
            set { SetValue(MinCharactersForSuggestionsProperty, value); }
        }

        public int MaxVisibleSuggestions
        {
            get { return (int)GetValue(MaxVisibleSuggestionsProperty); }
            set { SetValue(MaxVisibleSuggestionsProperty, value); }
        }

        public int MaxSuggestions
        {
            get { return (int)GetValue(MaxSuggestionsProperty); }
            set { SetValue(MaxSuggestionsProperty, value); }
        }

        private static void OnMaxSuggestionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (IFWAutocompletionTextBox)d;
            var oldValue = (int)e.OldValue;
            var newValue = ctrl.MaxSuggestions;
            ctrl.OnMaxSuggestionsChanged(oldValue, newValue);
        }

        /// <summary>
        /// Hook for derived classes; the base does nothing, so a new limit takes effect the next
        /// time UpdateEffectiveValues runs.
        /// </summary>
        protected virtual void OnMaxSuggestionsChanged(int oldMaxSuggestions, int newMaxSuggestions)
        {

        }


        public SuggestionsPosition SuggestionsPosition
        {
            get { return (SuggestionsPosition)GetValue(SuggestionsPositionProperty); }
            set { SetValue(SuggestionsPositionProperty, value); }
        }

        private static void OnSuggestionsPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (IFWAutocompletionTextBox)d;
            var oldValue = (SuggestionsPosition)e.OldValue;
            var newValue = ctrl.SuggestionsPosition;
            ctrl.OnSuggestionsPositionChanged(oldValue, newValue);
        }

        /// <summary>
        /// Updates the popup's Placement at once when the popup part exists; before the template is
        /// applied, OnApplyTemplate and OnLoaded apply the position instead.
        /// </summary>
        protected virtual void OnSuggestionsPositionChanged(SuggestionsPosition oldSuggestionsPosition, SuggestionsPosition newSuggestionsPosition)
        {
            UpdatePopupPosition();
        }


        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public bool IsErrorVisible
        {
            get { return (bool)GetValue(IsErrorVisibleProperty); }
            set { SetValue(IsErrorVisibleProperty, value); }
        }

        public bool DisablePopupComputing
        {
            get { return (bool)GetValue(DisablePopupComputingProperty); }
            set { SetValue(DisablePopupComputingProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// These handlers are attached to the control itself, so they do not keep any other object
        /// alive.
        /// </summary>
        public IFWAutocompletionTextBox()
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.IsVisibleChanged += OnIsVisibleChanged;
            this.LostFocus += OnLostFocus;
        }

        /// <summary>
        /// Makes WPF use the style keyed by this type, which has to provide the template with the
        /// named parts.
        /// </summary>
        static IFWAutocompletionTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAutocompletionTextBox), new FrameworkPropertyMetadata(typeof(IFWAutocompletionTextBox)));
        }
        #endregion

        #region TemplatePart AND SuggestionList Event

        /// <summary>
        /// The old list's SelectionChanged handler is removed before the fields are overwritten, so
        /// a replaced template's list no longer writes into Text.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            UnbindFromTemplateParts();

            m_PARTSuggestionsPopup = GetTemplateChild("PART_SuggestionsPopup") as Popup;
            m_PARTSuggestionsList = GetTemplateChild("PART_SuggestionsList") as Selector;
            m_PARTMessage = GetTemplateChild("PART_Message") as FrameworkElement; // Text visible when no suggestion

            BindToTemplateParts();
            UpdatePopupPosition();
        }



        /// <summary>
        /// SelectedIndex becomes -1 when HidePopup clears the selection, which raises this event
        /// again; the guard stops that from writing Text.
        /// </summary>
        private void OnSuggestionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_PARTSuggestionsList.SelectedIndex >= 0)
            {
                // Setting Text runs OnTextChanged, which may reopen the popup for the new text.
                // HidePopup comes after it, so the popup ends up closed.
                Text = m_PARTSuggestionsList.SelectedValue as string;

                HidePopup();
            }
        }
        #endregion

        #region TextBox Override

        /// <summary>
        /// Each keystroke assigns a new query object to Suggestions. This fires its change
        /// callback, so EffectiveSuggestions is trimmed before the popup is updated below.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // update suggestions from global suggestions list used
            if (GlobalSuggestions != null)
                Suggestions = from s in GlobalSuggestions
                              where s.ToLower().StartsWith(Text.ToLower())
                              select s;

            // update popup
            if (!DisablePopupComputing)
            {
                // Visibility is set first. The size work is queued on the dispatcher, so it
                // measures list containers generated for the new items.
                UpdatePopupVisibility();
                UpdatePopupSize();
            }
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Recomputes effective values and placement in case the properties were set before
        /// loading. If no window is found, closing the popup on an outside click is not wired.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateEffectiveValues();
            UpdatePopupPosition();

            m_refWindow = this.GetWindow();

            if (m_refWindow != null)
            {
                m_refWindow.PreviewMouseDown += OnWindowPreviewMouseDown;
                m_refWindow.PreviewTouchDown += OnWindowPreviewTouchDown;
                m_refWindow.Deactivated += OnWindowDeactivated;
            }
        }
        /// <summary>
        /// Detaching matters because the window's event delegates would otherwise keep this control
        /// alive after it leaves the tree.
        /// </summary>
        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_refWindow != null)
            {
                m_refWindow.PreviewMouseDown -= OnWindowPreviewMouseDown;
                m_refWindow.PreviewTouchDown -= OnWindowPreviewTouchDown;
                m_refWindow.Deactivated -= OnWindowDeactivated;
            }
        }

        /// <summary>
        /// A hidden control closes its popup so that the popup does not float over other content.
        /// </summary>
        protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                HidePopup();
        }


        protected void OnWindowDeactivated(object sender, EventArgs e)
        {
            HidePopup();
        }

        /// <summary>
        /// When the popup opens, the TextBox returned by FindDescendants on this control gets
        /// keyboard focus with all its text selected, so typing replaces it.
        /// </summary>
        protected void OnPopupOpened(object sender, EventArgs e)
        {
            var search = this.FindDescendants<TextBox>();
            if (search != null)
            {
                search.Focus();
                search.SelectAll();
            }
        }

        /// <summary>
        /// Focus that moves into any IFWAutocompletionTextBox, or into this control's suggestion
        /// list, keeps the popup open. Focus inside another ListBox, or outside both, closes it. A
        /// focused element that is not a DependencyObject changes nothing.
        /// </summary>
        protected void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement is DependencyObject)
            {
                var ctnrAutoCompltTb = (Keyboard.FocusedElement as DependencyObject).FindAncestor<IFWAutocompletionTextBox>();
                var ctnrList = (Keyboard.FocusedElement as DependencyObject).FindAncestor<ListBox>();
                if ((ctnrAutoCompltTb == null) && ((ctnrList == null) || ((ctnrList != null) && (ctnrList != m_PARTSuggestionsList))))
                    HidePopup();
            }
        }


        protected void OnWindowPreviewTouchDown(object sender, TouchEventArgs e)
        {
            OnWindowPreviewInputDown(e);
        }

        protected void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OnWindowPreviewInputDown(e);
        }
        #endregion

        /// <summary>
        /// The pointer or touch position is taken relative to this control. Outside the control's
        /// own bounds, the list's rectangle is rebuilt in the same coordinates from the placement.
        /// With a box 30 high and a list 140 high, Top gives y from -140 to 0 and Bottom gives y
        /// from 30 to 170. x starts at 0, the box's left edge. Only a hit outside both closes the
        /// popup.
        /// </summary>
        protected void OnWindowPreviewInputDown(InputEventArgs e)
        {
            Point mousePos = e.Device.GetCenterPosition(this);
            if ((!this.IsWithinElementBounds(mousePos)) && (m_PARTSuggestionsList != null))
            {
                Rect ListBounds = new Rect(0, 0, m_PARTSuggestionsList.ActualWidth, m_PARTSuggestionsList.ActualHeight);
                if (SuggestionsPosition == SuggestionsPosition.Top)
                {
                    ListBounds.Y = ListBounds.Y - m_PARTSuggestionsList.ActualHeight;
                }
                else
                {
                    ListBounds.Y = ListBounds.Y + ActualHeight;
                }


                if (!ListBounds.Contains(mousePos))
                {
                    HidePopup();
                }
            }
        }

        /// <summary>
        /// Removes only the list handler; BindToTemplateParts attaches it again to the list of the
        /// new template.
        /// </summary>
        protected void UnbindFromTemplateParts()
        {
            if (m_PARTSuggestionsList != null)
            {
                m_PARTSuggestionsList.SelectionChanged -= OnSuggestionSelectionChanged;
            }
        }

        /// <summary>
        /// MinHeight 0 lets the height computed in UpdatePopupSize go below any template minimum.
        /// The message part starts hidden until UpdatePopupVisibility finds no suggestions.
        /// </summary>
        protected void BindToTemplateParts()
        {
            if (m_PARTSuggestionsPopup != null)
            {
                m_PARTSuggestionsPopup.Opened += OnPopupOpened;
            }

            if (m_PARTSuggestionsList != null)
            {
                m_PARTSuggestionsList.SelectionChanged += OnSuggestionSelectionChanged;
                m_PARTSuggestionsList.MinHeight = 0;
            }

            if (m_PARTMessage != null)
            {
                m_PARTMessage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Bottom, and any value other than Top, map to PlacementMode.Bottom.
        /// </summary>
        protected void UpdatePopupPosition()
        {
            if (m_PARTSuggestionsPopup != null)
            {
                switch (SuggestionsPosition)
                {
                    case SuggestionsPosition.Top:
                        m_PARTSuggestionsPopup.Placement = PlacementMode.Top;
                        break;
                    case SuggestionsPosition.Bottom:
                    default:
                        m_PARTSuggestionsPopup.Placement = PlacementMode.Bottom;
                        break;
                }
            }
        }

        /// <summary>
        /// Take caps the list; for example 40 matches with MaxSuggestions 15 yield 15 items. A new
        /// collection replaces the old one each time rather than changing it in place. Null
        /// Suggestions gives null, which UpdatePopupVisibility treats like an empty list.
        /// </summary>
        protected void UpdateEffectiveValues()
        {
            if (Suggestions != null)
            {
                SetEffectiveSuggestions(new ObservableCollection<string>(Suggestions.Take(MaxSuggestions)));
            }
            else
            {
                SetEffectiveSuggestions(null);
            }


            if (!DisablePopupComputing)
                UpdatePopupSize();
        }

        protected void UpdatePopupVisibility()
        {
            if (m_PARTSuggestionsPopup != null)
            {
                // The popup opens on every text change past the threshold, even when empty, so the
                // no-suggestion message can be shown. The template must provide both the list and
                // the message parts. With no EffectiveSuggestions the popup shows the message as when
                // the list is empty.
                if (this.Text.Length >= MinCharactersForSuggestions)
                {
                    m_PARTSuggestionsPopup.IsOpen = true;

                    if (EffectiveSuggestions != null && EffectiveSuggestions.Count > 0)
                    {
                        m_PARTSuggestionsList.Visibility = Visibility.Visible;
                        m_PARTMessage.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        m_PARTSuggestionsList.Visibility = Visibility.Hidden;
                        if (IsErrorVisible)
                        {
                            m_PARTMessage.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // With the default threshold of 2, typing "a" closes the popup and typing "ab"
                    // opens it.
                    m_PARTSuggestionsPopup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Runs at Background priority so the list has generated and measured its item containers.
        /// It sums the ActualHeight of the first min(EffectiveSuggestions.Count,
        /// MaxVisibleSuggestions) containers; for example 12 items of 20 px with a limit of 7 give
        /// 140, and the rest scroll. Containers not yet generated add nothing, and an empty list
        /// leaves Height unchanged.
        /// </summary>
        protected void UpdatePopupSize()
        {
            if (m_PARTSuggestionsPopup != null && m_PARTSuggestionsList != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (m_PARTSuggestionsList.Items.Count > 0)
                    {
                        double height = 0;
                        for (int index = 0, currentVisibility = Math.Min(EffectiveSuggestions.Count, MaxVisibleSuggestions); index < currentVisibility; index++)
                        {
                            var child = m_PARTSuggestionsList.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
                            if (child != null)
                                height += child.ActualHeight;
                        }
                        m_PARTSuggestionsList.Height = height;
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Public so other code can close the popup. It also commits the current Text through its
        /// binding, even when the popup is already closed.
        /// </summary>
        public void HidePopup()
        {
            if (m_PARTSuggestionsPopup != null)
            {
                m_PARTSuggestionsPopup.IsOpen = false;
                // Clearing the selection lets the same suggestion be picked again, because
                // SelectionChanged fires only when the selection changes; the -1 it raises is
                // ignored by OnSuggestionSelectionChanged.
                m_PARTSuggestionsList.SelectedIndex = -1;
            }

            // UpdateSource writes the current Text to the bound source regardless of the binding's
            // UpdateSourceTrigger, so a chosen or typed value is committed when the popup closes.
            var textBinding = this.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            if (textBinding != null)
                textBinding.UpdateSource();
        }
    }
}
