using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Edition of the trigger and its actions shown by the triggers and actions window; offered as the
    /// ITriggerActionWindowService that the interactivity panel and the action editors resolve.
    /// </summary>
    public class TriggerActionsEditionVM : ActionsEditionVM, ITriggerActionWindowService
    {
        #region IsMinimized

        protected bool m_bIsMinimized;

        /// <summary>
        /// Gets or sets whether the trigger and action window is shown minimized.
        /// </summary>
        public bool IsMinimized
        {
            get { return this.m_bIsMinimized; }
            set
            {
                if (this.m_bIsMinimized != value)
                {
                    this.m_bIsMinimized = value;
                    this.NotifyPropertyChanged("IsMinimized");
                }
            }
        }
        #endregion IsMinimized
        #region IsTimelineVisible

        protected bool m_bIsTimelineVisible;

        /// <summary>
        /// Indicates whether the views must display the visuals with the timeline or without it.
        /// </summary>
        public bool IsTimelineVisible
        {
            get { return this.m_bIsTimelineVisible; }
            set
            {
                bool bOldValue = this.m_bIsTimelineVisible;
                if (this.m_bIsTimelineVisible != value)
                {
                    this.m_bIsTimelineVisible = value;
                    // The timeline of the edited trigger exists while it is shown; hiding it disposes it.
                    this.ActionsTimelineEdition = value ? new ActionsTimelineEditionVM(this.ServicesLocator, this) { DesignComposite = this.DesignComposite, Trigger = this.Trigger } : null;
                    this.NotifyPropertyChanged("IsTimelineVisible");
                    if (this.IsTimelineVisibleChanged != null)
                    {
                        this.IsTimelineVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(bOldValue, this.m_bIsTimelineVisible));
                    }
                }
            }
        }

        /// <summary>
        ///  Identifies the IsTimelineVisibleChanged delegate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsTimelineVisibleChanged;
        #endregion IsTimelineVisible
        #region ActionsTimelineEdition

        protected ActionsTimelineEditionVM m_refActionsTimelineEdition;

        /// <summary>
        /// Timeline of the edited trigger's actions, while the timeline is visible; the one it replaces is disposed.
        /// </summary>
        public ActionsTimelineEditionVM ActionsTimelineEdition
        {
            get { return this.m_refActionsTimelineEdition; }
            protected set
            {
                if (this.m_refActionsTimelineEdition != value)
                {
                    if (this.m_refActionsTimelineEdition != null)
                    {
                        this.m_refActionsTimelineEdition.Dispose();
                    }
                    this.m_refActionsTimelineEdition = value;
                    this.NotifyPropertyChanged("ActionsTimelineEdition");
                }
            }
        }
        #endregion ActionsTimelineEdition
        #region Commands

        /// <summary>
        /// Command to show the timeline in the edit trigger view.
        /// </summary>
        public IFWDelegateCommand ShowTimeline { get; set; }

        /// <summary>
        /// Command to hide the timeline in the edit trigger view.
        /// </summary>
        public IFWDelegateCommand HideTimeline { get; set; }

        /// <summary>
        /// Command to show or hide the timeline in the edit trigger view.
        /// </summary>
        public IFWDelegateCommand ToggleTimeline { get; set; }
        #endregion Commands

        /// <summary>
        /// Constructor of TriggerActionsEditionVM
        /// </summary>
        /// <param name="refServicesLocator">Services Container that you can access to retrieve easily all the services of the application</param>
        public TriggerActionsEditionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.ShowTimeline = new IFWDelegateCommand(o => this.IsTimelineVisible = true);
            this.HideTimeline = new IFWDelegateCommand(o => this.IsTimelineVisible = false);
            this.ToggleTimeline = new IFWDelegateCommand(o => this.IsTimelineVisible = !this.IsTimelineVisible);
        }

        /// <summary>
        /// The timeline follows the edited composite.
        /// </summary>
        protected override void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            base.HandleDesignCompositeChanged(refOldValue, refNewValue);
            if (this.ActionsTimelineEdition != null)
            {
                this.ActionsTimelineEdition.DesignComposite = refNewValue;
            }
        }

        /// <summary>
        /// The timeline follows the edited trigger.
        /// </summary>
        protected override void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            base.HandleTriggerChanged(refOldValue, refNewValue);
            if (this.ActionsTimelineEdition != null)
            {
                this.ActionsTimelineEdition.Trigger = refNewValue;
            }
        }

        /// <summary>
        /// Disposes the timeline, then the edition.
        /// </summary>
        public override void Dispose()
        {
            this.ActionsTimelineEdition = null;
            base.Dispose();
        }
    }
}
