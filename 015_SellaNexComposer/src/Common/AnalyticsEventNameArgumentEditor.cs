/*
 * Edits an analytics event-name argument with auto-completion, keeping one observable list of
 * known names that also serves as the base editor's suggestion source. The list is filled at
 * construction from user settings and from the "EventName" extension of the presentation model's
 * "EnterpriseAnalytics" contract. When a name is accepted, it is added to the list and persisted
 * to both places. Names in a fixed reserved array are rejected and only turn on the error flag.
 * Two boolean flags gate the ItemAdded callback so that names this class adds itself are not
 * persisted by the callback, or written back to the store they were just read from.
 */
using SellaNex.Composer.Common.Properties;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model;
using SellaNex.Composer.Common;
using SellaNex.Composer.Utilities;
using System;
using System.Web;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using SellaNex.ServicesLocator.Interfaces;
using Assimp;
using Assimp.Configs;
using Ionic.Zip;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Events;

namespace SellaNex.Composer.Common
{
    public class AnalyticsEventNameArgumentEditor : TextAutoCompletionArgumentEditor
    {
        #region Members

        /// <summary>
        /// Backing field, replaced only through AvailableEventNames so that the ItemAdded
        /// subscription moves with it.
        /// </summary>
        protected SellaNex.SystemCore.IFWObservableCollection<string> m_refAvailableEventNames;
        /// <summary>
        /// Assigning the same reference does nothing. Otherwise the setter stores the new list,
        /// rewires AvailableSuggestions and the ItemAdded subscription, then notifies bindings, and
        /// finally raises AvailableEventNamesChanged with the old and new lists.
        /// </summary>
        public SellaNex.SystemCore.IFWObservableCollection<string> AvailableEventNames
        {
            get { return m_refAvailableEventNames; }
            set
            {
                var oldValue = m_refAvailableEventNames;
                if (m_refAvailableEventNames != value)
                {
                    m_refAvailableEventNames = value;
                    HandleAvailableEventNamesChanged(oldValue, m_refAvailableEventNames);

                    NotifyPropertyChanged("AvailableEventNames");

                    RaiseAvailableEventNamesChanged(oldValue, m_refAvailableEventNames);
                }
            }
        }

        //List of event names that match the existing ones in the Analytics event model
        public static string[] s_arrForbiddenEventNames = new string[] { "experiencestarted", "sceneentered", "sceneleft", "experiencestopped", "sessionstarted", "sessionstopped", "loggingpaused", "loggingresumed", "excludescenenavigationevents", "includescenenavigationevents" };
        /// <summary>
        /// Raised only when the list reference changes, carrying the previous and current
        /// collections; adding items to the same list does not raise it.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<string>> AvailableEventNamesChanged;
        protected void RaiseAvailableEventNamesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
        {
            if (AvailableEventNamesChanged != null)
            {
                AvailableEventNamesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<string>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// While true, OnPramNameItemAdded does not write newly added names to user settings.
        /// </summary>
        private bool bIgnoreEventNameFromUserSettings;
        /// <summary>
        /// While true, OnPramNameItemAdded does not add newly added names to the presentation
        /// model's EventName extension.
        /// </summary>
        private bool bIgnoreEventNameFromXPExtensions;

        #endregion

        #region Constructor

        /// <summary>
        /// The first assignment runs HandleAvailableEventNamesChanged, which binds suggestions and
        /// subscribes to ItemAdded before InitializeAvailableEventNames fills the list; this order
        /// lets names read from the presentation model reach user settings through the callback.
        /// </summary>
        public AnalyticsEventNameArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
            this.AvailableEventNames = new IFWObservableCollection<string>();
            InitializeAvailableEventNames();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overriden to add the new edited value if it is not available in the list of suggested param names
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            // A non-string value gives null here and passes the reserved-name check. The check
            // lowercases with the current culture and compares against the lowercase entries, so
            // "SceneEntered" becomes "sceneentered" and is rejected.
            var eventName = refNewValue as string;

            //Don't allow analytics hardcoded event names
            if (eventName == null || !(s_arrForbiddenEventNames.Contains(eventName.ToLower())))
            {
                // Only accepted values reach the base handler and clear a previously shown error.
                base.HandleEditionValueChanged(refOldValue, refNewValue);
                this.IsErrorVisible = false;

                // Null and empty names are forwarded to the base but are neither listed nor
                // persisted.
                if (refNewValue is string && !string.IsNullOrEmpty(refNewValue as string))
                {
                    if (this.AvailableEventNames == null)
                    {
                        this.AvailableEventNames = new IFWObservableCollection<string>();
                    }
                    // Duplicates are detected ignoring case. With "Checkout" already listed,
                    // typing "checkout" adds nothing to the list, yet the two persistence calls
                    // below still run and their own case-insensitive checks skip it.
                    if (!this.AvailableEventNames.Contains(refNewValue.ToString(), StringComparer.InvariantCultureIgnoreCase))
                    {
                        // Both flags suppress the ItemAdded callback for this Add, because the
                        // name is persisted explicitly below whether or not it was new to the
                        // list.
                        bIgnoreEventNameFromUserSettings = true;
                        bIgnoreEventNameFromXPExtensions = true;

                        this.AvailableEventNames.Add(refNewValue.ToString());

                        // The flags are reset so that later additions made by other code are
                        // persisted by the callback.
                        bIgnoreEventNameFromUserSettings = false;
                        bIgnoreEventNameFromXPExtensions = false;
                    }

                    AddEventNameToUserSettings(refNewValue.ToString());
                    AddComposerExtensionForEventName(refNewValue.ToString());
                }
            }
            else
            {
                // Reserved names only show the error; the base handler is not called with the
                // value.
                this.IsErrorVisible = true;
            }
        }

        private void HandleAvailableSuggestionsChanged(IEnumerable<string> strOldValue, IEnumerable<string> strNewValue)
        {

        }

        /// <summary>
        /// Add callback on collection changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void HandleAvailableEventNamesChanged(SellaNex.SystemCore.IFWObservableCollection<string> refOldValue, SellaNex.SystemCore.IFWObservableCollection<string> refNewValue)
        {
            // The event-name list itself becomes the suggestion source, so later additions to it
            // are seen through AvailableSuggestions without reassigning that property.
            this.AvailableSuggestions = refNewValue;

            // Unsubscribing from the previous list stops additions to it from being persisted
            // after it has been replaced.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnPramNameItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnPramNameItemAdded;
            }
        }

        /// <summary>
        /// Callback For add item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnPramNameItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Non-string items are ignored. String items are persisted to each store whose ignore
            // flag is off.
            if (e.Param is string)
            {
                if (!bIgnoreEventNameFromUserSettings)
                {
                    AddEventNameToUserSettings(e.Param.ToString());
                }
                if (!bIgnoreEventNameFromXPExtensions)
                {
                    AddComposerExtensionForEventName(e.Param.ToString());
                }

            }
        }

        /// <summary>
        /// Adds the name to the user-settings collection if no entry matches it ignoring case, then
        /// saves. An empty name, or missing settings or collection, leaves everything unchanged.
        /// </summary>
        private void AddEventNameToUserSettings(string strEventName)
        {
            if (!string.IsNullOrEmpty(strEventName) && SellaNex.Composer.Common.Properties.Settings.Default != null && SellaNex.Composer.Common.Properties.Settings.Default.AnalyticsEvents != null)
            {
                var alreadyExist = false;

                foreach (string eventName in SellaNex.Composer.Common.Properties.Settings.Default.AnalyticsEvents)
                {
                    if (strEventName.Equals(eventName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        alreadyExist = true;
                        break;
                    }
                }

                if (!alreadyExist)
                {
                    SellaNex.Composer.Common.Properties.Settings.Default.AnalyticsEvents.Add(strEventName);
                    try
                    {
                        // If saving fails, the error is logged with its stack trace and the name
                        // stays in the in-memory settings collection.
                        SellaNex.Composer.Common.Properties.Settings.Default.Save();
                    }
                    catch (Exception e)
                    {
                        Logger.Error("An error has occured while trying save default settings" + e.StackTrace);
                    }

                }
            }
        }

        /// <summary>
        /// Ensures the "EnterpriseAnalytics" contract has an "EventName" extension, matched by
        /// exact case-sensitive name and created if missing, that holds a complex attribute keyed
        /// by the event name. Nothing happens when the locator, presentation service, model or
        /// contract is unavailable.
        /// </summary>
        private void AddComposerExtensionForEventName(string strEventName)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPresentationService>() && this.ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
            {
                ContractModel analyticsContract = this.ServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");
                if (analyticsContract != null)
                {
                    var eventNamesExtensions = analyticsContract.ComposerExtensions.Where(ext => ext.Name.Equals("EventName")).FirstOrDefault();

                    if (eventNamesExtensions == null)
                    {
                        eventNamesExtensions = new ComposerExtensionModel { Name = "EventName" };
                        analyticsContract.ComposerExtensions.Add(eventNamesExtensions);
                    }

                    var x = eventNamesExtensions.ComplexAttributes;

                    // Keys are compared in lowercase invariant form, so an existing "Checkout"
                    // attribute satisfies "CHECKOUT" and no second attribute is added.
                    var eventNameAttribute = x.Where(attribute => attribute.Key.ToLowerInvariant().Equals(strEventName.ToLowerInvariant())).FirstOrDefault();

                    if (eventNameAttribute == null)
                    {
                        eventNameAttribute = new ComplexExtensionAttributeModel { Key = strEventName };
                        eventNamesExtensions.ComplexAttributes.Add(eventNameAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of AddComposerExtensionForEventName: removes the attribute matching the name
        /// ignoring case, then removes the whole EventName extension once it has no attributes
        /// left, even when no attribute matched.
        /// </summary>
        private void RemoveComposerExtensionForEventName(string strEventName)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPresentationService>() && this.ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
            {
                ContractModel analyticsContract = this.ServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");
                if (analyticsContract != null)
                {
                    var eventNamesExtensions = analyticsContract.ComposerExtensions.Where(ext => ext.Name.Equals("EventName")).FirstOrDefault();

                    if (eventNamesExtensions != null)
                    {
                        var x = eventNamesExtensions.ComplexAttributes;

                        var eventNameAttribute = x.Where(attribute => attribute.Key.ToLowerInvariant().Equals(strEventName.ToLowerInvariant())).FirstOrDefault();

                        if (eventNameAttribute != null)
                        {
                            eventNamesExtensions.ComplexAttributes.Remove(eventNameAttribute);
                        }

                        if (!eventNamesExtensions.ComplexAttributes.Any())
                        {
                            analyticsContract.ComposerExtensions.Remove(eventNamesExtensions);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both flags start set so that names loaded from settings are not written back anywhere. A
        /// missing settings collection is replaced by an empty one without saving.
        /// </summary>
        private void InitializeAvailableEventNames()
        {
            bIgnoreEventNameFromUserSettings = true;
            bIgnoreEventNameFromXPExtensions = true;
            if (SellaNex.Composer.Common.Properties.Settings.Default.AnalyticsEvents == null)
            {
                SellaNex.Composer.Common.Properties.Settings.Default.AnalyticsEvents = new StringCollection();
            }
            else
            {
                foreach (string eventName in SellaNex.Composer.Common.Properties.Settings.Default.AnalyticsEvents)
                {
                    if (!this.AvailableEventNames.Contains(eventName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        this.AvailableEventNames.Add(eventName);
                    }
                }
            }
            // Clearing the settings flag before loading from the presentation model means each
            // name found only in the EventName extension is saved to user settings by the
            // callback. The extension flag stays set, so the name is not added back to the
            // extension.
            bIgnoreEventNameFromUserSettings = false;
            {
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPresentationService>() && this.ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
                {
                    ContractModel analyticsContract = this.ServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");
                    if (analyticsContract != null)
                    {
                        // Keys are merged ignoring case, so a key that differs from a settings
                        // name only in case is skipped.
                        var eventNamesExtensions = analyticsContract.ComposerExtensions.Where(ext => ext.Name.Equals("EventName")).FirstOrDefault();

                        if (eventNamesExtensions != null && eventNamesExtensions.ComplexAttributes != null)
                        {
                            foreach (ComplexExtensionAttributeModel eventName in eventNamesExtensions.ComplexAttributes)
                            {
                                if (!this.AvailableEventNames.Contains(eventName.Key, StringComparer.InvariantCultureIgnoreCase))
                                {
                                    this.AvailableEventNames.Add(eventName.Key);
                                }
                            }
                        }
                    }
                }
                // Cleared only after loading, so that later additions do reach the extension.
                bIgnoreEventNameFromXPExtensions = false;
            }
        }

        #endregion
    }
}
