/*
 * Calls a URL over HTTP when the action is invoked, with the address taken from a
 * CallUrlActionModel. Setting Model runs HandleModelChanged, which copies the model's Url into the
 * Url property after the base wiring. Later "Url" notifications from the model reach
 * SynchronizeVMFromModel the same way. Invoke splits Url into a path and query parameters,
 * rewrites placeholder values, and starts an asynchronous GET or POST through IFWRestClient.
 * Failures are only logged through the services locator and are not rethrown, whether they are
 * thrown while the call is prepared or reported in the response.
 */
using SellaNex.Assets.Attachments;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using SellaNex.Licensing;
using SellaNex.Helpers;
using System.Collections.Specialized;
using System.Web;
using SellaNex.Presentation.Model.Parameters;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Describes a View model for calling an URL.
    /// </summary>
    public class CallUrlActionVM : AbstractActionVM
    {
        /// <summary>
        /// Holds the called URL.
        /// </summary>
        protected string m_refUrl;

        /// <summary>
        /// Holds the http method used for the call.
        /// </summary>
        protected HttpMethod m_refMethod;

        #region Url Property
        /// <summary>
        /// Gets or sets the Url property.
        /// </summary>
        public string Url
        {
            get { return m_refUrl; }
            set
            {
                // Equal strings are ignored, so no PropertyChanged is raised when the model
                // resends the same URL.
                if (m_refUrl != value)
                {
                    m_refUrl = value;
                    NotifyPropertyChanged("Url");
                }
            }
        }
        #endregion

        #region Method Property

        /// <summary>
        /// Gets or sets the Method property.
        /// </summary>
        public HttpMethod Method
        {
            // Method is not read from the model in SynchronizeVMFromModel, so it stays at Get, the
            // enum's first value, unless it is set directly.
            get { return m_refMethod; }
            set
            {
                if (m_refMethod != value)
                {
                    m_refMethod = value;
                    NotifyPropertyChanged("Method");
                }
            }
        }

        #endregion 

        /// <summary>
        /// Instantiate the VM.
        /// </summary>
        public CallUrlActionVM()
            : base()
        {
        }

        public override void Invoke(IActionArguments refArguments)
        {
            try
            {
                // Each invocation builds its own client, so parameters added below never carry
                // over from an earlier call.
                IFWRestClient client = new IFWRestClient();
                // The timeout works out to exactly 2000 milliseconds.
                client.Timeout = (int)TimeSpan.FromMilliseconds(2000).TotalMilliseconds;
                // Parsing throws for a null or relative Url, and the catch below logs that instead
                // of letting it reach the caller.
                Uri uri = new Uri(Url);
                string path = Url;
                // The query is cut from the path and sent as client parameters instead. For
                // example, a Url ending in '/a?id={LicenseId}&x=1' gives a path ending in '/a'
                // with parameters id and x.
                int indexOfQuery = path.IndexOf('?');
                if (indexOfQuery > 0)
                {
                    path = path.Substring(0, indexOfQuery);
                }

                NameValueCollection parameters = HttpUtility.ParseQueryString(uri.Query);
                if (parameters != null)
                {
                    foreach (string key in parameters.AllKeys)
                    {
                        var value = parameters.Get(key);
                        client.AddParameter(key, ReplacePlaceHolder(value));
                    }
                }

                // Post and any other value fall to the POST branch. Both calls return at once and
                // report through OnCallUrlCompleted.
                if (Method == HttpMethod.Get)
                {
                    client.GETAsync(path, OnCallUrlCompleted);
                }
                else
                {
                    client.POSTAsync(path, OnCallUrlCompleted);
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Call Url '" + Url + "' failed. Error: " + ex.Message, IFWLogPriority.High);
            }
        }

        private void OnCallUrlCompleted(IFWHttpResponse refResponse)
        {
            // Any status other than Completed is logged with the response's error message. Url is
            // read at that moment, so a change made in the meantime shows in the log.
            if (refResponse.ResponseStatus == ResponseStatus.Completed)
                return;
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Call Url '" + Url + "' failed. Error: " + refResponse.ErrorMessage, IFWLogPriority.High);
        }

        private string ReplacePlaceHolder(string parameter)
        {
            if (parameter == null)
                return null;

            // Only a value that is exactly the placeholder, ignoring case, is replaced, so
            // 'x{LicenseId}' passes through unchanged. Without a license service instance, the
            // value sent is '<Unknown>'.
            if (parameter.Equals("{LicenseId}", StringComparison.InvariantCultureIgnoreCase))
            {
                string result = "<Unknown>";
                if (IFWLicenseService.Instance != null)
                    result = IFWLicenseService.Instance.LicenseId.ToString();
                return result;
            }
            return parameter;
        }

        public override void Dispose()
        {
            base.Dispose();
            Model = null;
        }

        #region public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)

        /// <summary>
        /// The base subscribes to the new model and syncs Delay first. Url is then copied so the VM
        /// holds it before any change notification arrives.
        /// </summary>
        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                SynchronizeVMFromModel("Url");
            }
        }

        /// <summary>
        /// Instantiate the VM with its <paramref name="refServicesLocator"/>, <paramref name="refAttachedObject"/> and <see cref="Url"/>.
        /// </summary>
        public CallUrlActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, CallUrlActionModel refModel)
            :base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        /// <summary>
        /// Synchronize View Model from <see cref="Model"/> changes.
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize"></param>
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            base.SynchronizeVMFromModel(strModelPropertyNameToSynchronize);
            CallUrlActionModel callUrlModel = Model as CallUrlActionModel;
            if (callUrlModel == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Url":
                    // A model without a Url leaves the current value in place rather than clearing
                    // it.
                    if (callUrlModel.Url != null)
                        Url = callUrlModel.Url.Data.ToString();
                    break;
            }
        }
        #endregion public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)

        /// <summary>
        /// Defines the http methods supported. Only GET and POST are supported.
        /// </summary>
        public enum HttpMethod
        {
            /// <summary>
            /// Represents GET method.
            /// </summary>
            Get,

            /// <summary>
            /// Represents POST method.
            /// </summary>
            Post
        }
    }
}
