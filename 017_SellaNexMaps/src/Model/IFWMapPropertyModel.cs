/*
 * Wraps a single untyped value with the same set pipeline as the other models: overridable check,
 * store, hook, generic notification, then a typed event with old and new values.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Model
{
  public class IFWMapPropertyModel : IFWModel
  {
    protected object m_refValue;

    public object Value
    {
      get { return this.m_refValue; }
      set
      {
        object _refOldValue = this.m_refValue;
        if( ValidateValueChange(_refOldValue, value) )
        {
          this.m_refValue = value;

          HandleValueChanged(_refOldValue, this.m_refValue);
          NotifyPropertyChanged("Value");
          RaiseValueChanged(_refOldValue, this.m_refValue);

        }
      }
    }

    // Value

    public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<object> ValueChanged = null;
    protected void RaiseValueChanged(object refOldValue, object refNewValue)
    {
      if( this.ValueChanged != null )
        this.ValueChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
    }
    /// <summary>
    /// Compares object references, so two separately boxed equal numbers, such as 5 and 5, count as
    /// a change and fire both notifications.
    /// </summary>
    protected virtual bool ValidateValueChange(object refOldValue, object refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleValueChanged(object refOldValue, object refNewValue)
    {
    }
  }
}
