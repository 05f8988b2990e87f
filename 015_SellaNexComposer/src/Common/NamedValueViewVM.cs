/*
 * An abstract view model for one named value of a design, holding its editor, the value, its
 * definition, a view state and display flags such as caption, visibility and selection. Each
 * settable property follows one pattern: it compares with the stored value, stores the new one,
 * runs a virtual Handle hook, calls NotifyPropertyChanged, then raises a typed event carrying old
 * and new values. Assigning Editor cascades: it replaces NamedValue and Definition, which add and
 * remove references, subscribe to value changes, copy the caption and recompute ViewState.
 * Subclasses must implement UpdateIsSelected, which runs whenever BindingServiceClient changes.
 */
using System;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using System.Web.Configuration;
using SellaNex.SystemCore;
using SellaNex.Composer.Utilities;
using System.Diagnostics;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// NotifyPropertyChanged and the base Dispose come from IFWViewModel; every setter here raises
    /// that general notification as well as its own typed event.
    /// </summary>
    public abstract class NamedValueViewVM : IFWViewModel
    {

        #region Fields

        /// <summary>
        /// The editor is the source from which NamedValue and Definition are filled in
        /// HandleEditorChanged.
        /// </summary>
        protected NamedValueEditor m_refEditor;
        public event IFWPropertyChangedEventHandler<NamedValueEditor> EditorChanged;

        protected DesignNamedValueVM m_refNamedValue;
        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> NamedValueChanged;

        protected DesignNamedValueDefinitionVM m_refDefinition;
        public event IFWPropertyChangedEventHandler<DesignNamedValueDefinitionVM> DefinitionChanged;

        /// <summary>
        /// Until UpdateViewState or the setter assigns it, this holds the enum's default value.
        /// </summary>
        protected NamedValueViewStates m_refViewState;
        public event IFWPropertyChangedEventHandler<NamedValueViewStates> ViewStateChanged;

        protected BindingServiceClientVM m_refBindingServiceClient;
        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;

        /// <summary>
        /// Starts as an empty string rather than null, so Caption can be read before any definition
        /// is set.
        /// </summary>
        protected string m_refCaption = "";
        public event IFWPropertyChangedEventHandler<string> CaptionChanged;

        protected bool m_refIsVisible = true;
        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        protected bool m_refIsSelected = false;
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected bool m_refShowCaption = true;
        public event IFWPropertyChangedEventHandler<bool> ShowCaptionChanged;

        protected bool m_refIsScrollTarget;
        public event IFWPropertyChangedEventHandler<bool> IsScrollTargetChanged;

        protected string m_refTag;
        public event IFWPropertyChangedEventHandler<string> TagChanged;

        #endregion


        public NamedValueEditor Editor
        {
            get { return m_refEditor; }
            set
            {
                // The old value is captured before the comparison so both the hook and the typed
                // event receive the pair.
                NamedValueEditor refOldValue = m_refEditor;
                if (m_refEditor != value)
                {
                    m_refEditor = value;
                    // The hook runs before notification, so the NamedValue, Definition and Caption
                    // changes it triggers are raised before Editor's own notification.
                    HandleEditorChanged(refOldValue, m_refEditor);
                    NotifyPropertyChanged("Editor");
                    RaiseEditorChanged(refOldValue, m_refEditor);
                }
            }
        }

        /// <summary>
        /// Each Raise method checks for subscribers before invoking, so raising with no listeners
        /// does nothing; they are protected so subclasses can raise them too.
        /// </summary>
        protected void RaiseEditorChanged(NamedValueEditor refOldValue, NamedValueEditor refNewValue)
        {
            if (EditorChanged != null)
                EditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueEditor>(refOldValue, refNewValue));
        }


        public DesignNamedValueVM NamedValue
        {
            get { return m_refNamedValue; }
            set
            {
                DesignNamedValueVM refOldValue = m_refNamedValue;
                if (m_refNamedValue != value)
                {
                    m_refNamedValue = value;
                    HandleNamedValueChanged(refOldValue, m_refNamedValue);
                    NotifyPropertyChanged("NamedValue");
                    RaiseNamedValueChanged(refOldValue, m_refNamedValue);
                }
            }
        }

        protected void RaiseNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (NamedValueChanged != null)
                NamedValueChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
        }



        public DesignNamedValueDefinitionVM Definition
        {
            get { return m_refDefinition; }
            set
            {
                DesignNamedValueDefinitionVM refOldValue = m_refDefinition;
                if (m_refDefinition != value)
                {
                    m_refDefinition = value;
                    HandleDefinitionChanged(refOldValue, m_refDefinition);
                    NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }

        protected void RaiseDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueDefinitionVM>(refOldValue, refNewValue));
        }



        public NamedValueViewStates ViewState
        {
            get { return m_refViewState; }
            set
            {
                NamedValueViewStates refOldValue = m_refViewState;
                // The candidate is coerced before the comparison; for example, setting Bound while
                // the named value's definition cannot be a binding target yields Editable, and if
                // the current state is already Editable nothing is raised.
                NamedValueViewStates vsNew = CoerceViewState(value);
                if (m_refViewState != vsNew)
                {
                    m_refViewState = vsNew;
                    HandleViewStateChanged(refOldValue, m_refViewState);
                    NotifyPropertyChanged("ViewState");
                    RaiseViewStateChanged(refOldValue, m_refViewState);
                }
            }
        }

        protected void RaiseViewStateChanged(NamedValueViewStates refOldValue, NamedValueViewStates refNewValue)
        {
            if (ViewStateChanged != null)
                ViewStateChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewStates>(refOldValue, refNewValue));
        }





        public BindingServiceClientVM BindingServiceClient
        {
            get { return m_refBindingServiceClient; }
            set
            {
                BindingServiceClientVM refOldValue = m_refBindingServiceClient;
                if (m_refBindingServiceClient != value)
                {
                    m_refBindingServiceClient = value;
                    HandleBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                    NotifyPropertyChanged("BindingServiceClient");
                    RaiseBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                }
            }
        }

        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (BindingServiceClientChanged != null)
                BindingServiceClientChanged(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
        }



        public string Caption
        {
            get { return m_refCaption; }
            set
            {
                String refOldValue = m_refCaption;
                // String inequality here compares contents ordinally, so assigning an equal but
                // distinct string raises nothing.
                if (m_refCaption != value)
                {
                    m_refCaption = value;
                    HandleCaptionChanged(refOldValue, m_refCaption);
                    NotifyPropertyChanged("Caption");
                    RaiseCaptionChanged(refOldValue, m_refCaption);
                }
            }
        }

        protected void RaiseCaptionChanged(String refOldValue, String refNewValue)
        {
            if (CaptionChanged != null)
                CaptionChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
        }



        public bool IsVisible
        {
            get { return m_refIsVisible; }
            set
            {
                bool refOldValue = m_refIsVisible;
                if (m_refIsVisible != value)
                {
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        protected void RaiseIsVisibleChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (IsVisibleChanged != null)
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
        }

        public bool IsSelected {
            get { return m_refIsSelected; }
            set
            {
                bool bOldValue = m_refIsSelected;
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;

                    // Perform custom actions
                    HandleIsSelectedChanged(bOldValue, m_refIsSelected);

                    // Notify listeners
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(bOldValue, m_refIsSelected);
                }
            }
        }

        protected void RaiseIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (IsSelectedChanged != null)
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Subclasses decide selection here; the only call shown is from
        /// HandleBindingServiceClientChanged.
        /// </summary>
        protected abstract void UpdateIsSelected();



        public bool ShowCaption
        {
            get { return m_refShowCaption; }
            set
            {
                bool refOldValue = m_refShowCaption;
                if (m_refShowCaption != value)
                {
                    m_refShowCaption = value;
                    HandleShowCaptionChanged(refOldValue, m_refShowCaption);
                    NotifyPropertyChanged("ShowCaption");
                    RaiseShowCaptionChanged(refOldValue, m_refShowCaption);
                }
            }
        }

        protected void RaiseShowCaptionChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (ShowCaptionChanged != null)
                ShowCaptionChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
        }



        public bool IsScrollTarget
        {
            get { return m_refIsScrollTarget; }
            set
            {
                bool refOldValue = m_refIsScrollTarget;
                if (m_refIsScrollTarget != value)
                {
                    m_refIsScrollTarget = value;
                    // Unlike the other properties, IsScrollTarget has no Handle hook; only the
                    // notification and typed event run.
                    NotifyPropertyChanged("IsScrollTarget");
                    RaiseIsScrollTargetChanged(refOldValue, m_refIsScrollTarget);
                }
            }
        }

        protected void RaiseIsScrollTargetChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (IsScrollTargetChanged != null)
                IsScrollTargetChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
        }

        public string Tag
        {
            get { return m_refTag; }
            set
            {
                string refOldValue = m_refTag;
                if (m_refTag != value)
                {
                    m_refTag = value;
                    HandleTagChanged(refOldValue, m_refTag);
                    NotifyPropertyChanged("Tag");
                    RaiseTagChanged(refOldValue, m_refTag);
                }
            }
        }

        protected void RaiseTagChanged(string refOldValue, string refNewValue)
        {
            if (TagChanged != null)
                TagChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #region Commands

        /// <summary>
        /// Only the three-argument constructor assigns this command; after the parameterless
        /// constructor it stays null unless set from outside.
        /// </summary>
        public IFWDelegateCommand ShowHelpCommand
        {
            get;
            set;
        }

        #endregion Commands


        /// <summary>
        /// Set only by the three-argument constructor or by subclasses.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }


        /// <summary>
        /// Leaves ServicesLocator, Editor, BindingServiceClient and ShowHelpCommand null; no
        /// references are taken and no handlers are attached.
        /// </summary>
        public NamedValueViewVM()
            : base()
        {
        }



        public NamedValueViewVM(IIFWServicesLocator refServicesLocator, NamedValueEditor refEditor, BindingServiceClientVM refBindingServiceClient)
            : base()
        {
            ServicesLocator = refServicesLocator;
            // Editor is assigned first, so NamedValue, Definition and Caption are already filled
            // when the client assignment calls UpdateIsSelected; a null client leaves the field
            // unchanged and so skips that call.
            this.Editor = refEditor;
            this.BindingServiceClient = refBindingServiceClient;
            ShowHelpCommand = new IFWDelegateCommand(ExecuteShowHelpCommand);
        }





        /// <summary>
        /// Attached to the named value's ValueChanged in HandleNamedValueChanged, so replacing the
        /// value object inside the named value recomputes the view state.
        /// </summary>
        protected void OnValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateViewState();
        }



        #region ShowHelpCommand



        /// <summary>
        /// Runs only when the definition has help information; its ToString result is passed to
        /// Process.Start, and any exception thrown while starting it is caught and ignored.
        /// </summary>
        protected void ExecuteShowHelpCommand(object objSource)
        {
            if (CanExecuteShowHelpCommand(objSource))
            {
                try
                {
                    System.Diagnostics.Process.Start(this.Definition.HelpInfos.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        protected bool CanExecuteShowHelpCommand(object objSource)
        {
            // Requires Definition to be non-null, since it reads HelpInfos from it without
            // checking.
            return (this.Definition.HelpInfos != null);
        }


        #endregion ShowHelpCommand




        /// <summary>
        /// When an old editor existed, both NamedValue and Definition are first set to null so
        /// their hooks release references and detach handlers; a null new editor leaves them null,
        /// while a new editor supplies its own value and definition.
        /// </summary>
        protected virtual void HandleEditorChanged(NamedValueEditor refOldValue, NamedValueEditor refNewValue)
        {
            if (refOldValue != null)
            {
                this.NamedValue = null;
                this.Definition = null;
            }
            if (refNewValue != null)
            {
                this.NamedValue = refNewValue.DesignNamedValue;
                this.Definition = refNewValue.Definition;
            }
        }




        /// <summary>
        /// Detaching the handler and removing the "NVV_NV" reference mirror the add and subscribe
        /// for the new value, so each named value holds at most one reference from this view.
        /// UpdateViewState runs last, but with a null new value it leaves ViewState unchanged.
        /// </summary>
        protected virtual void HandleNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ValueChanged -= OnValueChanged;
                refOldValue.RemoveReference("NVV_NV");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("NVV_NV");
                refNewValue.ValueChanged += OnValueChanged;
            }
            UpdateViewState();
        }




        /// <summary>
        /// The "NVV_D" reference is paired the same way; Caption is copied only from a non-null new
        /// definition, so clearing Definition keeps the previous caption.
        /// </summary>
        protected virtual void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {

            if (refOldValue != null)
            {
                refOldValue.RemoveReference("NVV_D");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("NVV_D");
                this.Caption = refNewValue.Name;
            }
        }





        /// <summary>
        /// This reads NamedValue.Definition, not this view's Definition property, and returns the
        /// candidate unchanged when NamedValue or its definition is null or binding is allowed.
        /// </summary>
        protected virtual NamedValueViewStates CoerceViewState(NamedValueViewStates refCandidate)
        {
            if ((NamedValue != null) && (NamedValue.Definition != null) && (!(NamedValue.Definition.CanBeBindingTarget)))
                return NamedValueViewStates.Editable;
            return refCandidate;
        }


        protected virtual void HandleViewStateChanged(NamedValueViewStates refOldValue, NamedValueViewStates refNewValue)
        {
        }


        /// <summary>
        /// Called whenever the binding service client is replaced, including from the constructor
        /// when a non-null client is passed.
        /// </summary>
        protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            UpdateIsSelected();
        }

        protected virtual void HandleCaptionChanged(String refOldValue, String refNewValue)
        {
        }

        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleShowCaptionChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleTagChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// A DesignBindingValueVM (or any subclass of it) gives Bound and any other value gives
        /// Editable; with no named value or no value, ViewState keeps its current state. Assignment
        /// goes through the setter, so coercion can still turn Bound into Editable.
        /// </summary>
        protected void UpdateViewState()
        {
            if ((NamedValue != null) && (NamedValue.Value != null))
            {
                DesignValueVM refValue = NamedValue.Value;
                if (refValue is DesignBindingValueVM)
                {
                    this.ViewState = NamedValueViewStates.Bound;
                    return;
                }
                this.ViewState = NamedValueViewStates.Editable;
            }
        }

        /// <summary>
        /// Requires Definition to be non-null, since Definition.Name is read without a check. The
        /// system name stays empty unless the definition implements IPropertyStructureInfos, so an
        /// empty argument then matches. For example, "Width" matches if either the raw name or
        /// Definition.Name is exactly "Width"; comparison is ordinal and case-sensitive.
        /// </summary>
        public bool MatchesPropertyName(string strPropertyName)
        {
            String strSystemPropertyName = "";
            String strEditorPropertyName = "";

            // definition
            if (Definition is IPropertyStructureInfos)
                ((Definition as IPropertyStructureInfos)).GetRawPropertyName(out strSystemPropertyName);

            strEditorPropertyName = Definition.Name;

            return (strSystemPropertyName == strPropertyName) || (strEditorPropertyName == strPropertyName);
        }

        /// <summary>
        /// Unlike MatchesPropertyName, this tolerates a null Definition and then returns both names
        /// as null; the system name is filled only through IPropertyStructureInfos.
        /// </summary>
        public void GetMatchingPropertyNames(out string strSystemPropertyName, out string strEditorPropertyName)
        {
            strSystemPropertyName = null;
            strEditorPropertyName = null;

            if (Definition != null)
            {
                if (Definition is IPropertyStructureInfos)
                    ((Definition as IPropertyStructureInfos)).GetRawPropertyName(out strSystemPropertyName);

                strEditorPropertyName = Definition.Name;
            }
        }

        /// <summary>
        /// The editor is disposed before it is cleared; clearing it runs HandleEditorChanged, which
        /// nulls NamedValue and Definition and releases their references. The later checks cover a
        /// NamedValue or Definition set directly while Editor was null, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (Editor != null)
            { 
                Editor.Dispose();
                Editor = null;
            }
            if (NamedValue != null)
            {
                NamedValue = null;
            }
            if (Definition != null)
            {
                Definition = null;
            }
            
            base.Dispose();
        }
    }











}
