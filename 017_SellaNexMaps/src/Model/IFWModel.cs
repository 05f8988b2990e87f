/*
 * Base for the map models, adding GUID, Tag and Name on top of the tree view model base. Each
 * setter records the old value and stores the new one. It then calls NotifyPropertyChanged with
 * the property name and raises its own typed event carrying the old and new values. GUID and Tag
 * compare inline and start as empty strings. Name starts null and goes through the overridable
 * ValidateNameChange and HandleNameChanged.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Model
{
  public class IFWModel : IFWTreeViewModel
  {
    protected string m_refGUID = "";

    public string GUID
    {
      get { return this.m_refGUID; }
      set
      {
        string _refOldValue = this.m_refGUID;
        // There is no overridable hook here, so a subclass can only react to a GUID change through
        // GUIDChanged or the generic notification, and cannot veto it.
        if( this.m_refGUID != value )
        {
          this.m_refGUID = value;

          NotifyPropertyChanged("GUID");
          RaiseGUIDChanged(_refOldValue, this.m_refGUID);

        }
      }
    }
    protected string m_refTag = "";

    public string Tag
    {
      get { return this.m_refTag; }
      set
      {
        string _refOldValue = this.m_refTag;
        if( this.m_refTag != value )
        {
          this.m_refTag = value;

          NotifyPropertyChanged("Tag");
          RaiseTagChanged(_refOldValue, this.m_refTag);

        }
      }
    }
    protected string m_refName;
    public string Name
    {
      get { return this.m_refName; }
      set
      {
        string _refOldValue = this.m_refName;
        // Setting null on a new instance does nothing, since null equals the initial null field.
        if( ValidateNameChange(_refOldValue, value) )
        {
          this.m_refName = value;

          HandleNameChanged(_refOldValue, this.m_refName);
          NotifyPropertyChanged("Name");
          RaiseNameChanged(_refOldValue, this.m_refName);

        }
      }
    }

    // GUID
    public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> GUIDChanged = null;
    protected void RaiseGUIDChanged(string refOldValue, string refNewValue)
    {
      if( this.GUIDChanged != null )
        this.GUIDChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    // Tag

    public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> TagChanged = null;
    protected void RaiseTagChanged(string refOldValue, string refNewValue)
    {
      if( this.TagChanged != null )
        this.TagChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    // Name

    public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> NameChanged = null;
    protected void RaiseNameChanged(string refOldValue, string refNewValue)
    {
      if( this.NameChanged != null )
        this.NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }
    /// <summary>
    /// Returning false drops the new value silently, with no field change and no notification.
    /// </summary>
    protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
    {
    }
  }
}
