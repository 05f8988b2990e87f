/*
 * Action model holding a language identifier as a string. Its setter checks the requested value,
 * stores it, runs an overridable hook, and then raises the generic and the typed change
 * notifications in that order; copying from another instance routes the source's value through the
 * same setter.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Actions
{
    public class ChangeLanguageModel : ActionModel
    {
        #region Language Property


        public string Language
        {
            get
            {
                return m_strLanguage;
            }
            set
            {
                string refOldValue = m_strLanguage;
                if (ValidateLanguageChange(refOldValue, value))
                {
                    m_strLanguage = value;
                    HandleLanguageChanged(refOldValue, m_strLanguage);

                    NotifyPropertyChanged("Language", refOldValue, value);
                    RaiseLanguageChanged(refOldValue, m_strLanguage);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> LanguageChanged;
        protected void RaiseLanguageChanged(string refOldValue, string refNewValue)
        {
            if (LanguageChanged != null)
            {
                this.LanguageChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateLanguageChange(string refOldValue, string refRequestedValue)
        {
            // String != compares content, so assigning an equal string is ignored and no events
            // fire. Null is accepted whenever the current value is not null.
            return (refOldValue != refRequestedValue);
        }
        protected virtual void HandleLanguageChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion Language Property


        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ChangeLanguageModel)
            {
                ChangeLanguageModel givenChangeLanguageAction = refObj as ChangeLanguageModel;
                if (givenChangeLanguageAction != null)
                {
                    // Unlike the Url copy, a null source value is not skipped here; it replaces
                    // the current language if the current one is not null.
                    Language = givenChangeLanguageAction.Language;
                }
            }
        }

        /// <summary>
        /// Stays null until a language is assigned.
        /// </summary>
        protected string m_strLanguage;
    }
}
