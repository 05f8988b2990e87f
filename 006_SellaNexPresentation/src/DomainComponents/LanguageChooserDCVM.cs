/*
 * Lets a user pick among the presentation model's available languages, and keeps the chosen
 * language, the model's language and a bubbling ChangeLanguageRequested tree event in step. The
 * presentation model is found lazily through IPlayerNamingService the first time PresentationModel
 * is read. On retrieval it seeds DefaultLanguage and CurrentLanguage from the model's language and
 * subscribes to the model's LanguageChanged. Start fills Languages with one LanguageVM per
 * available language, and Stop disposes and clears it. The public ChangeLanguage(LanguageVM)
 * funnels into the private string overload, which is where the model's language is written and the
 * tree event raised.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.Extensions;
using SellaNex.Helpers;
using SellaNex.Presentation.Contracts;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Language;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.ViewModel;
using SellaNex.Presentation.Model.Resources;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.DomainComponents
{
    /// <summary>
    /// Language chooser authoring domain component class.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "LanguageChooser", DefaultContractType = typeof(ILanguageChooserContract))]
    public class LanguageChooserDCVM : IFWActivityVM, ILanguageChooserContract
    {
        #region IIFWAbstractLibraryItem implementation

        #region *** Services ***

        /// <summary>
        /// @copydoc IIFWAbstractLibraryItem::RetrieveServices
        /// </summary>
        public override void Start()
        {
            // The base start runs first, then a fresh collection is created on every Start,
            // replacing the null left by a previous Stop.
            base.Start();
            Languages = new IFWObservableCollection<LanguageVM>();

            // Reading PresentationModel here may trigger the lazy retrieval, which can already set
            // DefaultLanguage and CurrentLanguage before the checks below.
            if (PresentationModel != null && PresentationModel.AvailableLanguages != null)
            {
                // An existing DefaultLanguage is kept; it is only filled from the model when still
                // empty and the model's language is non-empty.
                if (!string.IsNullOrEmpty(PresentationModel.Language) && string.IsNullOrEmpty(DefaultLanguage))
                    DefaultLanguage = PresentationModel.Language;

                // Each entry's Value supplies the name resource and the flag; the collection order
                // follows the enumeration of AvailableLanguages.
                foreach (var item in PresentationModel.AvailableLanguages)
                    Languages.Add(new LanguageVM(item.Value.Name, item.Value.Flag));
            }
        }
      
        /// <summary>
        /// @copydoc IIFWAbstractLibraryItem::FreeServices
        /// </summary>
        public override void Stop()
        {
            // Disposal comes before the null assignment, so LanguagesChanged handlers receive as
            // old value a collection on which DisposeWithItems has already run.
            base.Stop();
            if (Languages != null)
            {
                Languages.DisposeWithItems();
                Languages = null;
            }
        }

        #endregion
        #region *** Auto-referencing ***

        private SellaNex.Presentation.Model.Visuals.PresentationModel m_refPresentationModel;

        /// <summary>
        /// While the field is null, every read retries the lookup, so a model can still be found on
        /// a later read.
        /// </summary>
        protected SellaNex.Presentation.Model.Visuals.PresentationModel PresentationModel
        {
            get
            {
                if (m_refPresentationModel == null)
                    RetrievePresentationModel();

                return m_refPresentationModel;
            }
        }

        private void RetrievePresentationModel()
        {
            // Without a registered IPlayerNamingService the field stays null, and the next read of
            // PresentationModel tries again.
            if (ServicesLocator.HasServiceForInterface<IPlayerNamingService>())
            {
                IPlayerNamingService playerNamingService = ServicesLocator.Resolve<IPlayerNamingService>();
                if (playerNamingService.CurrentPresentationModel != null)
                {
                    // The field is assigned before ChangeLanguage runs, so the PresentationModel
                    // reads inside ChangeLanguage return it instead of re-entering this retrieval.
                    m_refPresentationModel = playerNamingService.CurrentPresentationModel;
                    if (m_refPresentationModel != null)
                    {
                        // Any value other than the empty string passes. Because the model already
                        // holds that language, the ChangeLanguage call below only updates
                        // CurrentLanguage; it neither writes the model nor raises
                        // ChangeLanguageRequested.
                        if (m_refPresentationModel.Language != string.Empty)
                        {
                            // Default language will be the project 
                            // assigned language
                            DefaultLanguage = m_refPresentationModel.Language;
                            // Define the current language as being the project 
                            // assigned language (which is DefaultLanguage)
                            ChangeLanguage(m_refPresentationModel.Language);
                        }

                        // Register on the language changed of the presentation
                        // model to reflect changes to the LanguageChooser
                        m_refPresentationModel.LanguageChanged += m_refPresentationModel_LanguageChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors a change made on the model. Example: the model switches to fr, so
        /// CurrentLanguage becomes fr; the model already says fr, so no request event is raised and
        /// no loop forms.
        /// </summary>
        void m_refPresentationModel_LanguageChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ChangeLanguage(args.NewValue);
        }

        #endregion
        #endregion
        #region IIFWActivityContract implementation

        #region *** Auto-generated events ***

        /// <summary>
        /// @copydoc IIFWActivityContract::ChangeLanguageRequestedTreeEvent
        /// </summary>
        public static IFWTreeEvent ChangeLanguageRequestedTreeEvent = new IFWTreeEvent("ChangeLanguageRequested", IFWRoutingMode.Bubbling);
       
        /// <summary>
        /// @copydoc IIFWActivityContract::ChangedLangugeRequested
        /// </summary>
        public event IFWTreeEventHandler ChangeLanguageRequested
        {
            // Handlers are kept by the tree-event system under the shared static
            // ChangeLanguageRequestedTreeEvent, not in a field of this class.
            add { AddTreeEventHandler(ChangeLanguageRequestedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ChangeLanguageRequestedTreeEvent, value); }
        }
        /// <summary>
        /// @copydoc IIFWActivityContract::RaiseChangedLanguageRequested
        /// </summary>
        /// <param name="newLanguage">New language file</param>
        protected void RaiseChangeLanguageRequested(string newLanguage)
        {
            // Bubbling event that carries this component as source and the language string as
            // payload.
            RaiseEvent(new IFWTreeEventArgs<string>(ChangeLanguageRequestedTreeEvent, this, newLanguage));
        }

        #endregion

        #region *** Class fields ***

        /// <summary>
        /// @copydoc IIFWContract::DefaultLanguge
        /// </summary>
        protected string m_refDefaultLanguage = string.Empty;
        /// <summary>
        /// @copydoc IIFWContract::CurrentLanguage
        /// </summary>
        protected string m_refCurrentLanguage = string.Empty;
        /// <summary>
        /// @copydoc IIFWContract::Languages
        /// </summary>
        protected IFWObservableCollection<LanguageVM> m_refLanguages;

        #endregion

        #region *** Subscriber methods ***
        
        /// <summary>
        /// Changes the current language.
        /// </summary>
        /// <param name="language">Resource containing new language</param>
        public void ChangeLanguage(LanguageVM language)
        {
            // A null entry, resource or default value is ignored without any message.
            if (language != null && language.Language != null && language.Language.DefaultValue != null)
            {
                // The language is read from the resource's default value; the as cast yields null
                // when Data is not a string.
                ChangeLanguage(language.Language.DefaultValue.Data as string);
            }
        }

        // Changes CurrentLanguage and, when it differs, the presentation
        // model language, then raises ChangeLanguageRequested
        private void ChangeLanguage(string language)
        {
            // Equal strings return early, which also ends a nested call coming from the model's
            // LanguageChanged handler.
            if (language != CurrentLanguage)
            {
                // CurrentLanguage is updated before the model. If writing the model's language
                // raises its LanguageChanged, the handler's nested call then sees equal values and
                // returns.
                CurrentLanguage = language;
                // Without a model only CurrentLanguage changes. Example: current en, model en,
                // request de gives current de, model de and ChangeLanguageRequested bubbling with
                // de.
                if (PresentationModel != null && PresentationModel.Language != language)
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Requested language : " + language);
                    PresentationModel.Language = language;
                    RaiseChangeLanguageRequested(language);
                }
            }
        }

        #endregion

        #region *** Constructors ***

        public LanguageChooserDCVM()
        {
            // Both fields start as the empty string, so this assignment fails validation and
            // raises nothing.
            CurrentLanguage = DefaultLanguage;
        }

        #endregion
        #endregion
        #region IIFWContract implementation

        #region IIFWContract Members

        public string DefaultLanguage
        {
            get { return m_refDefaultLanguage; }
            protected set
            {
                var refOldValue = m_refDefaultLanguage;
                if (ValidateDefaultLanguageChange(refOldValue, value))
                {
                    m_refDefaultLanguage = value;
                    // Order is validate, store, Handle hook, property notification, then the typed
                    // event, so the hook and all listeners see the new field value.
                    HandleDefaultLanguageChanged(refOldValue, m_refDefaultLanguage);
                    NotifyPropertyChanged("DefaultLanguage");
                    RaiseDefaultLanguageChanged(refOldValue, m_refDefaultLanguage);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> DefaultLanguageChanged;
        protected void RaiseDefaultLanguageChanged(string refOldValue, string refNewValue)
        {
            // Copying the delegate first keeps the null check and the call on the same invocation
            // list, even if a handler unsubscribes in between.
            var handlerCopy = DefaultLanguageChanged;
            if (handlerCopy != null)
                handlerCopy(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Override hook; it runs before any notification, with the field already holding the new
        /// value.
        /// </summary>
        protected virtual void HandleDefaultLanguageChanged(string refOldValue, string refNewValue)
        {
        }
        protected virtual bool ValidateDefaultLanguageChange(string refOldValue, string refRequestedValue)
        {
            // String != compares by value, so reassigning the same text is ignored.
            return refOldValue != refRequestedValue;
        }



        public string CurrentLanguage
        {
            get { return m_refCurrentLanguage; }
            protected set
            {
                var refOldValue = m_refCurrentLanguage;
                if (ValidateCurrentLanguageChange(refOldValue, value))
                {
                    m_refCurrentLanguage = value;
                    HandleCurrentLanguageChanged(refOldValue, m_refCurrentLanguage);
                    NotifyPropertyChanged("CurrentLanguage");
                    RaiseCurrentLanguageChanged(refOldValue, m_refCurrentLanguage);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> CurrentLanguageChanged;
        protected void RaiseCurrentLanguageChanged(string refOldValue, string refNewValue)
        {
            var handlerCopy = CurrentLanguageChanged;
            if (handlerCopy != null)
                handlerCopy(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        protected virtual void HandleCurrentLanguageChanged(string refOldValue, string refNewValue)
        {
        }
        /// <summary>
        /// Same value-equality rule as DefaultLanguage; null and the empty string count as
        /// different, so switching between them notifies.
        /// </summary>
        protected virtual bool ValidateCurrentLanguageChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }



        public IFWObservableCollection<LanguageVM> Languages
        {
            get { return m_refLanguages; }
            protected set
            {
                var refOldValue = m_refLanguages;
                if (ValidateLanguagesChange(refOldValue, value))
                {
                    m_refLanguages = value;
                    HandleLanguagesChanged(refOldValue, m_refLanguages);
                    NotifyPropertyChanged("Languages");
                    RaiseLanguagesChanged(refOldValue, m_refLanguages);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<LanguageVM>> LanguagesChanged;
        protected void RaiseLanguagesChanged(IFWObservableCollection<LanguageVM> refOldValue, IFWObservableCollection<LanguageVM> refNewValue)
        {
            var handlerCopy = LanguagesChanged;
            if (handlerCopy != null)
                handlerCopy(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<LanguageVM>>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Override hook that receives the replaced collection, for example the one Stop has
        /// cleared, before listeners are told.
        /// </summary>
        protected virtual void HandleLanguagesChanged(IFWObservableCollection<LanguageVM> refOldValue, IFWObservableCollection<LanguageVM> refNewValue)
        {
        }
        protected virtual bool ValidateLanguagesChange(IFWObservableCollection<LanguageVM> refOldValue, IFWObservableCollection<LanguageVM> refRequestedValue)
        {
            // ReferenceEquals means a different collection with identical items still counts as a
            // change, while null to null does not.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        #endregion

        #endregion
    }
}
