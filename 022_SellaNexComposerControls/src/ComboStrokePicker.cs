/*
 * A drop-down stroke chooser. A toggle button shows a list built from AvailableStrokes, and
 * CurrentStroke holds the chosen ComboStrokeDefinition. Each change of CurrentStroke raises the
 * bubbling CurrentStrokeChanged routed event. The template handlers close the drop-down by
 * unchecking the toggle when the list gets a mouse-up or a selection change. The toggle is not
 * hit-testable while it is open. SelectItemForStrokeInfo maps an IFWStrokeInfo back to the
 * matching entry, or to null.
 */
namespace SellaNex.Composer.Controls
{
    using SellaNex.Common;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Events;
    using System;
    using System.Collections.ObjectModel;    
    using System.Windows.Controls;
    using System.Windows;

    public partial class ComboStrokePicker
    {
        #region Data Properties
        /// <summary>
        /// Gets or sets the AvailableStrokes property. This dependency property 
        /// indicates the collection of the stroke being currently available.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the AvailableStrokes property. This dependency property indicates the collection of the stroke being currently available.")]
        [System.ComponentModel.Category("ComboStrokePicker Properties")] 
        public ObservableCollection<ComboStrokeDefinition> AvailableStrokes
        {
            get { return (ObservableCollection<ComboStrokeDefinition>)GetValue(AvailableStrokesProperty); }
            set { SetValue(AvailableStrokesProperty, value); }
        }

        /// <summary>
        /// Defaults to null. SelectItemForStrokeInfo iterates this collection, so it must be set
        /// before that method is called.
        /// </summary>
        public static readonly DependencyProperty AvailableStrokesProperty = DependencyProperty.Register("AvailableStrokes", typeof(ObservableCollection<ComboStrokeDefinition>), typeof(ComboStrokePicker), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the CurrentStroke property. This dependency property 
        /// indicates the stroke being currently selected.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the CurrentStroke property. This dependency property indicates the stroke being currently selected.")]
        [System.ComponentModel.Category("ComboStrokePicker Properties")]
        public ComboStrokeDefinition CurrentStroke
        {
            get { return (ComboStrokeDefinition)GetValue(CurrentStrokeProperty); }
            set { SetValue(CurrentStrokeProperty, value); }
        }

        /// <summary>
        /// Default null means no stroke is selected. OnCurrentStrokeChanged runs on every change,
        /// including a change back to null.
        /// </summary>
        public static readonly DependencyProperty CurrentStrokeProperty = DependencyProperty.Register("CurrentStroke", typeof(ComboStrokeDefinition), typeof(ComboStrokePicker), new FrameworkPropertyMetadata(null, OnCurrentStrokeChanged));

        private static void OnCurrentStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = ((ComboStrokePicker)d);
            var oldI = (ComboStrokeDefinition)e.OldValue;
            // The new value is read back from the property; inside the change callback this is the
            // value just set.
            var newI = owner.CurrentStroke;

            owner.OnCurrentStrokeChanged(oldI, newI);
        }

        /// <summary>
        /// Virtual hook. The base version ignores both arguments and only raises the routed event.
        /// </summary>
        protected virtual void OnCurrentStrokeChanged(ComboStrokeDefinition oldCurrentStroke, ComboStrokeDefinition newCurrentStroke)
        {
            this.RaiseCurrentStrokeChangedEvent();
        }

        #endregion

        public static readonly RoutedEvent CurrentStrokeChangedEvent = EventManager.RegisterRoutedEvent("CurrentStrokeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboStrokePicker));
        /// <summary>
        /// Occurs when the CurrentStroke property changes.
        /// </summary>
        public event RoutedEventHandler CurrentStrokeChanged
        {
            add { AddHandler(CurrentStrokeChangedEvent, value); }
            remove { RemoveHandler(CurrentStrokeChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseCurrentStrokeChangedEvent()
        {
            return RaiseCurrentStrokeChangedEvent(this);
        }

        /// <summary>
        /// A null target returns null and raises nothing. Otherwise the args are returned after
        /// IFWRoutedEventHelper has raised them.
        /// </summary>
        internal static RoutedEventArgs RaiseCurrentStrokeChangedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();

            args.RoutedEvent = ComboStrokePicker.CurrentStrokeChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #region Consructors
        public ComboStrokePicker()
        {
            InitializeComponent();
        }
        #endregion

        #region overrides
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // button and lstItems are named parts used directly, so the template must supply both
            // before these handlers are attached.
            base.OnApplyTemplate();

            button.Unchecked += new RoutedEventHandler(OnButtonUnchecked);
            button.Checked += new RoutedEventHandler(OnButtonChecked);
            this.Unloaded += new RoutedEventHandler(ComboColorPicker_Unloaded);
            lstItems.MouseUp += new System.Windows.Input.MouseButtonEventHandler(OnListMouseUp);
            lstItems.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnListSelectionChanged);
        }
        #endregion

        /// <summary>
        /// Mouse-up closes the drop-down even when the user clicks the already-selected item, a
        /// case in which SelectionChanged does not fire.
        /// </summary>
        private void OnListMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            button.IsChecked = false;
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            button.IsChecked = false;
        }       

        #region private methods

        private void ComboColorPicker_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void OnButtonChecked(object sender, RoutedEventArgs e)
        {
            // Disabled while open, so the click that closes the list cannot toggle the button
            // straight back on.
            button.IsHitTestVisible = false;
        }

        private void OnButtonUnchecked(object sender, RoutedEventArgs e)
        {
            // Re-enabled through the dispatcher after the current input has finished processing.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    button.IsHitTestVisible = true;                    
                }));
            // Marked handled so the Unchecked event does not bubble further up to ancestors.
            e.Handled = true;
        }
        #endregion     

        /// <summary>
        /// Linear search using AreEquals. The first matching entry becomes CurrentStroke and the
        /// loop stops. Example: if refStrokeInfo equals the second entry's StrokeInfo, that entry
        /// is selected. If nothing matches, CurrentStroke is cleared to null.
        /// </summary>
        public void SelectItemForStrokeInfo(IFWStrokeInfo refStrokeInfo)
        {
            bool bIsFound = false;
            foreach (ComboStrokeDefinition item in AvailableStrokes)
            {
                if (item.StrokeInfo.AreEquals(refStrokeInfo))
                {
                    this.CurrentStroke = item;
                    bIsFound = true;
                    break;
                }
            }

            if (!bIsFound)
            {
                this.CurrentStroke = null;
            }
        }
    }
}
