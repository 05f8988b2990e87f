/*
 * View model used as the busy window's content; each setter stores the value and raises a change
 * notification with the property's name so bound views refresh.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Services
{
    public class WaitingDialogVM : IFWViewModel
    {
        /// <summary>
        /// Text shown until a caller sets a state through SetState.
        /// </summary>
        string m_strState = "Waiting...";
        int m_progress;
        bool m_bIsProgressShown;

        #region String Properties

        public string State 
        { 
            get { return m_strState; } 
            set { m_strState = value; NotifyPropertyChanged("State");} 
        }
        #endregion

        #region int  Properties
        public int Progress 
        { 
            get { return m_progress; } 
            set { m_progress = value; NotifyPropertyChanged("Progress"); } 
        }
        #endregion
        #region bool Properties
        public bool IsProgressShown
        {
            get { return m_bIsProgressShown; }
            set { m_bIsProgressShown = value; NotifyPropertyChanged("IsProgressShown"); }
        }
        #endregion
    }
}
