/*
 * Hosts a REST-style remote-control service for the player and turns each HTTP call into a call on
 * services looked up from the services locator. CreateWebServiceHostAndEndpoints builds a WCF
 * WebServiceHost around this one instance with a single web-HTTP endpoint at the base address, so
 * every request reaches the same object. Most operations take the shared lock and resolve
 * IPlayerNavigationService, or IPlayerNamingService for the name call. They turn empty text into
 * null, URL-decode names, call the player and report failures through NotifyError. Each then
 * returns false, null or a mapped response object and, after the lock, sets the outgoing response
 * format from its format argument. The USB operations go through one private domain-action helper,
 * while the file, IP and snapshot operations pass the request on to an inner address and return no
 * stream themselves.
 */
using SellaNex.Helpers;
using SellaNex.Presentation.EasterEgg;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.ViewModel.Services.RemoteControl.Response;
using SellaNex.RFID;
using SellaNex.ServicesLocator;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = SellaNex.Presentation.ViewModel.Services.RemoteControl.Response.Action;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// 
    /// Permits to 
    ///     . manage LegacyPlayerRemoteControlUIWebservices
    ///     . create LegacyPlayerRemoteControlUIWebservices web service host & endpoints
    /// 
    /// </summary>
    public class LegacyPlayerRemoteControlUiWebservicesManager : BaseWebservicesManager, ILegacyPlayerRemoteControlUIWebservices
    {
        /// <summary>
        /// Passes the public address to the base manager, where it becomes BaseAddress, the address
        /// the endpoint is bound to when the host is built; the second address is stored separately
        /// in m_strHiddenBaseAddress.
        /// </summary>
        public LegacyPlayerRemoteControlUiWebservicesManager(string strBaseAddress, string strHiddenBaseAddress)
            : base(strBaseAddress)
        {
            m_strHiddenBaseAddress = strHiddenBaseAddress;
        }

        /// <summary>
        /// Builds the WCF host that serves this object and hands it back to the base manager. If
        /// the WebServiceHost constructor throws, null is returned. If a later step throws, the
        /// host built so far is still returned, possibly without its endpoint, and the error has
        /// already been reported through NotifyError.
        /// </summary>
        protected override WebServiceHost CreateWebServiceHostAndEndpoints()
        {
            // Declared outside the try so that the catch can fall through to the single return
            // with whatever was built before the failure.
            WebServiceHost wshHost = null;
            try
            {
                // Passing this instance makes the host serve one existing object instead of
                // creating one per call; WCF accepts a given instance only when the service
                // behavior's InstanceContextMode is Single, which the next two lines set on the
                // description's ServiceBehaviorAttribute before the host is opened.
                wshHost = new WebServiceHost(this);
                ServiceBehaviorAttribute ca = wshHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                ca.InstanceContextMode = InstanceContextMode.Single;

                // Maps each contract to the address it listens on. With the one entry here the
                // loop adds exactly one endpoint, for ILegacyPlayerRemoteControlUIWebservices at
                // BaseAddress; another entry would get an endpoint configured in the same way.
                Dictionary<Type, string> dicService2BaseAddress = new Dictionary<Type, string>();
                dicService2BaseAddress.Add(typeof(ILegacyPlayerRemoteControlUIWebservices), BaseAddress);

                foreach (KeyValuePair<Type, string> pair in dicService2BaseAddress)
                {
                    // WebHttpBinding serves plain HTTP requests without SOAP envelopes, which is
                    // what lets the operations be called as REST URLs.
                    ServiceEndpoint endpoint = wshHost.AddServiceEndpoint(pair.Key, new WebHttpBinding(), pair.Value);
                    WebHttpBehavior behavior = new WebHttpBehavior();
                    // With HelpEnabled set, WebHttpBehavior publishes a generated help page that
                    // lists the endpoint's operations.
                    behavior.HelpEnabled = true;
                    endpoint.Behaviors.Add(behavior);
                    // The project's own behavior is added after WebHttpBehavior, so both apply to
                    // the same endpoint, in the order they were added to the collection.
                    endpoint.Behaviors.Add(new RemoteControlWebserviceWebHttpBehavior());
                }
            }
            catch (Exception e)
            {
                // The failure is reported rather than rethrown, so the returned value, null or a
                // partly configured host, is the only sign the caller gets.
                NotifyError("Cannot create Web Service", e);
            }

            return wshHost;
        }

        #region Implementation of ILegacyPlayerRemoteControlUIWebservices
        /// <summary>
        /// Moves the player to a named space. The extra-params text is parsed into an optional
        /// dictionary, and empty space, transition and duration strings become null, so the
        /// navigation service sees null rather than empty text. The space name is the only argument
        /// the call depends on.
        /// </summary>
        public bool ExecutePresentationGotoSpace(string strSpaceName, string strScreenTransitionName, string strDuration, string strExtraParams, string strFormat)
        {
            bool bResult = false;

            // Every locked operation here shares m_refRemoteControlLock, so with the singleton
            // host only one of them runs against the player at a time; the response format is set
            // after the lock has been released.
            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    // HasService is checked before Resolve, so a missing navigation service leaves
                    // playerService null and the method falls through to its false result instead
                    // of failing inside Resolve.
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        Dictionary<string, string> optionalParams = null;
                        if (!string.IsNullOrEmpty(strExtraParams))
                        {
                            // Only non-empty text is parsed; otherwise optionalParams stays null
                            // and the service receives null, not an empty dictionary.
                            optionalParams = RemoteControlHelper.ParseListParams(strExtraParams);
                        }
                        // The three emptiness checks are independent, so any mix of filled and
                        // empty optional values reaches the service, with each empty one as null.
                        if (string.IsNullOrEmpty(strSpaceName))
                        {
                            strSpaceName = null;
                        }
                        if (string.IsNullOrEmpty(strScreenTransitionName))
                        {
                            strScreenTransitionName = null;
                        }
                        if (string.IsNullOrEmpty(strDuration))
                        {
                            strDuration = null;
                        }

                        // Without a space name the navigation call is skipped and nothing is
                        // reported: strSpaceName = "" becomes null above, GotoSpace is never
                        // called and the reply is false.
                        if (strSpaceName != null)
                        {
                            try
                            {
                                // bResult becomes true only when GotoSpace returns without
                                // throwing; it records that the request was handed over, not what
                                // the player did with it.
                                playerService.GotoSpace(strSpaceName, strScreenTransitionName, strDuration, optionalParams);
                                bResult = true;
                            }
                            catch (Exception e)
                            {
                                // The exception is reported with the operation name and swallowed,
                                // so the HTTP reply carries false rather than a fault.
                                NotifyError("WebService: can not call 'gotospace'", e);
                            }
                        }
                    }
                }
            }

            // Set outside the lock and on every path through the method, including a missing
            // service, so the format applies to a false reply as well.
            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Goes back through the player's navigation. There is no required argument here, so
        /// whenever the service resolves GoToBackward is called, with null for each empty
        /// transition, duration or extra-params text.
        /// </summary>
        public bool ExecutePresentationGoBackward(string strTransitionName, string strDuration, string strExtraParams, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        Dictionary<string, string> optionalParams = null;
                        if (!string.IsNullOrEmpty(strExtraParams))
                        {
                            optionalParams = RemoteControlHelper.ParseListParams(strExtraParams);
                        }
                        if (string.IsNullOrEmpty(strTransitionName))
                        {
                            strTransitionName = null;
                        }
                        if (string.IsNullOrEmpty(strDuration))
                        {
                            strDuration = null;
                        }

                        try
                        {
                            // The try wraps only the player call; the result is true whenever
                            // GoToBackward completes without an exception.
                            playerService.GoToBackward(strTransitionName, strDuration, optionalParams);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'backward'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Steps forward with the same argument handling as the backward call: empty transition and
        /// duration become null, and extra params are parsed only when present.
        /// </summary>
        public bool ExecutePresentationGoForward(string strTransitionName, string strDuration, string strExtraParams, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        Dictionary<string, string> optionalParams = null;
                        if (!string.IsNullOrEmpty(strExtraParams))
                        {
                            optionalParams = RemoteControlHelper.ParseListParams(strExtraParams);
                        }
                        if (string.IsNullOrEmpty(strTransitionName))
                        {
                            strTransitionName = null;
                        }
                        if (string.IsNullOrEmpty(strDuration))
                        {
                            strDuration = null;
                        }

                        try
                        {
                            playerService.GoToForward(strTransitionName, strDuration, optionalParams);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'forward'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Moves to the previous item in the same way; a null or empty extra-params string gives a
        /// null dictionary and every empty optional string is passed as null.
        /// </summary>
        public bool ExecutePresentationGoToPrevious(string strTransitionName, string strDuration, string strExtraParams, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        Dictionary<string, string> optionalParams = null;
                        if (!string.IsNullOrEmpty(strExtraParams))
                        {
                            optionalParams = RemoteControlHelper.ParseListParams(strExtraParams);
                        }
                        if (string.IsNullOrEmpty(strTransitionName))
                        {
                            strTransitionName = null;
                        }
                        if (string.IsNullOrEmpty(strDuration))
                        {
                            strDuration = null;
                        }

                        try
                        {
                            playerService.GoToPrevious(strTransitionName, strDuration, optionalParams);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'previous'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Moves to the next item. The call is attempted whenever the navigation service resolves,
        /// so a false reply means the service was absent or GoToNext threw.
        /// </summary>
        public bool ExecutePresentationGoToNext(string strTransitionName, string strDuration, string strExtraParams, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        Dictionary<string, string> optionalParams = null;
                        if (!string.IsNullOrEmpty(strExtraParams))
                        {
                            optionalParams = RemoteControlHelper.ParseListParams(strExtraParams);
                        }
                        if (string.IsNullOrEmpty(strTransitionName))
                        {
                            strTransitionName = null;
                        }
                        if (string.IsNullOrEmpty(strDuration))
                        {
                            strDuration = null;
                        }

                        try
                        {
                            playerService.GoToNext(strTransitionName, strDuration, optionalParams);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'next'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Asks the player to call a URL. The URL arrives encoded inside the request, so it is
        /// decoded before use; null or empty text skips decoding but is still handed to CallUrl.
        /// </summary>
        public bool ExecutePresentationCallURL(string strURL, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        if (!string.IsNullOrEmpty(strURL))
                        {
                            // Decoding turns escapes back into characters, for example
                            // page%3Fid%3D1 reaches the player as page?id=1.
                            strURL = HttpUtility.UrlDecode(strURL);
                        }
                        try
                        {
                            // Reached even when strURL is null or empty; any check on the value is
                            // left to CallUrl, and an exception there becomes a false reply.
                            playerService.CallUrl(strURL);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'call URL'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;

        }

        /// <summary>
        /// Schedules the player exit instead of running it at once, so this method returns before
        /// Exit runs and the HTTP reply can still be written. It returns false only when no
        /// navigation service is registered; true means the exit was scheduled, not that it
        /// happened. No lock is taken.
        /// </summary>
        public bool ExecutePresentationExit(string strFormat)
        {
            // The format is set first because the method returns as soon as the timer is started.
            RemoteControlHelper.SetOutgoingResponseFormat();

            if (ServicesLocator.HasService<IPlayerNavigationService>())
            {
                // The timer fires once after 200 ms, since a period of -1 means no repeat, and its
                // callback runs on a thread-pool thread. The field keeps the timer referenced
                // until it fires; a second exit call replaces it.
                this.timer = new System.Threading.Timer(
                    (obj) =>
                    {
                        // BeginInvoke queues the exit on the WPF application dispatcher, so Exit
                        // runs on the application's UI thread rather than the timer's; the service
                        // is resolved again at that moment.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            //this will delay the exit call, so the webservice response can be sent properly
                            ServicesLocator.Resolve<IPlayerNavigationService>().Exit();
                        }));
                    }, null, 200, -1);
            }
            else
            {
                // Without a navigation service nothing is scheduled and the reply is false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the player to rotate, with the duration passed as null when empty; Rotate is called
        /// whenever the navigation service resolves.
        /// </summary>
        public bool ExecutePresentationRotate(string strDuration, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        if (string.IsNullOrEmpty(strDuration))
                        {
                            strDuration = null;
                        }

                        try
                        {
                            playerService.Rotate(strDuration);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'rotate'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Asks the player to run an application with optional parameters. Both empty strings
        /// become null, and RunApplication is still called when the application name is null, so
        /// handling of a missing name rests with the service.
        /// </summary>
        public bool ExecutePresentationRun(string strApplication, string strParameters, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        if (string.IsNullOrEmpty(strApplication))
                        {
                            strApplication = null;
                        }
                        if (string.IsNullOrEmpty(strParameters))
                        {
                            strParameters = null;
                        }

                        try
                        {
                            playerService.RunApplication(strApplication, strParameters);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'runapplication'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Writes a value through the player's Log call. The value is URL-decoded first, so
        /// hello%20world is logged as hello world; null or empty values are passed as they are.
        /// </summary>
        public bool ExecutePresentationLog(string strValue, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            strValue = HttpUtility.UrlDecode(strValue);
                        }
                        try
                        {
                            playerService.Log(strValue);
                            bResult = true;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not call 'log'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Returns the current space name from the navigation service. Null is returned when the
        /// service is missing, when the call throws, or when the service itself returns null, so a
        /// null reply alone does not tell these apart.
        /// </summary>
        public string ExecutePresentationGetCurrentSpace(string strFormat)
        {
            string strResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            strResult = playerService.GetCurrentSpaceName();
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'getcurrentspace'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return strResult;
        }

        /// <summary>
        /// Returns the list of space names exactly as the service gives it; null means the service
        /// was missing, the call threw, or the service returned null.
        /// </summary>
        public List<string> ExecutePresentationGetSpaceNames(string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            lstResult = playerService.GetSpaceNames();
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'getspacenames'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Reads the presentation name from IPlayerNamingService rather than from the navigation
        /// service used by the other calls.
        /// </summary>
        public string ExecutePresentationGetName(string strFormat)
        {
            string strResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNamingService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNamingService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNamingService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            // A null current model yields a null name instead of an exception.
                            strResult = playerService.CurrentPresentationModel == null ? null : playerService.CurrentPresentationModel.Name;
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'name'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return strResult;
        }

        /// <summary>
        /// Returns the resource list from the navigation service unchanged, or null for a missing
        /// service or a failed call.
        /// </summary>
        public List<string> ExecutePresentationGetResources(string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            lstResult = playerService.GetResources();
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'getresources': ", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Works out the screen rectangle of the player window's content and redirects the request
        /// to an inner address with that rectangle added as query parameters. The method always
        /// returns null, on success and on failure alike, so whatever body the caller gets comes
        /// from the redirect set up below.
        /// </summary>
        public System.IO.Stream ExecutePresentationSnapshot(string strQuality, string strWidth, string strHeight)
        {
            // The rectangle values stay zero unless the window step succeeds, and bResult gates
            // the redirect on that success.
            bool bResult = false;
            int iX = 0;
            int iY = 0;
            int iWidth = 0;
            int iHeight = 0;

            lock (m_refRemoteControlLock)
            {
                try
                {
                    // The window's geometry is read under the lock. A missing or minimized window
                    // leaves bResult false, so no redirect is made and null is returned without
                    // any error being reported.
                    Window window = UIHelper.GetPlayerWindow();
                    if (window != null && window.WindowState != WindowState.Minimized)
                    {
                        // PointToScreen converts a point in window coordinates to screen
                        // coordinates, so the rectangle already includes the window's position on
                        // the screen.
                        Point p1 = window.PointToScreen(new Point(0, 0));
                        Point p2;
                        // When the content is a Panel, its rendered ActualWidth and ActualHeight
                        // give the far corner; otherwise the window's Width and Height are used,
                        // which can differ from the content's size.
                        if(window.Content != null && window.Content is Panel)
                        {
                            Panel panel = window.Content as Panel;
                            p2 = window.PointToScreen(new Point(panel.ActualWidth, panel.ActualHeight));
                        }
                        else
                        {
                            p2 = window.PointToScreen(new Point(window.Width, window.Height));
                        }
                        // Casting truncates toward zero: p1 = (100.6, 50.2) and p2 = (1380.9,
                        // 770.4) give iX 100, iY 50, width (int)1280.3 = 1280 and height
                        // (int)720.2 = 720.
                        iX = (int)p1.X;
                        iY = (int)p1.Y;
                        iWidth = (int)(p2.X - p1.X);
                        iHeight = (int)(p2.Y - p1.Y);

                        bResult = true;
                    }
                }
                catch (Exception e)
                {
                    NotifyError("WebServices: can not execute 'snapshot'", e);
                }
            }

            // The redirect runs after the lock has been released, so only the geometry read is
            // serialized with the other commands.
            if (bResult)
            {
                try
                {
                    // Without a calling URL the redirect is skipped silently and null is still
                    // returned.
                    string strCallingUrl = RemoteControlHelper.GetCallingUrl();
                    if (!string.IsNullOrEmpty(strCallingUrl))
                    {
                        // The inner address is the calling URL with /inner appended to the first
                        // occurrence of the player path segment; an empty result skips the
                        // redirect.
                        string innerCallingUrl = RemoteControlHelper.ReplaceFirstOccurence(strCallingUrl, "telvefenpresentationplayer", "telvefenpresentationplayer/inner");
                        if (!string.IsNullOrEmpty(innerCallingUrl))
                        {
                            // The separator is chosen from the calling URL, whose query string the
                            // inner URL keeps, so an existing query gets & and a bare path gets ?.
                            // With the numbers above the appended tail is
                            // areax=100&areay=50&areawidth=1280&areaheight=720.
                            if (strCallingUrl.IndexOf("?") == -1)
                            {
                                innerCallingUrl += "?";
                            }
                            else
                            {
                                innerCallingUrl += "&";
                            }
                            innerCallingUrl += string.Format("areax={0}&areay={1}&areawidth={2}&areaheight={3}", iX, iY, iWidth, iHeight);
                            // A failure in the redirect is reported with the same snapshot message
                            // as a failure in the geometry step.
                            RemoteControlHelper.RedirectToUrl(innerCallingUrl);
                        }
                    }
                }
                catch (Exception e)
                {
                    NotifyError("WebServices: can not execute 'snapshot'", e);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the names the navigation service lists as the current space's content,
        /// unchanged; the same call drives the walk in ExecuteCurrentSpaceGetAssetsAndActions.
        /// </summary>
        public List<string> ExecuteCurrentSpaceGetContent(string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            lstResult = playerService.GetCurrentSpaceContent();
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'getspacecontent'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Finds the element of the current space under a point given as text. Here the whole
        /// lookup, service resolution included, sits inside the try, so any failure is reported
        /// with the raw coordinates in the message.
        /// </summary>
        public string ExecuteCurrentSpaceGetElementAt(string strX, string strY, string strNormalizedCoordinates, string strFormat)
        {
            string strResult = null;

            lock (m_refRemoteControlLock)
            {
                try
                {
                    if (ServicesLocator != null)
                    {
                        IPlayerNavigationService playerService = null;
                        if (ServicesLocator.HasService<IPlayerNavigationService>())
                        {
                            playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                        }

                        if (playerService != null)
                        {
                            // bool.TryParse accepts only true or false in any letter case,
                            // ignoring surrounding whitespace; other text such as 1 or yes leaves
                            // bIsNormalized false.
                            bool bIsNormalized = false;
                            if (!string.IsNullOrEmpty(strNormalizedCoordinates))
                            {
                                bool.TryParse(strNormalizedCoordinates, out bIsNormalized);
                            }

                            if (!string.IsNullOrEmpty(strX) && !string.IsNullOrEmpty(strY))
                            {
                                double dX;
                                double dY;
                                // Both coordinates must be non-empty and parse as doubles under
                                // the current culture, or nothing is looked up and null is
                                // returned without an error; for example x = 0.5, y = 0.25 with
                                // the flag true is converted by UIHelper, together with that flag,
                                // before the lookup.
                                if (double.TryParse(strX, out dX) && double.TryParse(strY, out dY))
                                {
                                    Point p = UIHelper.ConvertScreenCordinatesToWindowCoordinates(new Point(dX, dY), bIsNormalized);
                                    strResult = playerService.CurrentSpaceGetElementAt(p);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    NotifyError("Webservices: can not get element at '" + strX + "," + strY + "'", e);
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return strResult;
        }

        /// <summary>
        /// Runs a named action on the current space. The action's arguments do not come from this
        /// method's parameters; they are gathered by RemoteControlHelper.GetWebserviceArguments,
        /// and the reply is the boolean the service returns, not merely that no exception occurred.
        /// </summary>
        public bool ExecuteCurrentSpaceAction(string strAction, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            // Decoding happens only for non-empty text; an empty name stays null
                            // and the service is not called, so the reply is false with no error.
                            string strActionName = !string.IsNullOrEmpty(strAction) ? HttpUtility.UrlDecode(strAction) : null;
                            if (!string.IsNullOrEmpty(strActionName))
                            {
                                Dictionary<string, string> dicArguments = RemoteControlHelper.GetWebserviceArguments();
                                bResult = playerService.CurrentSpaceExecuteAction(strActionName, dicArguments);
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not execute current space action '" + strAction, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }
        /// <summary>
        /// Attaches an action to an asset or collection of the current space, fired by the given
        /// trigger and optionally aimed at a target. Asset name, trigger and action name are
        /// required after URL-decoding and are checked in that order; the first missing one is
        /// reported and ends the call. The target may stay null.
        /// </summary>
        public System.Boolean ExecuteAssetOrCollectionAddAction(System.String AssetOrCollectionName, System.String Trigger, string Target, System.String Action,
       string XML_OR_JSON)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {

                            string strAssetName = !string.IsNullOrEmpty(AssetOrCollectionName) ? HttpUtility.UrlDecode(AssetOrCollectionName) : null;
                            if (string.IsNullOrEmpty(strAssetName))
                            {
                                // No exception exists for a missing argument, so null is passed in
                                // its place.
                                NotifyError("Asset name is mandatory !", null);
                                // Returning inside the lock is allowed, because the lock is
                                // released on the way out; these early returns also leave before
                                // SetOutgoingResponseFormat further down, so the format argument
                                // is not applied to these false replies.
                                return false;
                            }
                            string strTrigger = !string.IsNullOrEmpty(Trigger) ? HttpUtility.UrlDecode(Trigger) : null;
                            if (string.IsNullOrEmpty(strTrigger))
                            {
                                NotifyError("Trigger argument is mandatory !", null);
                                return false;
                            }
                            string strActionName = !string.IsNullOrEmpty(Action) ? HttpUtility.UrlDecode(Action) : null;
                            if (string.IsNullOrEmpty(strActionName))
                            {
                                NotifyError("Action argument is mandatory !", null);
                                return false;
                            }
                            string strTarget = !string.IsNullOrEmpty(Target) ? HttpUtility.UrlDecode(Target) : null;
                            // Further arguments for the added action come from the request through
                            // the helper, as for the plain action calls.
                            Dictionary<string, string> dicArguments = RemoteControlHelper.GetWebserviceArguments();
                            bResult = playerService.CurrentSpaceAddActionToAssetOrCollection(strAssetName, strTrigger, strTarget, strActionName, dicArguments);
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not execute current space action '" + Action, e);
                        }
                    }
                }
            }

            // XML_OR_JSON plays the part of the format argument that the other operations name
            // strFormat.
            RemoteControlHelper.SetOutgoingResponseFormat(XML_OR_JSON);

            return bResult;

        }

        /// <summary>
        /// Lists action names of the current space. The service returns names mapped to
        /// descriptions and only the keys are kept, so descriptions are dropped; the flag is parsed
        /// as a boolean with anything other than true or false meaning false.
        /// </summary>
        public List<string> ExecuteCurrentSpaceGetActions(string strReturnAllActions, string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            bool bReturnAllActions = false;
                            if (!string.IsNullOrEmpty(strReturnAllActions))
                            {
                                bool.TryParse(strReturnAllActions, out bReturnAllActions);
                            }
                            Dictionary<string, string> dicResult = playerService.CurrentSpaceGetActions(bReturnAllActions);
                            if (dicResult != null)
                            {
                                // A null dictionary from the service leaves the reply null rather
                                // than an empty list.
                                lstResult = dicResult.Keys.ToList();
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all actions of current space", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Describes the parameters of one current-space action as Parameter objects. Name and
        /// description are copied, the type is given by its short Name, for example Int32 rather
        /// than System.Int32, the default value by its ToString text, and a range only when one is
        /// present. A null or empty action name, or a null list from the service, yields null.
        /// </summary>
        public List<Parameter> ExecuteCurrentSpaceGetActionParameters(string strAction, string strFormat)
        {
            List<Parameter> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strActionName = !string.IsNullOrEmpty(strAction) ? HttpUtility.UrlDecode(strAction) : null;
                            if (!string.IsNullOrEmpty(strActionName))
                            {
                                List<IFWParameterInfo> lstParameterInfos = playerService.CurrentSpaceGetActionParameters(strActionName);
                                if (lstParameterInfos != null)
                                {
                                    // The list is created only when the service returns one, so an
                                    // action with no parameters gives an empty list while a null
                                    // list from the service gives null.
                                    lstResult = new List<Parameter>();
                                    foreach (IFWParameterInfo parameterInfo in lstParameterInfos)
                                    {
                                        Parameter parameter = new Parameter();
                                        parameter.Name = parameterInfo.Name;
                                        parameter.Description = parameterInfo.Description;
                                        // A null type or default value stays null in the reply
                                        // instead of throwing.
                                        parameter.Type = parameterInfo.Type != null ? parameterInfo.Type.Name : null;
                                        parameter.DefaultValue = parameterInfo.DefaultValue != null ? parameterInfo.DefaultValue.ToString() : null;
                                        // Range data come only from a metadata entry under the key
                                        // Composer that holds an IFWComposerInfo whose constraint
                                        // is a range constraint; any other constraint kind, or a
                                        // missing entry, leaves RangeConstraints unset. Min, Max
                                        // and Precision are sent as text from ToString.
                                        if (parameterInfo.Metadatas != null && parameterInfo.Metadatas.ContainsKey("Composer"))
                                        {
                                            IFWComposerInfo composer = parameterInfo.Metadatas["Composer"] as IFWComposerInfo;
                                            if (composer != null && composer.Constraint != null)
                                            {
                                                if (composer.Constraint is IFWComposerRangeConstraintInfo)
                                                {
                                                    IFWComposerRangeConstraintInfo rangeConstraint = composer.Constraint as IFWComposerRangeConstraintInfo;
                                                    parameter.RangeConstraints = new RangeConstraints()
                                                    {
                                                        Minimum = rangeConstraint.Min.ToString(),
                                                        Maximum = rangeConstraint.Max.ToString(),
                                                        Precision = rangeConstraint.Precision.ToString()
                                                    };
                                                }
                                            }
                                        }
                                        lstResult.Add(parameter);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all parameters of current space action '" + strAction, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Builds a full catalogue of the current space: for each content name it fetches that
        /// asset's actions and, for each action, its parameters, converting them as the parameter
        /// calls do. With A assets of B actions each this makes 1 + A + A×B service calls, all
        /// under the lock.
        /// </summary>
        public List<AssetActions> ExecuteCurrentSpaceGetAssetsAndActions(string strFormat)
        {
            List<AssetActions> lstAssetsActions = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            // The current content names drive the walk, so only names the service
                            // lists as content are described.
                            List<string> lstAssetsNames = playerService.GetCurrentSpaceContent();
                            if (lstAssetsNames != null)
                            {
                                // The list exists before the walk, so if a later service call
                                // throws, the entries already added are still returned: with three
                                // assets and a failure on the second, the reply holds only the
                                // first.
                                lstAssetsActions = new List<AssetActions>();
                                foreach (string assetname in lstAssetsNames)
                                {
                                    AssetActions assetAction = new AssetActions();
                                    assetAction.Name = assetname;
                                    // Actions are requested with the all-actions flag false here,
                                    // whereas the separate listing calls let the caller choose.
                                    Dictionary<string, string> dicActions = playerService.CurrentSpaceGetAssetOrCollectionActions(assetname, false);
                                    // An asset with a null action dictionary is still listed, with
                                    // Actions left null; an action whose parameter list is null
                                    // likewise keeps Parameters null.
                                    if (dicActions != null)
                                    {
                                        assetAction.Actions = new List<Action>();
                                        foreach (string key in dicActions.Keys)
                                        {
                                            Action action = new Action();
                                            action.Name = key;
                                            // The text stored against each action name in the
                                            // service's dictionary becomes that action's
                                            // Description.
                                            action.Description = dicActions[key];
                                            // Parameters are fetched by asset name and action name
                                            // together, so the same action name on two assets
                                            // gives two separate lookups.
                                            List<IFWParameterInfo> lstParameterInfos = playerService.CurrentSpaceGetAssetOrCollectionActionParameters(assetname, key);
                                            if (lstParameterInfos != null)
                                            {
                                                action.Parameters = new List<Parameter>();
                                                foreach (IFWParameterInfo parameterInfo in lstParameterInfos)
                                                {
                                                    Parameter parameter = new Parameter();
                                                    parameter.Name = parameterInfo.Name;
                                                    parameter.Description = parameterInfo.Description;
                                                    parameter.Type = parameterInfo.Type != null ? parameterInfo.Type.Name : null;
                                                    parameter.DefaultValue = parameterInfo.DefaultValue != null ? parameterInfo.DefaultValue.ToString() : null;
                                                    if (parameterInfo.Metadatas != null && parameterInfo.Metadatas.ContainsKey("Composer"))
                                                    {
                                                        IFWComposerInfo composer = parameterInfo.Metadatas["Composer"] as IFWComposerInfo;
                                                        if (composer != null && composer.Constraint != null)
                                                        {
                                                            if (composer.Constraint is IFWComposerRangeConstraintInfo)
                                                            {
                                                                IFWComposerRangeConstraintInfo rangeConstraint = composer.Constraint as IFWComposerRangeConstraintInfo;
                                                                parameter.RangeConstraints = new RangeConstraints()
                                                                {
                                                                    Minimum = rangeConstraint.Min.ToString(),
                                                                    Maximum = rangeConstraint.Max.ToString(),
                                                                    Precision = rangeConstraint.Precision.ToString()
                                                                };
                                                            }
                                                        }
                                                    }

                                                    action.Parameters.Add(parameter);
                                                }
                                            }
                                            assetAction.Actions.Add(action);
                                        }
                                    }
                                    lstAssetsActions.Add(assetAction);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'assetsAndActions'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstAssetsActions;
        }

        /// <summary>
        /// Lists current-space properties with their names and short type names; the flag text is
        /// parsed like the other return-all flags.
        /// </summary>
        public List<Property> ExecuteCurrentSpaceGetProperties(string strReturnAllProperties, string strFormat)
        {
            List<Property> lstProperties = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            bool bReturnAllProperties = false;
                            if (!string.IsNullOrEmpty(strReturnAllProperties))
                            {
                                bool.TryParse(strReturnAllProperties, out bReturnAllProperties);
                            }
                            // A null list from the service leaves the reply null, while a list
                            // with no read/write entries gives an empty list.
                            List<IFWPropertyInfo> lstPropertyInfos = playerService.CurrentSpaceGetProperties(bReturnAllProperties);
                            if (lstPropertyInfos != null)
                            {
                                lstProperties = new List<Property>();
                                foreach (IFWPropertyInfo propertyInfo in lstPropertyInfos)
                                {
                                    if (propertyInfo.HasGetMethod && propertyInfo.HasSetMethod) // Keep only read/write properties for the moment
                                    {
                                        lstProperties.Add(new Property()
                                        {
                                            Name = propertyInfo.Name,
                                            Type = propertyInfo.Type != null ? propertyInfo.Type.Name : null
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all properties of current space: ", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstProperties;
        }

        /// <summary>
        /// Reads one current-space property after URL-decoding its name and returns it as text plus
        /// the runtime type's short name, so an int value of 42 comes back as Value "42", Type
        /// "Int32". A null value gives a null reply, the same as an empty name or a failure.
        /// </summary>
        public TypedValue ExecuteCurrentSpaceGetProperty(string strPropertyName, string strFormat)
        {
            TypedValue propertyValue = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strName = !string.IsNullOrEmpty(strPropertyName) ? HttpUtility.UrlDecode(strPropertyName) : null;
                            if (!string.IsNullOrEmpty(strName))
                            {
                                object value = playerService.CurrentSpaceGetPropertyValue(strName);
                                if (value != null)
                                {
                                    propertyValue = new TypedValue()
                                    {
                                        Value = value.ToString(),
                                        Type = value.GetType() != null ? value.GetType().Name : null
                                    };
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get value of property '" + strPropertyName + "' of current space", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return propertyValue;
        }

        /// <summary>
        /// Runs an action on a named asset or collection. Both names are URL-decoded and both must
        /// be non-empty, otherwise the service is not called and false is returned with no error;
        /// arguments come from the request through the helper.
        /// </summary>
        public bool ExecuteAssetOrCollectionAction(string strAssetOrCollection, string strAction, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strAssetOrCollectionName = !string.IsNullOrEmpty(strAssetOrCollection) ? HttpUtility.UrlDecode(strAssetOrCollection) : null;
                            string strActionName = !string.IsNullOrEmpty(strAction) ? HttpUtility.UrlDecode(strAction) : null;
                            if (!string.IsNullOrEmpty(strAssetOrCollectionName) && !string.IsNullOrEmpty(strActionName))
                            {
                                Dictionary<string, string> dicArguments = RemoteControlHelper.GetWebserviceArguments();
                                bResult = playerService.CurrentSpaceExecuteAssetOrCollectionAction(strAssetOrCollectionName, strActionName, dicArguments);
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not execute assetORcollection action '" + strAction, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Lists action names for one asset or collection. The flag is parsed before the name is
        /// checked, only the dictionary keys are returned, and an empty decoded name returns null.
        /// </summary>
        public List<string> ExecuteAssetOrCollectionGetActions(string strAssetOrCollection, string strReturnAllActions, string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strAssetOrCollectionName = !string.IsNullOrEmpty(strAssetOrCollection) ? HttpUtility.UrlDecode(strAssetOrCollection) : null;
                            bool bReturnAllActions = false;
                            if (!string.IsNullOrEmpty(strReturnAllActions))
                            {
                                bool.TryParse(strReturnAllActions, out bReturnAllActions);
                            }
                            if (!string.IsNullOrEmpty(strAssetOrCollectionName))
                            {
                                Dictionary<string, string> dicResult = playerService.CurrentSpaceGetAssetOrCollectionActions(strAssetOrCollectionName, bReturnAllActions);
                                if (dicResult != null)
                                {
                                    lstResult = dicResult.Keys.ToList();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all actions of asset '" + strAssetOrCollection, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Uses the same parameter conversion as the current-space listing, for an action of a
        /// named asset or collection; both names are URL-decoded and both are required.
        /// </summary>
        public List<Parameter> ExecuteAssetOrCollectionGetActionParameters(string strAssetOrCollection, string strAction, string strFormat)
        {
            List<Parameter> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strAssetOrCollectionName = !string.IsNullOrEmpty(strAssetOrCollection) ? HttpUtility.UrlDecode(strAssetOrCollection) : null;
                            string strActionName = !string.IsNullOrEmpty(strAction) ? HttpUtility.UrlDecode(strAction) : null;
                            if (!string.IsNullOrEmpty(strAssetOrCollectionName) && !string.IsNullOrEmpty(strActionName))
                            {
                                List<IFWParameterInfo> lstParameterInfos = playerService.CurrentSpaceGetAssetOrCollectionActionParameters(strAssetOrCollectionName, strActionName);
                                if (lstParameterInfos != null)
                                {
                                    lstResult = new List<Parameter>();
                                    foreach (IFWParameterInfo parameterInfo in lstParameterInfos)
                                    {
                                        Parameter parameter = new Parameter();
                                        parameter.Name = parameterInfo.Name;
                                        parameter.Description = parameterInfo.Description;
                                        parameter.Type = parameterInfo.Type != null ? parameterInfo.Type.Name : null;
                                        parameter.DefaultValue = parameterInfo.DefaultValue != null ? parameterInfo.DefaultValue.ToString() : null;
                                        if (parameterInfo.Metadatas != null && parameterInfo.Metadatas.ContainsKey("Composer"))
                                        {
                                            IFWComposerInfo composer = parameterInfo.Metadatas["Composer"] as IFWComposerInfo;
                                            if (composer != null && composer.Constraint != null)
                                            {
                                                if (composer.Constraint is IFWComposerRangeConstraintInfo)
                                                {
                                                    IFWComposerRangeConstraintInfo rangeConstraint = composer.Constraint as IFWComposerRangeConstraintInfo;
                                                    parameter.RangeConstraints = new RangeConstraints()
                                                    {
                                                        Minimum = rangeConstraint.Min.ToString(),
                                                        Maximum = rangeConstraint.Max.ToString(),
                                                        Precision = rangeConstraint.Precision.ToString()
                                                    };
                                                }
                                            }
                                        }
                                        lstResult.Add(parameter);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all parameters of assetORcollection action '" + strAction, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Lists read/write properties of a named asset or collection. The name is checked before
        /// the flag is parsed, and a null list from the service gives a null reply.
        /// </summary>
        public List<Property> ExecuteAssetOrCollectionGetProperties(string strAssetOrCollection, string strReturnAllProperties, string strFormat)
        {
            List<Property> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strAssetOrCollectionName = !string.IsNullOrEmpty(strAssetOrCollection) ? HttpUtility.UrlDecode(strAssetOrCollection) : null;
                            if (!string.IsNullOrEmpty(strAssetOrCollectionName))
                            {
                                bool bReturnAllProperties = false;
                                if (!string.IsNullOrEmpty(strReturnAllProperties))
                                {
                                    bool.TryParse(strReturnAllProperties, out bReturnAllProperties);
                                }
                                List<IFWPropertyInfo> lstPropertyInfos = playerService.CurrentSpaceGetAssetOrCollectionProperties(strAssetOrCollectionName, bReturnAllProperties);
                                if (lstPropertyInfos != null)
                                {
                                    lstResult = new List<Property>();
                                    foreach (IFWPropertyInfo propertyInfo in lstPropertyInfos)
                                    {
                                        if (propertyInfo.HasGetMethod && propertyInfo.HasSetMethod) // Keep only read/write properties for the moment
                                        {
                                            lstResult.Add(new Property()
                                            {
                                                Name = propertyInfo.Name,
                                                Type = propertyInfo.Type != null ? propertyInfo.Type.Name : null
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all properties of assetORcollection '" + strAssetOrCollection, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Returns one property value of a named asset or collection as text plus type name; the
        /// asset name and property name are both URL-decoded and required, and a null value gives a
        /// null reply.
        /// </summary>
        public TypedValue ExecuteAssetOrCollectionGetProperty(string strAssetOrCollection, string strPropertyName, string strFormat)
        {
            TypedValue propertyValue = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strAssetOrCollectionName = !string.IsNullOrEmpty(strAssetOrCollection) ? HttpUtility.UrlDecode(strAssetOrCollection) : null;
                            string strName = !string.IsNullOrEmpty(strPropertyName) ? HttpUtility.UrlDecode(strPropertyName) : null;
                            if (!string.IsNullOrEmpty(strAssetOrCollectionName) && !string.IsNullOrEmpty(strName))
                            {
                                object value = playerService.CurrentSpaceGetAssetOrCollectionPropertyValue(strAssetOrCollectionName, strName);
                                if (value != null)
                                {
                                    propertyValue = new TypedValue()
                                    {
                                        Value = value.ToString(),
                                        Type = value.GetType() != null ? value.GetType().Name : null
                                    };
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get value of property '" + strPropertyName + "' of assetORcollection '" + strAssetOrCollection, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return propertyValue;
        }

        /// <summary>
        /// Returns the shared contract names from the navigation service unchanged, or null when
        /// the service is missing or the call fails.
        /// </summary>
        public List<string> ExecuteSharedContractGetAll(string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            lstResult = playerService.GetSharedContracts();
                        }
                        catch (Exception e)
                        {
                            NotifyError("WebService: can not execute 'getcontracts'", e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Lists action names of a shared contract given by its URL-decoded name; only the keys of
        /// the service's name-to-description dictionary are returned.
        /// </summary>
        public List<string> ExecuteSharedContractGetActions(string strContractName, string strReturnAllActions, string strFormat)
        {
            List<string> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strSharedContractName = !string.IsNullOrEmpty(strContractName) ? HttpUtility.UrlDecode(strContractName) : null;
                            bool bReturnAllActions = false;
                            if (!string.IsNullOrEmpty(strReturnAllActions))
                            {
                                bool.TryParse(strReturnAllActions, out bReturnAllActions);
                            }
                            if (!string.IsNullOrEmpty(strSharedContractName))
                            {
                                Dictionary<string, string> dicResult = playerService.SharedContractGetActions(strSharedContractName, bReturnAllActions);
                                if (dicResult != null)
                                {
                                    lstResult = dicResult.Keys.ToList();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all actions of shared contract '" + strContractName, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Describes the parameters of a shared-contract action with the same mapping as the other
        /// parameter listings; contract name and action name are both required.
        /// </summary>
        public List<Parameter> ExecuteSharedContractGetActionParameters(string strContractName, string strAction, string strFormat)
        {
            List<Parameter> lstResult = null;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strSharedContractName = !string.IsNullOrEmpty(strContractName) ? HttpUtility.UrlDecode(strContractName) : null;
                            string strActionName = !string.IsNullOrEmpty(strAction) ? HttpUtility.UrlDecode(strAction) : null;
                            if (!string.IsNullOrEmpty(strSharedContractName) && !string.IsNullOrEmpty(strActionName))
                            {
                                List<IFWParameterInfo> lstParameterInfos = playerService.SharedContractGetActionParameters(strSharedContractName, strActionName);
                                if (lstParameterInfos != null)
                                {
                                    lstResult = new List<Parameter>();
                                    foreach (IFWParameterInfo parameterInfo in lstParameterInfos)
                                    {
                                        Parameter parameter = new Parameter();
                                        parameter.Name = parameterInfo.Name;
                                        parameter.Description = parameterInfo.Description;
                                        parameter.Type = parameterInfo.Type != null ? parameterInfo.Type.Name : null;
                                        parameter.DefaultValue = parameterInfo.DefaultValue != null ? parameterInfo.DefaultValue.ToString() : null;
                                        if (parameterInfo.Metadatas != null && parameterInfo.Metadatas.ContainsKey("Composer"))
                                        {
                                            IFWComposerInfo composer = parameterInfo.Metadatas["Composer"] as IFWComposerInfo;
                                            if (composer != null && composer.Constraint != null)
                                            {
                                                if (composer.Constraint is IFWComposerRangeConstraintInfo)
                                                {
                                                    IFWComposerRangeConstraintInfo rangeConstraint = composer.Constraint as IFWComposerRangeConstraintInfo;
                                                    parameter.RangeConstraints = new RangeConstraints()
                                                    {
                                                        Minimum = rangeConstraint.Min.ToString(),
                                                        Maximum = rangeConstraint.Max.ToString(),
                                                        Precision = rangeConstraint.Precision.ToString()
                                                    };
                                                }
                                            }
                                        }
                                        lstResult.Add(parameter);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not get all parameters of shared contract action '" + strAction, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return lstResult;
        }

        /// <summary>
        /// Runs a shared-contract action by contract name and action name, both URL-decoded and
        /// required, with arguments gathered from the request by the helper.
        /// </summary>
        public bool ExecuteSharedContractAction(string strContractName, string strAction, string strFormat)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            string strContractNames = !string.IsNullOrEmpty(strContractName) ? HttpUtility.UrlDecode(strContractName) : null;
                            string strActionName = !string.IsNullOrEmpty(strAction) ? HttpUtility.UrlDecode(strAction) : null;
                            if (!string.IsNullOrEmpty(strContractNames) && !string.IsNullOrEmpty(strActionName))
                            {
                                Dictionary<string, string> dicArguments = RemoteControlHelper.GetWebserviceArguments();
                                bResult = playerService.SharedContractExecuteAction(strContractNames, strActionName, dicArguments);
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not execute shared contract '" + strContractName + "' action '" + strAction, e);
                        }
                    }
                }
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Runs an action on the shared contract chosen by domain rather than by contract name. It
        /// is private and takes the lock itself, so its USB callers do not lock. It neither decodes
        /// its strings nor sets the response format; the callers pass literal domain and action
        /// names and set the format afterwards.
        /// </summary>
        private bool SharedContractsByDomainAction(string strDomainName, string strAction, Dictionary<string, string> dicArguments)
        {
            bool bResult = false;

            lock (m_refRemoteControlLock)
            {
                if (ServicesLocator != null)
                {
                    IPlayerNavigationService playerService = null;
                    if (ServicesLocator.HasService<IPlayerNavigationService>())
                    {
                        playerService = ServicesLocator.Resolve<IPlayerNavigationService>();
                    }

                    if (playerService != null)
                    {
                        try
                        {
                            // An empty domain or action returns false without calling the service
                            // or reporting anything.
                            if (!string.IsNullOrEmpty(strDomainName) && !string.IsNullOrEmpty(strAction))
                            {
                                bResult = playerService.SharedContractByDomainExecuteAction(strDomainName, strAction, dicArguments);
                            }
                        }
                        catch (Exception e)
                        {
                            NotifyError("Webservices: can not execute action of shared contract with domain '" + strDomainName + "' action='" + strAction, e);
                        }
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Adds an item to the USB export by running the AddItem action in the USBExport domain.
        /// The decoded name travels in the argument dictionary under the key strItemName; an empty
        /// name is stored as a null value rather than left out, so the key is always present.
        /// </summary>
        public bool ExecuteUSBAddItem(string strItemName, string strFormat)
        {
            bool bResult = false;

            try
            {
                string itemName = !string.IsNullOrEmpty(strItemName) ? HttpUtility.UrlDecode(strItemName) : null;
                Dictionary<string, string> dicArguments = new Dictionary<string, string>();
                dicArguments.Add("strItemName", itemName);

                bResult = SharedContractsByDomainAction("USBExport", "AddItem", dicArguments);
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not add item to USB export.", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Mirrors ExecuteUSBAddItem with the RemoveItem action, the same strItemName key and null
        /// for an empty name.
        /// </summary>
        public bool ExecuteUSBRemoveItem(string strItemName, string strFormat)
        {
            bool bResult = false;

            try
            {
                string itemName = !string.IsNullOrEmpty(strItemName) ? HttpUtility.UrlDecode(strItemName) : null;
                Dictionary<string, string> dicArguments = new Dictionary<string, string>();
                dicArguments.Add("strItemName", itemName);

                bResult = SharedContractsByDomainAction("USBExport", "RemoveItem", dicArguments);
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not remove item from USB export.", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Starts the export through the Export action, passing an empty argument dictionary rather
        /// than null.
        /// </summary>
        public bool ExecuteUSBExport(string strFormat)
        {
            bool bResult = false;

            try
            {
                Dictionary<string, string> dicArguments = new Dictionary<string, string>();
                bResult = SharedContractsByDomainAction("USBExport", "Export", dicArguments);
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not perform export to USB.", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Clears the export through the Clear action. Failures inside the helper are reported
        /// there and come back as false, so this catch only sees failures outside it.
        /// </summary>
        public bool ExecuteUSBClear(string strFormat)
        {
            bool bResult = false;

            try
            {
                Dictionary<string, string> dicArguments = new Dictionary<string, string>();
                bResult = SharedContractsByDomainAction("USBExport", "Clear", dicArguments);
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not clear USB export.", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);

            return bResult;
        }

        /// <summary>
        /// Passes the current request on to the inner web service through RemoteControlHelper and
        /// returns null as its own stream, so the caller's reply depends on that redirect. No lock
        /// is taken and no service is resolved.
        /// </summary>
        public System.IO.Stream ExecutePlayerGetIP3(string strFormat)
        {
            try
            {
                RemoteControlHelper.RedirectCurrentWebserviceToInnerWebservice();
            }
            catch (Exception e)
            {
                NotifyError("WebServices: can not execute 'getip3'", e);
            }

            return null;
        }

        /// <summary>
        /// Uses the same redirect as ExecutePlayerGetIP3, with its own message when it fails.
        /// </summary>
        public System.IO.Stream ExecutePlayerGetFileByUri(string Uri, string DesiredLanguage)
        {
            try
            {
                RemoteControlHelper.RedirectCurrentWebserviceToInnerWebservice();
            }
            catch (Exception e)
            {
                NotifyError("WebServices: can not execute 'getfile'", e);
            }

            return null;
        }

        /// <summary>
        /// Uses the same redirect and null return as the other pass-through calls.
        /// </summary>
        public System.IO.Stream ExecuteFileGetPlayerData(System.String FilePath)
        {
            try
            {
                RemoteControlHelper.RedirectCurrentWebserviceToInnerWebservice();
            }
            catch (Exception e)
            {
                NotifyError("WebServices: can not execute 'data'", e);
            }

            return null;
        }

        /// <summary>
        /// Uses the same redirect and null return as the other pass-through calls.
        /// </summary>
        public System.IO.Stream ExecuteFileGetPlayerLocal(System.String FilePath)
        {
            try
            {
                RemoteControlHelper.RedirectCurrentWebserviceToInnerWebservice();
            }
            catch (Exception e)
            {
                NotifyError("WebServices: can not execute 'local'", e);
            }

            return null;
        }

        /// <summary>
        /// Uses the same redirect and null return as the other pass-through calls, with its own
        /// message on failure.
        /// </summary>
        public System.IO.Stream ExecuteFileGetPlayerResource(System.String ResourceName, System.String strDesiredLanguage)
        {
            try
            {
                RemoteControlHelper.RedirectCurrentWebserviceToInnerWebservice();
            }
            catch (Exception e)
            {
                NotifyError("WebServices: can not execute 'resources'", e);
            }

            return null;
        }

        /// <summary>
        /// Replies with a fixed list of two feature names without consulting any service or taking
        /// the lock; the format is set before returning.
        /// </summary>
        public System.Collections.Generic.List<string> ExecutePlayerGetSupportedFeatures(System.String XML_OR_JSON)
        {
            List<string> features = new List<string>();
            features.Add("snapshot");
            features.Add("annotations");
            RemoteControlHelper.SetOutgoingResponseFormat(XML_OR_JSON);
            return features;
        }

        /// <summary>
        /// Reports a tag as detected through the static IFWRFIDManager.ReportDown and returns its
        /// result. The tag text is passed as received, without URL-decoding, and no lock is taken.
        /// </summary>
        public System.Boolean ExecuteInputTagDetected(System.String TagValue, System.String strFormat)
        {
            bool bResult = false;

            try
            {
                bResult = IFWRFIDManager.ReportDown(TagValue);
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not execute 'tagdetected'", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);
            return bResult;
        }

        /// <summary>
        /// Reports the tag as lost through ReportUp, the counterpart of the detected call, with the
        /// same handling of the tag text.
        /// </summary>
        public System.Boolean ExecuteInputTagLost(System.String TagValue, System.String strFormat)
        {
            bool bResult = false;

            try
            {
                bResult = IFWRFIDManager.ReportUp(TagValue);
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not execute 'taglost'", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);
            return bResult;

        }

        /// <summary>
        /// Reports a tag placed and then removed: ReportDown runs first, then ReportUp. Both run
        /// before their results are combined, so ReportUp still runs when ReportDown returned
        /// false; down true and up false give false. If ReportDown throws, ReportUp is skipped.
        /// </summary>
        public System.Boolean ExecuteInputTag(System.String TagValue, System.String strFormat)
        {
            bool bResult = false;

            try
            {
                bool bResultDown = IFWRFIDManager.ReportDown(TagValue);
                bool bResultUp = IFWRFIDManager.ReportUp(TagValue);

                bResult = bResultDown && bResultUp;
            }
            catch (Exception e)
            {
                NotifyError("Webservices: can not execute 'tag'", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);
            return bResult;
        }

        /// <summary>
        /// Returns information about TUIO clients from UIHelper. An empty list is turned into null,
        /// so having no clients and a failed query both reply with null.
        /// </summary>
        public System.Collections.Generic.List<TuioClientInformation> ExecuteInputTuioGetInfos(string strFormat)
        {
            List<TuioClientInformation> result = null;
            try
            {
                result = UIHelper.GetTuioClients(ServicesLocator);
                if (result != null && result.Count == 0)
                {
                    result = null;
                }
            }
            catch (Exception e)
            {
                NotifyError("Webservices: could not get information about TUIO clients.", e);
            }

            RemoteControlHelper.SetOutgoingResponseFormat(strFormat);
            return result;
        }
        #endregion

        #region Easter eggs
        /// <summary>
        /// Plays the given song through BeepPlayer and returns true once Play returns without an
        /// exception. Failures go to the logger as a medium-priority warning instead of
        /// NotifyError, and no response format is set.
        /// </summary>
        public bool ExecuteBeep(string strSong)
        {
            bool bResult = false;

            try
            {
                BeepPlayer.Play(strSong);
                bResult = true;
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "WebService: can not call easter egg: " + e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium); // Do not log error in this case because testability > can > server error log
            }
            return bResult;
        }
        #endregion

        #region ivars
        /// <summary>
        /// Shared by every locked operation and by SharedContractsByDomainAction; because the host
        /// serves one instance, this lock serializes those commands across concurrent requests.
        /// </summary>
        private object m_refRemoteControlLock = new object();
        private string m_strHiddenBaseAddress;
        /// <summary>
        /// Holds the one-shot exit timer started by ExecutePresentationExit; each exit call
        /// replaces it.
        /// </summary>
        private Timer timer;
        #endregion
    }
}
