/*
 * Gives every target entry a caption, a bindable selection flag and a Select command that raises a
 * Selected tree event. Handlers attach through the Selected event under the shared static key, and
 * running the command raises that event with the entry as its source. The command itself leaves
 * IsSelected unchanged.
 */
#region Using Directives

using SellaNex.Composer.Common.ViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public abstract class TargetPresentationEntryVM : TargetMenuEntryVM
    {
        #region Members

        protected bool m_refIsSelected;
        protected IFWDelegateCommand m_refSelect;

        /// <summary>
        /// One static key is shared by all entries, and the Selected accessors and RaiseSelected
        /// must use this same key for handlers to be found.
        /// </summary>
        public static IFWTreeEvent SelectedTreeEvent = new IFWTreeEvent("Selected", IFWRoutingMode.Direct);

        #endregion

        /// <summary>
        /// Each subclass supplies its own text, either fixed or computed on read.
        /// </summary>
        public abstract string PresentationCaption { get; }

        #region Properties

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

        #endregion

        #region Events

        public event IFWTreeEventHandler Selected
        {
            add
            {
                AddTreeEventHandler(SelectedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(SelectedTreeEvent, value);
            }
        }

        #endregion

        #region RaiseX methods

        protected void RaiseSelected()
        {
            RaiseEvent(new IFWTreeEventArgs(SelectedTreeEvent, this));
        }

        #endregion

        #region Commands

        public IFWDelegateCommand Select
        {
            get { return m_refSelect; }
            set
            {
                if(m_refSelect != value)
                {
                    m_refSelect = value;
                    NotifyPropertyChanged("Select");
                }
            }
        }

        #endregion

        #region Constructors

        public TargetPresentationEntryVM()
        {
            // The command is created in the base constructor, so every subclass gets a working
            // Select without wiring its own.
            Select = new IFWDelegateCommand(ExecuteSelect);
        }

        #endregion

        #region Action handlers

        protected void ExecuteSelect(object refParameters)
        {
            RaiseSelected();
        }

        #endregion
    }
}
