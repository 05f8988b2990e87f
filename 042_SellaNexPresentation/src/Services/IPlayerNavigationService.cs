using SellaNex.Presentation.Model.Actions;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Presentation.Visuals.Screen;

using SellaNex.Presentation.Visuals.Presentation;
using System.Xml.Linq;
using SellaNex.Presentation.Visuals.Presentation.Events;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using SellaNex.SystemCore.Reflection;
using System.Windows;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Services
{
    /// <summary>
    /// Presentation player services dedicated to the navigation
    /// </summary>
    [IFWViewModelInterface(Description = "IPlayerNavigationService", Version = 1.0)]
    public interface IPlayerNavigationService : IIFWService
    {
        /// <summary>
        /// Gets or sets the presentation.
        /// </summary>
        /// <value>The presentation.</value>
        PresentationVM PresentationVM { get; set; }
        /// <summary>
        /// Occurs when any navigation is requested
        /// </summary>
        event EventHandler<NavigationRequestedEventArgs> NavigationRequestedEvent;
        /// <summary>
        /// Occurs when a close application is requested.
        /// </summary>
        event EventHandler<IFWTreeEventArgs> CloseApplicationRequestedEvent;
        /// <summary>
        /// Occurs when [flip application requested event].
        /// </summary>
        event EventHandler<FlipPresentationRequestedEventArgs> FlipApplicationRequestedEvent;

        /// <summary>
        /// The navigation interface to go to a specific space
        /// </summary>
        /// <param name="name">A space name</param>
        void GotoSpace(string name);
        /// <summary>
        /// The navigation interface to go to a specific space
        /// </summary>
        /// <param name="name">A space name</param>
        /// <param name="refScreenTransition">A screen transition</param>
        void GotoSpace(string name, AbstractScreenTransition refScreenTransition);
        /// <summary>
        /// The navigation interface to go to a specific space
        /// </summary>
        /// <param name="name">A space name</param>
        /// <param name="navigationType">Type of the navigation.</param>
        /// <param name="refScreenTransition">A screen transition.</param>
        void GotoSpace(string name, NavigationType navigationType, AbstractScreenTransition refScreenTransition);
        /// <summary>
        /// The navigation interface to go to a specific space.
        /// </summary>
        /// <param name="name">A space name.</param>
        /// <param name="refScreenTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        void GotoSpace(string name, string refScreenTransitionName, string duration);

        /// <summary>
        /// The navigation interface to go to a specific space.
        /// </summary>
        /// <param name="name">A space name.</param>
        /// <param name="refScreenTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="dicExtraParams">Some extra parameters.</param>
        void GotoSpace(string name, string refScreenTransitionName, string duration, Dictionary<string, string> dicExtraParams);

        /// <summary>
        /// The navigation interface to go to the previous visited space
        /// </summary>
        void GoToBackward();

        /// <summary>
        /// The navigation interface to go to the previous visited space.
        /// </summary>
        /// <param name="refScreenTransition">A screen transition.</param>
        void GoToBackward(AbstractScreenTransition refScreenTransition);

        /// <summary>
        /// The navigation interface to go to the previous visited space.
        /// </summary>
        /// <param name="strTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        void GoToBackward(string strTransitionName, string duration);

        /// <summary>
        /// The navigation interface to go to the previous visited space.
        /// </summary>
        /// <param name="strTransitionName">Name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="dicExtraParams">Some extra parameters.</param>
        void GoToBackward(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams);

        /// <summary>
        /// The navigation interface to go to the next visited space
        /// </summary>
        void GoToForward();

        /// <summary>
        /// The navigation interface to go to the next visited space.
        /// </summary>
        /// <param name="refScreenTransition">A screen transition.</param>
        void GoToForward(AbstractScreenTransition refScreenTransition);

        /// <summary>
        /// The navigation interface to go to the next visited space.
        /// </summary>
        /// <param name="strTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        void GoToForward(string strTransitionName, string duration);

        /// <summary>
        /// The navigation interface to go to the next visited space.
        /// </summary>
        /// <param name="strTransitionName">Name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="dicExtraParams">Some extra parameters.</param>
        void GoToForward(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams);

        /// <summary>
        /// The navigation interface to go to the previous space as described in the IFX.
        /// </summary>
        void GoToPrevious();

        /// <summary>
        /// The navigation interface to go to the previous space as described in the IFX.
        /// </summary>
        /// <param name="refScreenTransition">A screen transition.</param>
        void GoToPrevious(AbstractScreenTransition refScreenTransition);

        /// <summary>
        /// The navigation interface to go to the previous space as described in the IFX.
        /// </summary>
        /// <param name="strTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        void GoToPrevious(string strTransitionName, string duration);

        /// <summary>
        /// The navigation interface to go to the previous space as described in the IFX.
        /// </summary>
        /// <param name="strTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="dicExtraParams">Some extra parameters.</param>
        void GoToPrevious(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams);

        /// <summary>
        /// The navigation interface to go to the next space as described in the IFX.
        /// </summary>
        void GoToNext();

        /// <summary>
        /// The navigation interface to go to the next space as described in the IFX.
        /// </summary>
        /// <param name="refScreenTransition">A screen transition.</param>
        void GoToNext(AbstractScreenTransition refScreenTransition);

        /// <summary>
        /// The navigation interface to go to the next space as described in the IFX.
        /// </summary>
        /// <param name="strTransitionName">name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        void GoToNext(string strTransitionName, string duration);

        /// <summary>
        /// The navigation interface to go to the next space as described in the IFX.
        /// </summary>
        /// <param name="strTransitionName">Name of the screen transition.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="dicExtraParams">Some extra parameters.</param>
        void GoToNext(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams);

        /// <summary>
        /// Exits this instance.
        /// </summary>
        void Exit();

        /// <summary>
        /// Rotates the device based on the strDuration
        /// </summary>
        /// <param name="strDuration"></param>
        void Rotate(string strDuration);
        
        /// <summary>
        /// The navigation interface to run an independent application
        /// </summary>
        /// <param name="strApplication">The absolute path of the application (if it is accessible) OR the executable name (ex: notepad.exe) which can be located in (in the following order): 1/ the current application directory 2/ the displayed presentation directory 3/ the path %path% that contains the paths listed in PATH (paths of executable files and dll files will be then concatenated to PATH in the current appdomain) 4/ by using system search paths of Microsoft Windows</param>
        /// <param name="strParameters">Eventual parameters</param>
        void RunApplication(string strApplication, string strParameters);
        /// <summary>
        /// The navigation interface to call a url
        /// </summary>
        /// <param name="strURl">The url</param>
        void CallUrl(string strURl);

        /// <summary>
        /// Send a log communication
        /// </summary>
        void Log(string strValue);
        /// <summary>
        /// Gets the name of the current space.
        /// </summary>
        /// <returns></returns>
        string GetCurrentSpaceName();
        /// <summary>
        /// Gets the space names.
        /// </summary>
        /// <returns></returns>
        List<string> GetSpaceNames();
        /// <summary>
        /// Gets the resources.
        /// </summary>
        /// <returns></returns>
        List<string> GetResources();
        /// <summary>
        /// Gets the IFX.
        /// </summary>
        /// <returns></returns>
        XElement GetIFX();
        /// <summary>
        /// Gets the value of the resourcekey from its string value.
        /// </summary>
        /// <param name="strResourceKey"></param>
        /// <returns></returns>
        object GetResourceValue(string strResourceKey, string strDesiredLanguage);

        /// <summary>
        /// Tries the interprete URI.
        /// </summary>
        /// <param name="strOriginalUri">The original URI.</param>
        /// <param name="strDesiredLanguage">The desired language.</param>
        /// <returns></returns>
        Uri TryInterpreteUri(string strOriginalUri, string strDesiredLanguage);

        #region methods CurrentSpace
        /// <summary>
        /// Gets the current space content.
        /// </summary>
        /// <returns></returns>
        List<string> GetCurrentSpaceContent();
        /// <summary>
        /// Gets the current space element at.
        /// </summary>
        /// <param name="ptWindowCoordinates">The PT window coordinates.</param>
        /// <returns></returns>
        string CurrentSpaceGetElementAt(Point ptWindowCoordinates);
        /// <summary>
        /// Gets the current space actions.
        /// </summary>
        /// <param name="bReturnAllActions">if set to <c>true</c> [b return all actions].</param>
        /// <returns></returns>
        Dictionary<string, string> CurrentSpaceGetActions(bool bReturnAllActions);
        /// <summary>
        /// Gets the current space asset or collection actions.
        /// </summary>
        /// <param name="strAssetOrCollection">The string asset or collection.</param>
        /// <param name="bReturnAllActions">if set to <c>true</c> [b return all actions].</param>
        /// <returns></returns>
        Dictionary<string, string> CurrentSpaceGetAssetOrCollectionActions(string strAssetOrCollection, bool bReturnAllActions);
        /// <summary>
        /// Gets the current space action parameters.
        /// </summary>
        /// <param name="strAction">The string action.</param>
        /// <returns></returns>
        List<IFWParameterInfo> CurrentSpaceGetActionParameters(string strAction);
        /// <summary>
        /// Gets the current space asset or collection action parameters.
        /// </summary>
        /// <param name="strAssetOrCollection">The string asset or collection.</param>
        /// <param name="strAction">The string action.</param>
        /// <returns></returns>
        List<IFWParameterInfo> CurrentSpaceGetAssetOrCollectionActionParameters(string strAssetOrCollection, string strAction);
        /// <summary>
        /// Executes an action on the space.
        /// </summary>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dicArguments">The dic arguments.</param>
        /// <returns></returns>
        bool CurrentSpaceExecuteAction(string strAction, Dictionary<string, string> dicArguments);
        /// <summary>
        /// Executes the action on a current space element.
        /// </summary>
        /// <param name="strAssetOrCollection">The STR asset or collection.</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dicArguments">The dic arguments.</param>
        /// <returns></returns>
        bool CurrentSpaceExecuteAssetOrCollectionAction(string strAssetOrCollection, string strAction, Dictionary<string, string> dicArguments);
        /// <summary>
        /// Adds an action to the current space.
        /// </summary>
        /// <param name="strTrigger">The STR trigger.</param>
        /// <param name="strTarget">The STR target.</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dicArguments">The dic arguments.</param>
        /// <returns></returns>
        bool CurrentSpaceAddAction(string strTrigger, string strTarget, string strAction, Dictionary<string, string> dicArguments);
        /// <summary>
        /// Adds an action to the current space element.
        /// </summary>
        /// <param name="strAssetOrCollection">The STR asset or collection.</param>
        /// <param name="strTrigger">The STR trigger.</param>
        /// <param name="strTarget">The STR target.</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dicArguments">The dic arguments.</param>
        /// <returns></returns>
        bool CurrentSpaceAddActionToAssetOrCollection(string strAssetOrCollection, string strTrigger, string strTarget, string strAction, Dictionary<string, string> dicArguments);
        /// <summary>
        /// Gets the current space properties.
        /// </summary>
        /// <param name="bReturnAllProperties">if set to <c>true</c> [b return all properties].</param>
        /// <returns></returns>
        List<IFWPropertyInfo> CurrentSpaceGetProperties(bool bReturnAllProperties);
        /// <summary>
        /// Gets the current space element properties.
        /// </summary>
        /// <param name="strAssetOrCollection">The STR asset or collection.</param>
        /// <param name="bReturnAllProperties">if set to <c>true</c> [b return all properties].</param>
        /// <returns></returns>
        List<IFWPropertyInfo> CurrentSpaceGetAssetOrCollectionProperties(string strAssetOrCollection, bool bReturnAllProperties);
        /// <summary>
        /// Gets the current space property value.
        /// </summary>
        /// <param name="strPropertyName">Name of the STR property.</param>
        /// <returns></returns>
        object CurrentSpaceGetPropertyValue(string strPropertyName);
        /// <summary>
        /// Gets the current space element property value.
        /// </summary>
        /// <param name="strAssetOrCollection">The STR asset or collection.</param>
        /// <param name="strPropertyName">Name of the STR property.</param>
        /// <returns></returns>
        object CurrentSpaceGetAssetOrCollectionPropertyValue(string strAssetOrCollection, string strPropertyName);
        #endregion

        #region SharedContract
        /// <summary>
        /// Gets the shared contracts.
        /// </summary>
        /// <returns></returns>
        List<string> GetSharedContracts();
        /// <summary>
        /// Gets the shared contract actions.
        /// </summary>
        /// <param name="strContractName">Name of the STR contract.</param>
        /// <param name="bReturnAllActions">if set to <c>true</c> [b return all actions].</param>
        /// <returns></returns>
        Dictionary<string, string> SharedContractGetActions(string strContractName, bool bReturnAllActions);
        /// <summary>
        /// Gets the shared contract action parameters.
        /// </summary>
        /// <param name="strContractName">Name of the STR contract.</param>
        /// <param name="strAction">The STR action.</param>
        /// <returns></returns>
        List<IFWParameterInfo> SharedContractGetActionParameters(string strContractName, string strAction);
        /// <summary>
        /// Shareds the contract execute action.
        /// </summary>
        /// <param name="strContractName">Name of the STR contract.</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dicArguments">The dic arguments.</param>
        /// <returns></returns>
        bool SharedContractExecuteAction(string strContractName, string strAction, Dictionary<string, string> dicArguments);
        /// <summary>
        /// Shareds the contract execute action.
        /// </summary>
        /// <param name="strDomainName">Name of the STR contract.</param>
        /// <param name="strAction">The STR action.</param>
        /// <param name="dicArguments">The dic arguments.</param>
        /// <returns></returns>
        bool SharedContractByDomainExecuteAction(string strDomainName, string strAction, Dictionary<string, string> dicArguments);
        #endregion
    }
}
