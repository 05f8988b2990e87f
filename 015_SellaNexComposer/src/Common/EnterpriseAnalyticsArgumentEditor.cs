/*
 * A view model for editing one named argument of a design action. It holds the argument's name,
 * title, error state and name suggestions, and wraps a NamedValueViewForEditionVM built from the
 * argument's own editor. Most setters follow one pattern: ignore an equal value, run a Handle
 * hook, notify by property name, then raise a typed event carrying the old and new values. The
 * binding service client and view type are copied into the wrapped value editor whenever either
 * side changes, so the inner editor follows this object's settings. The delete command only
 * announces the current name through ParameterRemoved; this class removes nothing itself.
 */
using System;
using System.Collections.Generic;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
  /// <summary>
  /// NotifyPropertyChanged and the overridden Dispose come from the IFWViewModel base.
  /// </summary>
  public class EnterpriseAnalyticsArgumentEditor : IFWViewModel
  {
    /// <summary>
    /// Assigned only by the constructor, which passes it on to the value editor it builds.
    /// </summary>
    public IIFWServicesLocator ServicesLocator
    {
      get { return m_refServicesLocator; }
      private set
      {
        if (m_refServicesLocator == value)
          return;

        m_refServicesLocator = value;
      }
    }

    public string ParameterTitle
    {
      get { return m_refParameterTitle; }
      set
      {
        if (m_refParameterTitle == value)
          return;

        m_refParameterTitle = value;

        NotifyPropertyChanged("ParameterTitle");
      }
    }

    /// <summary>
    /// The old value is captured before the equality check so the hook can detach it. The hook runs
    /// before any notification, so listeners always see an editor that is already wired.
    /// </summary>
    public NamedValueViewForEditionVM ParameterValueEdition
    {
      get { return m_refParameterValueEdition; }
      set
      {
        NamedValueViewForEditionVM refOldValue = m_refParameterValueEdition;
        if (m_refParameterValueEdition == value)
          return;

        m_refParameterValueEdition = value;
        HandleParameterValueEditionChanged(refOldValue, m_refParameterValueEdition);

        NotifyPropertyChanged("ParameterValueEdition");

        RaiseParameterValueEditionChanged(refOldValue, m_refParameterValueEdition);
      }
    }
    public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> ParameterValueEditionChanged;
    protected void RaiseParameterValueEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
    {
      if (ParameterValueEditionChanged != null)
        ParameterValueEditionChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Changing the client pushes it straight into the current value editor through
    /// HandleBindingServiceClientChanged, before listeners are told.
    /// </summary>
    public BindingServiceClientVM BindingServiceClient
    {
      get { return m_refBindingServiceClient; }
      set
      {
        BindingServiceClientVM refOldValue = m_refBindingServiceClient;
        if (m_refBindingServiceClient == value)
          return;

        m_refBindingServiceClient = value;
        HandleBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);

        NotifyPropertyChanged("BindingServiceClient");

        RaiseBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
      }
    }
    public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;
    protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
    {
      if (BindingServiceClientChanged != null)
        BindingServiceClientChanged(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
    }

    /// <summary>
    /// The constructor never sets ViewType, so a new value editor receives the enum's default value
    /// until a caller assigns one.
    /// </summary>
    public NamedValueViewTypes ViewType
    {
      get { return m_refViewType; }
      set
      {
        NamedValueViewTypes refOldValue = m_refViewType;
        if (m_refViewType == value)
          return;

        m_refViewType = value;
        HandleViewTypeChanged(refOldValue, m_refViewType);

        NotifyPropertyChanged("ViewType");

        RaiseViewTypeChanged(refOldValue, m_refViewType);
      }
    }
    public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;
    protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
    {
      if (ViewTypeChanged != null)
        ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
    }

    /// <summary>
    /// This setter has no hook. Replacing the argument after construction does not rebuild
    /// ParameterValueEdition, so the inner editor keeps the one created from the first argument.
    /// </summary>
    public DesignActionArgumentVM DesignActionArgument
    {
      get { return m_refDesignActionArgument; }
      set
      {
        DesignActionArgumentVM refOldValue = m_refDesignActionArgument;
        if (m_refDesignActionArgument == value)
          return;

        m_refDesignActionArgument = value;

        NotifyPropertyChanged("DesignActionArgument");

        RaiseDesignActionArgumentChanged(refOldValue, m_refDesignActionArgument);
      }
    }
    public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> DesignActionArgumentChanged;
    protected void RaiseDesignActionArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
    {
      if (DesignActionArgumentChanged != null)
        DesignActionArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Becomes null when the constructor's strArgumentName is omitted. That is also the name
    /// ParameterRemoved would report.
    /// </summary>
    public string ParameterName
    {
      get { return m_refParameterName; }
      set
      {
        string refOldValue = m_refParameterName;
        if (m_refParameterName == value)
          return;

        m_refParameterName = value;

        HandleParameterNameChanged(refOldValue, m_refParameterName);

        NotifyPropertyChanged("ParameterName");

        RaiseParameterNameChanged(refOldValue, m_refParameterName);
      }
    }
    public event IFWPropertyChangedEventHandler<string> ParameterNameChanged;
    protected void RaiseParameterNameChanged(string strOldParameterName, string strNewParameterName)
    {
      if (ParameterNameChanged != null)
        ParameterNameChanged(this, new IFWPropertyChangedEventArgs<string>(strOldParameterName, strNewParameterName));
    }

    /// <summary>
    /// Nothing in this class sets HasError or ErrorMessage. Both are written by callers and only
    /// passed on as notifications.
    /// </summary>
    public bool HasError
    {
      get { return m_bHasError; }
      set
      {
        bool refOldValue = m_bHasError;
        if (m_bHasError == value)
          return;

        m_bHasError = value;

        NotifyPropertyChanged("HasError");

        RaiseHasErrorChanged(refOldValue, m_bHasError);
      }
    }
    public event IFWPropertyChangedEventHandler<bool> HasErrorChanged;
    protected void RaiseHasErrorChanged(bool bOldHasError, bool bNewHasError)
    {
      if (HasErrorChanged != null)
        HasErrorChanged(this, new IFWPropertyChangedEventArgs<bool>(bOldHasError, bNewHasError));
    }

    public string ErrorMessage
    {
      get { return m_refErrorMessage; }
      set
      {
        string refOldValue = m_refErrorMessage;
        if (m_refErrorMessage == value)
          return;

        m_refErrorMessage = value;

        NotifyPropertyChanged("ErrorMessage");

        RaiseErrorMessageChanged(refOldValue, m_refErrorMessage);
      }
    }

    public event IFWPropertyChangedEventHandler<string> ErrorMessageChanged;
    protected void RaiseErrorMessageChanged(string strOldErrorMessage, string strNewErrorMessage)
    {
      if (ErrorMessageChanged != null)
        ErrorMessageChanged(this, new IFWPropertyChangedEventArgs<string>(strOldErrorMessage, strNewErrorMessage));
    }

    /// <summary>
    /// The comparison is by reference. Reassigning the same collection raises nothing, and changes
    /// inside the collection are not reported by this property.
    /// </summary>
    public IEnumerable<string> ParameterNameSuggestions
    {
      get { return m_refParameterNameSuggestions; }
      set
      {
        if (m_refParameterNameSuggestions == value)
          return;

        m_refParameterNameSuggestions = value;
        NotifyPropertyChanged("ParameterNameSuggestions");
      }
    }

    /// <summary>
    /// Built in the constructor and bound to ExecuteDeleteParameterCommand.
    /// </summary>
    public IFWDelegateCommand DeleteParameterCommand { get; protected set; }

    public event EventHandler<IFWGenericEventArgs<string>> ParameterRemoved;
    protected void RaiseParameterRemoved(string strParameterName)
    {
      if (ParameterRemoved != null)
        ParameterRemoved(this, new IFWGenericEventArgs<string>(strParameterName));
    }

    /// <summary>
    /// Assignment order matters. The locator, argument and client must be stored before
    /// ParameterValueEdition is built from them. Setting the client while no value editor exists
    /// makes the forwarding hook skip. Events raised here reach no one, because no handler can be
    /// attached yet.
    /// </summary>
    public EnterpriseAnalyticsArgumentEditor(
      IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument, BindingServiceClientVM refBindingServiceClient, IFWObservableCollection<string> lstParamNames, string strArgumentName = null
    )
    {
      ServicesLocator = refServicesLocator;
      DesignActionArgument = refDesignActionArgument;
      BindingServiceClient = refBindingServiceClient;
      ParameterNameSuggestions = lstParamNames;
      ParameterName = strArgumentName;

      // DesignActionArgument must be non-null by this point, or this line throws
      // NullReferenceException.
      ParameterValueEdition = new NamedValueViewForEditionVM(ServicesLocator, DesignActionArgument.CreateActionArgumentEditor(), BindingServiceClient);
      // This is set on the editor after it has been stored, so no change hook or event is
      // involved.
      ParameterValueEdition.ShowCaption = false;

      // CanExecuteDeleteParameterCommand always returns true, so the command is always enabled.
      DeleteParameterCommand = new IFWDelegateCommand(ExecuteDeleteParameterCommand, CanExecuteDeleteParameterCommand);
    }

    public void ExecuteDeleteParameterCommand(object objParam)
    {
      RaiseParameterRemoved(ParameterName);
    }

    public bool CanExecuteDeleteParameterCommand(object objParam)
    {
      return true;
    }

    /// <summary>
    /// The "EAAd_PVE" key must match in AddReference and RemoveReference so the reference can be
    /// released. For example, replacing editor A with B clears A's client and drops A's reference.
    /// B then gains the reference, the current client and the current ViewType, in that order.
    /// </summary>
    protected virtual void HandleParameterValueEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.BindingServiceClient = null;
        refOldValue.RemoveReference("EAAd_PVE");
      }

      if (refNewValue != null)
      {
        refNewValue.AddReference("EAAd_PVE");

        refNewValue.BindingServiceClient = BindingServiceClient;
        refNewValue.ViewType = ViewType;
      }
    }

    /// <summary>
    /// Only the current value editor is updated. A null client is passed through as null.
    /// </summary>
    protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
    {
      if (ParameterValueEdition != null)
        ParameterValueEdition.BindingServiceClient = refNewValue;
    }

    /// <summary>
    /// This keeps the inner editor's view type equal to this object's, the same way the client is
    /// forwarded.
    /// </summary>
    protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
    {
      if (ParameterValueEdition != null)
        ParameterValueEdition.ViewType = refNewValue;
    }

    /// <summary>
    /// This is an empty hook that subclasses can override. The base class does nothing when the
    /// name changes.
    /// </summary>
    protected virtual void HandleParameterNameChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Clearing the client first sets the inner editor's client to null through the forwarding
    /// hook. Clearing ParameterValueEdition then runs HandleParameterValueEditionChanged, which
    /// releases the "EAAd_PVE" reference. Subscribers still receive both change events during
    /// disposal.
    /// </summary>
    public override void Dispose()
    {
      BindingServiceClient = null;
      ParameterValueEdition = null;
      base.Dispose();
    }

    /// <summary>
    /// All fields except the locator are protected. A subclass that writes them directly bypasses
    /// the hooks, notifications and typed events.
    /// </summary>
    private IIFWServicesLocator m_refServicesLocator;
    protected string m_refParameterTitle;
    protected NamedValueViewForEditionVM m_refParameterValueEdition;
    protected BindingServiceClientVM m_refBindingServiceClient;
    protected NamedValueViewTypes m_refViewType;

    protected DesignActionArgumentVM m_refDesignActionArgument;
    protected string m_refParameterName;
    protected bool m_bHasError = false;
    protected string m_refErrorMessage;
    protected IEnumerable<string> m_refParameterNameSuggestions;
  }
}
