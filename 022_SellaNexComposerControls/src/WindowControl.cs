/*
 * Hosts content in a separate FloatingWindow built from WindowTemplate and driven by the Showing
 * property, while the control itself reserves no layout space in its parent. Changes to Showing
 * and to the control's visibility pass through DialogStateChanged, which queues one
 * SynchronizeDialogShowing call on the dispatcher. That call hides, destroys, reshows or creates
 * the window, depending on the old and current values and on IsModal. Most of the control's own
 * properties are bound one way onto the created window, and those bindings are cleared when the
 * window is destroyed. When StaysOpen is false, clicks in other windows, application deactivation
 * and main-window size or state changes set Showing to false.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SellaNex.Controls.Common;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Controls;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.Controls
{
	/// <summary>
	/// Dialog Box, i.e. a floating window
	/// </summary>
	public class WindowControl : ContentControl, INotifyPropertyChanged
	{
		#region Properties

		#region Showing

		/// <summary>
		/// Defaults to false. Every requested value first passes through CoerceShowing, and the
		/// change callback runs only when the coerced value differs from the previous one.
		/// </summary>
		public static readonly DependencyProperty ShowingProperty = DependencyProperty.Register("Showing",
				typeof(Boolean), typeof(WindowControl),
				new FrameworkPropertyMetadata(
					false,
					ShowingPropertyChangedCallback,
					CoerceShowing));

		/// <summary>
		/// Optional delegate consulted by CoerceShowing; when it is null, Showing keeps whatever
		/// value is requested.
		/// </summary>
		public static readonly DependencyProperty ShowingEvaluatorProperty = DependencyProperty.Register("ShowingEvaluator",
			typeof(EvaluateShowingValueDelegate), typeof(WindowControl),
			new FrameworkPropertyMetadata((EvaluateShowingValueDelegate)null));

		/// <summary>
		/// Executed with null when the user closes a modal window, or with the exception when
		/// showing the window throws. In the throwing case it replaces the default cleanup, so the
		/// command owner takes over the dialog state.
		/// </summary>
		public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(
			"CancelCommand", typeof(ICommand), typeof(WindowControl),
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Lets ShowingEvaluator veto or force the value: it receives the requested value, and its
		/// return value is what Showing becomes. For example, an evaluator that returns false turns
		/// Showing = true into false, so no change callback fires and no window is shown.
		/// </summary>
		private static Object CoerceShowing(DependencyObject d, Object value)
		{
			WindowControl floatingWindow = (WindowControl)d;
			Boolean currentValue = (Boolean)value;
			Boolean result = currentValue;

			if (floatingWindow.ShowingEvaluator != null)
			{
				result = floatingWindow.ShowingEvaluator(currentValue);
			}

			return result;
		}

		/// <summary>
		/// Passes the previous value along so the queued synchronization knows whether to hide (old
		/// value true) or show (old value false).
		/// </summary>
		private static void ShowingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowControl windowControl = (WindowControl)d;
			windowControl.DialogStateChanged((Boolean)e.OldValue);
		}

		public EvaluateShowingValueDelegate ShowingEvaluator
		{
			get { return (EvaluateShowingValueDelegate)GetValue(ShowingEvaluatorProperty); }
			set { SetValue(ShowingEvaluatorProperty, value); }
		}

		public ICommand CancelCommand
		{
			get { return (ICommand)GetValue(CancelCommandProperty); }
			set { SetValue(CancelCommandProperty, value); }
		}

		/// <summary>
		/// Indicates whether or not the window is shown
		/// </summary>
		public Boolean Showing
		{
			get { return (Boolean)GetValue(ShowingProperty); }
			set { SetValue(ShowingProperty, value); }
		}

		#endregion Showing



		#region Window Template

		/// <summary>
		/// LoadContent on this template must yield a FloatingWindow; any other root is ignored and
		/// no window appears.
		/// </summary>
		public static readonly DependencyProperty WindowTemplateProperty
			= DependencyProperty.Register("WindowTemplate", typeof(ControlTemplate), typeof(WindowControl), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets/Sets the dialog that will be shown
		/// </summary>
		public ControlTemplate WindowTemplate
		{
			get { return (ControlTemplate)GetValue(WindowTemplateProperty); }
			set { SetValue(WindowTemplateProperty, value); }
		}

		#endregion Window Template

		#region Window Control template

		public static readonly DependencyProperty WindowControlTemplateProperty =
			DependencyProperty.Register("WindowControlTemplate", typeof(ControlTemplate), typeof(WindowControl), new FrameworkPropertyMetadata(null));

		public ControlTemplate WindowControlTemplate
		{
			get { return (ControlTemplate)GetValue(WindowControlTemplateProperty); }
			set { SetValue(WindowControlTemplateProperty, value); }
		}

		#endregion Window Control template

		#region Title

		/// <summary>
		/// Bound one way to the created window's Title; when this is left null, the title defined
		/// inside WindowTemplate is restored after binding.
		/// </summary>
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register("Title", typeof(string), typeof(WindowControl), new FrameworkPropertyMetadata(null));

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		#endregion Title

		#region WindowStyle

		// Bound to the window, so the default is None, the only style a window with the default
		// AllowTransparency of true can be shown with.
		public static readonly DependencyProperty WindowStyleProperty
			= DependencyProperty.Register("WindowStyle", typeof(WindowStyle), typeof(WindowControl), new FrameworkPropertyMetadata(WindowStyle.None));

		public WindowStyle WindowStyle
		{
			get { return (WindowStyle)GetValue(WindowStyleProperty); }
			set { SetValue(WindowStyleProperty, value); }
		}

		#endregion WindowStyle

		#region Topmost

		/// <summary>
		/// Like Title, WindowStyle, WindowState and SizeToContent, this value is bound one way onto
		/// the window, so later changes here reach an open window.
		/// </summary>
		public static readonly DependencyProperty TopmostProperty =
			DependencyProperty.Register("Topmost", typeof(bool), typeof(WindowControl), new FrameworkPropertyMetadata(false));

		public bool Topmost
		{
			get { return (bool)GetValue(TopmostProperty); }
			set { SetValue(TopmostProperty, value); }
		}

		#endregion Topmost

		#region AllowTransparency

		/// <summary>
		/// Bound to the window only when Content is not a WindowContent whose CanAllowTransparency
		/// is false; otherwise the window keeps its own setting.
		/// </summary>
		public static readonly DependencyProperty AllowTransparencyProperty =
			DependencyProperty.Register("AllowTransparency", typeof(bool), typeof(WindowControl), new FrameworkPropertyMetadata(true));

		public bool AllowTransparency
		{
			get { return (bool)GetValue(AllowTransparencyProperty); }
			set { SetValue(AllowTransparencyProperty, value); }
		}

		#endregion AllowTransparency

		#region WindowState

		public static readonly DependencyProperty WindowStateProperty
			= DependencyProperty.Register("WindowState", typeof(WindowState), typeof(WindowControl), new FrameworkPropertyMetadata(WindowState.Normal));

		public WindowState WindowState
		{
			get { return (WindowState)GetValue(WindowStateProperty); }
			set { SetValue(WindowStateProperty, value); }
		}

		#endregion WindowState

		#region SizeToContent

		public static readonly DependencyProperty SizeToContentProperty
			= DependencyProperty.Register("SizeToContent", typeof(SizeToContent), typeof(WindowControl), new FrameworkPropertyMetadata(SizeToContent.WidthAndHeight));

		public SizeToContent SizeToContent
		{
			get { return (SizeToContent)GetValue(SizeToContentProperty); }
			set { SetValue(SizeToContentProperty, value); }
		}

		#endregion SizeToContent

		#region WindowStartupLocation

		/// <summary>
		/// Plain property, copied to the window only when the window is created, so changing it
		/// later does not affect an existing window.
		/// </summary>
		public WindowStartupLocation WindowStartupLocation { get; set; }

		#endregion WindowStartupLocation

		#region Placement

		/// <summary>
		/// Chooses where SetWindowPositionFromPlacement puts a non-modal window relative to this
		/// control; Absolute, Relative and Custom leave the position alone apart from the offsets.
		/// </summary>
		public static readonly DependencyProperty PlacementProperty
			= DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(WindowControl), new FrameworkPropertyMetadata(PlacementMode.Absolute));

		public PlacementMode Placement
		{
			get { return (PlacementMode)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}

		#endregion Placement

		#region ResizeMode

		/// <summary>
		/// Gets or sets a value indicating whether the window has a border 
		/// and can be resized.
		/// </summary>
		/// <value>Default value is <see cref="System.Windows.ResizeMode.NoResize"/>.</value>

		public ResizeMode ResizeMode
		{
			// Like WindowStartupLocation, this is copied onto the window once, when the window is
			// created.
			get;
			set;
		}

		#endregion ResizeMode

		#region IsCloseable

		public static readonly DependencyProperty IsCloseableProperty
			= DependencyProperty.Register("IsCloseable", typeof(bool), typeof(WindowControl), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// When false, WindowClosingHandler cancels any close request raised while it is attached,
		/// such as the user's close button.
		/// </summary>
		public bool IsCloseable
		{
			get { return (bool)GetValue(IsCloseableProperty); }
			set { SetValue(IsCloseableProperty, value); }
		}

		#endregion IsCloseable

		#region IsModal

		public static readonly DependencyProperty IsModalProperty
			= DependencyProperty.Register("IsModal", typeof(bool), typeof(WindowControl),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsModalChanged)));

		/// <summary>
		/// Modal windows are shown with ShowDialog and destroyed when hidden; non-modal ones are
		/// shown with Show, then hidden and reused on the next show.
		/// </summary>
		public bool IsModal
		{
			get { return (bool)GetValue(IsModalProperty); }
			set { SetValue(IsModalProperty, value); }
		}

		/// <summary>
		/// Called whenever the IsModal dependency property changes.
		/// </summary>

		private static void OnIsModalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowControl windowControl = (WindowControl)d;
			bool oldIsModal = (bool)e.OldValue;
			bool newIsModal = windowControl.IsModal;
			windowControl.OnIsModalChanged(oldIsModal, newIsModal);
		}

		/// <summary>
		/// Called when the IsModal property changes. This provides a 
		/// convenient place for deriving classes to be notified any 
		/// time the the IsModal property changes.
		/// </summary>

		protected virtual void OnIsModalChanged(bool oldIsModal, bool newIsModal)
		{
			// Do nothing by default
		}

		#endregion IsModal

		#region StaysOpen

		public static readonly DependencyProperty StaysOpenProperty
			= DependencyProperty.Register("StaysOpen", typeof(bool), typeof(WindowControl), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// When false, a shown window behaves like a light-dismiss popup: ListenToOtherWindows
		/// makes outside clicks and application or main-window changes set Showing to false.
		/// </summary>
		public bool StaysOpen
		{
			get { return (bool)GetValue(StaysOpenProperty); }
			set { SetValue(StaysOpenProperty, value); }
		}

		#endregion StaysOpen

		#region HorizontalOffset

		public static readonly DependencyProperty HorizontalOffsetProperty
			= DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(WindowControl), new FrameworkPropertyMetadata(0.0));

		/// <summary>
		/// Added to the window's Left after the placement mode has set it; VerticalOffset is added
		/// to Top in the same way.
		/// </summary>
		public double HorizontalOffset
		{
			get { return (double)GetValue(HorizontalOffsetProperty); }
			set { SetValue(HorizontalOffsetProperty, value); }
		}

		#endregion HorizontalOffset

		#region VerticalOffset

		public static readonly DependencyProperty VerticalOffsetProperty
			= DependencyProperty.Register("VerticalOffset", typeof(double), typeof(WindowControl), new FrameworkPropertyMetadata(0.0));

		public double VerticalOffset
		{
			get { return (double)GetValue(VerticalOffsetProperty); }
			set { SetValue(VerticalOffsetProperty, value); }
		}

		#endregion VerticalOffset

		#endregion Properties

		/// <summary>
		/// A TemplateFinder is attached as a logical child and handed to the
		/// TunnelDataTemplateSelector that SurrogateContentTemplateSelector falls back to. The
		/// window event handlers are created once and kept in fields, so the same delegates can be
		/// detached in CloseAndDestroyDialog. Unloading this control destroys any window, and the
		/// Show and Hide routed commands simply set Showing.
		/// </summary>
		public WindowControl()
		{
			TemplateFinder templateFinder = new TemplateFinder();
			AddLogicalChild(templateFinder);
			_tunnelDataTemplateSelector = new TunnelDataTemplateSelector(templateFinder);

			_dialogWindowClosedEventHandler = WindowClosedHandler;
			_dialogWindowCancelEventHandler = WindowClosingHandler;

			Unloaded += OnUnloaded;
			IsVisibleChanged += OnIsVisibleChanged;

			CommandBindings.Add(new CommandBinding(ShowWindowCommand, ShowWindowCommandExecuted));
			CommandBindings.Add(new CommandBinding(HideWindowCommand, HideWindowCommandExecuted));
		}

		static WindowControl()
		{
			// Points the default style lookup at this type, so a theme style keyed on
			// WindowControl is applied.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowControl), new FrameworkPropertyMetadata(typeof(WindowControl)));
		}

		#region Routed Commands

		/// <summary>
		/// The bindings for these commands are added both to this control and to the created
		/// window, because the window is a separate tree root; commands raised in either tree
		/// therefore reach a handler.
		/// </summary>
		public static RoutedUICommand ShowWindowCommand = new RoutedUICommand("Show window", "ShowWindowCommand", typeof(WindowControl));
		public static RoutedUICommand HideWindowCommand = new RoutedUICommand("Hide window", "HideWindowCommand", typeof(WindowControl));

		/// <summary>
		/// Marks the command handled so it stops routing to outer bindings.
		/// </summary>
		private void ShowWindowCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Showing = true;
			e.Handled = true;
		}

		private void HideWindowCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Showing = false;
			e.Handled = true;
		}

		#endregion Routed Commands

		#region Public Functions

		/// <summary>
		/// Show the Floatingwindow
		/// </summary>
		public void Show()
		{
			// Sets the value only on a real change; CoerceShowing can still alter the result.
			if (!Showing)
			{
				Showing = true;
			}
		}

		/// <summary>
		/// Close the Floatingwindow
		/// </summary>
		public void Close()
		{
			if (Showing)
			{
				Showing = false;
			}
		}

		#endregion Public Functions

		/// <summary>
		/// Returns an empty size
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			// The content appears in the floating window, so the control reserves no space in its
			// host layout.
			return new Size(0, 0);
		}

		/// <summary>
		/// Returns an empty size
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			return new Size(0, 0);
		}

		/// <summary>
		/// Displays the floating window if shown and the control is visible
		/// </summary>
		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			// Reset first so a forced hide from an earlier visibility change cannot affect a later
			// synchronization.
			_forceHide = false;

			// Becoming visible while Showing is true requests a show (old value false). Becoming
			// invisible while Showing is true requests a hide with _forceHide set, so the window
			// goes away even though Showing stays true, and it reappears when the control becomes
			// visible again.
			if (((Boolean)args.NewValue) && this.Showing)
			{
				this.DialogStateChanged(false);
			}
			else if (!(Boolean)args.NewValue && Showing)
			{
				_forceHide = true;
				this.DialogStateChanged(true);
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs args)
		{
			// Destroys any window, modal or hidden non-modal, so it does not outlive the control.
			CloseAndDestroyDialog();
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);

			// Cached as the owner for windows created later; if it is null, CreateAndShowDialog
			// falls back to the application's main window.
			_parentWindow = LogicalTreeWalker.FindParentOfType<Window>(this);
		}

		#region Show Window

		/// <summary>
		/// Only the first change in a dispatcher cycle queues work, together with its old value.
		/// Later changes before that work runs are dropped, and the queued call reads the current
		/// Showing. For example, if Showing goes false, then true, then false in one synchronous
		/// sequence, one call is queued with old value false; it then finds Showing false and shows
		/// nothing.
		/// </summary>
		private void DialogStateChanged(bool oldShowing)
		{
			if (!_hasDispatched)
			{
				// In general we don't want to show or remove a dialog
				// until all the view wiring has been completed.  To avoid
				// adding special logic at all binding points everywhere
				// in the application, we just let the dispatcher
				// handle ordering for us and assume the dialog
				// requestor will do everything synchronously when
				// it sets the ShowDialog property.
				Application.Current.Dispatcher.BeginInvoke(
					 DispatcherPriority.Normal,
					 (ThreadStart)delegate { SynchronizeDialogShowing(oldShowing); });

				_hasDispatched = true;
			}
		}

		/// <summary>
		/// Hides when the old value was true and Showing is now false, or when a hide was forced.
		/// Shows when the old value was false and Showing is now true. The show is queued again so
		/// it runs in a later dispatcher pass, after this method has reset _hasDispatched.
		/// </summary>
		private void SynchronizeDialogShowing(bool oldShowing)
		{
			var showDialog = this.Showing;
			if (oldShowing)
			{
				// Hide the dialog
				if (!showDialog || _forceHide)
				{
					// Modal windows are torn down entirely; non-modal ones are only hidden, so the
					// same instance and its bindings are reused.
					if (IsModal)
						CloseAndDestroyDialog();
					else if (_window != null)
					{
						_window.Hide();

						if (!StaysOpen)
							UnlistenOtherWindows();
					}
				}
			}

			if (!oldShowing)
			{
				// Show the dialog
				if (showDialog)
				{
					Application.Current.Dispatcher.BeginInvoke(
						DispatcherPriority.Normal,
						(ThreadStart)delegate
						{
							// An existing non-modal window is shown and repositioned. A modal
							// window, or a missing one, goes through CreateAndShowDialog, which
							// builds a new window from the template.
							if (!IsModal && _window != null)
							{
								_window.Show();
								SetWindowPositionFromPlacement();

								if (!StaysOpen)
									ListenToOtherWindows();
							}
							else
								CreateAndShowDialog();
						});
				}
			}

			// Reset here so the next change of Showing or visibility can queue a new
			// synchronization.
			_hasDispatched = false;
		}

		/// <summary>
		/// Creates a window only when a WindowTemplate exists and the control is loaded. For a
		/// modal window, ShowDialog does not return until that window is closed, so this call stays
		/// on the stack for the dialog's lifetime.
		/// </summary>
		private void CreateAndShowDialog()
		{
			if (WindowTemplate != null && this.IsLoaded)
			{
				_window = WindowTemplate.LoadContent() as FloatingWindow;

				if (_window != null)
				{
					// Owner and icon come from the window found in the logical tree, or from the
					// main window when none was found.
					if (_parentWindow == null)
						_parentWindow = Application.Current.MainWindow;

					_window.Owner = _parentWindow;
					_window.Icon = _parentWindow.Icon;

					_window.Closed += _dialogWindowClosedEventHandler;
					_window.Closing += _dialogWindowCancelEventHandler;

					_window.CommandBindings.Add(new CommandBinding(ShowWindowCommand, ShowWindowCommandExecuted));
					_window.CommandBindings.Add(new CommandBinding(HideWindowCommand, HideWindowCommandExecuted));

					// The window uses the resources of the application control, so that
					// its content (e.g. VisualBrushes) can access the application resources.
					IFWApplicationControl application = SellaNex.Helpers.IFWVisualHelper.FindDescendants<IFWApplicationControl>(Application.Current.MainWindow);
					_window.Resources = application.Resources;

					// The selector is bound to the plain property
					// SurrogateContentTemplateSelector, which reports its changes through
					// PropertyChanged rather than as a dependency property.
					Binding binding = new Binding("SurrogateContentTemplateSelector");
					binding.Source = this;
					BindingOperations.SetBinding(_window, ContentControl.ContentTemplateSelectorProperty, binding);

					BindControlToWindow("ContentStringFormat", ContentStringFormatProperty);
					BindControlToWindow("ContentTemplate", ContentTemplateProperty);
					BindControlToWindow("DataContext", DataContextProperty);
					BindControlToWindow("Content", ContentProperty);

					// Read before the Title binding replaces it, so the template's own title can
					// be restored when the control's Title is null.
					string templateTitle = _window.Title;

					BindControlToWindow("Title", Window.TitleProperty);

					BindControlToWindow("Topmost", Window.TopmostProperty);

					// Bound before AllowTransparency, which a window accepts only with WindowStyle None.
					BindControlToWindow("WindowStyle", Window.WindowStyleProperty);

					// AllowTransparency is bound by default; a WindowContent can turn that off
					// through CanAllowTransparency, leaving the window's own setting in place.
					bool allowTransparency = true;

					if (Content is WindowContent)
					{
						// If the UI is Airspace Composite, we don't want to allow transparency, so we don't want to bind the AllowTransparency property
						allowTransparency = (Content as WindowContent).CanAllowTransparency;
					}

					if (allowTransparency)
						BindControlToWindow("AllowTransparency", Window.AllowsTransparencyProperty);

					BindControlToWindow("WindowState", Window.WindowStateProperty);

					BindControlToWindow("SizeToContent", Window.SizeToContentProperty);

					// Size values are copied once, and only when IFWMathHelper.IsPositiveNumeric
					// accepts them; values it rejects leave the template window's own size
					// settings in place.
					if (SellaNex.Maths.IFWMathHelper.IsPositiveNumeric(Width))
						_window.Width = Width;

					if (SellaNex.Maths.IFWMathHelper.IsPositiveNumeric(MinWidth))
						_window.MinWidth = MinWidth;

					if (SellaNex.Maths.IFWMathHelper.IsPositiveNumeric(MaxWidth))
						_window.MaxWidth = MaxWidth;

					if (SellaNex.Maths.IFWMathHelper.IsPositiveNumeric(Height))
						_window.Height = Height;

					if (SellaNex.Maths.IFWMathHelper.IsPositiveNumeric(MinHeight))
						_window.MinHeight = MinHeight;

					if (SellaNex.Maths.IFWMathHelper.IsPositiveNumeric(MaxHeight))
						_window.MaxHeight = MaxHeight;

					if (Title == null)
						_window.Title = templateTitle;

					_window.WindowStartupLocation = WindowStartupLocation;
					_window.ResizeMode = ResizeMode;

					// If showing throws, CancelCommand receives the exception when it can execute;
					// otherwise the window is closed and released.
					try
					{
						if (IsModal)
							_window.ShowDialog();
						else
						{
							_window.Show();
							SetWindowPositionFromPlacement();

							if(!StaysOpen)
								ListenToOtherWindows();
						}
					}
					catch (Exception ex)
					{
						if (CancelCommand != null && CancelCommand.CanExecute(null))
							CancelCommand.Execute(ex);
						else
							CloseAndDestroyDialog();
					}
				}
			}
		}

		/// <summary>
		/// Binds a window property one way to the property path of the given name on this control,
		/// and returns that binding.
		/// </summary>
		private Binding BindControlToWindow(string propertyName, DependencyProperty dependencyProperty)
		{
			Binding binding = new Binding(propertyName);
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			BindingOperations.SetBinding(_window, dependencyProperty, binding);

			return binding;
		}

		/// <summary>
		/// Vetoes closing while IsCloseable is false. It is detached before CloseAndDestroyDialog
		/// closes the window, so that close is never cancelled here.
		/// </summary>
		protected void WindowClosingHandler(object sender, CancelEventArgs e)
		{
			if (!IsCloseable)
				e.Cancel = true;
		}

		private void WindowClosedHandler(object sender, EventArgs e)
		{
			// If this is a modal window, and the window was closed by the user instead
			// of by updating the Showing property, we need to take action to notify others of the change
			if (IsModal)
			{
				// Removes the local Showing value so it falls back to a non-local value, the
				// default false unless a style supplies another. The change callback then sees an
				// old value of true and runs the modal teardown.
				this.ClearValue(WindowControl.ShowingProperty);

				if (CancelCommand != null && CancelCommand.CanExecute(null))
					CancelCommand.Execute(null);
			}
		}

		/// <summary>
		/// Detaches the Closed and Closing handlers before closing, so this close neither triggers
		/// WindowClosedHandler's Showing reset and CancelCommand nor can be vetoed through
		/// IsCloseable. The bindings are then cleared and the reference dropped, so a later show
		/// builds a fresh window. The main window gets focus back even when no window existed.
		/// </summary>
		private void CloseAndDestroyDialog()
		{
			if (_window != null)
			{
				if (!StaysOpen)
					UnlistenOtherWindows();

				_window.Closed -= _dialogWindowClosedEventHandler;
				_window.Closing -= _dialogWindowCancelEventHandler;
				_window.Close();

				_window.ContentTemplateSelector = null;
				BindingOperations.ClearBinding(_window, ContentControl.ContentTemplateSelectorProperty);

				BindingOperations.ClearBinding(_window, ContentStringFormatProperty);
				BindingOperations.ClearBinding(_window, ContentTemplateProperty);
				BindingOperations.ClearBinding(_window, DataContextProperty);
				BindingOperations.ClearBinding(_window, ContentProperty);
				BindingOperations.ClearBinding(_window, Window.TitleProperty);
				BindingOperations.ClearBinding(_window, Window.WindowStyleProperty);
				BindingOperations.ClearBinding(_window, Window.WindowStateProperty);
				BindingOperations.ClearBinding(_window, Window.SizeToContentProperty);
				BindingOperations.ClearBinding(_window, Window.ResizeModeProperty);

				_window = null;
			}

			if (Application.Current != null && Application.Current.MainWindow != null)
				Application.Current.MainWindow.Focus();
		}

		#endregion Show Window

		#region Change Window Position

		/// <summary>
		/// Positions come from this control's screen corners and center, converted with
		/// GetDpiSafeLocation. Example with the control at screen (100, 200) and a size of 50 x 20:
		/// Bottom gives Left 100 and Top 220. Center with a 200 x 100 window gives Left 25 and Top
		/// 160. Adding a VerticalOffset of 5 moves Top from 220 to 225.
		/// </summary>
		private void SetWindowPositionFromPlacement()
		{
			if (_window == null)
				return;

			try
			{
				Point screenTopLeft = this.PointToScreen(new Point(0, 0)).GetDpiSafeLocation();
				Point screenBottomRight = this.PointToScreen(new Point(ActualWidth, ActualHeight)).GetDpiSafeLocation();
				Point screenCenter = this.PointToScreen(new Point(ActualWidth / 2, ActualHeight / 2)).GetDpiSafeLocation();

				switch (Placement)
				{
					case PlacementMode.Bottom:
						_window.Top = screenBottomRight.Y;
						_window.Left = screenTopLeft.X;
						break;
					case PlacementMode.Center:
						_window.Top = screenCenter.Y - _window.ActualHeight / 2;
						_window.Left = screenCenter.X - _window.ActualWidth / 2;
						break;
					case PlacementMode.Right:
						_window.Top = screenTopLeft.Y;
						_window.Left = screenBottomRight.X;
						break;
					case PlacementMode.MousePoint:
						// Places the window's right edge at the mouse pointer and its top at the
						// pointer's height.
						Point mousePosition = Mouse.PrimaryDevice.GetPosition(this);
						Point mouseScreenPoint = this.PointToScreen(mousePosition).GetDpiSafeLocation();
						_window.Top = mouseScreenPoint.Y;
						_window.Left = mouseScreenPoint.X - _window.ActualWidth;
						break;
					case PlacementMode.Left:
						_window.Top = screenTopLeft.Y;
						_window.Left = screenTopLeft.X - _window.ActualWidth;
						break;
					case PlacementMode.Top:
						_window.Top = screenTopLeft.Y - _window.ActualHeight;
						_window.Left = screenTopLeft.X;
						break;
					// These modes keep the window's current Top and Left; only the offsets below
					// are added.
					case PlacementMode.Absolute:
						break;
					case PlacementMode.Relative:
						break;
					case PlacementMode.Custom:
						break;
				}

				_window.Top += VerticalOffset;
				_window.Left += HorizontalOffset;
			}
			catch (Exception ex)
			{
				// PointToScreen throws when this control is not connected to a presentation
				// source; the failure is logged and the window keeps its position.
				SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "Unable to position window.", ex);
			}
		}

		#endregion Change Window Position

		#region Show When Idle
		
		/// <summary>
		/// Takes a snapshot of the application's open windows and hooks mouse-down on each one
		/// except the floating window itself, so windows opened later are not watched. The snapshot
		/// is kept so UnlistenOtherWindows detaches from exactly the same windows.
		/// </summary>
		private void ListenToOtherWindows()
		{
			if (Application.Current != null)
			{
				_listenedWindows = new Window[Application.Current.Windows.Count];
				Application.Current.Windows.CopyTo(_listenedWindows, 0);

				foreach (Window w in _listenedWindows)
				{
					if (w != _window)
						w.PreviewMouseDown += OnOtherWindowPreviewMouseDown;
				}

				Application.Current.Deactivated += OnApplicationDeactivated;
				Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
				Application.Current.MainWindow.SizeChanged += OnMainWindowSizeChanged;
			}
		}

		private void UnlistenOtherWindows()
		{
			// Keyed on the snapshot, so a second call after the listeners are gone does nothing.
			if (_listenedWindows != null)
			{
				foreach (Window w in _listenedWindows)
				{
					if (w != _window)
						w.PreviewMouseDown -= OnOtherWindowPreviewMouseDown;
				}

				_listenedWindows = null;

				if (Application.Current != null)
				{
					Application.Current.Deactivated -= OnApplicationDeactivated;

					if (Application.Current.MainWindow != null)
					{
						Application.Current.MainWindow.StateChanged -= OnMainWindowStateChanged;
						Application.Current.MainWindow.SizeChanged -= OnMainWindowSizeChanged;
					}
				}
			}
		}

		private void OnApplicationDeactivated(object sender, EventArgs eventArgs)
		{
			Showing = false;
		}

		private void OnOtherWindowPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			// Only presses whose source is a FrameworkElement inside a window found by
			// IFWVisualHelper.GetWindow dismiss the floating window; the floating window itself
			// was never hooked.
			FrameworkElement element = args.OriginalSource as FrameworkElement;

			if (element != null)
			{
				Window window = SellaNex.Helpers.IFWVisualHelper.GetWindow(element);

				// try to find if the source elements belongs to another window
				if (window != null)
				{
					// if so, close the Floatingwindow
					Showing = false;
				}
			}
		}

		/// <summary>
		/// Any resize of the main window dismisses the floating window; OnMainWindowStateChanged
		/// does the same for minimize, maximize and restore.
		/// </summary>
		private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
		{
			Showing = false;
		}

		private void OnMainWindowStateChanged(object sender, EventArgs eventArgs)
		{
			Showing = false;
		}

		#endregion Show When Idle

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged; here it announces SurrogateContentTemplateSelector, which the
		/// window's ContentTemplateSelector binding listens to.
		/// </summary>
		protected void Notify(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion INotifyPropertyChanged

		#region IFWControl TunneledDataTemplateSelector Support
		/// <summary>
		/// With no explicit selector, the fallback is the TunnelDataTemplateSelector only while
		/// ContentTemplate is null, and otherwise null, which leaves ContentTemplate in charge. For
		/// example, with nothing set you get the tunnel selector; setting ContentTemplate gives
		/// null; setting ContentTemplateSelector to X gives X either way.
		/// </summary>
		public DataTemplateSelector SurrogateContentTemplateSelector
		{
			get
			{
				if (_surrogateContentTemplateSelector == null)
				{
					return ContentTemplate == null ? _tunnelDataTemplateSelector : null;
				}
				return _surrogateContentTemplateSelector;
			}
			set
			{
				if (_surrogateContentTemplateSelector != value)
				{
					_surrogateContentTemplateSelector = value;
					NotifySurrogateContentTemplateSelectorIfDifferent();
				}
			}
		}

		/// <summary>
		/// Keeps the surrogate in step: a new ContentTemplateSelector becomes the explicit
		/// selector, and a ContentTemplate change can flip the fallback between the tunnel selector
		/// and null, so it is re-checked for notification.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == ContentTemplateSelectorProperty)
			{
				SurrogateContentTemplateSelector = (DataTemplateSelector)e.NewValue;
			}
			else if (e.Property == ContentTemplateProperty)
			{
				NotifySurrogateContentTemplateSelectorIfDifferent();
			}
		}

		/// <summary>
		/// Compares the getter's current result with the last value reported, so PropertyChanged
		/// fires once for each real change of the effective selector, including changes caused only
		/// by ContentTemplate.
		/// </summary>
		private void NotifySurrogateContentTemplateSelectorIfDifferent()
		{
			if (SurrogateContentTemplateSelector != _oldSurrogateContentTemplateSelector)
			{
				_oldSurrogateContentTemplateSelector = SurrogateContentTemplateSelector;
				this.Notify("SurrogateContentTemplateSelector");
			}
		}
		#endregion

		#region Private Fields

		/// <summary>
		/// Window loaded from WindowTemplate; null when none exists, and kept across hides only for
		/// non-modal windows.
		/// </summary>
		private FloatingWindow _window;
		private Window _parentWindow;
		private readonly TunnelDataTemplateSelector _tunnelDataTemplateSelector;
		private readonly EventHandler _dialogWindowClosedEventHandler;
		private readonly System.ComponentModel.CancelEventHandler _dialogWindowCancelEventHandler;
		private Window[] _listenedWindows;
		/// <summary>
		/// True while a SynchronizeDialogShowing call is queued; it blocks further queuing until
		/// that call runs.
		/// </summary>
		private volatile bool _hasDispatched;
		/// <summary>
		/// Set when the control became invisible while Showing was true, forcing a hide without
		/// changing Showing.
		/// </summary>
		private bool _forceHide;

		#region IFWControl TunneledDataTemplateSelector Support
		private DataTemplateSelector _surrogateContentTemplateSelector;
		/// <summary>
		/// Last effective selector announced through PropertyChanged.
		/// </summary>
		private DataTemplateSelector _oldSurrogateContentTemplateSelector;
		#endregion

		#endregion Private Fields
	}
}
