/*
 * A view model for a simple text section that adds four alignment flags (left, center, right,
 * justify) and four commands that set the section's horizontal alignment. When the property
 * editors are refreshed, UpdateEditors looks up the text-related editors by their labels and then
 * calls UpdateTextProperties. UpdateTextProperties parses the horizontal alignment editor's
 * current value into a System.Windows.TextAlignment and sets the flags from it, so at most one
 * flag ends up true. Each command writes an alignment name to that same editor inside an
 * action-recording bracket and then calls UpdateTextProperties again. The m_bChanging field is
 * shared by all of these paths, so neither a command nor a nested resync can start while a resync
 * is in progress.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    public class SimpleTextQuickAccessEditorVM : SimpleTextSectionEditorVM
    {
        #region Properties

        /// <summary>
        /// IsAlignLeft
        /// </summary>
        protected bool m_refIsAlignLeft;
        /// <summary>
        /// True only when the last successful parse in UpdateTextProperties gave
        /// TextAlignment.Left. The setter is protected, so a binding can read the flag but only
        /// this class or a subclass can change it.
        /// </summary>
        public bool IsAlignLeft
        {
            get
            {
                return m_refIsAlignLeft;
            }
            protected set
            {
                // The old value is kept so that the validation hook, the change hook and the typed
                // event all receive both the previous and the new value.
                bool refOldValue = m_refIsAlignLeft;
                // The order is validate, store, run the subclass hook, send the untyped
                // NotifyPropertyChanged, then raise the typed IsAlignLeftChanged event. If the
                // validation rejects the value, nothing is stored and nothing is raised.
                if(ValidateIsAlignLeftChange(refOldValue, value))
                {
                    m_refIsAlignLeft = value;
                    HandleIsAlignLeftChanged(refOldValue, m_refIsAlignLeft);
                    NotifyPropertyChanged("IsAlignLeft");
                    RaiseIsAlignLeftChanged(refOldValue, m_refIsAlignLeft);
                }
            }
        }
        
        /// <summary>
        /// Holds the combined list of subscribers for IsAlignLeftChanged. It is null when nobody is
        /// subscribed, which is why the raise method checks for null.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> IsAlignLeftChangedEvent;
        public event IFWPropertyChangedEventHandler<bool> IsAlignLeftChanged
		{
			add
			{
                // This loop adds a handler without taking a lock. It builds the combined delegate
                // from the snapshot it read, and CompareExchange stores it only if the field still
                // holds that snapshot. If another thread changed the field in the meantime, the
                // loop retries with the value CompareExchange returned, so no concurrent
                // subscription is lost.
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignLeftChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do {
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignLeftChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
			remove
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignLeftChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do{
					lCurrentEventValue = lInitialEventValue;
                    // Delegate.Remove returns the list unchanged when the handler is not in it,
                    // and returns null when the last handler is removed. The same
                    // compare-and-retry step then stores the result.
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignLeftChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
		}

        protected void RaiseIsAlignLeftChanged(bool refOldValue, bool refNewValue)
        {
            // The delegate is copied to a local first. A concurrent unsubscribe that sets the
            // field to null after the null check then cannot cause a null invocation.
            IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignLeftChangedEvent;
            if (lInitialEventValue != null) {
                lInitialEventValue(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)
                );
            }
        }
        
        protected virtual bool ValidateIsAlignLeftChange(bool refOldValue, bool refRequestedValue)
        {
            // By default a set is accepted only when it changes the value. For example, setting
            // IsAlignLeft to false while it is already false raises no notification. Override this
            // to add further rules.
            return (refOldValue != refRequestedValue);
        }
        
        /// <summary>
        /// An empty hook for subclasses. It runs after the new value is stored and before any
        /// notification goes out.
        /// </summary>
        protected virtual void HandleIsAlignLeftChanged(bool refOldValue, bool refNewValue)
        {
        }
        
        /// <summary>
        /// IsAlignCenter
        /// </summary>
        protected bool m_refIsAlignCenter;
        /// <summary>
        /// True only when the parsed alignment is Center. It follows the same validate, store,
        /// hook, notify and raise order as IsAlignLeft.
        /// </summary>
        public bool IsAlignCenter
        {
            get
            {
                return m_refIsAlignCenter;
            }
            protected set
            {
                bool refOldValue = m_refIsAlignCenter;
                if(ValidateIsAlignCenterChange(refOldValue, value))
                {
                    m_refIsAlignCenter = value;
                    HandleIsAlignCenterChanged(refOldValue, m_refIsAlignCenter);
                    NotifyPropertyChanged("IsAlignCenter");
                    RaiseIsAlignCenterChanged(refOldValue, m_refIsAlignCenter);
                }
            }
        }
        
        /// <summary>
        /// Subscriber list for IsAlignCenterChanged. It is null when empty and updated through the
        /// same compare-and-retry loop.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> IsAlignCenterChangedEvent;
        public event IFWPropertyChangedEventHandler<bool> IsAlignCenterChanged
		{
			add
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignCenterChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do {
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignCenterChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
			remove
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignCenterChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do{
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignCenterChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
		}

        protected void RaiseIsAlignCenterChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignCenterChangedEvent;
            if (lInitialEventValue != null) {
                lInitialEventValue(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)
                );
            }
        }
        
        protected virtual bool ValidateIsAlignCenterChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        
        protected virtual void HandleIsAlignCenterChanged(bool refOldValue, bool refNewValue)
        {
        }
        
        /// <summary>
        /// IsAlignRight
        /// </summary>
        protected bool m_refIsAlignRight;
        /// <summary>
        /// True only when the parsed alignment is Right, with the same setter order and protected
        /// access as the other flags.
        /// </summary>
        public bool IsAlignRight
        {
            get
            {
                return m_refIsAlignRight;
            }
            protected set
            {
                bool refOldValue = m_refIsAlignRight;
                if(ValidateIsAlignRightChange(refOldValue, value))
                {
                    m_refIsAlignRight = value;
                    HandleIsAlignRightChanged(refOldValue, m_refIsAlignRight);
                    NotifyPropertyChanged("IsAlignRight");
                    RaiseIsAlignRightChanged(refOldValue, m_refIsAlignRight);
                }
            }
        }
        
        private IFWPropertyChangedEventHandler<bool> IsAlignRightChangedEvent;
        public event IFWPropertyChangedEventHandler<bool> IsAlignRightChanged
		{
			add
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignRightChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do {
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignRightChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
			remove
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignRightChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do{
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignRightChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
		}

        protected void RaiseIsAlignRightChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignRightChangedEvent;
            if (lInitialEventValue != null) {
                lInitialEventValue(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)
                );
            }
        }
        
        protected virtual bool ValidateIsAlignRightChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        
        protected virtual void HandleIsAlignRightChanged(bool refOldValue, bool refNewValue)
        {
        }
        
        /// <summary>
        /// IsAlignJustify
        /// </summary>
        protected bool m_refIsAlignJustify;
        /// <summary>
        /// True only when the parsed alignment is Justify. This completes the set of four flags
        /// that UpdateTextProperties recomputes together.
        /// </summary>
        public bool IsAlignJustify
        {
            get
            {
                return m_refIsAlignJustify;
            }
            protected set
            {
                bool refOldValue = m_refIsAlignJustify;
                if(ValidateIsAlignJustifyChange(refOldValue, value))
                {
                    m_refIsAlignJustify = value;
                    HandleIsAlignJustifyChanged(refOldValue, m_refIsAlignJustify);
                    NotifyPropertyChanged("IsAlignJustify");
                    RaiseIsAlignJustifyChanged(refOldValue, m_refIsAlignJustify);
                }
            }
        }
        
        private IFWPropertyChangedEventHandler<bool> IsAlignJustifyChangedEvent;
        public event IFWPropertyChangedEventHandler<bool> IsAlignJustifyChanged
		{
			add
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignJustifyChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do {
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignJustifyChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
			remove
			{
                IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignJustifyChangedEvent;
                IFWPropertyChangedEventHandler<bool> lCurrentEventValue;
                do{
					lCurrentEventValue = lInitialEventValue;
                    IFWPropertyChangedEventHandler<bool> lFinaleEventValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(lCurrentEventValue, value);
                    lInitialEventValue = System.Threading.Interlocked.CompareExchange(ref IsAlignJustifyChangedEvent, lFinaleEventValue, lCurrentEventValue);
                } while (lInitialEventValue != lCurrentEventValue);
			}
		}

        protected void RaiseIsAlignJustifyChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> lInitialEventValue = IsAlignJustifyChangedEvent;
            if (lInitialEventValue != null) {
                lInitialEventValue(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)
                );
            }
        }
        
        protected virtual bool ValidateIsAlignJustifyChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        
        protected virtual void HandleIsAlignJustifyChanged(bool refOldValue, bool refNewValue)
        {
        }
        
        /// <summary>
        /// ToggleAlignCenterCommand
        /// </summary>
        protected IFWDelegateCommand m_cmdToggleAlignCenterCommand;
        /// <summary>
        /// The command properties are getter-only over fields assigned in the constructor, so each
        /// command object is created once per instance.
        /// </summary>
        public virtual IFWDelegateCommand ToggleAlignCenterCommand
        {
            get
            {
                return m_cmdToggleAlignCenterCommand;
            }
        }

        /// <summary>
        /// ToggleAlignLeftCommand
        /// </summary>
        protected IFWDelegateCommand m_cmdToggleAlignLeftCommand;
        public virtual IFWDelegateCommand ToggleAlignLeftCommand
        {
            get
            {
                return m_cmdToggleAlignLeftCommand;
            }
        }

        /// <summary>
        /// ToggleAlignRightCommand
        /// </summary>
        protected IFWDelegateCommand m_cmdToggleAlignRightCommand;
        public virtual IFWDelegateCommand ToggleAlignRightCommand
        {
            get
            {
                return m_cmdToggleAlignRightCommand;
            }
        }

        /// <summary>
        /// ToggleAlignJustifyCommand
        /// </summary>
        protected IFWDelegateCommand m_cmdToggleAlignJustifyCommand;
        public virtual IFWDelegateCommand ToggleAlignJustifyCommand
        {
            get
            {
                return m_cmdToggleAlignJustifyCommand;
            }
        }


        #endregion Properties

        #region Commands

        /// <summary>
        /// ToggleAlignCenterCommand execution handler
        /// </summary>
        /// <param name="objArguments"></param>
        protected void ExecuteToggleAlignCenterCommand(object objArguments)
        {
            // Does nothing when there is no horizontal alignment editor or while
            // UpdateTextProperties is running. This guard keeps a handler that reacts to a flag
            // change from issuing a command in the middle of the resync.
            if (HorizontalAlignmentEditor != null && !m_bChanging)
            {
                // The value change and the flag refresh sit between TryStartActionRecording and
                // TryStopActionRecording, and the label passed here names the recorded action.
                UndoHelper.TryStartActionRecording(ServicesLocator, "Toggle align center");
                // The string written here is parsed back later with Enum.TryParse into
                // TextAlignment, so it has to match a TextAlignment member name for the flags to
                // follow it.
                HorizontalAlignmentEditor.NamedValue.SetValue(new DesignExplicityValueVM("Center"));
                // Resyncs the flags from the value just written. For example, writing "Center"
                // parses to TextAlignment.Center, which makes IsAlignCenter true and the other
                // three flags false.
                UpdateTextProperties();
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }
        
        /// <summary>
        /// ToggleAlignLeftCommand execution handler
        /// </summary>
        /// <param name="objArguments"></param>
        protected void ExecuteToggleAlignLeftCommand(object objArguments)
        {
            if (HorizontalAlignmentEditor != null && !m_bChanging)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Toggle align left");
                // Writes "Left". The following UpdateTextProperties then makes IsAlignLeft the
                // only true flag.
                HorizontalAlignmentEditor.NamedValue.SetValue(new DesignExplicityValueVM("Left"));
                UpdateTextProperties();
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }
        
        /// <summary>
        /// ToggleAlignRightCommand execution handler
        /// </summary>
        /// <param name="objArguments"></param>
        protected void ExecuteToggleAlignRightCommand(object objArguments)
        {
            if (HorizontalAlignmentEditor != null && !m_bChanging)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Toggle align right");
                // Writes "Right". The following UpdateTextProperties then makes IsAlignRight the
                // only true flag.
                HorizontalAlignmentEditor.NamedValue.SetValue(new DesignExplicityValueVM("Right"));
                UpdateTextProperties();
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }
        
        /// <summary>
        /// ToggleAlignJustifyCommand execution handler
        /// </summary>
        /// <param name="objArguments"></param>
        protected void ExecuteToggleAlignJustifyCommand(object objArguments)
        {
            if (HorizontalAlignmentEditor != null && !m_bChanging)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Toggle align justify");
                // Writes "Justify". The following UpdateTextProperties then makes IsAlignJustify
                // the only true flag.
                HorizontalAlignmentEditor.NamedValue.SetValue(new DesignExplicityValueVM("Justify"));
                UpdateTextProperties();
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        #endregion Commands

        #region Constructors

        public SimpleTextQuickAccessEditorVM()
        {
            // Each command is built from its execute handler alone, with no can-execute callback.
            // Availability is decided inside each handler by the editor and m_bChanging checks.
            m_cmdToggleAlignJustifyCommand = new IFWDelegateCommand(ExecuteToggleAlignJustifyCommand);
            m_cmdToggleAlignCenterCommand = new IFWDelegateCommand(ExecuteToggleAlignCenterCommand);
            m_cmdToggleAlignLeftCommand = new IFWDelegateCommand(ExecuteToggleAlignLeftCommand);
            m_cmdToggleAlignRightCommand = new IFWDelegateCommand(ExecuteToggleAlignRightCommand);
        }

        #endregion Constructors

        /// <summary>
        /// Refreshes the editor references from the current PropertiesView and then brings the
        /// alignment flags in line with them.
        /// </summary>
        protected override void UpdateEditors()
        {           
            // The base refresh runs first, so any state it sets up is in place before the lookups
            // below replace the editor references.
            base.UpdateEditors();
            if (PropertiesView != null)
            {
                FontEditor = this.PropertiesView.GetPropertyEditor("Font");
                FontSizeEditor = this.PropertiesView.GetPropertyEditor("Font size");
                FontColorEditor = this.PropertiesView.GetPropertyEditor("Font color");
                BoldEditor = this.PropertiesView.GetPropertyEditor("Bold");
                ItalicEditor = this.PropertiesView.GetPropertyEditor("Italic");
                UnderlineEditor = this.PropertiesView.GetPropertyEditor("Underline");
                // This is the only editor this class reads back, both in UpdateTextProperties and
                // in the four command handlers. The other lookups only fill editor references.
                HorizontalAlignmentEditor = this.PropertiesView.GetPropertyEditor("Horizontal alignment");
                VerticalAlignmentEditor = this.PropertiesView.GetPropertyEditor("Vertical alignment");
            }
            // Runs even when PropertiesView is null. In that case it works with whatever
            // HorizontalAlignmentEditor held from an earlier refresh.
            UpdateTextProperties();
        }

        protected void UpdateTextProperties()
        {
            // A call that arrives while a resync is already running returns at once, so change
            // notifications raised by the flag setters cannot re-enter this method.
            if (!m_bChanging)
            {
                m_bChanging = true;
                if (HorizontalAlignmentEditor != null)
                {
                    System.Windows.TextAlignment alignment;
                    // The as cast gives null when the editor's value is not a DesignPropertyVM.
                    // That case, a null CurrentValue and an unparseable string all leave the four
                    // flags as they were.
                    DesignPropertyVM pHorizontalAlignmentEditorValue = HorizontalAlignmentEditor.NamedValue as DesignPropertyVM;
                    // The current value is turned into text and parsed. For example, "Right"
                    // parses to TextAlignment.Right.
                    if (pHorizontalAlignmentEditorValue != null &&
                        pHorizontalAlignmentEditorValue.CurrentValue != null &&
                        Enum.TryParse(pHorizontalAlignmentEditorValue.CurrentValue.ToString(), out alignment))
                    {
                        // All four flags are set from the same parsed value, so at most one of
                        // them is true. For example, with Right: Left is false, Center is false,
                        // Right is true and Justify is false.
                        IsAlignLeft = alignment == System.Windows.TextAlignment.Left;
                        IsAlignCenter = alignment == System.Windows.TextAlignment.Center;
                        IsAlignRight = alignment == System.Windows.TextAlignment.Right;
                        IsAlignJustify = alignment == System.Windows.TextAlignment.Justify;
                    }
                }
                // Clearing the flag makes commands and later resyncs possible again.
                m_bChanging = false;
            }
        }

        /// <summary>
        /// The shared guard that is true only while UpdateTextProperties is applying flag values.
        /// The four command handlers check it as well.
        /// </summary>
        protected bool m_bChanging = false;
    }
}
