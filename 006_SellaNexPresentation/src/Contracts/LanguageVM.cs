/*
 * Wraps one language entry for binding: a ResourceModel that holds the language and a Uri for its
 * flag image. Each is exposed through a property that stores the value and calls
 * NotifyPropertyChanged only when it differs from the current one.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Presentation.Contracts
{
    /// <summary>
    /// Language view model
    /// </summary>
    public class LanguageVM : IFWViewModel
    {
        #region *** Fields ***

        /// <summary>
        /// m_Language
        /// </summary>
        protected ResourceModel m_refLanguage;
        /// <summary>
        /// m_Flag
        /// </summary>
        protected System.Uri m_refFlag;

        /// <summary>
        /// IFWLanguage ctor
        /// </summary>
        /// <param name="language">Name</param>
        /// <param name="flag">Flag</param>
        public LanguageVM(ResourceModel language, System.Uri flag)
        {
            // Goes through the setters, so the change check and notification also run during
            // construction.
            Language= language;
            Flag = flag;
        }

        #endregion

        #region *** Properties ***

        /// <summary>
        /// Name
        /// </summary>
        public ResourceModel Language
        {
            get { return m_refLanguage; }
            set
            {
                // For ResourceModel this is a reference comparison unless the type overloads the
                // operator; an equal value raises no notification.
                if (m_refLanguage != value)
                {
                    m_refLanguage = value;
                    NotifyPropertyChanged("Language");
                }
            }
        }

        /// <summary>
        /// Flag
        /// </summary>
        public System.Uri Flag
        {
            get { return m_refFlag; }
            set
            {
                // Uri overloads != to compare addresses, so a new Uri with the same address raises
                // no Flag notification.
                if (m_refFlag != value)
                {
                    m_refFlag = value;
                    NotifyPropertyChanged("Flag");
                }
            }
        }

        #endregion
    }
}
