/*
 * Requests a change of presentation language when invoked, taking the language name from a
 * ChangeLanguageModel. The VM does not switch the language itself. Invoke raises
 * PresentationVM.ChangeLanguageRequestedEvent as a tree event carrying Language, and whatever
 * handles that event does the switch. Language is filled when Model is set and again whenever the
 * model reports a "Language" property change.
 */
using SellaNex.Assets.Attachments;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Describes a View model for changing the language.
    /// </summary>
    public class ChangeLanguageActionVM : AbstractActionVM
    {
        #region Language Property

        /// <summary>
        /// Holds the language name.
        /// </summary>
        protected string m_refLanguage;

        /// <summary>
        /// Gets or sets the LanguageName property.
        /// </summary>
        public string Language
        {
            get { return m_refLanguage; }
            set
            {
                // Comparison is by string value, so resending the same name raises no
                // PropertyChanged.
                if (m_refLanguage != value)
                {
                    m_refLanguage = value;
                    NotifyPropertyChanged("Language");
                }
            }
        }

        #endregion 

        /// <summary>
        /// Instantiate the VM.
        /// </summary>
        public ChangeLanguageActionVM()
            : base()
        {
        }

        public override void Invoke(IActionArguments refArguments)
        {
            // The event is raised even when Language is null or empty, since no check is made
            // here.
            RaiseEvent(new IFWTreeEventArgs<string>(PresentationVM.ChangeLanguageRequestedEvent, this, Language));            
        }

        public override void Dispose()
        {
            base.Dispose();
            Model = null;
        }

        #region public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)

        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                // This runs after the base has subscribed and synced Delay, so later "Language"
                // notifications from the model update the same property.
                SynchronizeVMFromModel("Language");
            }
        }

        /// <summary>
        /// Instantiate the VM with its <see cref="ServicesLocator"/>, <see cref="AttachedObject"/> and associated <paramref name="refModel"/>
        /// </summary>
        public ChangeLanguageActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, ChangeLanguageModel refModel)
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
            // Any other model type stops here, after the base has handled Delay.
            ChangeLanguageModel language = Model as ChangeLanguageModel;
            if (language == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Language":
                    // Unlike Url in CallUrlActionVM, the model's value is copied even when it is
                    // null, which clears Language.
                    Language = language.Language;
                    break;
            }
        }
        #endregion public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
    }
}
