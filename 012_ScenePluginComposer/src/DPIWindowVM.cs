/*
 * View model for a small dialog that holds a bindable DontAsk flag and offers an Ok command whose
 * only effect is to raise CloseEvent, so whatever hosts the dialog decides how to close it.
 */
using SellaNex.MVVM.ViewModel;
using System;
using System.Windows;

namespace Scene.Plugin.Composer
{
    class DPIWindowVM : IFWViewModel
    {
        #region CloseEvent

        public event EventHandler CloseEvent;

        #endregion

        #region DontAsk

        private bool m_refDontAsk;
        public bool DontAsk
        {
            get
            {
                return m_refDontAsk;
            }
            set
            {
                m_refDontAsk = value;
                // The change notice is raised on every set, even when the value has not changed.
                NotifyPropertyChanged("DontAsk");
            }
        }

        #endregion


        #region Commands

        public IFWDelegateCommand OkCommand
        {
            get
            {
                // A new command object is built on each read, so bindings that read the property
                // twice get two different instances.
                return new IFWDelegateCommand(ExecuteOkCommand);
            }
        }

        private void ExecuteOkCommand(object o)
        {
            // With no subscriber the Ok command does nothing.
            if (CloseEvent != null)
            {
                CloseEvent(this, new EventArgs());
            }
        }

        #endregion
    }
}
