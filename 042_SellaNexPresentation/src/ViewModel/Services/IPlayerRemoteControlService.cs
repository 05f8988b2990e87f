using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Model.Actions;

namespace SellaNex.Presentation.ViewModel.Services
{
    /// <summary>
    /// Interface to allow third applications (ex: script) to invoke services of a given presentation player
    /// </summary>
    [IFWViewModelInterface(Description = "IPlayerRemoteControlService", Version = 1.0)]
    public interface IPlayerRemoteControlService : IIFWService
    {
        /// <summary>
        /// Starts the URI Scheme to control the player
        /// </summary>
        void Start();
        /// <summary>
        /// Stops the URI Scheme to control the player
        /// </summary>
        void Stop();
        /// <summary>
        /// The navigation interface to go to a specific space
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName"></param>
        /// <param name="strSpaceName"></param>
        /// <param name="strScreenTransitionName"></param>
        /// <param name="strDuration"></param>
        void GotoSpace(string strHostNameAndOrPresentationName, string strSpaceName, string strScreenTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null);
        /// <summary>
        /// The navigation interface to go to the previous visited space
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName"></param>
        /// <param name="strTransitionName"></param>
        /// <param name="strDuration"></param>
        void GoBackward(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null);
        /// <summary>
        /// The navigation interface to go to the next visited space
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName"></param>
        /// <param name="strTransitionName"></param>
        /// <param name="strDuration"></param>
        void GoForward(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null);
        /// <summary>
        /// The navigation interface to go to the previous space as described in the IFX.
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName"></param>
        /// <param name="strTransitionName"></param>
        /// <param name="strDuration"></param>
        void GoToPrevious(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null);
        /// <summary>
        /// The navigation interface to go to the next space as described in the IFX.
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName"></param>
        /// <param name="strTransitionName"></param>
        /// <param name="strDuration"></param>
        void GoToNext(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null);
        /// <summary>
        /// Exits the specified STR presentation.
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName">The STR presentation.</param>
        void Exit(string strHostNameAndOrPresentationName);
        /// <summary>
        /// Rotates the specified presentation.
        /// </summary>
        /// <param name="strDuration"></param>
        void Rotate(string strHostNameAndOrPresentationName, string strDuration);
        /// <summary>
        /// The navigation interface to run an independent application
        /// </summary>
        /// <param name="strApplication">The absolute path of the application (if it is accessible) OR the executable name (ex: notepad.exe) which can be located in (in the following order): 1/ the current application directory 2/ the displayed presentation directory 3/ the path %path% that contains the paths listed in PATH (paths of executable files and dll files will be then concatenated to PATH in the current appdomain) 4/ by using system search paths of Microsoft Windows</param>
        /// <param name="strParameters">Eventual parameters</param>
        void RunApplication(string strHostNameAndOrPresentationName, string strApplication, string strParameters);
        /// <summary>
        /// The navigation interface to call a given URL
        /// </summary>
        /// <param name="strHostNameAndOrPresentationName">The Experience</param>
        /// <param name="strURL">The URL</param>
        void RunCallUrl(string strHostNameAndOrPresentationName, string strURL);
        /// <summary>
        /// Executes an action on the CURRENT SPACE of the remote-controlled PRESENTATION.
        /// </summary>
        /// <param name="strHostName">Name of the host</param>
        /// <param name="strPresentationName">Name of the presentation</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dictArguments">The dicArguments.</param>
        void CurrentSpaceExecuteAction(string strHostName, string strPresentationName, string strAction, Dictionary<string, string> dictArguments = null);
        /// <summary>
        /// Executes an action on an element of the CURRENT SPACE of the remote-controlled PRESENTATION.
        /// </summary>
        /// <param name="strHostName">Name of the host</param>
        /// <param name="strPresentationName">Name of the presentation</param>
        /// <param name="strAssetOrCollection">The STR asset or collection.</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dictArguments">The dicArguments.</param>
        void CurrentSpaceExecuteAssetOrCollectionAction(string strHostName, string strPresentationName, string strAssetOrCollection, string strAction, Dictionary<string, string> dictArguments = null);
    }
}
