using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Loggers;

namespace SellaNex.ServicesLocator.Loggers
{
    /// <summary>
    /// Interaction logic for IFWWindowLoggerControl.xaml
    /// </summary>
    public partial class IFWWindowLoggerControl : Window, IIFWLoggerService
    {
        #region Fields

        /// <summary>
        /// The GeneralColor dependency property.. This dependency property indicates the color for error messages
        /// </summary>
        public static readonly DependencyProperty GeneralColorProperty = DependencyProperty.Register("GeneralColor", typeof(Color), typeof(IFWWindowLoggerControl),
              new FrameworkPropertyMetadata(System.Windows.Media.Color.FromRgb(0, 255, 0)));
        /// <summary>
        /// The DebugColor dependency property.. This dependency property indicates the color for error messages
        /// </summary>
        public static readonly DependencyProperty DebugColorProperty = DependencyProperty.Register("DebugColor", typeof(Color), typeof(IFWWindowLoggerControl),
              new FrameworkPropertyMetadata(System.Windows.Media.Color.FromRgb(0, 255, 255)));

        /// <summary>
        /// The WarningColor dependency property.. This dependency property indicates the color for error messages
        /// </summary>
        public static readonly DependencyProperty WarningColorProperty = DependencyProperty.Register("WarningColor", typeof(Color), typeof(IFWWindowLoggerControl),
              new FrameworkPropertyMetadata(System.Windows.Media.Color.FromRgb(255, 255, 0)));

        /// <summary>
        /// The ErrorColor dependency property.. This dependency property indicates the color for error messages
        /// </summary>
        public static readonly DependencyProperty ErrorColorProperty = DependencyProperty.Register("ErrorColor", typeof(Color), typeof(IFWWindowLoggerControl),
              new FrameworkPropertyMetadata(System.Windows.Media.Color.FromRgb(255, 0, 0)));

        /// <summary>
        /// The HasToLogWarnings dependency property.
        /// </summary>
        public static readonly DependencyProperty HasToLogWarningsProperty = DependencyProperty.Register("HasToLogWarnings", typeof(bool), typeof(IFWWindowLoggerControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The HasToLogErrors dependency property.
        /// </summary>
        public static readonly DependencyProperty HasToLogErrorsProperty = DependencyProperty.Register("HasToLogErrors", typeof(bool), typeof(IFWWindowLoggerControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The HasToLogDebugInfos dependency property.
        /// </summary>
        public static readonly DependencyProperty HasToLogDebugInfosProperty = DependencyProperty.Register("HasToLogDebugInfos", typeof(bool), typeof(IFWWindowLoggerControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The HasToLogGeneralInfos dependency property.
        /// </summary>
        public static readonly DependencyProperty HasToLogGeneralInfosProperty = DependencyProperty.Register("HasToLogGeneralInfos", typeof(bool), typeof(IFWWindowLoggerControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The Messages dependency property.
        /// </summary>
        public static readonly DependencyProperty MessagesProperty = DependencyProperty.Register("Messages", typeof(IFWObservableCollection<MessageVM>), typeof(IFWWindowLoggerControl),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Category labels that appear inside the second bracket of each entry's header.
        /// </summary>
        private const string c_strGENERAL_LOGS = "General";
        private const string c_strWARNING_LOGS = "Warning";
        private const string c_strDEBUG_LOGS = "Debug";
        private const string c_strERROR_LOGS = "Error";
        #endregion //Fields

        #region Properties
        /// <summary>
        /// Gets or sets the GeneralColor property.. This dependency property
        /// indicates the color for error messages.
        /// </summary>
        [Description("Gets or sets the GeneralColor property. This dependency property indicates the color for error messages.")]
        [Category("IFWWindowLoggerControl Properties")]
        public System.Windows.Media.Color GeneralColor
        {
            // The default colours are green for general, cyan for debug, yellow for warning and
            // red for error. Each entry copies the colour in effect when it is added, so changing
            // a colour later does not recolour existing entries.
            get { return (System.Windows.Media.Color)GetValue(GeneralColorProperty); }
            set { SetValue(GeneralColorProperty, value); }
        }
        /// <summary>
        /// Gets or sets the DebugColor property.. This dependency property
        /// indicates the color for error messages.
        /// </summary>
        [Description("Gets or sets the DebugColor property. This dependency property indicates the color for error messages.")]
        [Category("IFWWindowLoggerControl Properties")]
        public System.Windows.Media.Color DebugColor
        {
            get { return (System.Windows.Media.Color)GetValue(DebugColorProperty); }
            set { SetValue(DebugColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the WarningColor property.. This dependency property
        /// indicates the color for error messages.
        /// </summary>
        [Description("Gets or sets the WarningColor property. This dependency property indicates the color for error messages.")]
        [Category("IFWWindowLoggerControl Properties")]
        public System.Windows.Media.Color WarningColor
        {
            get { return (System.Windows.Media.Color)GetValue(WarningColorProperty); }
            set { SetValue(WarningColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ErrorColor property.. This dependency property
        /// indicates the color for error messages.
        /// </summary>
        [Description("Gets or sets the ErrorColor property. This dependency property indicates the color for error messages.")]
        [Category("IFWWindowLoggerControl Properties")]
        public System.Windows.Media.Color ErrorColor
        {
            get { return (System.Windows.Media.Color)GetValue(ErrorColorProperty); }
            set { SetValue(ErrorColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HasToLogWarnings property.
        /// </summary>
        public bool HasToLogWarnings
        {
            // All four category flags default to true, so every category is shown until switched
            // off.
            get { return (bool)GetValue(HasToLogWarningsProperty); }
            set { SetValue(HasToLogWarningsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HasToLogErrors property.
        /// </summary>
        public bool HasToLogErrors
        {
            get { return (bool)GetValue(HasToLogErrorsProperty); }
            set { SetValue(HasToLogErrorsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HasToLogDebugInfos property.
        /// </summary>
        public bool HasToLogDebugInfos
        {
            get { return (bool)GetValue(HasToLogDebugInfosProperty); }
            set { SetValue(HasToLogDebugInfosProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HasToLogGeneralInfos property.
        /// </summary>
        public bool HasToLogGeneralInfos
        {
            get { return (bool)GetValue(HasToLogGeneralInfosProperty); }
            set { SetValue(HasToLogGeneralInfosProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Messages property.
        /// </summary>
        public IFWObservableCollection<MessageVM> Messages
        {
            // The XAML list binds to this property by element name; assigning a new collection
            // rebinds the list to it.
            get { return (IFWObservableCollection<MessageVM>)GetValue(MessagesProperty); }
            set { SetValue(MessagesProperty, value); }
        }
        #endregion //Properties

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="IFWWindowLoggerControl" /> class.
        /// </summary>
        public IFWWindowLoggerControl()
        {
		    this.InitializeComponent();

            // The designer check keeps the designer from creating a live collection and showing
            // the window on its own.
            if(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // Messages is only created outside the designer; at design time it stays null, so
                // RegisterMessage and Clear would fail there, but neither runs because no handlers
                // are wired and nothing logs to it.
                this.Messages = new IFWObservableCollection<MessageVM>();
                this.WindowState = WindowState.Normal;
                this.Visibility = System.Windows.Visibility.Visible;

                // The Loaded handler is only attached at run time, so the Clear button is only
                // made visible at run time.
                this.Loaded += OnLoaded;
            }
        }
        #endregion //Constructor

        #region Event Handlers

        /// <summary>
        /// On loaded event handler of this User Control.
        /// </summary>
        /// <param name="sender"> Object that invoked this method.</param>
        /// <param name="e"> Arguments for this method.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Repeated in case Loaded is raised while in design mode.
            if(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                this.refClearButton.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region IIFWLoggerService Members
        /// <summary>
        /// Writes a general entry.
        /// </summary>
        /// <param name="message">
        /// Message to show in the console.
        /// </param>
        /// <param name="priority">
        /// Priority of the message.
        /// </param>
        public void WriteGeneralEntry(string message, IFWLogPriority priority)
        {
            // BeginInvoke queues the work and returns at once, so this method can be called from
            // any thread; the flag check and the collection change both run on the window's UI
            // thread, which owns Messages. Entries from one thread keep their order because the
            // dispatcher runs same-priority items in queue order.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is read when the queued item runs, so switching a category off also
                // drops entries that were already queued but not yet shown.
                if (!this.HasToLogGeneralInfos)
                {
                    return;
                }

                // The entry is built when the dispatcher runs it, not when the caller logs it, so
                // the timestamp is the time the entry reached the UI thread and can lag the call.
                // Format is [time][General][priority] message; DateTime.Now is already local, so
                // ToLocalTime leaves it unchanged.
                string strMessage = "[" + System.DateTime.Now.ToLocalTime() + "]" + "[" + c_strGENERAL_LOGS + "]" + "[" + priority.ToString() + "] " + message;
                this.RegisterMessage(strMessage, this.GeneralColor);
            }));
        }
        /// <summary>
        /// Writes a debug entry.
        /// </summary>
        /// <param name="message">
        /// Message to show in the console.
        /// </param>
        /// <param name="priority">
        /// Priority of the message.
        /// </param>
        public void WriteDebugEntry(string message, IFWLogPriority priority)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!this.HasToLogDebugInfos)
                {
                    return;
                }

                string strMessage = "[" + System.DateTime.Now.ToLocalTime() + "]" + "[" + c_strDEBUG_LOGS + "]" + "[" + priority.ToString() + "] " + message;
                this.RegisterMessage(strMessage, this.DebugColor);
            }));
        }

        /// <summary>
        /// Writes a warning entry.
        /// </summary>
        /// <param name="message">
        /// Message to show in the console.
        /// </param>
        /// <param name="priority">
        /// Priority of the message.
        /// </param>
        public void WriteWarningEntry(string message, IFWLogPriority priority)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!this.HasToLogWarnings)
                {
                    return;
                }

                string strMessage = "[" + System.DateTime.Now.ToLocalTime() + "]" + "[" + c_strWARNING_LOGS + "]" + "[" + priority.ToString() + "] " + message;
                this.RegisterMessage(strMessage, this.WarningColor);
            }));
        }

        /// <summary>
        /// Writes an error entry.
        /// </summary>
        /// <param name="message">
        /// Message to show in the console.
        /// </param>
        /// <param name="priority">
        /// Priority of the message.
        /// </param>
        public void WriteErrorEntry(string message, IFWLogPriority priority)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!this.HasToLogErrors)
                {
                    return;
                }
                // Shares HasToLogErrors and ErrorColor with the overload that takes an exception,
                // so one flag governs both.
                string strMessage = "[" + System.DateTime.Now.ToLocalTime() + "]" + "[" + c_strERROR_LOGS + "]" + "[" + priority.ToString() + "] " + message;
                this.RegisterMessage(strMessage, this.ErrorColor);
            }));

        }

        /// <summary>
        /// Writes an error entry.
        /// </summary>
        /// <param name="message">
        /// Message to show in the console.
        /// </param>
        /// <param name="priority">
        /// Priority of the message.
        /// </param>
        public void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!this.HasToLogErrors)
                {
                    return;
                }

                // Same header as the two-argument overload, so both error forms sort and read
                // alike in the list.
                string strMessage = "[" + System.DateTime.Now.ToLocalTime() + "]" + "[" + c_strERROR_LOGS + "]" + "[" + priority.ToString() + "] " + message;
                if (ex != null)
                {
                    // The exception is optional: with null only the header and message are logged.
                    // The message and stack trace go on their own lines, so one list item spans
                    // several lines; the XAML template wraps them.
                    strMessage += "\r\ncaused by " + ex.Message + "\r\n" + ex.StackTrace;
                }

                this.RegisterMessage(strMessage, this.ErrorColor);
            }));
        }
        #endregion //IIFWLoggerService Members

        #region Methods
        /// <summary>
        /// Register a string into the Messages.
        /// </summary>
        /// <param name="strMessage"> Message that has to be added in the collection. </param>
        /// <param name="refMessageColor"> Color of the message that has to be added in the collection. </param>
        protected void RegisterMessage(string strMessage, Color refMessageColor)
        {
            // Inserting at index 0 keeps the list newest first. Nothing caps the list, so it grows
            // until Clear is pressed; each insert at the front shifts every existing item.
            this.Messages.Insert(0, new MessageVM()
                           {
                               Message = strMessage,
                               Color = refMessageColor
                           });
        }
        #endregion //Methods

        #region Event Handlers button
        /// <summary>
        /// Occurs when the Clear Button is clicked
        /// </summary>
        /// <param name="sender"> Object that invoked this method</param>
        /// <param name="e"> Contains the arguments for this event</param>
        private void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            // Clear runs from a button click, already on the UI thread; entries still queued by a
            // Write method will be added after the clear.
            this.Messages.Clear();
        }
        #endregion
    }
}
