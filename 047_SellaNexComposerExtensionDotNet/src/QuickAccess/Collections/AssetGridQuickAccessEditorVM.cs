/*
 * Adds four property editors to a collection quick-access view model built on
 * CollectionWithItemSizeQuickAccessEditorVM; each is fetched by name from PropertiesView and
 * published as a bindable property. Whenever UpdateEditors runs, the base class refreshes first,
 * then this class assigns the four editors through their setters. Each setter follows the same
 * sequence: a virtual Validate check that by default rejects an unchanged value, storing the
 * value, a virtual Handle hook that is empty here, the general property-changed notification, and
 * then a typed event with the old and new editors.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    public class AssetGridQuickAccessEditorVM : CollectionWithItemSizeQuickAccessEditorVM
    {
      
      #region [rgn] OrientationEditor (NamedValueViewVM)

      /// <summary>
      /// Holds the editor found under the key "Axis"; the property name Orientation does not match
      /// that lookup key.
      /// </summary>
      protected SellaNex.Composer.Common.NamedValueViewVM m_refOrientationEditor;
      public SellaNex.Composer.Common.NamedValueViewVM OrientationEditor
      {
        get
        {
          return m_refOrientationEditor;
        }
      
        set
        {
          // Captured before the write so that both the hook and the typed event receive the editor
          // being replaced.
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refOrientationEditor;
          if(this.ValidateOrientationEditorChange(valueOld, value))
          {
            // Reached only when validation passes; a subclass that overrides
            // ValidateOrientationEditorChange to return false keeps the old editor and suppresses
            // all notifications.
            this.m_refOrientationEditor = value;
            this.HandleOrientationEditorChanged(valueOld, this.m_refOrientationEditor);
            NotifyPropertyChanged("OrientationEditor");
            RaiseOrientationEditorChanged(valueOld, this.m_refOrientationEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> OrientationEditorChanged;
      
      protected void RaiseOrientationEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Skipped when nothing has subscribed, since invoking a null event would throw.
        if (OrientationEditorChanged != null)
        {
          OrientationEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateOrientationEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        // Example: if the current editor is A and A is assigned again, == yields true, this
        // returns false, and the setter does nothing.
        return !(refOldValue == refRequestedValue);
      }
      
      /// <summary>
      /// Override point for reacting to a new editor; it runs with the field already updated but
      /// before either notification is raised.
      /// </summary>
      protected virtual void HandleOrientationEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] RowsEditor (NamedValueViewVM)

      protected SellaNex.Composer.Common.NamedValueViewVM m_refRowsEditor;
      public SellaNex.Composer.Common.NamedValueViewVM RowsEditor
      {
        get
        {
          return m_refRowsEditor;
        }
      
        set
        {
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refRowsEditor;
          if(this.ValidateRowsEditorChange(valueOld, value))
          {
            this.m_refRowsEditor = value;
            this.HandleRowsEditorChanged(valueOld, this.m_refRowsEditor);
            // The notified name must stay equal to the property name, or name-based listeners will
            // not see the change.
            NotifyPropertyChanged("RowsEditor");
            RaiseRowsEditorChanged(valueOld, this.m_refRowsEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> RowsEditorChanged;
      
      protected void RaiseRowsEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        if (RowsEditorChanged != null)
        {
          RowsEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateRowsEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        // Null goes through the same comparison: null replaced by a found editor passes, while
        // null replaced by null is rejected.
        return !(refOldValue == refRequestedValue);
      }
      
      protected virtual void HandleRowsEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] ColumnsEditor (NamedValueViewVM)

      protected SellaNex.Composer.Common.NamedValueViewVM m_refColumnsEditor;
      public SellaNex.Composer.Common.NamedValueViewVM ColumnsEditor
      {
        get
        {
          return m_refColumnsEditor;
        }
      
        set
        {
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refColumnsEditor;
          if(this.ValidateColumnsEditorChange(valueOld, value))
          {
            this.m_refColumnsEditor = value;
            this.HandleColumnsEditorChanged(valueOld, this.m_refColumnsEditor);
            NotifyPropertyChanged("ColumnsEditor");
            RaiseColumnsEditorChanged(valueOld, this.m_refColumnsEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> ColumnsEditorChanged;
      
      protected void RaiseColumnsEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        if (ColumnsEditorChanged != null)
        {
          ColumnsEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateColumnsEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        return !(refOldValue == refRequestedValue);
      }
      
      protected virtual void HandleColumnsEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] ItemSpacingEditor (NamedValueViewVM)

      protected SellaNex.Composer.Common.NamedValueViewVM m_refItemSpacingEditor;
      public SellaNex.Composer.Common.NamedValueViewVM ItemSpacingEditor
      {
        get
        {
          return m_refItemSpacingEditor;
        }
      
        set
        {
          SellaNex.Composer.Common.NamedValueViewVM valueOld = this.m_refItemSpacingEditor;
          if(this.ValidateItemSpacingEditorChange(valueOld, value))
          {
            // Because the hook runs before the notifications, a handler that sets
            // ItemSpacingEditor again re-enters this setter, and the nested change notifies before
            // the outer one does.
            this.m_refItemSpacingEditor = value;
            this.HandleItemSpacingEditorChanged(valueOld, this.m_refItemSpacingEditor);
            NotifyPropertyChanged("ItemSpacingEditor");
            RaiseItemSpacingEditorChanged(valueOld, this.m_refItemSpacingEditor);
          }
        }
      }
      
      public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> ItemSpacingEditorChanged;
      
      protected void RaiseItemSpacingEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        if (ItemSpacingEditorChanged != null)
        {
          ItemSpacingEditorChanged.Invoke(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
        }
      }
      
      protected virtual bool ValidateItemSpacingEditorChange(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refRequestedValue)
      {
        return !(refOldValue == refRequestedValue);
      }
      
      protected virtual void HandleItemSpacingEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
      {
        // Empty
      }

      #endregion
      #region [rgn] UpdateEditors Overriden

      protected override void UpdateEditors()
      {
        // Whatever the base class refreshes is updated before these four lookups run.
        base.UpdateEditors();
        
        // A null PropertiesView leaves the four editors holding their previous values.
        if (this.PropertiesView != null)
        {
          // The string key, not the property name, decides which editor is found, so renaming
          // OrientationEditor does not change what it holds.
          this.OrientationEditor = this.PropertiesView.GetPropertyEditor("Axis", null);
          this.RowsEditor = this.PropertiesView.GetPropertyEditor("Rows", null);
          this.ColumnsEditor = this.PropertiesView.GetPropertyEditor("Columns", null);
          // Events fire in assignment order, Orientation, Rows, Columns, ItemSpacing, and only for
          // editors whose value differs from the previous one under ==.
          this.ItemSpacingEditor = this.PropertiesView.GetPropertyEditor("ItemSpacing", null);
          
        }
      }

      #endregion
    }
}
