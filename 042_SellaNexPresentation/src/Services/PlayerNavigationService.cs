/*
 * Exposes the player's own navigation, query and scripting operations to the composer, working
 * either by raising events or by reaching into the PresentationVM assigned after construction.
 * Every navigation call, from any GotoSpace or GoTo* overload, becomes a
 * NavigationRequestedEventArgs on one event, and exit and rotate requests are raised the same way,
 * so nothing happens unless a subscriber is attached. Queries and action calls on the current
 * space, its assets and the shared contracts search a composite's Main, Visual and Services parts
 * in that order. Most failures are caught and written to the logger through NotifyError, and the
 * caller gets null or false instead of an exception.
 */
using SellaNex.Presentation.Actions.Services;
using SellaNex.Presentation.Actions;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Presentation.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Analytics;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using SellaNex.Helpers;
using SellaNex.Network;
using SellaNex.Assets.Services;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Contract;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Parameters;
using SellaNex.Presentation.Triggers.EventTriggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Events;
using System.Reflection;
using System.Globalization;

namespace SellaNex.Presentation.Services
{
	/// <summary>
	/// Common services exposed by the player himself to the composer.
	/// </summary>
	public class PlayerNavigationService : IFWTreeViewModel, IPlayerNavigationService, IIFWService
	{
		#region Members

		/// <summary>
		/// Backing delegate for NavigationRequestedEvent; the custom add/remove accessors below
		/// combine handlers into it, and it stays null while no handler is attached.
		/// </summary>
		private EventHandler<NavigationRequestedEventArgs> _NavigationRequestedEvent;
		/// <summary>
		/// Backing delegate for CloseApplicationRequestedEvent, raised only by Exit.
		/// </summary>
		private EventHandler<IFWTreeEventArgs> _CloseApplicationRequestedEvent;
		/// <summary>
		/// Backing delegate for FlipApplicationRequestedEvent, raised only by Rotate.
		/// </summary>
		private EventHandler<FlipPresentationRequestedEventArgs> _FlipApplicationRequestedEvent;

        /// <summary>
        /// Fallback length used by Rotate and CreateTransition when no duration string is given;
        /// Rotate also uses it when its string cannot be parsed.
        /// </summary>
        public const int DEFAULT_DURATION_IN_MILLISECONDS = 500;

        /// <summary>
        /// Prefix that marks a URI as a presentation resource: GetResources prepends it to each
        /// resource key, and TryInterpreteUri strips it off again to look the key up, so both must
        /// use this same value.
        /// </summary>
        public const string URI_PREFIX_PLAYER_RESOURCES = "player://resources/";

		#endregion

		#region Constructors

		/// <summary>
		/// Only the services locator is taken here; PresentationVM has to be assigned separately,
		/// and until it is, every query on spaces, resources and contracts returns null or false.
		/// </summary>
		public PlayerNavigationService(IIFWServicesLocator svcLocator)
		{
			this.ServicesLocator = svcLocator;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Used for logging in NotifyMessage and NotifyError (both do nothing while it is null),
		/// for resolving the analytics and URI alias services, and it is handed to every action
		/// this class creates.
		/// </summary>
		public IIFWServicesLocator ServicesLocator { get; set; }

		/// <summary>
		/// Gets or sets the presentation VM owner.
		/// </summary>
		/// <value>The presentationVM.</value>
		public PresentationVM PresentationVM { get; set; }

		#endregion

        /// <summary>
        /// Calls the handlers synchronously on the caller's thread; with no subscriber the request
        /// is dropped without any error.
        /// </summary>
        protected void RaiseNavigationRequestedEvent(NavigationRequestedEventArgs arg)
        {
            if (this._NavigationRequestedEvent != null)
                this._NavigationRequestedEvent(this, arg);
        }

		#region IFWTreeNodeVM Events

		/// <summary>
		/// Explicit accessors forward subscriptions to the private field, so the Raise method can
		/// test that field for null.
		/// </summary>
		public event EventHandler<NavigationRequestedEventArgs> NavigationRequestedEvent
		{
			add { _NavigationRequestedEvent += value; }
			remove { _NavigationRequestedEvent -= value; }
		}

		/// <summary>
		/// Same null-checked, synchronous raise pattern as the navigation event, used by Exit.
		/// </summary>
		protected void RaiseCloseApplicationRequestedEvent(IFWTreeEventArgs arg)
		{
			if (this._CloseApplicationRequestedEvent != null)
				this._CloseApplicationRequestedEvent(this, arg);
		}

		/// <summary>
		/// Subscribers decide how the application actually closes; this class only signals the
		/// request.
		/// </summary>
		public event EventHandler<IFWTreeEventArgs> CloseApplicationRequestedEvent
		{
			add { _CloseApplicationRequestedEvent += value; }
			remove { _CloseApplicationRequestedEvent -= value; }
		}

		/// <summary>
		/// Same null-checked raise pattern, used by Rotate with the flip duration.
		/// </summary>
		protected void RaiseFlipApplicationRequestedEvent(FlipPresentationRequestedEventArgs arg)
		{
			if (this._FlipApplicationRequestedEvent != null)
				this._FlipApplicationRequestedEvent(this, arg);
		}

		public event EventHandler<FlipPresentationRequestedEventArgs> FlipApplicationRequestedEvent
		{
			add { _FlipApplicationRequestedEvent += value; }
			remove { _FlipApplicationRequestedEvent -= value; }
		}

		#endregion

		#region IPlayerNavigationService Methods

        /// <summary>
        /// Plain jump with no transition; forwards a null transition, so the subscriber chooses the
        /// default visual change.
        /// </summary>
        public void GotoSpace(string name)
        {
            GotoSpace(name, null);
        }

        /// <summary>
        /// The transition is built from its user-facing name and a TimeSpan-formatted duration by
        /// CreateTransition; an unknown or empty name yields null, so the jump still happens, only
        /// without a transition.
        /// </summary>
        public void GotoSpace(string name, string refScreenTransitionName, string duration)
        {
            AbstractScreenTransition refTransition = CreateTransition(refScreenTransitionName, duration);
            GotoSpace(name, refTransition);
        }

        /// <summary>
        /// Same as the overload above, but the extra parameters are copied onto matching public
        /// properties of the created transition by CreateTransition.
        /// </summary>
        public void GotoSpace(string name, string refScreenTransitionName, string duration, Dictionary<string, string> dicExtraParams)
        {
            AbstractScreenTransition refTransition = CreateTransition(refScreenTransitionName, duration, dicExtraParams);
            GotoSpace(name, refTransition);
        }


        /// <summary>
        /// All name-based overloads end here or in the next method; the request carries
        /// NavigationType.Normal, the target space name and the transition, with null as its first
        /// argument.
        /// </summary>
        public void GotoSpace(string name, AbstractScreenTransition refScreenTransition)
        {
           NavigationRequestedEventArgs args = new NavigationRequestedEventArgs(null, NavigationType.Normal, name, refScreenTransition);
           RaiseNavigationRequestedEvent(args);
        }

        /// <summary>
        /// Lets the caller pick the NavigationType while still naming the target space.
        /// </summary>
        public void GotoSpace(string name, NavigationType navigationType, AbstractScreenTransition refScreenTransition)
        {
            NavigationRequestedEventArgs args = new NavigationRequestedEventArgs(null, navigationType, name, refScreenTransition);
            RaiseNavigationRequestedEvent(args);
        }

        /// <summary>
        /// Backward, Forward, Previous and Next each follow the same four-step chain: no arguments,
        /// then name and duration, then name, duration and extra parameters, each building a
        /// transition and ending in the overload that raises the event.
        /// </summary>
        public void GoToBackward()
        {
            GoToBackward(null, null);
        }

        /// <summary>
        /// Passing null for both strings makes CreateTransition return null, which is how the
        /// parameterless overload asks for no transition.
        /// </summary>
        public void GoToBackward(string strTransitionName, string duration)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration);
            GoToBackward(refTransition);
        }

        public void GoToBackward(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration, dicExtraParams);
            GoToBackward(refTransition);
        }

		/// <summary>
		/// Backward requests carry no space name; the subscriber resolves the target from its own
		/// history or sequence.
		/// </summary>
		public void GoToBackward(AbstractScreenTransition refScreenTransition)
        {
            NavigationRequestedEventArgs args = new NavigationRequestedEventArgs(null, NavigationType.Backward, null, refScreenTransition);
            RaiseNavigationRequestedEvent(args);
        }

        /// <summary>
        /// Mirrors GoToBackward with NavigationType.Forward.
        /// </summary>
        public void GoToForward()
        {
            GoToForward(null, null);
        }

        public void GoToForward(string strTransitionName, string duration)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration);
            GoToForward(refTransition);
        }

        public void GoToForward(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration, dicExtraParams);
            GoToForward(refTransition);
        }

		public void GoToForward(AbstractScreenTransition refScreenTransition)
        {
            NavigationRequestedEventArgs args = new NavigationRequestedEventArgs(null, NavigationType.Forward, null, refScreenTransition);
            RaiseNavigationRequestedEvent(args);
        }

        /// <summary>
        /// Mirrors GoToBackward with NavigationType.Previous.
        /// </summary>
        public void GoToPrevious()
        {
            GoToPrevious(null, null);
        }

        public void GoToPrevious(string strTransitionName, string duration)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration);
            GoToPrevious(refTransition);
        }

        public void GoToPrevious(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration, dicExtraParams);
            GoToPrevious(refTransition);
        }

        public void GoToPrevious(AbstractScreenTransition refScreenTransition)
        {
            NavigationRequestedEventArgs args = new NavigationRequestedEventArgs(null, NavigationType.Previous, null, refScreenTransition);
            RaiseNavigationRequestedEvent(args);
        }

        /// <summary>
        /// A parameterless call binds here rather than to the overload with optional parameters,
        /// because C# prefers the candidate that needs no default values.
        /// </summary>
        public void GoToNext()
        {
            GoToNext(null, null);
        }

        /// <summary>
        /// Both parameters are optional, so GoToNext(name) with just a transition name also
        /// resolves here, with a null duration.
        /// </summary>
        public void GoToNext(string strTransitionName = null, string duration = null)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration);
            GoToNext(refTransition);
        }

        public void GoToNext(string strTransitionName, string duration, Dictionary<string, string> dicExtraParams)
        {
            AbstractScreenTransition refTransition = CreateTransition(strTransitionName, duration, dicExtraParams);
            GoToNext(refTransition);
        }

        public void GoToNext(AbstractScreenTransition refScreenTransition)
        {
            NavigationRequestedEventArgs args = new NavigationRequestedEventArgs(null, NavigationType.Next, null, refScreenTransition);
            RaiseNavigationRequestedEvent(args);
        }

        /// <summary>
        /// Raises the close request with the common close-application event identifier and this
        /// service as the source.
        /// </summary>
        public void Exit()
        {
            RaiseCloseApplicationRequestedEvent(new IFWTreeEventArgs(Events.IFWCommonEvents.CloseApplicationRequestedTreeEvent, this));
        }

        /// <summary>
        /// Raises a flip request with a duration that defaults to DEFAULT_DURATION_IN_MILLISECONDS,
        /// i.e. 500 ms.
        /// </summary>
        public void Rotate(string strDuration)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(DEFAULT_DURATION_IN_MILLISECONDS);

            if (!string.IsNullOrEmpty(strDuration))
            {
                try
                {
                    // TimeSpan.Parse reads "00:00:01" as one second but a bare number like "2" as
                    // two days; on a parse failure the 500 ms default set above is kept and the
                    // error is logged, so the flip still happens.
                    ts = TimeSpan.Parse(strDuration);
                }
                catch (Exception ex)
                {
                    NotifyError("Rotate: could not parse duration '" + strDuration + "'. Error: " + ex.Message);
                }
            }

            // Raised even after a parse error, with this service as the source.
            FlipPresentationRequestedEventArgs args = new FlipPresentationRequestedEventArgs(this, ts);
            RaiseFlipApplicationRequestedEvent(args);
        }

        /// <summary>
        /// Any failure to start the process is caught and logged, so the caller gets no indication
        /// beyond the log entry.
        /// </summary>
        public void RunApplication(string strApplication, string strParameters)
        {
            try
            {
                LaunchProcessHelper helper = new LaunchProcessHelper(this.ServicesLocator);
                helper.FileName = strApplication;
                helper.Arguments = strParameters;
                helper.Start();
            }
            catch (Exception ex)
            {
                NotifyError("Launching application '" + strApplication + "' failed. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Fires an HTTP GET and returns immediately; no response is read.
        /// </summary>
        public void CallUrl(string strURL)
        {
            try
            {
                IFWRestClient restClient = new IFWRestClient();
                // The result of the asynchronous call is neither kept nor waited on here, so only
                // exceptions thrown by the call itself reach the catch below.
                restClient.GETAsync(strURL);
            }
            catch (Exception ex)
            {
                NotifyError("Can not call url '" + strURL + "': " + ex);
            }
        }

        /// <summary>
        /// Writes the value through the analytics service when one is registered; when none is
        /// registered, it logs an error and the value is not recorded anywhere.
        /// </summary>
        public void Log(string strValue)
        {
            try
            {
                if (ServicesLocator.HasService<IIFWSimpleAnalyticsServices>())
                {
                    ServicesLocator.Resolve<IIFWSimpleAnalyticsServices>().SimpleLog(strValue);
                }
                else
                {
                    NotifyError("Unable to find analytics service !");
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when no presentation or current screen is set, or when reading the name
        /// throws.
        /// </summary>
        public string GetCurrentSpaceName()
        {
            String strResult = null;

            try
            {
                if (PresentationVM != null && PresentationVM.CurrentScreen != null)
                {
                    strResult = PresentationVM.CurrentScreen.Name;
                }
            }
            catch (Exception ex)
            {
                NotifyError("GetCurrentSpaceName error: " + ex.Message);
            }

            return strResult;
        }

        /// <summary>
        /// Returns null (not an empty list) when no presentation is assigned or the walk fails, and
        /// otherwise the names of every space in the presentation's sequence.
        /// </summary>
        public List<String> GetSpaceNames()
        {
            List<String> lstResult = null;

            if (PresentationVM != null)
            {
                try
                {
                    lstResult = GetSpaceNames(PresentationVM.Model.Sequence);
                }
                catch (Exception ex)
                {
                    NotifyError("GetSpaceNames error: " + ex.Message);
                }
            }

            return lstResult;
        }

        /// <summary>
        /// Depth-first flattening in item order: for a sequence [A, sub-sequence [B, C], D] the
        /// result is A, B, C, D. Items that are neither a sequence nor a space item are skipped,
        /// and a space name may appear more than once if the sequence references it more than once.
        /// </summary>
        private List<String> GetSpaceNames(SellaNex.Presentation.Model.Sequences.SequenceModel sequence)
        {
            List<String> lstResult = new List<string>();

            foreach (SellaNex.Presentation.Model.Sequences.SequenceItemModel refItem in sequence.Items)
            {
                if (refItem is SellaNex.Presentation.Model.Sequences.SequenceModel)
                {
                    // Recursion expands nested sequences in place, so their spaces keep their
                    // position relative to their siblings.
                    lstResult.AddRange(GetSpaceNames(refItem as SellaNex.Presentation.Model.Sequences.SequenceModel));
                }
                else if (refItem is SellaNex.Presentation.Model.Sequences.SpaceSequenceItemModel)
                {
                    SellaNex.Presentation.Model.Sequences.SpaceSequenceItemModel refSpaceModel = refItem as SellaNex.Presentation.Model.Sequences.SpaceSequenceItemModel;
                    lstResult.Add(refSpaceModel.GetSpace().Name);
                }
            }

            return lstResult;
        }

        /// <summary>
        /// Lists only resources whose Type is "uri", compared case-insensitively, as player
        /// resource URIs.
        /// </summary>
        public List<string> GetResources()
        {
            List<String> lstResult = null;

            if (PresentationVM != null && PresentationVM.Model != null)
            {
                try
                {
                    var resources = from item in PresentationVM.Model.Resources
                                    where string.Equals(item.Type, "uri", StringComparison.OrdinalIgnoreCase)
                                    select URI_PREFIX_PLAYER_RESOURCES + item.Key;
                    lstResult = resources.ToList();
                }
                catch (Exception ex)
                {
                    NotifyError("GetResources error: " + ex.Message);
                }
            }

            return lstResult;
        }

		/// <summary>
		/// Returns the current experience serialized as XML, or null when there is no model or
		/// anything fails.
		/// </summary>
		public XElement GetIFX()
		{
			XElement xResult = null;

			try
			{
				if (PresentationVM != null && PresentationVM.Model != null)
				{
					// Play-only experiences are refused by throwing into the catch below, so the
					// caller just receives null and an error entry is logged.
					if (PresentationVM.PlayOnly) {
						throw new Exception("Cannot expose IFX of a Play Only experience !");
					}
					Serializer svr = new Serializer();
					svr.ServicesLocator = PresentationVM.ServicesLocator;
					// The model is prepared for saving before it is serialized, matching the order
					// used when an experience is written out.
					PresentationModelHelper.PrepareExperienceForSaving(PresentationVM.ServicesLocator, PresentationVM.Model);
					xResult = svr.SerializeToXElement(this.PresentationVM.Model);
				}
			}
			catch (Exception ex)
			{
				NotifyError("GetIFX error: " + ex.Message);
			}

			return xResult;
		}

        /// <summary>
        /// Resolves a URI string in two stages: a player resource URI is replaced by the resource's
        /// value when that value is a Uri, and the result is then passed through the URI alias
        /// service.
        /// </summary>
        public System.Uri TryInterpreteUri(string strOriginalUri, string strDesiredLanguage)
        {
            if (this.ServicesLocator != null && !string.IsNullOrEmpty(strOriginalUri))
            {
                // The Uri constructor throws for strings that are not absolute URIs; that
                // exception is not caught here and reaches the caller.
                Uri refResult = new Uri(strOriginalUri);

                if (strOriginalUri.StartsWith(URI_PREFIX_PLAYER_RESOURCES, StringComparison.InvariantCultureIgnoreCase))
                {
                    string strResourceKey = strOriginalUri.Substring(URI_PREFIX_PLAYER_RESOURCES.Length);
                    object value = GetResourceValue(strResourceKey, strDesiredLanguage);

                    if (value != null && value is Uri)
                    {
                        refResult = value as Uri;
                    }
                }

                // The alias service's answer is what gets returned for any non-empty URI string.
                if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWUriAliasesService>())
                {
                    IIFWUriAliasesService refServices = ServicesLocator.Resolve<IIFWUriAliasesService>();
                    return refServices.TryInterpreteUri(refResult);
                }
            }
            // Reached when there is no services locator, the string is null or empty, or no alias
            // service is registered.
            return null;
        }

        /// <summary>
        /// Returns null for an empty key, no model, an unknown key, or an error.
        /// </summary>
        public object GetResourceValue(string strResourceKey, string strDesiredLanguage)
        {
            object refResult = null;

            try
            {
                if (!string.IsNullOrEmpty(strResourceKey) && PresentationVM != null && PresentationVM.Model != null)
                {
                    ResourceModel value = PresentationVM.Model.GetResourceByKey(strResourceKey);

                    // With a language the language-specific value is read, otherwise the runtime
                    // data; if that is null, the resource's default value is used as a fallback.
                    if (value != null)
                    {
                        // Get value in desired language
                        refResult = !string.IsNullOrEmpty(strDesiredLanguage) ? value.GetValue(strDesiredLanguage) : value.RuntimeData;

                        // Get default value
                        if (refResult == null && value.DefaultValue != null)
                        {
                            refResult = value.DefaultValue.Data;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NotifyError("GetResourceValue error: " + ex);
            }

            return refResult;
        }

        #region Current Space Methods

        /// <summary>
        /// Names of the visuals on the screen now shown, or null when no screen is current.
        /// </summary>
        public List<String> GetCurrentSpaceContent()
        {
            List<String> lstResult = null;

            try
            {
                if (PresentationVM != null && PresentationVM.CurrentScreen != null)
                {
                    lstResult = PresentationVM.CurrentScreen.GetVisualNames();
                }
            }
            catch (Exception ex)
            {
                NotifyError("GetCurrentSpaceContent error: " + ex.Message);
            }

            return lstResult;
        }

        /// <summary>
        /// Names the UI element at a point given in window coordinates, or null when the lookup
        /// throws.
        /// </summary>
        public string CurrentSpaceGetElementAt(Point ptWindowCoordinates)
        {
            string strResult = null;

            try
            {
                strResult = UIHelper.GetNameOfElementAt(ptWindowCoordinates, true);
            }
            catch (Exception ex)
            {
                NotifyError("CurrentSpaceGetElementAt error: " + ex.Message);
            }

            return strResult;
        }

        /// <summary>
        /// Invokes a named action on the current screen itself, with string arguments, and returns
        /// true only when the invocation ran without throwing.
        /// </summary>
        public bool CurrentSpaceExecuteAction(string strAction, Dictionary<string, string> dicArguments)
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(strAction) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                // The argument text serves only the debug log entry: {"speed": "2"} gives
                // "(\nspeed: 2)", and null arguments give "()".
                string strArguments = "(";

                if (dicArguments != null)
                {
                    strArguments = "(";
                    foreach (string strKey in dicArguments.Keys)
                    {
                        strArguments+= "\n" + strKey + ": " + dicArguments[strKey];
                    }
                }
                strArguments+=")";

                NotifyMessage("Calling action of current space " + strAction + strArguments);

                // The screen is both the element and the source of the name used for the action
                // call.
                bResult = TryToInvokeAction(PresentationVM.CurrentScreen, PresentationVM.CurrentScreen.Name, strAction, dicArguments);
            }

            return bResult;
        }

        /// <summary>
        /// Same flow as CurrentSpaceExecuteAction but aimed at a visual of the current screen found
        /// by name; an unknown name logs an error and returns false.
        /// </summary>
        public bool CurrentSpaceExecuteAssetOrCollectionAction(string strAssetOrCollection, string strAction, Dictionary<string, string> dicArguments)
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(strAssetOrCollection) && !string.IsNullOrEmpty(strAction) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                // GetVisualByName searches the current screen only, so an asset on another space
                // is not found.
                IFWVisualVM vm = PresentationVM.CurrentScreen.GetVisualByName(strAssetOrCollection);

                if (vm != null)
                {
                    string strArguments = "(";

                    if (dicArguments != null)
                    {
                        strArguments = "(";
                        foreach (string strKey in dicArguments.Keys)
                        {
                            strArguments += "\n" + strKey + ": " + dicArguments[strKey];
                        }
                    }
                    strArguments += ")";

                    NotifyMessage("Calling action of assetOrCollection '" + strAssetOrCollection + "' " + strAction + strArguments);

                    bResult = TryToInvokeAction(vm, vm.Name, strAction, dicArguments);
                }
                else
                {
                    NotifyError("No asset or collection is named '" + strAssetOrCollection + "' in current space");
                }
            }

            return bResult;
        }

        /// <summary>
        /// Attaches a new trigger-to-action binding to the current screen itself; TryToAddAction
        /// returns false for an empty trigger or action.
        /// </summary>
        public bool CurrentSpaceAddAction(string strTrigger, string strTarget, string strAction, Dictionary<string, string> actionParameters)
        {
            bool bResult = false;
            if (PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                bResult = TryToAddAction(PresentationVM.CurrentScreen, strTrigger, strTarget, strAction, actionParameters);
            }

            return bResult;
        }

        /// <summary>
        /// Adds the binding to a named visual of the current screen rather than to the screen; a
        /// visual that cannot be found logs an error and gives false.
        /// </summary>
        public bool CurrentSpaceAddActionToAssetOrCollection(string strAssetOrCollection, string strTrigger, string strTarget, string strAction, Dictionary<string, string> actionParameters)
        {
            if (PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                IFWVisualVM visual = PresentationVM.CurrentScreen.GetVisualByName(strAssetOrCollection);
                if (visual == null) // if not found on current space...
                {
                    NotifyError("Unable to find asset '" + strAssetOrCollection + "' on the current space !");
                    return false;
                }
                else
                {
                    return TryToAddAction(visual, strTrigger, strTarget, strAction, actionParameters);
                }
            }
            return false;
        }

        /// <summary>
        /// Maps action names to descriptions for the current screen; with bReturnAllActions false,
        /// only methods whose "Composer" metadata is browsable are included.
        /// </summary>
        public Dictionary<string, string> CurrentSpaceGetActions(bool bReturnAllActions)
        {
            Dictionary<string, string> refResult = null;

            if (PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                refResult = TryToGetAllActions(PresentationVM.CurrentScreen, bReturnAllActions);
            }

            return refResult;
        }

        /// <summary>
        /// Same listing for a named visual of the current screen; an unknown name logs an error and
        /// returns null.
        /// </summary>
        public Dictionary<string, string> CurrentSpaceGetAssetOrCollectionActions(string strAssetOrCollection, bool bReturnAllActions)
        {
            Dictionary<string, string> refResult = null;

            if (!string.IsNullOrEmpty(strAssetOrCollection) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                IFWVisualVM visual = PresentationVM.CurrentScreen.GetVisualByName(strAssetOrCollection);

                if (visual != null)
                {
                    refResult = TryToGetAllActions(visual, bReturnAllActions);
                }
                else
                {
                    NotifyError("No asset or collection is named '" + strAssetOrCollection + "' in current space");
                }
            }

            return refResult;
        }

        /// <summary>
        /// Parameters of the first method with this name found across the screen's parts, or null
        /// if there is none.
        /// </summary>
        public List<IFWParameterInfo> CurrentSpaceGetActionParameters(string strAction)
        {
            List<IFWParameterInfo> refResult = null;

            if (!string.IsNullOrEmpty(strAction) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                refResult = TryToGetActionParameters(PresentationVM.CurrentScreen, strAction);
            }

            return refResult;
        }

        /// <summary>
        /// Parameter lookup for an action on a named visual of the current screen.
        /// </summary>
        public List<IFWParameterInfo> CurrentSpaceGetAssetOrCollectionActionParameters(string strAssetOrCollection, string strAction)
        {
            List<IFWParameterInfo> refResult = null;

            if (!string.IsNullOrEmpty(strAssetOrCollection) && !string.IsNullOrEmpty(strAction) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                IFWVisualVM visual = PresentationVM.CurrentScreen.GetVisualByName(strAssetOrCollection);

                if (visual != null)
                {
                    refResult = TryToGetActionParameters(visual, strAction);
                }
                else
                {
                    NotifyError("No asset or collection is named '" + strAssetOrCollection + "' in current space");
                }
            }

            return refResult;
        }

        /// <summary>
        /// Property descriptions of the current screen, filtered by composer browsability unless
        /// all are requested.
        /// </summary>
        public List<IFWPropertyInfo> CurrentSpaceGetProperties(bool bReturnAllProperties)
        {
            List<IFWPropertyInfo> refResult = null;

            if (PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                refResult = TryToGetAllProperties(PresentationVM.CurrentScreen, bReturnAllProperties);
            }

            return refResult;
        }

        /// <summary>
        /// Property descriptions for a named visual on the current screen; null when it is not
        /// found.
        /// </summary>
        public List<IFWPropertyInfo> CurrentSpaceGetAssetOrCollectionProperties(string strAssetOrCollection, bool bReturnAllProperties)
        {
            List<IFWPropertyInfo> refResult = null;

            if (!string.IsNullOrEmpty(strAssetOrCollection) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                IFWVisualVM visual = PresentationVM.CurrentScreen.GetVisualByName(strAssetOrCollection);

                if (visual != null)
                {
                    refResult = TryToGetAllProperties(visual, bReturnAllProperties);
                }
                else
                {
                    NotifyError("No asset or collection is named '" + strAssetOrCollection + "' in current space");
                }
            }

            return refResult;
        }

        /// <summary>
        /// Reads a property value from the current screen through reflection; null when it is
        /// missing, has no getter, or reading fails.
        /// </summary>
        public object CurrentSpaceGetPropertyValue(string strPropertyName)
        {
            object refResult = null;

            if (!string.IsNullOrEmpty(strPropertyName) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                refResult = TryToGetPropertyValue(PresentationVM.CurrentScreen, strPropertyName);
            }

            return refResult;
        }

        /// <summary>
        /// Reads a property value from a named visual of the current screen.
        /// </summary>
        public object CurrentSpaceGetAssetOrCollectionPropertyValue(string strAssetOrCollection, string strPropertyName)
        {
            object refResult = null;

            if (!string.IsNullOrEmpty(strAssetOrCollection) && !string.IsNullOrEmpty(strPropertyName) && PresentationVM != null && PresentationVM.CurrentScreen != null)
            {
                IFWVisualVM visual = PresentationVM.CurrentScreen.GetVisualByName(strAssetOrCollection);

                if (visual != null)
                {
                    refResult = TryToGetPropertyValue(visual, strPropertyName);
                }
                else
                {
                    NotifyError("No asset or collection is named '" + strAssetOrCollection + "' in current space");
                }
            }

            return refResult;
        }

        #endregion

        #region Shared Contracts Methods

        /// <summary>
        /// Names of shared contracts that have a model; contracts without a model are left out.
        /// </summary>
        public List<String> GetSharedContracts()
        {
            List<String> lstResult = null;

            try
            {
                if (PresentationVM != null)
                {
                    var shared = from item in PresentationVM.SharedContracts
                                 where item.Model != null
                                 select item.Model.Name;
                    lstResult = shared.ToList();
                }
            }
            catch(Exception ex)
            {
                NotifyError("GetSharedContracts error: " + ex.Message);
            }

            return lstResult;
        }

        /// <summary>
        /// Contract names are matched case-insensitively by GetSharedContractByName, and the first
        /// match wins.
        /// </summary>
        public Dictionary<string, string> SharedContractGetActions(string strContractName, bool bReturnAllActions)
        {
            Dictionary<string, string> refResult = null;

            if (!string.IsNullOrEmpty(strContractName))
            {
                ResolvableVM contract = GetSharedContractByName(strContractName);

                if (contract != null)
                {
                    refResult = TryToGetAllActions(contract, bReturnAllActions);
                }
                else
                {
                    NotifyError("No shared contract is named '" + strContractName);
                }
            }

            return refResult;
        }

        /// <summary>
        /// Parameter lookup for an action on a shared contract found by name.
        /// </summary>
        public List<IFWParameterInfo> SharedContractGetActionParameters(string strContractName, string strAction)
        {
            List<IFWParameterInfo> refResult = null;

            if (!string.IsNullOrEmpty(strContractName) && !string.IsNullOrEmpty(strAction))
            {
                ResolvableVM contract = GetSharedContractByName(strContractName);

                if (contract != null)
                {
                    refResult = TryToGetActionParameters(contract, strAction);
                }
                else
                {
                    NotifyError("No shared contract is named '" + strContractName);
                }
            }

            return refResult;
        }

        /// <summary>
        /// Same invocation flow as the current-space variants, aimed at a shared contract looked up
        /// by name.
        /// </summary>
        public bool SharedContractExecuteAction(string strContractName, string strAction, Dictionary<string, string> dicArguments)
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(strContractName) && !string.IsNullOrEmpty(strAction))
            {
                ResolvableVM contract = GetSharedContractByName(strContractName);

                if (contract != null)
                {
                    string strArguments = "(";

                    if (dicArguments != null)
                    {
                        strArguments = "(";
                        foreach (string strKey in dicArguments.Keys)
                        {
                            strArguments += "\n" + strKey + ": " + dicArguments[strKey];
                        }
                    }
                    strArguments += ")";

                    NotifyMessage("Calling action of shared contract '" + strContractName + "' " + strAction + strArguments);

                    bResult = TryToInvokeAction(contract, contract.Name, strAction, dicArguments);
                }
                else
                {
                    NotifyError("No shared contract is named '" + strContractName);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Selects the contract by its Domain instead of its name, again case-insensitively with
        /// the first match winning, then invokes the action under the contract's name.
        /// </summary>
        public bool SharedContractByDomainExecuteAction(string strDomainName, string strAction, Dictionary<string, string> dicArguments)
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(strDomainName) && !string.IsNullOrEmpty(strAction))
            {
                ResolvableVM contract = GetSharedContractByDomain(strDomainName);

                if (contract != null)
                {
                    string strArguments = "(";

                    if (dicArguments != null)
                    {
                        strArguments = "(";
                        foreach (string strKey in dicArguments.Keys)
                        {
                            strArguments += "\n" + strKey + ": " + dicArguments[strKey];
                        }
                    }
                    strArguments += ")";

                    NotifyMessage("Calling action of shared contract with doamin '" + strDomainName + "' " + strAction + strArguments);

                    bResult = TryToInvokeAction(contract, contract.Name, strAction, dicArguments);
                }
                else
                {
                    NotifyError("No shared contract with domain '" + strDomainName);
                }
            }

            return bResult;
        }
        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// First shared contract whose model name matches ignoring case; null when none matches,
        /// the name is empty, or no presentation is set.
        /// </summary>
        protected ResolvableVM GetSharedContractByName(string strContractName)
        {
            ResolvableVM refItem = null;

            try
            {
                if (!string.IsNullOrEmpty(strContractName) && PresentationVM != null)
                {
                    refItem = (from item in PresentationVM.SharedContracts
                               where
                                   item.Model != null &&
                                   string.Equals(strContractName, item.Model.Name, StringComparison.OrdinalIgnoreCase)
                               select item).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                NotifyError("Error while trying to resolve shared contract '" + strContractName + "': " + ex);
            }

            return refItem;
        }


        /// <summary>
        /// Same lookup as GetSharedContractByName, over the presentation's external assets.
        /// </summary>
        protected ExternalAssetVM GetExternalAssetByName(string strExternalAssetName)
        {
            ExternalAssetVM refItem = null;

            try
            {
                if (!string.IsNullOrEmpty(strExternalAssetName) && PresentationVM != null)
                {
                    refItem = (from item in PresentationVM.ExternalAssets
                               where
                                   item.Model != null &&
                                   string.Equals(strExternalAssetName, item.Model.Name, StringComparison.OrdinalIgnoreCase)
                               select item).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                NotifyError("Error while trying to resolve shared contract '" + strExternalAssetName + "': " + ex);
            }

            return refItem;
        }

        /// <summary>
        /// First shared contract whose model Domain matches ignoring case.
        /// </summary>
        protected ResolvableVM GetSharedContractByDomain(string strDomainName)
        {
            ResolvableVM refItem = null;

            try
            {
                if (!string.IsNullOrEmpty(strDomainName) && PresentationVM != null)
                {
                    refItem = (from item in PresentationVM.SharedContracts
                               where
                                   item.Model != null &&
                                   string.Equals(strDomainName, item.Model.Domain, StringComparison.OrdinalIgnoreCase)
                               select item).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                NotifyError("Error while trying to resolve shared contract with doamin '" + strDomainName + "': " + ex);
            }

            return refItem;
        }

        #endregion

        #region Helpers Methods

        /// <summary>
        /// Tries to invoke action.
        /// </summary>
        /// <param name="refElement">Origin element.</param>
        /// <param name="strElementName">Target element: character or contract (for visual use GetVisualByName() before call this function or pass the IFWVisualVM as origin element).</param>
        /// <param name="strActionName">Target action.</param>
        /// <param name="dicArguments">Target action parameters.</param>
        protected bool TryToInvokeAction(IFWCompositeVM refElement, string strElementName, string strActionName, Dictionary<string, string> dicArguments)
        {
            // Builds a one-off InvokeServiceActionVM around the element, runs it immediately and
            // disposes it, so the action is never attached to the element.
            bool bResult = false;

            try
            {
                if (refElement != null && !string.IsNullOrEmpty(strActionName))
                {
                    // Action
                    InvokeServiceActionVM action = new InvokeServiceActionVM();

                    if (refElement != null)
                    {
                        // The element itself becomes the attached object on which the service is
                        // called.
                        action.AttachedObject = refElement;
                    }
                    else if (PresentationVM != null && PresentationVM.Model != null)
                    {
                        // Origin
                        InvokeServiceModel refOrigin = new InvokeServiceModel();

                        // Target
                        LocalTargetReferenceModel refTargetReference = new LocalTargetReferenceModel();
                        
                        // Target Value for a Shared Contract
                        SharedContractPropertyValueModel refTargetValue = new SharedContractPropertyValueModel();
                        refTargetValue.Composite = PresentationVM.Model.GetContractByName(strElementName);
                        
                        refTargetReference.Target = refTargetValue;
                        refOrigin.Target = refTargetReference;
                        action.Model = refOrigin;
                    }

                    action.ServicesLocator = this.ServicesLocator;
                    // Part type All lets the service name be resolved in any part of the
                    // composite.
                    action.CompositePartType = Assets.Composites.IFWCompositePartTypes.All;
                    action.ServiceName = strActionName;

                    if (dicArguments != null && dicArguments.Count > 0)
                    {
                        foreach (string strKey in dicArguments.Keys)
                        {
                            // Every argument is passed as a string value; any conversion to the
                            // service's parameter type is left to the action.
                            InvokeServiceActionParameterVM refParameter = new InvokeServiceActionParameterVM(strKey, new ValueParameterVM(){ Value = dicArguments[strKey] });
                            action.ServiceParameters.Add(refParameter);
                        }
                    }

                    // Invoked with a null argument, then disposed right away, since the action
                    // exists only for this one call.
                    action.Invoke(null);
                    action.Dispose();

                    // True means only that Invoke returned without throwing.
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                NotifyError("Could not call action '" + strActionName + "': " + ex);
            }

            return bResult;
        }

        /// <summary>
        /// Merges the methods of the Main, Visual and Services parts into one name-to-description
        /// map; when a name appears in more than one part, the description from the earliest part
        /// in that order is kept.
        /// </summary>
        private Dictionary<string, string> TryToGetAllActions(Assets.Composites.IIFWComposite refElement, bool bReturnAllActions)
        {
            Dictionary<string, string> refResult = null;

            if (refElement != null)
            {
                try
                {
                    refResult = new Dictionary<string, string>();

                    List<Assets.Composites.IFWCompositePartTypes> lstTypes = new List<Assets.Composites.IFWCompositePartTypes>() { 
                        Assets.Composites.IFWCompositePartTypes.Main, 
                        Assets.Composites.IFWCompositePartTypes.Visual, 
                        Assets.Composites.IFWCompositePartTypes.Services 
                    };

                    foreach(Assets.Composites.IFWCompositePartTypes type in lstTypes)
                    {
                        Assets.Common.IFWAbstractLibraryItem refSourcePart = refElement.GetPart(type);

                        if (refSourcePart != null && refSourcePart.Infos != null)
                        {
                            // Methods are listed per part, and a part without Infos is skipped.
                            List<IFWMethodInfo> lstMethods = refSourcePart.Infos.ListMethods(refSourcePart);

                            if (lstMethods != null)
                            {
                                Dictionary<string, string> dicMethods = new Dictionary<string,string>();

                                foreach (IFWMethodInfo mi in lstMethods)
                                {
                                    // With bReturnAllActions every method is included; otherwise a
                                    // method needs "Composer" metadata of type IFWComposerInfo
                                    // with IsBrowsable set.
                                    if (bReturnAllActions)
                                    {
                                        dicMethods.Add(mi.Name, mi.Description);
                                    }
                                    else if (mi.Metadatas != null && mi.Metadatas.ContainsKey("Composer"))
                                    {
                                        IFWComposerInfo refComposer = mi.Metadatas["Composer"] as IFWComposerInfo;

                                        if (refComposer != null && refComposer.IsBrowsable)
                                        {
                                            dicMethods.Add(mi.Name, mi.Description);
                                        }
                                    }
                                }

                                if (dicMethods.Count > 0)
                                {
                                    foreach (string strMethod in dicMethods.Keys)
                                    {
                                        // The ContainsKey check keeps the first part's entry: if
                                        // Main and Services both expose "Play", Main's description
                                        // is returned.
                                        if (!refResult.ContainsKey(strMethod))
                                        {
                                            refResult.Add(strMethod, dicMethods[strMethod]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyError("Could not get all actions of element: " + ex);
                }
            }

            return refResult;
        }

        /// <summary>
        /// Searches the parts in order and stops at the first part that knows the method; the
        /// returned list is a new copy of that method's parameters.
        /// </summary>
        private List<IFWParameterInfo> TryToGetActionParameters(Assets.Composites.IIFWComposite refElement, string strAction)
        {
            List<IFWParameterInfo> refResult = null;

            if (refElement != null && !string.IsNullOrEmpty(strAction))
            {
                try
                {
                    List<Assets.Composites.IFWCompositePartTypes> lstTypes = new List<Assets.Composites.IFWCompositePartTypes>() { 
                        Assets.Composites.IFWCompositePartTypes.Main, 
                        Assets.Composites.IFWCompositePartTypes.Visual, 
                        Assets.Composites.IFWCompositePartTypes.Services 
                    };

                    // Stays null until a part returns a method, which also ends the loop below.
                    IFWMethodInfo refMethodInfo = null;

                    // Find the method to invoke

                    for (int i = 0; i < lstTypes.Count && refMethodInfo == null; i++)
                    {
                        Assets.Common.IFWAbstractLibraryItem refSourcePart = refElement.GetPart(lstTypes[i]);
                        if (refSourcePart != null && refSourcePart.Infos != null)
                        {
                            refMethodInfo = refSourcePart.Infos.GetMethodByName(refSourcePart, strAction, true);
                        }
                    }

                    if (refMethodInfo != null)
                    {
                        // Copying into a new list keeps callers from changing the method info's
                        // own collection.
                        refResult = new List<IFWParameterInfo>(refMethodInfo.Parameters);
                    }
                }
                catch (Exception ex)
                {
                    NotifyError("Could not get all parameters of action '" + strAction + ":' " + ex);
                }
            }

            return refResult;
        }

        /// <summary>
        /// Binds an action to one of the element's events: the trigger name must match an event
        /// declared by one of its parts, ignoring case, otherwise an error is logged and false is
        /// returned.
        /// </summary>
        private bool TryToAddAction(Assets.Visuals.IFWVisualVM refElement, string strTrigger, string strTarget, string strAction, Dictionary<string, string> actionParmaters)
        {
            if (refElement == null || string.IsNullOrEmpty(strTrigger) || string.IsNullOrEmpty(strAction))
            {
                return false;
            }

            try
            {
                List<Assets.Composites.IFWCompositePartTypes> lstTypes = new List<Assets.Composites.IFWCompositePartTypes>() { 
                        Assets.Composites.IFWCompositePartTypes.Main, 
                        Assets.Composites.IFWCompositePartTypes.Visual, 
                        Assets.Composites.IFWCompositePartTypes.Services 
                    };

                foreach(Assets.Composites.IFWCompositePartTypes eType in lstTypes)
                {
                    Assets.Common.IFWAbstractLibraryItem refSourcePart = refElement.GetPart(eType);
                    if(refSourcePart != null && refSourcePart.Infos != null)
                    {
                        List<IFWEventInfo> lstEvents = refSourcePart.Infos.ListEvents(refSourcePart);

                        if (lstEvents != null)
                        {
                            foreach (IFWEventInfo ei in lstEvents)
                            {
                                // The first event that matches, scanning parts in Main, Visual,
                                // Services order, decides the outcome; no later part is examined.
                                if (ei.Name.Equals(strTrigger, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // An existing trigger for the same event is reused, so several
                                    // actions added for one event accumulate on a single trigger.
                                    EventTriggerVM refTrigger = GetTrigger(refElement, strTrigger);
                                    if (refTrigger == null)
                                    {
                                        // A new trigger takes the event's declared name instead of
                                        // the caller's spelling, so "click" given for an event
                                        // named "Click" is stored as "Click".
                                        refTrigger = new EventTriggerVM();
                                        refTrigger.EventName = ei.Name;
                                        refElement.Attachments.Add(refTrigger);
                                    }

                                    // CreateAction logs its own error when the target or the
                                    // action cannot be resolved.
                                    AbstractActionVM refAction = CreateAction(refElement, strTarget, strAction, actionParmaters);

                                    if (refAction == null)
                                    {
                                        return false;
                                    }

                                    refTrigger.Actions.Add(refAction);
                                    return true;
                                }
                            }
                        }
                    }
                }

                // Reached only when no part declares an event with the trigger's name.
                NotifyError("Could not get add action '" + strAction + ":' Trigger " + strTrigger + " does not exist !");
                return false;
            }
            catch (Exception ex)
            {
                NotifyError("Could not get add action '" + strAction + ":' " + ex);
            }

            return false;
        }

        /// <summary>
        /// Turns a target and an action name into an action VM. With a target it calls a service on
        /// that visual; without one, only "CallURL" is understood.
        /// </summary>
        private AbstractActionVM CreateAction(IFWVisualVM originElement, string strTarget, string strAction, Dictionary<string, string> actionParameters)
        {
            // Action target is an SU\Character
            if (strTarget != null)
            {
                // The target is searched among the visual models of the current screen's model; a
                // null target selects the targetless branch, while any other string, including an
                // empty one, is looked up here.
                List<VisualModel> lstTargets = PresentationVM.Model.GetVisualByName(PresentationVM.CurrentScreen.Model, strTarget, new List<VisualModel>());

                if (lstTargets == null || lstTargets.Count == 0) // if not found on current space...
                {
                    NotifyError("Unable to find asset '" + strTarget + "' on the current space !");
                    return null;
                }

                // The action stays attached to the element that owns the trigger, while the target
                // reference below points at the target visual's model.
                InvokeServiceActionVM refAction = new InvokeServiceActionVM();
                refAction.AttachedObject = originElement;

                InvokeServiceModel refOrigin = new InvokeServiceModel();

                LocalTargetReferenceModel refTargetReference = new LocalTargetReferenceModel();
                VisualPropertyValueModel refTargetValue = new VisualPropertyValueModel();
                // When several visuals share the name, the first one returned is used.
                refTargetValue.Composite = lstTargets[0];
                refTargetReference.Target = refTargetValue;
                refOrigin.Target = refTargetReference;
                refAction.Model = refOrigin;
                refAction.ServicesLocator = this.ServicesLocator;
                refAction.CompositePartType = Assets.Composites.IFWCompositePartTypes.All;
                refAction.ServiceName = strAction;

                if (actionParameters != null && actionParameters.Count > 0)
                {
                    foreach(string strKey in actionParameters.Keys)
                    {
                        InvokeServiceActionParameterVM parmValue = new InvokeServiceActionParameterVM(strKey, new ValueParameterVM(){Value = actionParameters[strKey]});
                        refAction.ServiceParameters.Add(parmValue);
                    }
                }
                return refAction;
            }
            else
            {
                // Actions without target
                AbstractActionVM refAction = null;
                // The action name is compared ignoring case, so "callurl" also selects this
                // branch; strAction is non-empty because TryToAddAction checks it.
                if (strAction.Equals("CallURL", StringComparison.InvariantCultureIgnoreCase))
                {
                    CallUrlActionVM refCallUrlAction = new CallUrlActionVM();
                    refAction = refCallUrlAction;

                    if (actionParameters != null && actionParameters.Count > 0)
                    {
                        foreach (string strKey in actionParameters.Keys)
                        {
                            if (strKey.Equals("Url", StringComparison.InvariantCultureIgnoreCase))
                            {
                                refCallUrlAction.Url = actionParameters[strKey];
                            }
                            else if (strKey.Equals("Method", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Method is parsed ignoring case, so "post" matches a member named
                                // Post; an unknown value throws into the caller's catch, and keys
                                // other than Url and Method are ignored.
                                refCallUrlAction.Method = (CallUrlActionVM.HttpMethod)Enum.Parse(typeof(CallUrlActionVM.HttpMethod), actionParameters[strKey], true);
                            }
                        }
                    }
                }
                else // unknown action without target...
                {
                    NotifyError("Unable to find action '" + strAction + "' on the current space (did you miss to set the target ?)");
                    return null;
                }

                // The targetless action also gets an invoke-service model as its Model, with the
                // presentation model as the referenced composite.
                refAction.AttachedObject = originElement;

                InvokeServiceModel refOrigin = new InvokeServiceModel();

                LocalTargetReferenceModel refTargetReference = new LocalTargetReferenceModel();
                VisualPropertyValueModel refTargetValue = new VisualPropertyValueModel();
                refTargetValue.Composite = PresentationVM.Model;
                refTargetReference.Target = refTargetValue;
                refOrigin.Target = refTargetReference;
                refAction.Model = refOrigin;
                refAction.ServicesLocator = this.ServicesLocator;
                return refAction;
            }
        }

        /// <summary>
        /// Returns the first event trigger among the visual's attachments whose event name matches
        /// ignoring case, or null when there is none.
        /// </summary>
        protected EventTriggerVM GetTrigger(Assets.Visuals.IFWVisualVM visualVM, string strTrigger)
        {
            if (visualVM.Attachments != null)
            {
                foreach (var item in visualVM.Attachments)
                {
                    EventTriggerVM refTrigger = item as EventTriggerVM;

                    if (refTrigger != null && refTrigger.EventName.Equals(strTrigger, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return refTrigger;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects properties from the Main, Visual and Services parts. Unlike actions, they are
        /// not deduplicated, so a name exposed by two parts appears twice.
        /// </summary>
        private List<IFWPropertyInfo> TryToGetAllProperties(Assets.Composites.IIFWComposite refElement, bool bReturnAllProperties)
        {
            List<IFWPropertyInfo> refResult = null;

            if (refElement != null)
            {
                try
                {
                    refResult = new List<IFWPropertyInfo>();

                    List<Assets.Composites.IFWCompositePartTypes> lstTypes = new List<Assets.Composites.IFWCompositePartTypes>() { 
                        Assets.Composites.IFWCompositePartTypes.Main, 
                        Assets.Composites.IFWCompositePartTypes.Visual, 
                        Assets.Composites.IFWCompositePartTypes.Services };

                    foreach (Assets.Composites.IFWCompositePartTypes type in lstTypes)
                    {
                        Assets.Common.IFWAbstractLibraryItem refSourcePart = refElement.GetPart(type);

                        if (refSourcePart != null && refSourcePart.Infos != null)
                        {
                            // Properties are listed per part, and a part without Infos is skipped.
                            List<IFWPropertyInfo> lstProperties = refSourcePart.Infos.ListProperties(refSourcePart);

                            if (lstProperties != null)
                            {
                                foreach (IFWPropertyInfo mi in lstProperties)
                                {
                                    // The filter is the same as for actions: all properties, or
                                    // only those with browsable "Composer" metadata.
                                    if (bReturnAllProperties)
                                    {
                                        refResult.Add(mi);
                                    }
                                    else if (mi.Metadatas != null && mi.Metadatas.ContainsKey("Composer"))
                                    {
                                        IFWComposerInfo refComposer = mi.Metadatas["Composer"] as IFWComposerInfo;

                                        if (refComposer != null && refComposer.IsBrowsable)
                                        {
                                            refResult.Add(mi);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyError("Could not get all properties of element: " + ex);
                }
            }

            return refResult;
        }

        /// <summary>
        /// Reads a property by reflection from the first part that declares it with a getter.
        /// </summary>
        private object TryToGetPropertyValue(Assets.Composites.IIFWComposite refElement, string strPropertyName)
        {
            object refResult = null;

            if (refElement != null && !string.IsNullOrEmpty(strPropertyName))
            {
                try
                {
                    List<Assets.Composites.IFWCompositePartTypes> lstTypes = new List<Assets.Composites.IFWCompositePartTypes>() { 
                        Assets.Composites.IFWCompositePartTypes.Main, 
                        Assets.Composites.IFWCompositePartTypes.Visual, 
                        Assets.Composites.IFWCompositePartTypes.Services 
                    };

                    Assets.Common.IFWAbstractLibraryItem refSource = null;
                    IFWPropertyInfo refPropertyInfo = null;

                    for (int i = 0; i < lstTypes.Count && refPropertyInfo == null; i++)
                    {
                        Assets.Common.IFWAbstractLibraryItem refSourcePart = refElement.GetPart(lstTypes[i]);

                        if (refSourcePart != null && refSourcePart.Infos != null)
                        {
                            IFWPropertyInfo refTestProperty = refSourcePart.Infos.GetPropertyByName(refSourcePart, strPropertyName, true);

                            // A property without a getter does not stop the search, so a readable
                            // property of the same name in a later part can still be found.
                            if (refTestProperty != null && refTestProperty.HasGetMethod)
                            {
                                refPropertyInfo = refTestProperty;
                                refSource = refSourcePart;
                            }
                        }
                    }

                    if(refSource != null && refPropertyInfo != null)
                    {
                        // The value is read from the part that declared the property, using the
                        // property's declared name rather than the caller's spelling.
                        refResult = IFWReflection.GetValueOfProperty(refSource, refPropertyInfo.Name);
                    }
                }
                catch (Exception ex)
                {
                    NotifyError("Could not get value of property '" + strPropertyName + ":' " + ex);
                }
            }

            return refResult;
        }

        #endregion

        #region FEEDBACK

        /// <summary>
        /// Debug entries are prefixed with the runtime type name; nothing is written when no
        /// services locator is set.
        /// </summary>
        protected void NotifyMessage(string strMesssage)
        {
            if (this.ServicesLocator != null)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, this.GetType() + ": " + strMesssage);
            }
        }

        /// <summary>
        /// Error entries get the type-name prefix plus " error: "; with no services locator the
        /// error is silently dropped, which is what every catch block in this class relies on.
        /// </summary>
        protected void NotifyError(string strError)
        {
            if (this.ServicesLocator != null)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, this.GetType() + " error: " + strError);
            }
        }
        #endregion

        /// <summary>
        /// Creates a screen transition by name via reflection; returns null for an empty name or
        /// when no type with that name exists in the transitions namespace.
        /// </summary>
        public AbstractScreenTransition CreateTransition(string strTransitionName, string duration, Dictionary<string, string> refParams = null)
        {
            AbstractScreenTransition refResult = null;

            if (!string.IsNullOrEmpty(strTransitionName))
            {
                // User-facing names are mapped to class names first; for example "Cross Fade"
                // becomes CrossFadeScreenTransition.
                strTransitionName = GetTransitionClassNameFromTransitionName(strTransitionName);

                if (!string.IsNullOrEmpty(strTransitionName))
                {
                    // Type.GetType with a name that is not assembly-qualified finds only types in
                    // the calling assembly or the core library.
                    Type refType = Type.GetType("SellaNex.Presentation.Transitions.ScreenTransitions." + strTransitionName);

                    if (refType != null)
                    {
                        // Passing true lets Activator use a non-public parameterless constructor.
                        refResult = Activator.CreateInstance(refType, true) as AbstractScreenTransition;

                        if (!string.IsNullOrEmpty(duration))
                        {
                            try
                            {
								// The duration uses TimeSpan format, so "00:00:00.750" is 750 ms;
								// an unparsable string leaves the transition's own duration
								// unchanged and is not logged.
								refResult.Duration = new System.Windows.Duration(TimeSpan.Parse(duration));
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            // Default duration
							refResult.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(DEFAULT_DURATION_IN_MILLISECONDS));
                        }

                        // Each extra parameter is applied to the public property of the same name,
                        // with a case-sensitive lookup; keys that have no such property are
                        // ignored.
                        if (refParams != null)
                        {
                            foreach (var item in refParams)
                            {
                                var property = refType.GetProperty(item.Key);
                                if (property != null)
                                {
                                    Type propertyType = property.PropertyType;
                                    Type propertyBaseType = propertyType.BaseType;

                                    // If it's an Enum type...
                                    if (propertyBaseType != null && propertyBaseType.Equals(typeof(Enum)))
                                    {
                                        // Enum.IsDefined is case-sensitive, so the value must
                                        // spell a member exactly; an undefined value leaves the
                                        // property unchanged.
                                        if (Enum.IsDefined(property.PropertyType, item.Value))
                                        {
                                            property.SetValue(refResult, Enum.Parse(property.PropertyType, item.Value, true), null);
                                        }
                                    }
                                        // Parse doubles w/ invaraint culture so always uses '.' as decimal separator
                                    else if (propertyType != null && propertyType.Equals(typeof(double)))
                                    {
                                        // With the invariant culture, "0.5" is read as one half on
                                        // any machine; a value that does not parse throws out of
                                        // CreateTransition.
                                        property.SetValue(refResult, Double.Parse(item.Value, CultureInfo.InvariantCulture), null);
                                    }
                                    else
                                    {
                                        // Any other property type is converted with
                                        // Convert.ChangeType, which uses the current culture.
                                        property.SetValue(refResult, Convert.ChangeType(item.Value, property.PropertyType), null);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return refResult;
        }

        /// <summary>
        /// Maps lower-cased friendly names, with or without the space, to transition class names;
        /// for example "Zoom In" and "zoomin" both give the zoom-in class.
        /// </summary>
        private string GetTransitionClassNameFromTransitionName(string strTransitionName)
        {
            String strResult = null;

            if (!string.IsNullOrEmpty(strTransitionName))
            {
                // Dictionary between user transition names and classes names
                Dictionary<string, string> dicNames = new Dictionary<string, string>(){
                { "wipe", "WipeScreenTransition" },
                { "zoom in", "ZoomInScreeenTransition" },
                { "zoomin", "ZoomInScreeenTransition" },
                { "zoom out", "ZoomOutScreeenTransition" },
                { "zoomout", "ZoomOutScreeenTransition" },
                { "slide", "SlideScreenTransition" },
                { "cross fade", "CrossFadeScreenTransition" }, 
                { "crossfade", "CrossFadeScreenTransition" }, 
                { "circular", "CircularScreenTransition" },
                { "black fade", "BlackFadeScreenTransition" },
                { "blackfade", "BlackFadeScreenTransition" }};

                // Conversion
                string strFormattedName = strTransitionName.ToLower();
                // Keys are matched only after lower-casing, so "BLACK FADE" still finds its entry.
                if (!string.IsNullOrEmpty(strFormattedName) && dicNames.ContainsKey(strFormattedName))
                {
                    strResult = dicNames[strFormattedName];
                }
                else
                {
                    // An unknown name is returned unchanged, in its original casing, so callers
                    // can also pass a class name such as "SlideScreenTransition" directly.
                    strResult = strTransitionName;
                }
            }

            return strResult;
        }
    }
}
