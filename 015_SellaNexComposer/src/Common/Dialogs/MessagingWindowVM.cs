/*
 * Runs a countdown for a messaging window: StartCountdown starts a one-second DispatcherTimer
 * whose ticks lower TimerDuration to zero, and each change rewrites the button label with the
 * seconds left. The skip command is enabled only at zero and raises the base cancel event.
 * TimerDuration must be set before StartCountdown, since the ticks only count down from its
 * current value.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Composer.Common.States;
using SellaNex.Licensing;
using CyleRex;


namespace SellaNex.Composer.Common.Dialogs
{
    public class MessagingWindowVM : WindowContent
    {

    private DispatcherTimer m_refdispatcherTimer;

    #region Constructors

    /// <summary>
    /// Assigning through the State setter means a state equal to the field's default value is
    /// neither stored nor announced.
    /// </summary>
    public MessagingWindowVM(MessagingWindowState state)
      : base()
    {
      this.State = state;
      this.m_cmdSkipMessagingWindowCommand = new IFWDelegateCommand(ExecuteSkipMessagingWindowCommand, CanExecuteSkipMessagingWindowCommand);
    }

    #endregion


    #region Properties

    protected NetMessagingWindow m_refServerMessagingWindow;
    public NetMessagingWindow ServerMessagingWindow
    {
      get
      {
        return m_refServerMessagingWindow;
      }
      set
      {
        m_refServerMessagingWindow = value;
        NotifyPropertyChanged("ServerMessagingWindow");
      }
    }

    protected Uri m_refWindowMessageUrl;
    public Uri WindowMessageUrl
    {
      get
      {
        return m_refWindowMessageUrl;
      }
      set
      {
        m_refWindowMessageUrl = value;
        NotifyPropertyChanged("WindowMessageUrl");
      }
    }

    protected int m_refTimerDuration;
    public int TimerDuration
    {
      get
      {
        return m_refTimerDuration;
      }
      set
      {
        int refOldValue = m_refTimerDuration;
        m_refTimerDuration = value;
        HandleTimerDurationChanged(refOldValue, m_refTimerDuration);
        NotifyPropertyChanged("TimerDuration");
      }
    }

    /// <summary>
    /// A positive value shows the seconds left, e.g. 5 gives "Enter Composer (5)"; zero restores
    /// the plain label; a negative value leaves the label as it was. TimerDuration already holds
    /// the new value here.
    /// </summary>
    protected void HandleTimerDurationChanged(int refOldValue, int refNewValue)
    {
      if (refNewValue <= 0)
      {
        if (refNewValue == 0)
          EnterComposerButtonText = "Enter Composer";
      }
      else
        EnterComposerButtonText = "Enter Composer (" + TimerDuration.ToString() + ")";
    }

    protected string m_refEnterComposerButtonText = "Enter Composer";
    public string EnterComposerButtonText
    {
      get
      {
        return m_refEnterComposerButtonText;
      }
      set
      {
        m_refEnterComposerButtonText = value;
        NotifyPropertyChanged("EnterComposerButtonText");
      }
    }

    protected string m_refOpeningPath = "None";
    public string OpeningPath
    {
      get
      {
        return m_refOpeningPath;
      }
      set
      {
        m_refOpeningPath = value;
        NotifyPropertyChanged("OpeningPath");
      }
    }
    
    protected MessagingWindowState m_refState;
    public MessagingWindowState State
    {
      get
      {
        return m_refState;
      }
      set
      {
        // Only a value that passes ValidateStateChange is applied, and then the HandleStateChanged
        // hook runs before both the property notification and the StateChanged event.
        MessagingWindowState refOldValue = m_refState;

        if (ValidateStateChange(refOldValue, value))
        {
          m_refState = value;

          HandleStateChanged(refOldValue, m_refState);
          NotifyPropertyChanged("State");
          RaiseStateChanged(refOldValue, m_refState);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<MessagingWindowState> StateChanged;
    protected void RaiseStateChanged(MessagingWindowState refOldValue, MessagingWindowState refNewValue)
    {
      if (StateChanged != null)
        StateChanged(this, new IFWPropertyChangedEventArgs<MessagingWindowState>(refOldValue, refNewValue));
    }

    protected virtual bool ValidateStateChange(MessagingWindowState refOldValue, MessagingWindowState refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleStateChanged(MessagingWindowState refOldValue, MessagingWindowState refNewValue)
    {
    }

    /// <summary>
    /// False when no license service instance exists; otherwise true only for the edition level
    /// string "FREE".
    /// </summary>
    public bool IsFreeEdition
    {
      get
      {
        return (IFWLicenseService.Instance != null
                && (IFWLicenseService.Instance.EditionLevel == "FREE") );
      }
    }
    #endregion


    #region Command Properties

    protected IFWDelegateCommand m_cmdSkipMessagingWindowCommand;
    public virtual IFWDelegateCommand SkipMessagingWindowCommand
    {
      get
      {
        return m_cmdSkipMessagingWindowCommand;
      }
    }

    protected void ExecuteSkipMessagingWindowCommand(object objArguments)
    {
      base.RaiseCancelEvent(null);
    }

    /// <summary>
    /// True only at exactly zero, which also holds before any duration is set, since the field
    /// starts at 0.
    /// </summary>
    protected virtual bool CanExecuteSkipMessagingWindowCommand(object objArguments)
    {
      return (TimerDuration == 0);
    }
    #endregion

    #region DelegateCommands

    public void StartCountdown()
    {
      // The timer binds to the calling thread's dispatcher, so its ticks run on that thread and
      // can update bound properties.
      m_refdispatcherTimer = new DispatcherTimer();
      m_refdispatcherTimer.Tick += new EventHandler(OnDispatcherTimerTick);
      m_refdispatcherTimer.Interval = new TimeSpan(0, 0, 1);
      m_refdispatcherTimer.Start();
    }


    /// <summary>
    /// Raised by the DispatcherTimer
    /// At each tick the countdown is decremented; the timer stops once it reaches zero
    /// </summary>
    private void OnDispatcherTimerTick(object sender, EventArgs e)
    {

      // Trace from 3: ticks go 3 to 2, then 2 to 1, then 1 - 1 = 0 takes this branch. A start at
      // zero or below also ends here on the first tick, clamped to 0.
      if (TimerDuration - 1 <= 0)
      {
        TimerDuration = 0;
        // Makes the CommandManager ask command sources to re-query CanExecute, so the skip command
        // can become enabled now rather than after the next input event.
        CommandManager.InvalidateRequerySuggested();

        m_refdispatcherTimer.Stop();
        m_refdispatcherTimer = null;
      }
      else
        TimerDuration--;
    }

    #endregion

 }
}
