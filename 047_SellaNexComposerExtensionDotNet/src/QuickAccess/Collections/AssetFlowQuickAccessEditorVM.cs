/*
 * Exposes three property editors, each looked up by name from PropertiesView, as bindable
 * properties of a quick-access view model built on FocusedCollectionQuickAccessEditorVM.
 * UpdateEditors runs the base refresh first, then assigns each editor through its property setter.
 * Each setter asks a virtual Validate method whether the change may happen, stores the value,
 * calls a virtual Handle hook, raises the general property-changed notification and then raises a
 * typed event carrying the old and new editor. Derived classes can veto a change or react to it by
 * overriding the Validate and Handle methods.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    public class AssetFlowQuickAccessEditorVM : FocusedCollectionQuickAccessEditorVM
    {
        
      #region [rgn] CurtainApertureEditor (NamedValueViewVM)

      /// <summary>
      /// Backing field for CurtainApertureEditor; it is protected, so a derived class that writes
      /// it directly skips validation, the hook and both notifications.
      /// </summary>
      protected SellaNex.Composer.Common.NamedValueViewVM m_refCurtainApertureEditor;
      public SellaNex.Composer.Common.NamedValueViewVM CurtainApertureEditor
      {
        get
        {
          return m_refCurtainApertureEditor;
        }
      
        set
        {
          // The old value is captured before the field is overwritten so that the hook and the
          // typed event can both be handed the previous editor.
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refCurtainApertureEditor;
          if(this.ValidateCurtainApertureEditorChange(valueOld, value))
          {
            this.m_refCurtainApertureEditor = value;
            // The field already holds the new editor when the hook runs, so an override that reads
            // CurtainApertureEditor sees the new value, not the old one.
            this.HandleCurtainApertureEditorChanged(valueOld, this.m_refCurtainApertureEditor);
            NotifyPropertyChanged("CurtainApertureEditor");
            // The typed event comes after the name-based notification, so its subscribers run
            // after bound views have been told of the change.
            RaiseCurtainApertureEditorChanged(valueOld, this.m_refCurtainApertureEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> CurtainApertureEditorChanged;
      
      protected void RaiseCurtainApertureEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // With no subscribers the event is null, and invoking it would throw
        // NullReferenceException.
        if (CurtainApertureEditorChanged != null)
        {
          CurtainApertureEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateCurtainApertureEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        // Returns false when the requested editor equals the current one under ==, so reassigning
        // the same editor, or null over null, changes nothing and raises nothing.
        return !(refOldValue == refRequestedValue);
      }
      
      protected virtual void HandleCurtainApertureEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] WingSpanEditor (NamedValueViewVM)

      protected SellaNex.Composer.Common.NamedValueViewVM m_refWingSpanEditor;
      public SellaNex.Composer.Common.NamedValueViewVM WingSpanEditor
      {
        get
        {
          return m_refWingSpanEditor;
        }
      
        set
        {
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refWingSpanEditor;
          if(this.ValidateWingSpanEditorChange(valueOld, value))
          {
            this.m_refWingSpanEditor = value;
            this.HandleWingSpanEditorChanged(valueOld, this.m_refWingSpanEditor);
            // This string must match the property name exactly, or listeners that filter by name
            // will miss the change.
            NotifyPropertyChanged("WingSpanEditor");
            RaiseWingSpanEditorChanged(valueOld, this.m_refWingSpanEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> WingSpanEditorChanged;
      
      protected void RaiseWingSpanEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        if (WingSpanEditorChanged != null)
        {
          WingSpanEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateWingSpanEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        return !(refOldValue == refRequestedValue);
      }
      
      protected virtual void HandleWingSpanEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] ExpansionFactorEditor (NamedValueViewVM)

      protected SellaNex.Composer.Common.NamedValueViewVM m_refExpansionFactorEditor;
      public SellaNex.Composer.Common.NamedValueViewVM ExpansionFactorEditor
      {
        get
        {
          return m_refExpansionFactorEditor;
        }
      
        set
        {
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refExpansionFactorEditor;
          if(this.ValidateExpansionFactorEditorChange(valueOld, value))
          {
            this.m_refExpansionFactorEditor = value;
            this.HandleExpansionFactorEditorChanged(valueOld, this.m_refExpansionFactorEditor);
            NotifyPropertyChanged("ExpansionFactorEditor");
            RaiseExpansionFactorEditorChanged(valueOld, this.m_refExpansionFactorEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> ExpansionFactorEditorChanged;
      
      protected void RaiseExpansionFactorEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        if (ExpansionFactorEditorChanged != null)
        {
          ExpansionFactorEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateExpansionFactorEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        return !(refOldValue == refRequestedValue);
      }
      
      protected virtual void HandleExpansionFactorEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] UpdateEditors Overriden

      protected override void UpdateEditors()
      {
        // The base refresh runs first, so whatever it updates is in place before the three editors
        // are looked up.
        base.UpdateEditors();
        
        // When PropertiesView is null, the three editors keep their previous values rather than
        // being cleared to null.
        if (this.PropertiesView != null)
        {
          // Each assignment goes through its setter, so a lookup that yields the same editor as
          // before raises no events; the events that do fire come in the order ExpansionFactor,
          // WingSpan, CurtainAperture.
          this.ExpansionFactorEditor = this.PropertiesView.GetPropertyEditor("ExpansionFactor", null);
          this.WingSpanEditor = this.PropertiesView.GetPropertyEditor("WingSpan", null);
          this.CurtainApertureEditor = this.PropertiesView.GetPropertyEditor("CurtainAperture", null);
          
        }
      }

      #endregion
    }
}
