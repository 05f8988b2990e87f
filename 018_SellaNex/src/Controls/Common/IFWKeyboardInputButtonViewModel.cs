/*
 * Holds the text that a keyboard input button produces under each modifier state (none, Shift,
 * Ctrl, Alt, AltGr, Alt with Shift), plus a diacritic flag, as seven properties built on one
 * pattern. Each setter passes the old and requested values to a virtual Validate method and stores
 * the new value only when that returns true. It then calls a virtual Handle hook, sends the base
 * class's name-based change notification, and raises a typed event carrying the old and new
 * values. Derived classes change this behavior by overriding the Validate and Handle pairs.
 */
using SellaNex.MVVM.ViewModel;

using System;

using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Controls.Common
{
  /// <summary>
  /// Every property starts as false or String.Empty, so a newly created button yields empty text
  /// for every modifier until values are assigned.
  /// </summary>
  public class IFWKeyboardInputButtonViewModel : IFWAbstractKeyboardButtonViewModel
  {
    #region Members

    /// <summary>
    /// Backs IgnoreDiacritic; a derived class writing this field directly skips validation, the
    /// Handle hook and both notifications.
    /// </summary>
    protected bool m_refIgnoreDiacritic = false;

    #endregion

    #region Properties

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates ...", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public bool IgnoreDiacritic
    {
      get
      {
        return m_refIgnoreDiacritic;
      }
      set
      {
        // The old value is captured before assignment so that both the hook and the event can
        // report both sides of the change.
        bool refOldValue = m_refIgnoreDiacritic;
        // With the default validator, assigning the current value again (true over true) does
        // nothing: there is no hook call, no notification and no event.
        if (ValidateIgnoreDiacriticChange(refOldValue, value))
        {
          m_refIgnoreDiacritic = value;

          // The field already holds the new value at this point, so an override that reads
          // IgnoreDiacritic inside the hook sees the new value, not the old one.
          HandleIgnoreDiacriticChanged(refOldValue, m_refIgnoreDiacritic);

          // notify property changed
          this.NotifyPropertyChanged("IgnoreDiacritic");

          // raise property changed
          RaiseIgnoreDiacriticChanged(refOldValue, m_refIgnoreDiacritic);
        }
      }
    }

    /// <summary>
    /// Raised last in the setter, after NotifyPropertyChanged; a change from false to true arrives
    /// as arguments (false, true).
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> IgnoreDiacriticChanged;

    protected void RaiseIgnoreDiacriticChanged(bool refOldValue, bool refNewValue)
    {
      // With no subscribers the raise is skipped instead of invoking a null delegate.
      if (IgnoreDiacriticChanged != null)
      {
        IgnoreDiacriticChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Returning false vetoes the assignment completely, and nothing is stored or announced;
    /// overrides can reject values here.
    /// </summary>
    protected virtual bool ValidateIgnoreDiacriticChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    /// <summary>
    /// Empty by default; it runs before any listener hears of the change, so state updated here is
    /// already in place when the notification handlers run.
    /// </summary>
    protected virtual void HandleIgnoreDiacriticChanged(bool refOldValue, bool refNewValue)
    {
    }

    /// <summary>
    /// Text produced when no modifier is held; it starts as String.Empty, not null.
    /// </summary>
    protected string m_refDefaultKeyValue = String.Empty;

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates the string for this key when no system key are pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public string DefaultKeyValue
    {
      get
      {
        return m_refDefaultKeyValue;
      }
      set
      {
        string refOldValue = m_refDefaultKeyValue;
        // String inequality compares content, so an equal string from another instance is ignored.
        // A null assigned over String.Empty counts as a change and is stored.
        if (ValidateDefaultKeyValueChange(refOldValue, value))
        {
          m_refDefaultKeyValue = value;

          HandleDefaultKeyValueChanged(refOldValue, m_refDefaultKeyValue);

          // notify property changed
          this.NotifyPropertyChanged("DefaultKeyValue");

          // raise property changed
          RaiseDefaultKeyValueChanged(refOldValue, m_refDefaultKeyValue);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> DefaultKeyValueChanged;

    protected void RaiseDefaultKeyValueChanged(string refOldValue, string refNewValue)
    {
      if (DefaultKeyValueChanged != null)
      {
        DefaultKeyValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Default validator for DefaultKeyValue; the comparison is ordinal and case-sensitive, so "a"
    /// replacing "A" counts as a change.
    /// </summary>
    protected virtual bool ValidateDefaultKeyValueChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleDefaultKeyValueChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Text produced while Shift is held; it follows the same validate, store, hook, notify and
    /// raise order as DefaultKeyValue.
    /// </summary>
    protected string m_refShiftKeyValue = String.Empty;

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates the value of this key when Shift is pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public string ShiftKeyValue
    {
      get
      {
        return m_refShiftKeyValue;
      }
      set
      {
        string refOldValue = m_refShiftKeyValue;
        // An override of ValidateShiftKeyValueChange returning false here leaves ShiftKeyValue
        // unchanged, with no event.
        if (ValidateShiftKeyValueChange(refOldValue, value))
        {
          m_refShiftKeyValue = value;

          HandleShiftKeyValueChanged(refOldValue, m_refShiftKeyValue);

          // notify property changed
          this.NotifyPropertyChanged("ShiftKeyValue");

          // raise property changed
          RaiseShiftKeyValueChanged(refOldValue, m_refShiftKeyValue);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> ShiftKeyValueChanged;

    protected void RaiseShiftKeyValueChanged(string refOldValue, string refNewValue)
    {
      if (ShiftKeyValueChanged != null)
      {
        ShiftKeyValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateShiftKeyValueChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleShiftKeyValueChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Text produced while Ctrl is held; it starts empty like the other key values.
    /// </summary>
    protected string m_refCtrlKeyValue = String.Empty;

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates the value of the key when Ctrl key is pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public string CtrlKeyValue
    {
      get
      {
        return m_refCtrlKeyValue;
      }
      set
      {
        string refOldValue = m_refCtrlKeyValue;
        if (ValidateCtrlKeyValueChange(refOldValue, value))
        {
          m_refCtrlKeyValue = value;

          // Called after the field is set and before any listener is told, like every Handle hook
          // in this class.
          HandleCtrlKeyValueChanged(refOldValue, m_refCtrlKeyValue);

          // notify property changed
          this.NotifyPropertyChanged("CtrlKeyValue");

          // raise property changed
          RaiseCtrlKeyValueChanged(refOldValue, m_refCtrlKeyValue);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> CtrlKeyValueChanged;

    protected void RaiseCtrlKeyValueChanged(string refOldValue, string refNewValue)
    {
      if (CtrlKeyValueChanged != null)
      {
        CtrlKeyValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateCtrlKeyValueChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleCtrlKeyValueChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Text produced while Alt is held; it is stored separately from AltShiftKeyValue, and nothing
    /// here derives one from the other.
    /// </summary>
    protected string m_refAltKeyValue = String.Empty;

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates the value of the key when Alt key is pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public string AltKeyValue
    {
      get
      {
        return m_refAltKeyValue;
      }
      set
      {
        string refOldValue = m_refAltKeyValue;
        if (ValidateAltKeyValueChange(refOldValue, value))
        {
          m_refAltKeyValue = value;

          HandleAltKeyValueChanged(refOldValue, m_refAltKeyValue);

          // notify property changed
          this.NotifyPropertyChanged("AltKeyValue");

          // raise property changed
          RaiseAltKeyValueChanged(refOldValue, m_refAltKeyValue);
        }
      }
    }

    /// <summary>
    /// Like the other typed events, it fires only when the validator accepted the change, so
    /// subscribers never see equal old and new values under the default rule.
    /// </summary>
    public event IFWPropertyChangedEventHandler<string> AltKeyValueChanged;

    protected void RaiseAltKeyValueChanged(string refOldValue, string refNewValue)
    {
      if (AltKeyValueChanged != null)
      {
        AltKeyValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateAltKeyValueChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleAltKeyValueChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Text produced while AltGr is held; it is independent of the separate Alt and Ctrl values.
    /// </summary>
    protected string m_refAltGrKeyValue = String.Empty;

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates the value of the key when AltGr key is pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public string AltGrKeyValue
    {
      get
      {
        return m_refAltGrKeyValue;
      }
      set
      {
        string refOldValue = m_refAltGrKeyValue;
        if (ValidateAltGrKeyValueChange(refOldValue, value))
        {
          m_refAltGrKeyValue = value;

          HandleAltGrKeyValueChanged(refOldValue, m_refAltGrKeyValue);

          // notify property changed
          this.NotifyPropertyChanged("AltGrKeyValue");

          // raise property changed
          RaiseAltGrKeyValueChanged(refOldValue, m_refAltGrKeyValue);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> AltGrKeyValueChanged;

    protected void RaiseAltGrKeyValueChanged(string refOldValue, string refNewValue)
    {
      if (AltGrKeyValueChanged != null)
      {
        AltGrKeyValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateAltGrKeyValueChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    protected virtual void HandleAltGrKeyValueChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Text produced while Alt and Shift are held together; it is its own property and is not
    /// combined from AltKeyValue and ShiftKeyValue.
    /// </summary>
    protected string m_refAltShiftKeyValue = String.Empty;

    [IFWViewModelInterfaceProperty]
    [IFWComposerAttribute(Description = "Indicates the value when Alt and Shift keys are pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    public string AltShiftKeyValue
    {
      get
      {
        return m_refAltShiftKeyValue;
      }
      set
      {
        string refOldValue = m_refAltShiftKeyValue;
        // The same ordinal content comparison applies: reassigning "x" over "x" is ignored, but
        // "x" over "X" goes through.
        if (ValidateAltShiftKeyValueChange(refOldValue, value))
        {
          m_refAltShiftKeyValue = value;

          HandleAltShiftKeyValueChanged(refOldValue, m_refAltShiftKeyValue);

          // notify property changed
          this.NotifyPropertyChanged("AltShiftKeyValue");

          // raise property changed
          RaiseAltShiftKeyValueChanged(refOldValue, m_refAltShiftKeyValue);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> AltShiftKeyValueChanged;

    protected void RaiseAltShiftKeyValueChanged(string refOldValue, string refNewValue)
    {
      if (AltShiftKeyValueChanged != null)
      {
        AltShiftKeyValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateAltShiftKeyValueChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    /// <summary>
    /// This is the last of the empty hooks; overriding it is the way to react to an accepted
    /// AltShiftKeyValue change before notifications go out.
    /// </summary>
    protected virtual void HandleAltShiftKeyValueChanged(string refOldValue, string refNewValue)
    {
    }
    #endregion
  }
}
