/*
 * Builds the main window from XAML, and if parsing fails because of a configuration error, moves
 * the named config file to the recycle bin and relaunches the app. After that the constructor
 * registers exception stacks to ignore on the dispatcher, cancels inactivity timeouts and hooks a
 * key handler for two Ctrl+Shift+Alt debug shortcuts. The /stack-profiler argument starts the
 * instance listener with optional semicolon-separated filters. /profiler-list then adds a
 * resizable list view below the main content once the window loads. OnClosing detaches the timeout
 * and key handlers.
 */
using System;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Presentation.Common.Debug;
using TelveFenComposerApp.VM;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using SellaNex.Composer.Contracts.Services;
using System.Configuration;
using System.IO;
using System.Windows.Markup;

namespace TelveFenComposerApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Only XAML parse failures get the recovery path; if DeleteConfigAndRestart returns
            // false, the parse exception is thrown again.
            try
            {
                InitializeComponent();
            }
            catch (XamlParseException ex)
            {
                if (!DeleteConfigAndRestart(ex))
                {
                    throw ex;
                }
            }
            // Each call pairs an exception type with the framework method name expected in its
            // stack trace, registered against this window's dispatcher.
            IFWIgnoredExceptionsHelper.AddIgnoredExceptionStack(Dispatcher, typeof(NullReferenceException), "System.Windows.Input.StylusDevice.GetTabletToElementTransform");
            IFWIgnoredExceptionsHelper.AddIgnoredExceptionStack(Dispatcher, typeof(InvalidOperationException), "Microsoft.Surface.Presentation.Input.Manipulator.GetPosition");
            IFWIgnoredExceptionsHelper.AddIgnoredExceptionStack(Dispatcher, typeof(ArgumentOutOfRangeException), "System.Windows.Input.StylusLogic.PromoteStoredItemsToMouse");
            IFWIgnoredExceptionsHelper.AddIgnoredExceptionStack(Dispatcher, typeof(Win32Exception), "System.Windows.Window.SetTaskbarStatus");

            // The handler cancels every timeout while it is attached.
            Microsoft.Surface.ApplicationServices.InactivityTimeoutOccurring += ApplicationServices_InactivityTimeoutOccurring;

            // Add event to catch a key
            KeyDown += OnKeyDown;

            // Add stack profile
            var args = Environment.GetCommandLineArgs();
            // Each argument is lowercased before comparing, so "/Stack-Profiler" also switches
            // profiling on.
            if (args.Select(x => x.ToLower()).Contains("/stack-profiler"))
            {
                // Stays null when no filter argument is given, and is passed to Initialize that
                // way.
                List<string> profilerFilters = null;
                // Only the first argument with the prefix is used, and it is lowercased, so
                // "/Profiler-Filters:Foo;Bar" yields the filters "foo" and "bar".
                var filterArg = args
                    .Where(item => item.ToLower().StartsWith("/profiler-filters:"))
                    .Select(x => x.ToLower())
                    .FirstOrDefault();
                if (filterArg != null)
                {
                    filterArg = filterArg.Replace("/profiler-filters:", "");
                    // Empty entries are kept, so a trailing ";" adds an empty filter.
                    profilerFilters = filterArg.Split(';').ToList();
                }
                StackReferencableInstancesListener.Initialize(profilerFilters);
                // Checked only inside the profiler branch, so /profiler-list on its own adds
                // nothing.
                if (args.Select(x => x.ToLower()).Contains("/profiler-list"))
                {
                    Loaded += OnLoaded;
                }
            }

            // Push to top
            StateChanged += OnStateChanged;
        }

        #region Events

        /// <summary>
        /// Method that pushes the splash screen to top once the form is maximized
        /// </summary>
        protected void OnStateChanged(object sender, EventArgs e)
        {
            // Test if the form is maximized
            if (WindowState == WindowState.Maximized)
            {
                IFWSplashScreenHelper.PushToTop();
            }

            // The handler removes itself on the first state change, so if that change is not to
            // maximized, the splash screen is never pushed to top.
            StateChanged -= OnStateChanged;
        }

        /// <summary>
        /// Method that adds the referencable instances list below the main content
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Adds a second row that the splitter and the list share.
            var newRow = new RowDefinition();
            grdMainGrid.RowDefinitions.Add(newRow);

            var splitter = new GridSplitter();
            splitter.Width = double.NaN;
            // The splitter sits at the top of row 1, and the list's 10-unit top margin starts the
            // list just below it.
            splitter.Height = 10;
            splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            splitter.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(splitter, 1);

            var listView = new ReferencableInstancesList();
            listView.Margin = new Thickness(0, 10, 0, 0);
            Grid.SetRow(listView, 1);
            listView.Width = double.NaN;
            listView.Height = double.NaN;
            listView.HorizontalAlignment = HorizontalAlignment.Stretch;
            listView.VerticalAlignment = VerticalAlignment.Stretch;

            // The splitter is added after the list, so it is drawn above the list in the same row.
            grdMainGrid.Children.Add(listView);
            grdMainGrid.Children.Add(splitter);
        }


        /// <summary>
        /// Method that seek each closing of this form
        /// </summary>
        protected void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Microsoft.Surface.ApplicationServices.InactivityTimeoutOccurring -= ApplicationServices_InactivityTimeoutOccurring;
            KeyDown -= OnKeyDown;
        }

        protected void ApplicationServices_InactivityTimeoutOccurring(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Method that seek each key is down
        /// </summary>
        protected void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left-hand modifier keys count, and this combination raises an exception on
            // purpose.
            if (e.Key == Key.K && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftAlt))
            {
                throw new Exception("Debug exception triggered !");
            }
            else if (e.Key == Key.C && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftAlt))
            {
                // The second combination resolves the presentation service through the view model.
                // It then runs the first CMS data store's Select command, and does nothing if
                // there is no data store.
                var appli = DataContext as TelveFenComposerAppVM;
                var presentationService = appli.ServicesLocator.Resolve<IPresentationService>();

                var dataStore = presentationService.Presentation.CmsDataStores.FirstOrDefault();
                if (dataStore != null)
                {
                    dataStore.Select.Execute(null);
                }
            }
        }

        #endregion Events

        private bool DeleteConfigAndRestart(XamlParseException ex)
        {
            // The path stays empty unless a ConfigurationException with a file name is found at
            // most two levels below the XAML exception.
            var configPath = string.Empty;

            if (ex.InnerException is ConfigurationException)
            {
                var configEx = ex.InnerException as ConfigurationException;

                if (!string.IsNullOrEmpty(configEx.Filename))
                {
                    configPath = configEx.Filename;
                }
                else if (configEx.InnerException is ConfigurationException)
                {
                    var configEx2 = configEx.InnerException as ConfigurationException;
                    if (!string.IsNullOrEmpty(configEx2.Filename))
                    {
                        configPath = configEx2.Filename;
                    }
                }
            }

            // If either check fails, the method returns false and the constructor throws the parse
            // exception again.
            if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
            {
                MessageBox.Show("Looks like the TelveFen configuration file has become corrupted. Click the Ok button to restart Composer with a reset configuration file. Sorry, this is going to erase your project-wide settings.", "Startup Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                IFWFileHelper.MoveFileToRecycleBin(configPath);

                // The new instance is started from the resource assembly's location before this
                // process is killed, so it starts with no config file in place.
                var process = Process.GetCurrentProcess();
                Process.Start(Application.ResourceAssembly.Location);
                process.Kill();
            }

            return false;
        }
    }
}
