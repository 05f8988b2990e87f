/*
 * Holds the editable settings of a repeated action, namely duration, delay, auto-reverse and a
 * selection flag, as bindable properties. Each setter compares the incoming value with the stored
 * one and raises a change named after the property only when the two differ.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel;
using System;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public class RepeatedAction : IFWViewModel
    {
        #region Members

        /// <summary>
        /// Until they are set, both spans are zero and both flags are false, the default values of
        /// their types.
        /// </summary>
        protected System.TimeSpan m_refDuration;
        protected bool m_refIsSelected;
        protected System.TimeSpan m_refDelay;
        protected bool m_refIsAutoReverse;

        #endregion

        #region Properties

        public TimeSpan Duration
        {
            get { return m_refDuration; }
            set
            {
                // TimeSpan compares by ticks, so assigning an equal span that was built a
                // different way raises no notification.
                if (m_refDuration != value)
                {
                    m_refDuration = value;
                    NotifyPropertyChanged("Duration");

                }
            }
        }

        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                if(m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public TimeSpan Delay
        {
            get { return m_refDelay; }
            set
            {
                if(m_refDelay != value)
                {
                    m_refDelay = value;
                    NotifyPropertyChanged("Delay");
                }
            }
        }

        public bool IsAutoReverse
        {
            get { return m_refIsAutoReverse; }
            set
            {
                if(m_refIsAutoReverse != value)
                {
                    m_refIsAutoReverse = value;
                    NotifyPropertyChanged("IsAutoReverse");
                }
            }
        }

        #endregion
    }
}
