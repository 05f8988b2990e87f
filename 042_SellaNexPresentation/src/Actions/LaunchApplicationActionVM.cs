using System;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using System.Diagnostics;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.IO;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SellaNex.Presentation.Actions
{
	/// <summary>
	/// Starts an external file with optional arguments. ApplicationUri and Parameters are copied
	/// from the LaunchApplicationModel each time the model changes.
	/// </summary>
	public class LaunchApplicationActionVM : AbstractActionVM
	{
        // ///////////////////////////////////////////////////////
        // MEMBERS
        // ///////////////////////////////////////////////////////

        protected string m_refApplicationUri;
        protected string m_refParameters;

        // ///////////////////////////////////////////////////////
        // METHODS
        // ///////////////////////////////////////////////////////

        public string ApplicationUri
        {
            get
            {
                return m_refApplicationUri;
            }
            set
            {
                if (m_refApplicationUri != value)
                {
                    m_refApplicationUri = value;
                    NotifyPropertyChanged("ApplicationUri");
                }
            }
        }

        public string Parameters
        {
            get
            {
                return m_refParameters;
            }
            set
            {
                if (m_refParameters != value)
                {
                    m_refParameters = value;
                    NotifyPropertyChanged("Parameters");
                }
            }
        }

        public LaunchApplicationActionVM()
        {
        }

        // ///////////////////////////////////////////////////////
        // IPresentationAction IMPLEMENTATION
        // ///////////////////////////////////////////////////////

        public override void Invoke(SellaNex.Presentation.Triggers.ActionArgumentsInterfaces.IActionArguments refArguments)
        {
            try
            {
                LaunchProcessHelper helper = new LaunchProcessHelper(ServicesLocator);
                helper.FileName = ApplicationUri;
                helper.Arguments = this.Parameters;
                helper.Start();
            }
            catch (Exception exc)
            {
                // Errors that escape the helper are logged, never rethrown, so a failed launch
                // does not break the trigger chain.
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Launching application '" + ApplicationUri + "' failed. Error: " + exc.Message, IFWLogPriority.High);
            }
        }


        public override void Dispose()
        {
            base.Dispose();
            this.Model = null;
        }

        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Both values are re-read whenever a non-null model is assigned. A null model
                // leaves the last values in place.
                SynchronizeVMFromModel("ApplicationUri");
                SynchronizeVMFromModel("Parameters");
            }
        }

        /// <summary>
        /// Constructor for the XML reader.
        /// </summary>
        /// <param name="refServicesLocator">IServicesLocator where you can access to different services.</param>
        /// <param name="refAttachedObject">The WinFramework object to which the action's attached.</param>
        /// <param name="refModel">The ActionModel associated.</param>
        public LaunchApplicationActionVM(IIFWServicesLocator refServicesLocator, 
                                         SellaNex.Assets.Attachments.IIFWAttachable refAttachedObject,
                                         LaunchApplicationModel refModel)
            : base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            base.SynchronizeVMFromModel(strModelPropertyNameToSynchronize);

            LaunchApplicationModel refModel = Model as LaunchApplicationModel;

            if(refModel == null)
            {
                return;
            }

            switch (strModelPropertyNameToSynchronize)
            {
                case "ApplicationUri":
                    if (refModel.ApplicationUri == null)
                    {
                        break;
                    }

                    string fileName = "";
                    // An absolute URI becomes a local file path, for example a file URI for a
                    // program becomes its plain path. Anything else is passed through as text. A
                    // null Data throws a NullReferenceException here.
                    if (refModel.ApplicationUri.Data is Uri && (refModel.ApplicationUri.Data as Uri).IsAbsoluteUri)
                    {
                        fileName = (refModel.ApplicationUri.Data as Uri).LocalPath;
                    }
                    else
                    {
                        fileName = refModel.ApplicationUri.Data.ToString();
                    }

                    ApplicationUri = fileName;
                    break;
                case "Parameters":
                    this.Parameters = refModel.Parameters;
                    break;
                default:
                    break;
            }

            
        }
	}

    /// <summary>
    /// Encapsulate the Process system to launch external files
    /// </summary>
    public class LaunchProcessHelper
    {
        /// <summary>
        /// File representing the local path to the file to launch
        /// </summary>
        public string FileName;
        /// <summary>
        /// Parameters to pass to the file to launch
        /// </summary>
        public string Arguments;

        /// <summary>
        /// Gets or sets the services locator, where you can access to different services
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor for the Process Helper
        /// </summary>
        /// <param name="svcLocator">The services locator, where you can access to different services</param>
        public LaunchProcessHelper(IIFWServicesLocator svcLocator)
        {
            ServicesLocator = svcLocator;
        }

        /// <summary>
        /// Launch method that launches the file. This method tries to execute the file. 
        /// If it succeeds, the application's main window will be given the focus. 
        /// Failures while starting the process are ignored.
        /// </summary>
        public void Start()
        {
            // Create a new process info     
            Process startInfo = new Process();

            // A null FileName launches nothing and reports no error.
            if (FileName != null)
            {
                // Check whether the file path is rooted or not.
                // If not then set the working directory to the application directory.
                if (Path.IsPathRooted(FileName) == false)
                {
                    // A relative path gets the runtime's directory as its working directory. This
                    // throws if the runtime service is not registered.
                    string runtimeLocalPath = ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;

                    if (!String.IsNullOrEmpty(runtimeLocalPath))
                    {
                        string runtimeDirectory = Path.GetDirectoryName(runtimeLocalPath);
                        if (!String.IsNullOrEmpty(runtimeDirectory))
                        {
                            startInfo.StartInfo.WorkingDirectory = runtimeDirectory;
                        }
                    }
                }

                // Specify the file to run
                startInfo.StartInfo.FileName = FileName;

                // Arguments to be passed to the file to run
                if (!String.IsNullOrEmpty(Arguments))
                {
                    startInfo.StartInfo.Arguments = Arguments;
                }

                try
                {
                    // Run the file
                    startInfo.Exited += OnLaunchAppProcess_Exited;

                    // Start returns false when an existing process is reused, in which case no
                    // window is brought forward.
                    if (startInfo.Start() == true)
                    {
                        // We successfully launched the file, focus on the launched file window            

                        // Get the process title value  
                        string strTitle = startInfo.MainWindowTitle;

                        // Get the process handle
                        int hWndValue = startInfo.Handle.ToInt32();

                        // Find the window by its title
                        hWndValue = FindWindow(null, strTitle);

                        // Check that the window was found
                        if (hWndValue > 0)
                        {
                            // Bring the launched application to the foreground
                            SetForegroundWindow(hWndValue);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }       


        // User32.DLL Imports

        /// <summary>
        /// Finds a window by its class name and window name.
        /// </summary>
        /// <param name="ClassName">Class name of the window</param>
        /// <param name="WindowName">Name of the window</param>
        /// <returns>The handle of the window, or zero if none was found</returns>
        [DllImport("User32.DLL")]
        private static extern int FindWindow(string ClassName, string WindowName);

        /// <summary>
        /// Brings the specified window to the foreground.
        /// </summary>
        /// <param name="hWnd">The handle to the window</param>
        /// <returns>Nonzero if the window was brought to the foreground</returns>
        [DllImport("User32.DLL")]
        private static extern int SetForegroundWindow(int hWnd);

        // Catch process exit to give focus to main application window   
        private void OnLaunchAppProcess_Exited(object sender, EventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                // When the launched process exits, focus returns to the host's main window. This
                // handler runs on a thread-pool thread, while Application.Current.MainWindow has
                // to be accessed on the UI thread.
                SetForegroundWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle.ToInt32());
            }
        }
    }
}
