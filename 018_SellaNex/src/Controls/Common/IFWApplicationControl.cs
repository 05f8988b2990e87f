/*
 * Hosts an IFWApplication as its content, merges the application's compiled generic theme and the
 * themes of loaded plug-in assemblies into its own Resources, and offers a full-screen toggle for
 * the hosting window. Setting content clears Resources, subscribes to the application's merge
 * request, merges the application's own theme, then runs the plug-in merge, which marks resources
 * as merged. The application's IsRendered flag is recomputed on Loaded, on visibility changes and
 * after each plug-in merge. Dispose unsubscribes from the application, clears resources and
 * command bindings, and disposes the content when it is disposable.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.SystemCore;
using System.Reflection;
using System.IO;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents the IFWApplicationControl which is a simple content control.
    /// </summary>
    public class IFWApplicationControl : ContentControl, IDisposable
    {
        /// <summary>
        /// The compiled .baml name is only used to test whether an assembly embeds a theme; the
        /// .xaml path is what the pack URI names when the dictionary is loaded.
        /// </summary>
        private const string strCompilatedGenericDictionaryPath = "themes/generic.baml";
        private const string strGenericDictionaryPath = "themes/generic.xaml";

        #region private Members

        /// <summary>
        /// One of the three conditions for IsRendered; it is set only at the end of
        /// DoMergePlugInRessource.
        /// </summary>
        private bool _resourcesMerged = false;

        #endregion private Members

        #region constructors

        /// <summary>
        /// IFWApplicationControl constructor.
        /// </summary>
        public IFWApplicationControl()
        {
            // Binds the static FullScreenCommand on this instance, so the command raised from
            // inside the hosted content toggles this control's window.
            CommandBindings.Add(new CommandBinding(FullScreenCommand, (sender, e) => ToggleFullScreen()));

            Loaded += OnLoaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion constructors

        #region Overridden members

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // The previous application's dictionaries are dropped before anything for the new
            // content is merged.
            if (oldContent != null)
            {
                Resources.Clear();
            }

            if (newContent != null)
            {
                IFWApplication app = newContent as IFWApplication;

                if (app == null)
                {
                    // base.OnContentChanged has already run, so the rejected content is still set
                    // when this throws.
                    throw new Exception("The content of an IFWApplicationControl must be an IFWApplication.");
                }

                // Lets the application ask later for plug-in dictionaries to be merged again
                // through DoMergePlugInRessource.
                app.MergeResourceRequest += OnMergeResourceRequest;             
                
                Resources.Clear();

                Type type = app.GetType();
                if (IFWReflection.IsResourceFound(type.Assembly, strCompilatedGenericDictionaryPath))
                {
                    string strCurrentAssemblyName = type.Assembly.GetName().Name;
                    Uri uriSource;                    
                    string strUri = "pack://application:,,,/" + strCurrentAssemblyName + ";Component/" + strGenericDictionaryPath;

                    if (Uri.TryCreate(strUri, UriKind.RelativeOrAbsolute, out uriSource))
                    {
                        try
                        {
                            var resourceDictionary = new ResourceDictionary()
                            {
                                Source = uriSource
                            };
                                                        
                            Resources.MergedDictionaries.Add(resourceDictionary);
                        }
                        catch (Exception e)
                        {
                            // A load failure is only logged, so the plug-in merge below still runs
                            // and IsRendered can still become true.
                            IFWLoggerHelper.WriteDebugEntry(null, "Exception during resource dictionary creating URI:" + strUri + "'.\n" + e, IFWLogPriority.High);
                        }
                    }
                }

                DoMergePlugInRessource(app);
            }
        }

        /// <summary>
        /// Merges the generic dictionary of each loaded plug-in path that passes IsPluginAssembly,
        /// loads as a .NET assembly and embeds the compiled theme; a failing dictionary is logged
        /// and skipped.
        /// </summary>
        protected virtual void DoMergePlugInRessource(IFWApplication refApplication)
        {
            IIFWPlugInsService plugInsService;
            Assembly assemblyLoaded = null;

            if (refApplication.ServicesLocator != null)
            {
                plugInsService = refApplication.ServicesLocator.Resolve<IIFWPlugInsService>();
                if (plugInsService != null)
                {
                    foreach (string currentAssemblyPath in plugInsService.LoadedPlugInsPaths)
                    {
                        // The && order means the cheap path check runs first, and the resource
                        // lookup only sees an assembly that actually loaded.
                        if (IsPluginAssembly(currentAssemblyPath) && IFWReflection.IsDotNetAssembly(currentAssemblyPath, out assemblyLoaded, null) && IFWReflection.IsResourceFound(assemblyLoaded, strCompilatedGenericDictionaryPath))
                        {
                            string strCurrentAssemblyName = assemblyLoaded.GetName().Name;
                            try
                            {
                                var resourceDictionary = new ResourceDictionary()
                                {
                                    Source = new Uri("pack://application:,,,/" + strCurrentAssemblyName + ";Component/" + strGenericDictionaryPath)
                                };

                                Resources.MergedDictionaries.Add(resourceDictionary);
                                IFWLoggerHelper.WriteDebugEntry(null, "Generic dictionary loaded ('" + strGenericDictionaryPath + "') from '" + strCurrentAssemblyName + "' assembly", IFWLogPriority.High);
                            }
                            catch (Exception e)
                            {
                                IFWLoggerHelper.WriteDebugEntry(null, "Error while merging Generic.Xaml from '" + strCurrentAssemblyName + "'.\n" + e, IFWLogPriority.High);
                            }
                        }
                    }
                }
            }

            // Set even when there is no services locator or plug-in service, so missing plug-in
            // support does not keep the application from rendering.
            _resourcesMerged = true;
            UpdateApplicationIsRendered();
        }

        /// <summary>
        /// Paths outside the entry assembly's folder always count; files beside the executable
        /// count only if their name contains ifw, sellanex or composer, in any case. Example:
        /// C:\App\Tools.dll beside C:\App\App.exe gives false, C:\App\IFWCharts.dll gives true,
        /// C:\App\Plugins\Tools.dll gives true.
        /// </summary>
        protected virtual bool IsPluginAssembly(string strPluginPath)
        {
            string pluginFilename = Path.GetFileName(strPluginPath);

            if (string.IsNullOrEmpty(pluginFilename))
            {
                return false;
            }

            // Both folders are lowercased so paths that differ only in letter case count as the
            // same folder.
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
            string pluginFolder = Path.GetDirectoryName(strPluginPath).ToLowerInvariant();

            return assemblyFolder != pluginFolder || pluginFilename.ToLowerInvariant().Contains("ifw") || pluginFilename.ToLowerInvariant().Contains("sellanex") || pluginFilename.ToLowerInvariant().Contains("composer");
        }

        private void OnMergeResourceRequest(object sender, EventArgs e)
        {
            DoMergePlugInRessource(sender as IFWApplication);
        }

        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            UpdateApplicationIsRendered();
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs args)
        {
            UpdateApplicationIsRendered();
        }

        /// <summary>
        /// Called from Loaded, IsVisibleChanged and the plug-in merge, since any of the three
        /// inputs can be the last to become true.
        /// </summary>
        private void UpdateApplicationIsRendered()
        {
            IFWApplication app = Content as IFWApplication;

            if (app != null)
            {
                // Example: loaded and merged but hidden gives false; showing the control again
                // raises IsVisibleChanged and flips it to true.
                app.IsRendered = IsVisible && IsLoaded && _resourcesMerged;
            }
        }

        #endregion Overridden members

        #region IDisposable Members

        public void Dispose()
        {
            Resources.Clear();
            CommandBindings.Clear();
            IFWApplication app = Content as IFWApplication;
            if (app != null)
            {
                // Unsubscribed before disposal so the application cannot trigger a merge into this
                // control afterwards.
                app.MergeResourceRequest -= OnMergeResourceRequest;
            }
            if (Content is IDisposable)
            {
                (Content as IDisposable).Dispose();
            }
            // Clearing Content runs OnContentChanged with the old content, which clears Resources
            // once more.
            Content = null;            
        }
        #endregion IDisposable Members

        #region Full Screen

        /// <summary>
        /// Fullscreen mode Command
        /// </summary>
        public static RoutedUICommand FullScreenCommand
        {
            get
            {
                // Created lazily on first access and then shared by every instance.
                if (m_cmdFullScreen == null)
                {
                    m_cmdFullScreen = new RoutedUICommand("Full screen toggle", "FullScreen", typeof(FrameworkElement));
                }

                return m_cmdFullScreen;
            }
        }

        public void ToggleFullScreen()
        {
            Window win = IFWVisualHelper.GetWindow(this);

            // Maximized goes back to normal, Normal goes to full screen, and a minimized window
            // throws InvalidOperationException.
            switch (win.WindowState)
            {
                case WindowState.Maximized:
                    SwitchToNormalMode();
                    break;
                case WindowState.Minimized:
                    throw new InvalidOperationException();
                case WindowState.Normal:
                    SwitchToFullScreenMode();
                    break;
            }
        }

        public void SwitchToFullScreenMode()
        {
            Window win = IFWVisualHelper.GetWindow(this);
            // Full screen here means maximized with no border or title bar and resizing disabled;
            // SwitchToNormalMode restores a single border and resizing.
            win.WindowState = WindowState.Maximized;
            win.WindowStyle = WindowStyle.None;
            win.ResizeMode = ResizeMode.NoResize;
        }

        public void SwitchToNormalMode()
        {
            Window win = IFWVisualHelper.GetWindow(this);
            win.WindowState = WindowState.Normal;
            win.WindowStyle = WindowStyle.SingleBorderWindow;
            win.ResizeMode = ResizeMode.CanResize;
        }

        private static RoutedUICommand m_cmdFullScreen;

        #endregion FullScreen
    }
}
