/*
 * A view model for editing one named value in a designer. It follows the value's binding state
 * through a binding service client and exposes commands to pick, clear, highlight and convert a
 * binding. When NamedValue changes, the view subscribes to the value's summary provider and
 * feedback list. The provider's BindingSummary then flows into this view. A change of summary
 * moves this view's own NamedValueFeedback onto the summary's binding source property.
 * IsBindingSourceHighlighted and ViewState decide which feedback that is, and the value's feedback
 * list decides CurrentFeedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Common.Referencing;
using SellaNex.Composer.Common.Referencing.Summaries;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Events;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Extends NamedValueViewVM by overriding its NamedValue, BindingServiceClient and ViewState
    /// change handlers and UpdateIsSelected. Most of the state below is a property whose setter
    /// cascades into the Handle* hooks.
    /// </summary>
    public class NamedValueViewForEditionVM : NamedValueViewVM
    {
        protected NamedValueViewTypes m_refViewType;
        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            // Each setter in this class follows one order: keep the old value, store the new one,
            // run the Handle* hook, raise PropertyChanged, then raise the typed event with old and
            // new values. Hooks therefore see the new value already stored, and listeners see the
            // state after the hook has run. Assigning the same value does nothing at all.
            set
            {
                NamedValueViewTypes refOldValue = m_refViewType;
                if (m_refViewType != value)
                {
                    m_refViewType = value;
                    // A new view type re-evaluates IsSelected against the binding client's current
                    // target.
                    HandleViewTypeChanged(refOldValue, m_refViewType);
                    NotifyPropertyChanged("ViewType");
                    RaiseViewTypeChanged(refOldValue, m_refViewType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;
        /// <summary>
        /// The typed event reaches only current subscribers; with none, the old and new values are
        /// dropped.
        /// </summary>
        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (this.ViewTypeChanged != null)
                ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
        }
        

        protected BindingContextTypes m_refBindingContextType;
        public BindingContextTypes BindingContextType
        {
            get { return m_refBindingContextType; }
            set
            {
                BindingContextTypes refOldValue = m_refBindingContextType;
                // Unlike its neighbours, this setter has no Handle* hook; only
                // UpdateBindingContextType writes it in this class.
                if (m_refBindingContextType != value)
                {
                    m_refBindingContextType = value;
                    NotifyPropertyChanged("BindingContextType");
                    RaiseBindingContextTypeChanged(refOldValue, m_refBindingContextType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingContextTypes> BindingContextTypeChanged;
        protected void RaiseBindingContextTypeChanged(BindingContextTypes refOldValue, BindingContextTypes refNewValue)
        {
            if (this.BindingContextTypeChanged != null)
                BindingContextTypeChanged(this, new IFWPropertyChangedEventArgs<BindingContextTypes>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Mirrors the named value's summary provider; OnBindingSummaryProviderChanged and
        /// HandleNamedValueChanged keep it current.
        /// </summary>
        protected DesignReferenceSummaryProviderVM m_refBindingSummaryProvider;
        public DesignReferenceSummaryProviderVM BindingSummaryProvider
        {
            get { return m_refBindingSummaryProvider; }
            set
            {
                DesignReferenceSummaryProviderVM refOldValue = m_refBindingSummaryProvider;
                if (m_refBindingSummaryProvider != value)
                {
                    m_refBindingSummaryProvider = value;
                    // The hook moves the BindingSummaryChanged subscription to the new provider
                    // and copies its summary, which in turn cascades through the BindingSummary
                    // setter.
                    HandleBindingSummaryProviderChanged(refOldValue, m_refBindingSummaryProvider);
                    NotifyPropertyChanged("BindingSummaryProvider");
                    RaiseBindingSummaryProviderChanged(refOldValue, m_refBindingSummaryProvider);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignReferenceSummaryProviderVM> BindingSummaryProviderChanged;
        protected void RaiseBindingSummaryProviderChanged(DesignReferenceSummaryProviderVM refOldValue, DesignReferenceSummaryProviderVM refNewValue)
        {
            if (this.BindingSummaryProviderChanged != null)
                BindingSummaryProviderChanged(this, new IFWPropertyChangedEventArgs<DesignReferenceSummaryProviderVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// When this summary implements ISummaryWithBindingSourceProperty, its
        /// BindingSourcePropertyReference names the property that carries BindingSourceFeedback,
        /// and its HasConverter flag is copied here.
        /// </summary>
        protected DesignSummaryVM m_refBindingSummary;
        public DesignSummaryVM BindingSummary
        {
            get { return m_refBindingSummary; }
            set
            {
                DesignSummaryVM refOldValue = m_refBindingSummary;
                if (m_refBindingSummary != value)
                {
                    m_refBindingSummary = value;
                    // The hook runs before notification, so by the time listeners hear of the new
                    // summary, the feedback has already moved to its source property and
                    // HasConverter is updated.
                    HandleBindingSummaryChanged(refOldValue, m_refBindingSummary);
                    NotifyPropertyChanged("BindingSummary");
                    RaiseBindingSummaryChanged(refOldValue, m_refBindingSummary);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignSummaryVM> BindingSummaryChanged;
        protected void RaiseBindingSummaryChanged(DesignSummaryVM refOldValue, DesignSummaryVM refNewValue)
        {
            if (this.BindingSummaryChanged != null)
                BindingSummaryChanged(this, new IFWPropertyChangedEventArgs<DesignSummaryVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Within this class, only HandleBindingSummaryChanged writes this flag, and only while a
        /// BindingSourceFeedback exists.
        /// </summary>
        protected bool m_refHasConverter;
        public bool HasConverter
        {
            get { return m_refHasConverter; }
            set
            {
                bool refOldValue = m_refHasConverter;
                if (m_refHasConverter != value)
                {
                    m_refHasConverter = value;
                    HandleHasConverterChanged(refOldValue, m_refHasConverter);
                    NotifyPropertyChanged("HasConverter");
                    RaiseHasConverterChanged(refOldValue, m_refHasConverter);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> HasConverterChanged;
        protected void RaiseHasConverterChanged(bool refOldValue, bool refNewValue)
        {
            if (this.HasConverterChanged != null)
                HasConverterChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Derived by UpdateCanBeBindingTarget. It is the sole condition for FetchProperty's
        /// CanExecute and an input to UpdateAcceptsConvertedValue.
        /// </summary>
        protected bool m_refCanBeBindingTarget;
        public bool CanBeBindingTarget
        {
            get { return m_refCanBeBindingTarget; }
            set
            {
                bool refOldValue = m_refCanBeBindingTarget;
                if (m_refCanBeBindingTarget != value)
                {
                    m_refCanBeBindingTarget = value;
                    HandleCanBeBindingTargetChanged(refOldValue, m_refCanBeBindingTarget);
                    NotifyPropertyChanged("CanBeBindingTarget");
                    RaiseCanBeBindingTargetChanged(refOldValue, m_refCanBeBindingTarget);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> CanBeBindingTargetChanged;
        protected void RaiseCanBeBindingTargetChanged(bool refOldValue, bool refNewValue)
        {
            if (this.CanBeBindingTargetChanged != null)
                CanBeBindingTargetChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Derived by UpdateAcceptsConvertedValue from the client, CanBeBindingTarget and the
        /// value's definition.
        /// </summary>
        protected bool m_refAcceptsConvertedValue;
        public bool AcceptsConvertedValue
        {
            get { return m_refAcceptsConvertedValue; }
            set
            {
                bool refOldValue = m_refAcceptsConvertedValue;
                if (m_refAcceptsConvertedValue != value)
                {
                    m_refAcceptsConvertedValue = value;
                    HandleAcceptsConvertedValueChanged(refOldValue, m_refAcceptsConvertedValue);
                    NotifyPropertyChanged("AcceptsConvertedValue");
                    RaiseAcceptsConvertedValueChanged(refOldValue, m_refAcceptsConvertedValue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AcceptsConvertedValueChanged;
        protected void RaiseAcceptsConvertedValueChanged(bool refOldValue, bool refNewValue)
        {
            if (this.AcceptsConvertedValueChanged != null)
                AcceptsConvertedValueChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Derived by UpdateCurrentFeedback from Feedbacks; the value is either eBindingHighlight
        /// or eNone.
        /// </summary>
        protected NamedValueFeedbackTypes m_refCurrentFeedback;
        public NamedValueFeedbackTypes CurrentFeedback
        {
            get { return m_refCurrentFeedback; }
            set
            {
                NamedValueFeedbackTypes refOldValue = m_refCurrentFeedback;
                if (m_refCurrentFeedback != value)
                {
                    m_refCurrentFeedback = value;
                    HandleCurrentFeedbackChanged(refOldValue, m_refCurrentFeedback);
                    NotifyPropertyChanged("CurrentFeedback");
                    RaiseCurrentFeedbackChanged(refOldValue, m_refCurrentFeedback);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueFeedbackTypes> CurrentFeedbackChanged;
        protected void RaiseCurrentFeedbackChanged(NamedValueFeedbackTypes refOldValue, NamedValueFeedbackTypes refNewValue)
        {
            if (this.CurrentFeedbackChanged != null)
                CurrentFeedbackChanged(this, new IFWPropertyChangedEventArgs<NamedValueFeedbackTypes>(refOldValue, refNewValue));
        }


        /// <summary>
        /// The named value's own feedback collection, shared with other views that add entries to
        /// it. This view listens to its ItemAdded and ItemRemoved events to keep CurrentFeedback
        /// current.
        /// </summary>
        protected IFWObservableCollection<NamedValueFeedback> m_refFeedbacks;
        public IFWObservableCollection<NamedValueFeedback> Feedbacks
        {
            get { return m_refFeedbacks; }
            set
            {
                IFWObservableCollection<NamedValueFeedback> refOldValue = m_refFeedbacks;
                if (m_refFeedbacks != value)
                {
                    m_refFeedbacks = value;
                    HandleFeedbacksChanged(refOldValue, m_refFeedbacks);
                    NotifyPropertyChanged("Feedbacks");
                    RaiseFeedbacksChanged(refOldValue, m_refFeedbacks);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueFeedback>> FeedbacksChanged;
        protected void RaiseFeedbacksChanged(IFWObservableCollection<NamedValueFeedback> refOldValue, IFWObservableCollection<NamedValueFeedback> refNewValue)
        {
            if (this.FeedbacksChanged != null)
                FeedbacksChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueFeedback>>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Toggled by the Start and Stop highlighting commands; its hook re-derives
        /// BindingSourceFeedback.
        /// </summary>
        protected bool m_refIsBindingSourceHighlighted;
        public bool IsBindingSourceHighlighted
        {
            get { return m_refIsBindingSourceHighlighted; }
            set
            {
                bool refOldValue = m_refIsBindingSourceHighlighted;
                if (m_refIsBindingSourceHighlighted != value)
                {
                    m_refIsBindingSourceHighlighted = value;
                    HandleIsBindingSourceHighlightedChanged(refOldValue, m_refIsBindingSourceHighlighted);
                    NotifyPropertyChanged("IsBindingSourceHighlighted");
                    RaiseIsBindingSourceHighlightedChanged(refOldValue, m_refIsBindingSourceHighlighted);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsBindingSourceHighlightedChanged;
        protected void RaiseIsBindingSourceHighlightedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsBindingSourceHighlightedChanged != null)
                IsBindingSourceHighlightedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        /// <summary>
        /// The feedback this view places on the binding source property, with this view as
        /// requestor. Replacing it removes the old object from that property and adds the new one
        /// through HandleBindingSourceFeedbackChanged.
        /// </summary>
        protected NamedValueFeedback m_refBindingSourceFeedback;
        public NamedValueFeedback BindingSourceFeedback
        {
            get { return m_refBindingSourceFeedback; }
            set
            {
                NamedValueFeedback refOldValue = m_refBindingSourceFeedback;
                if (m_refBindingSourceFeedback != value)
                {
                    m_refBindingSourceFeedback = value;
                    HandleBindingSourceFeedbackChanged(refOldValue, m_refBindingSourceFeedback);
                    NotifyPropertyChanged("BindingSourceFeedback");
                    RaiseBindingSourceFeedbackChanged(refOldValue, m_refBindingSourceFeedback);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueFeedback> BindingSourceFeedbackChanged;
        protected void RaiseBindingSourceFeedbackChanged(NamedValueFeedback refOldValue, NamedValueFeedback refNewValue)
        {
            if (this.BindingSourceFeedbackChanged != null)
                BindingSourceFeedbackChanged(this, new IFWPropertyChangedEventArgs<NamedValueFeedback>(refOldValue, refNewValue));
        }


        /// <summary>
        /// This class only stores the flag and notifies; its Handle hook is empty and is left for
        /// subclasses.
        /// </summary>
        protected bool m_refShowDragDropFeedback;
        public bool ShowDragDropFeedback
        {
            get { return m_refShowDragDropFeedback; }
            set
            {
                bool refOldValue = m_refShowDragDropFeedback;
                if (m_refShowDragDropFeedback != value)
                {
                    m_refShowDragDropFeedback = value;
                    HandleShowDragDropFeedbackChanged(refOldValue, m_refShowDragDropFeedback);
                    NotifyPropertyChanged("ShowDragDropFeedback");
                    RaiseShowDragDropFeedbackChanged(refOldValue, m_refShowDragDropFeedback);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowDragDropFeedbackChanged;
        protected void RaiseShowDragDropFeedbackChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowDragDropFeedbackChanged != null)
                ShowDragDropFeedbackChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Stored and notified only; the Handle hook is empty here.
        /// </summary>
        protected bool m_refIsBindingDragged;
        public bool IsBindingDragged
        {
            get { return m_refIsBindingDragged; }
            set
            {
                bool refOldValue = m_refIsBindingDragged;
                if (m_refIsBindingDragged != value)
                {
                    m_refIsBindingDragged = value;
                    HandleIsBindingDraggedChanged(refOldValue, m_refIsBindingDragged);
                    NotifyPropertyChanged("IsBindingDragged");
                    RaiseIsBindingDraggedChanged(refOldValue, m_refIsBindingDragged);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsBindingDraggedChanged;
        protected void RaiseIsBindingDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsBindingDraggedChanged != null)
                IsBindingDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Stored and notified only; the Handle hook is empty here.
        /// </summary>
        protected bool m_refIsDragged;
        public bool IsDragged
        {
            get { return m_refIsDragged; }
            set
            {
                bool refOldValue = m_refIsDragged;
                if (m_refIsDragged != value)
                {
                    m_refIsDragged = value;
                    HandleIsDraggedChanged(refOldValue, m_refIsDragged);
                    NotifyPropertyChanged("IsDragged");
                    RaiseIsDraggedChanged(refOldValue, m_refIsDragged);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsDraggedChanged;
        protected void RaiseIsDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsDraggedChanged != null)
                IsDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        /// <summary>
        /// These five commands are created by the service-aware constructor; the parameterless
        /// constructor leaves them null.
        /// </summary>
        public IFWDelegateCommand FetchProperty { get; set; }
        public IFWDelegateCommand ClearPropertyFetching { get; set; }
        public IFWDelegateCommand StartHighlightingBindingSource { get; set; }
        public IFWDelegateCommand StopHighlightingBindingSource { get; set; }
        public IFWDelegateCommand EditConverter { get; set; }


        /// <summary>
        /// Not built here: the constructor takes the Drop command from the IDragAndDropManager
        /// resolved through the services locator.
        /// </summary>
        public IFWDelegateCommand DropCommand { get; protected set; }


        public event EventHandler RequestEditConverter;
        protected void RaiseRequestEditConverter()
        {
            // Listeners receive this view as sender and an empty EventArgs.
            if (RequestEditConverter != null)
                RequestEditConverter(this, new EventArgs());
        }

        //Constructeur
        public NamedValueViewForEditionVM()
        { }

        /// <summary>
        /// Passes the locator, editor and binding client to the base, then pairs each command with
        /// its Execute and CanExecute methods below.
        /// </summary>
        public NamedValueViewForEditionVM(IIFWServicesLocator refServicesLocator, NamedValueEditor refEditor, BindingServiceClientVM refBindingServiceClient)
            :
            base(refServicesLocator, refEditor, refBindingServiceClient)
        {
            FetchProperty = new IFWDelegateCommand(ExecuteFetchProperty, CanExecuteFetchProperty);
            ClearPropertyFetching = new IFWDelegateCommand(ExecuteClearPropertyFetching, CanExecuteClearPropertyFetching);
            StartHighlightingBindingSource = new IFWDelegateCommand(ExecuteStartHighlightingBindingSource, CanExecuteStartHighlightingBindingSource);
            StopHighlightingBindingSource = new IFWDelegateCommand(ExecuteStopHighlightingBindingSource, CanExecuteStopHighlightingBindingSource);
            EditConverter = new IFWDelegateCommand(ExecuteEditConverter, CanExecuteEditConverter);
            DropCommand = refServicesLocator.Resolve<IDragAndDropManager>().Drop;
        }


        /// <summary>
        /// When the client's target changes anywhere, this view recomputes whether it is the
        /// selected one.
        /// </summary>
        protected void OnBindingPickerCurrentBindingTargetChanged(object sender, IFWPropertyChangedEventArgs<DesignNamedValueVM> args)
        {
            UpdateIsSelected();
        }

        /// <summary>
        /// Copies the named value's new provider, so the BindingSummaryProvider setter moves
        /// subscriptions and the summary.
        /// </summary>
        protected void OnBindingSummaryProviderChanged(object sender, IFWPropertyChangedEventArgs<DesignReferenceSummaryProviderVM> args)
        {
            BindingSummaryProvider = args.NewValue;
        }

        /// <summary>
        /// Copies the provider's new summary so the feedback follows the new binding source.
        /// </summary>
        protected void OnBindingSummaryChanged(object sender, IFWPropertyChangedEventArgs<DesignSummaryVM> args)
        {
            BindingSummary = args.NewValue;
        }

        /// <summary>
        /// Copies the named value's new feedback collection; the setter re-hooks item events and
        /// recomputes CurrentFeedback.
        /// </summary>
        protected void OnNamedValueFeedbackChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueFeedback>> args)
        {
            Feedbacks = args.NewValue;
        }

        /// <summary>
        /// Each add or remove in Feedbacks triggers a full recount in UpdateCurrentFeedback.
        /// </summary>
        protected void OnFeedbacksItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            UpdateCurrentFeedback();
        }

        protected void OnFeedbacksItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UpdateCurrentFeedback();
        }


        /// <summary>
        /// Acts as a toggle. If this value is not selected, it becomes the client's binding target;
        /// if it is, the target is cleared. IsSelected itself is not set here: it follows through
        /// CurrentBindingTargetChanged and UpdateIsSelected. Without a client, nothing happens.
        /// </summary>
        public virtual void ExecuteFetchProperty(object objParam)
        {
            if (BindingServiceClient != null)
            {
                if (IsSelected == false)
                    BindingServiceClient.SetBindingTarget(NamedValue);
                else
                    BindingServiceClient.SetBindingTarget(null);
            }
        }

        /// <summary>
        /// Depends only on CanBeBindingTarget, which is false whenever the client or NamedValue is
        /// null.
        /// </summary>
        public virtual bool CanExecuteFetchProperty(object objParam)
        {
            return CanBeBindingTarget;
        }


        /// <summary>
        /// First drops the client's target and source, then resets the edited value to a
        /// DesignDefaultValueVM. The reset is bracketed by undo recording, so it can be undone as
        /// one action named "Clear fetching". The reset runs even with no client.
        /// </summary>
        public void ExecuteClearPropertyFetching(object objParam)
        {
            if (BindingServiceClient != null)
            {
                BindingServiceClient.SetBindingTarget(null);
                BindingServiceClient.SetBindingSource(null);
            }

            // Start and stop must surround SetValue; outside the bracket the change would not be
            // recorded as one undoable step.
            UndoHelper.TryStartActionRecording(ServicesLocator, "Clear fetching", null, false);
            Editor.DesignNamedValue.SetValue(new DesignDefaultValueVM());
            UndoHelper.TryStopActionRecording(ServicesLocator, null);
        }

        public bool CanExecuteClearPropertyFetching(object objParam)
        {
            // Offered only while the view shows a bound value and a client exists.
            return ViewState == NamedValueViewStates.Bound && BindingServiceClient != null;
        }


        public void ExecuteStartHighlightingBindingSource(object objParam)
        {
            IsBindingSourceHighlighted = true;
        }

        /// <summary>
        /// Allowed only on a bound value that is not already highlighted, so a second start does
        /// nothing.
        /// </summary>
        public bool CanExecuteStartHighlightingBindingSource(object objParam)
        {
            return (ViewState == NamedValueViewStates.Bound && IsBindingSourceHighlighted == false);
        }


        public void ExecuteStopHighlightingBindingSource(object objParam)
        {
            IsBindingSourceHighlighted = false;
        }

        /// <summary>
        /// Available whenever highlighting is on, whatever the view state, so it can still be
        /// turned off after the binding goes away.
        /// </summary>
        public bool CanExecuteStopHighlightingBindingSource(object objParam)
        {
            return IsBindingSourceHighlighted;
        }


        /// <summary>
        /// Opens the converter editor for the current binding. The original binding's kind,
        /// composite model and property path are found from the root of the value's original
        /// binding chain. The defaults here (eComposite, no model, empty path) are used when the
        /// root is null or of another type. Nothing happens unless the summary exposes a source
        /// property reference, the value is a DesignBindingValueVM and the reference is non-null.
        /// </summary>
        public virtual void ExecuteEditConverter(object objParam)
        {
            OriginalBindingTypes rOriginalBindingType = OriginalBindingTypes.eComposite;
            CompositeModel oCompositeModel = null;
            string strOriginalPropertyPath = "";

            if (BindingSummary != null && BindingSummary is ISummaryWithBindingSourceProperty)
            {
                DesignBindingValueVM oOldBindingValue = NamedValue.Value as DesignBindingValueVM;
                IPropertyReferenceNode oBindingSource = (BindingSummary as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;

                if (oOldBindingValue != null && oBindingSource != null)
                {
                    // The chain root decides which kind of original binding is passed on. For
                    // example, a DesignContextPropertyFetchingValueVM root yields eContext, a null
                    // model and that root's PropertyPath.
                    DesignBindingValueVM oOriginalBindingChainFirstElement = (NamedValue.Value as DesignBindingValueVM).GetOriginalBindingsChainsRoot();
                    // The property handed to the editor is the summary's binding source property,
                    // not one taken from the chain root.
                    DesignPropertyVM oPropertyToUse = oBindingSource.DesignProperty;
                    if (oOriginalBindingChainFirstElement != null)
                    {
                        if (oOriginalBindingChainFirstElement is DesignContextPropertyFetchingValueVM)
                        {
                            rOriginalBindingType = OriginalBindingTypes.eContext;
                            oCompositeModel = null;
                            strOriginalPropertyPath = (oOriginalBindingChainFirstElement as DesignContextPropertyFetchingValueVM).PropertyPath;
                        }
                        else if (oOriginalBindingChainFirstElement is DesignTriggerPropertyFetchingValueVM)
                        {
                            rOriginalBindingType = OriginalBindingTypes.eTrigger;
                            oCompositeModel = null;
                            strOriginalPropertyPath = (oOriginalBindingChainFirstElement as DesignTriggerPropertyFetchingValueVM).PropertyPath;
                        }
                        else if (oOriginalBindingChainFirstElement is DesignCompositeBindingValueVM)
                        {
                            rOriginalBindingType = OriginalBindingTypes.eComposite;
                            // Only a composite root carries a model; the context and trigger
                            // branches pass null.
                            oCompositeModel = (oOriginalBindingChainFirstElement as DesignCompositeBindingValueVM).Source;
                            strOriginalPropertyPath = (oOriginalBindingChainFirstElement as DesignCompositeBindingValueVM).PropertyPath;
                        }
                    }
                    BindingServiceClient.BindingPickerService.EditConverter(oPropertyToUse, NamedValue, rOriginalBindingType, oCompositeModel, strOriginalPropertyPath);
                }
            }
        }

        public virtual bool CanExecuteEditConverter(object objParam)
        {
            // Checks only the view state; the deeper checks happen inside ExecuteEditConverter,
            // which may then do nothing.
            return ViewState == NamedValueViewStates.Bound;
        }

        
        protected override void HandleNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            // Clearing the mirrored state before unhooking cascades. BindingSummaryProvider set to
            // null also clears BindingSummary, which removes this view's feedback from the old
            // source property. Feedbacks set to null unhooks the item events and sets
            // CurrentFeedback to eNone.
            if (refOldValue != null)
            {
                BindingSummaryProvider = null;
                refOldValue.BindingSummaryProviderChanged -= OnBindingSummaryProviderChanged;

                Feedbacks = null;
                refOldValue.FeedbacksChanged -= OnNamedValueFeedbackChanged;
            }

            // The base handling runs between tearing down the old value and wiring the new one.
            base.HandleNamedValueChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Subscribing before reading the current values means no change made after this
                // point is missed.
                refNewValue.BindingSummaryProviderChanged += OnBindingSummaryProviderChanged;
                BindingSummaryProvider = refNewValue.BindingSummaryProvider;

                refNewValue.FeedbacksChanged += OnNamedValueFeedbackChanged;
                Feedbacks = refNewValue.Feedbacks;
            }
            
            // Mise à jour de CanBeBindingTarget
            UpdateCanBeBindingTarget();

            // Mise à jour de AcceptsConvertedValue
            UpdateAcceptsConvertedValue();
        }

        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            // IsSelected depends on the client's target, so a new view type re-checks it.
            UpdateIsSelected();
        }

        protected virtual void HandleBindingSummaryProviderChanged(DesignReferenceSummaryProviderVM refOldValue, DesignReferenceSummaryProviderVM refNewValue)
        {
            // Clearing BindingSummary while still subscribed to the old provider lets the feedback
            // leave the old source property before the handler is detached.
            if (refOldValue != null)
            {
                BindingSummary = null;
                refOldValue.BindingSummaryChanged -= OnBindingSummaryChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.BindingSummaryChanged += OnBindingSummaryChanged;
                BindingSummary = refNewValue.BindingSummary;
            }
        }

        protected virtual void HandleBindingSummaryChanged(DesignSummaryVM refOldValue, DesignSummaryVM refNewValue)
        {
            // All work here depends on an existing BindingSourceFeedback; without one, even
            // HasConverter is left as it was.
            if (BindingSourceFeedback != null)
            {
                if (refOldValue != null)
                {
                    if (refOldValue is ISummaryWithBindingSourceProperty)
                    {
                        IPropertyReferenceNode oBindingSource = (refOldValue as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;
                        if (oBindingSource != null && oBindingSource.DesignProperty != null)
                            oBindingSource.DesignProperty.RemoveFeedback(BindingSourceFeedback);

                    }
                    // Reset whenever an old summary existed, so a new summary without a source
                    // property leaves HasConverter false.
                    HasConverter = false;
                }

                // For example, moving from summary A to summary B removes the feedback from A's
                // source property, adds it to B's, and copies B's HasConverter.
                if (refNewValue != null && refNewValue is ISummaryWithBindingSourceProperty)
                {
                    IPropertyReferenceNode oBindingSource = (refNewValue as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;
                    if (oBindingSource != null && oBindingSource.DesignProperty != null)
                        oBindingSource.DesignProperty.AddFeedback(BindingSourceFeedback);

                    HasConverter = (refNewValue as ISummaryWithBindingSourceProperty).HasConverter;
                }
            }
        }

        /// <summary>
        /// Empty hook; CurrentFeedback needs no extra work in this class.
        /// </summary>
        protected virtual void HandleCurrentFeedbackChanged(NamedValueFeedbackTypes refOldValue, NamedValueFeedbackTypes refNewValue)
        {

        }

        /// <summary>
        /// Moves the item subscriptions from the old collection to the new one, then recounts, so a
        /// null collection yields eNone.
        /// </summary>
        protected virtual void HandleFeedbacksChanged(IFWObservableCollection<NamedValueFeedback> refOldValue, IFWObservableCollection<NamedValueFeedback> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnFeedbacksItemAdded;
                refOldValue.ItemRemoved -= OnFeedbacksItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnFeedbacksItemAdded;
                refNewValue.ItemRemoved += OnFeedbacksItemRemoved;
            }

            UpdateCurrentFeedback();
        }

        /// <summary>
        /// Swaps the feedback object on the current summary's source property. This works together
        /// with HandleBindingSummaryChanged, which moves the feedback when the summary changes
        /// instead. Without a summary, the new feedback is stored but placed on no property.
        /// </summary>
        protected virtual void HandleBindingSourceFeedbackChanged(NamedValueFeedback refOldValue, NamedValueFeedback refNewValue)
        {
            if (BindingSummary != null)
            {
                if (refOldValue != null && BindingSummary is ISummaryWithBindingSourceProperty)
                {
                    IPropertyReferenceNode oBindingSource = (BindingSummary as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;
                    if (oBindingSource != null && oBindingSource.DesignProperty != null)
                        oBindingSource.DesignProperty.RemoveFeedback(refOldValue);
                }

                if (refNewValue != null && BindingSummary is ISummaryWithBindingSourceProperty)
                {
                    IPropertyReferenceNode oBindingSource = (BindingSummary as ISummaryWithBindingSourceProperty).BindingSourcePropertyReference;
                    if (oBindingSource != null && oBindingSource.DesignProperty != null)
                        oBindingSource.DesignProperty.AddFeedback(refNewValue);
                }
            }
        }

        /// <summary>
        /// Empty hooks below exist for subclasses to override; this class adds no behaviour on
        /// these changes.
        /// </summary>
        protected virtual void HandleHasConverterChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleCanBeBindingTargetChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleAcceptsConvertedValueChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleShowDragDropFeedbackChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleIsBindingDraggedChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleIsDraggedChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleIsBindingSourceHighlightedChanged(bool refOldValue, bool refNewValue)
        {
            // Highlighting switches BindingSourceFeedback between its highlight and source kinds.
            UpdateBindingSourceFeedback();
        }

        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (refOldValue != null)
            {
                // If this view was the old client's target, that target is cleared so the old
                // client does not keep pointing at this named value.
                if (IsSelected == true)
                    refOldValue.SetBindingTarget(null);
                refOldValue.CurrentBindingTargetChanged -= OnBindingPickerCurrentBindingTargetChanged;
            }

            // The base stores and handles the client between unhooking the old one and hooking the
            // new one.
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);

            if (refNewValue != null)
                refNewValue.CurrentBindingTargetChanged += OnBindingPickerCurrentBindingTargetChanged;

            // Mise à jour de CanBeBindingTarget
            UpdateCanBeBindingTarget();

            // Mise à jour de AcceptsConvertedValue
            UpdateAcceptsConvertedValue();

            // Mise à jour de BindingContextType
            UpdateBindingContextType();
        }

        protected override void HandleViewStateChanged(NamedValueViewStates refOldValue, NamedValueViewStates refNewValue)
        {
            base.HandleViewStateChanged(refOldValue, refNewValue);
            // Becoming bound or unbound adds, swaps or removes the feedback on the binding source
            // property.
            UpdateBindingSourceFeedback();
        }


        protected override void UpdateIsSelected()
        {
            // Uses a reference comparison with the client's target; with no client, IsSelected
            // keeps its previous value.
            if (BindingServiceClient != null)
                IsSelected = (BindingServiceClient.CurrentBindingTarget == NamedValue);
        }

        protected void UpdateCanBeBindingTarget()
        {
            // All three conditions must hold; a null client or NamedValue gives false.
            CanBeBindingTarget = BindingServiceClient != null
                && NamedValue != null
                && NamedValue.Definition.CanBeBindingTarget == true;
        }

        protected void UpdateAcceptsConvertedValue()
        {
            // Definitions that are not DesignPropertyDefinitionVM pass the last test outright. A
            // DesignPropertyDefinitionVM passes only if its CanBeConvertedValue is true.
            AcceptsConvertedValue = BindingServiceClient != null
                && CanBeBindingTarget == true
                && NamedValue != null
                && (NamedValue.Definition is DesignPropertyDefinitionVM == false
                    || (NamedValue.Definition as DesignPropertyDefinitionVM).CanBeConvertedValue == true);
        }

        protected void UpdateBindingContextType()
        {
            // Composite and data-source contexts map to the properties panel, and trigger contexts
            // to the trigger action panel. Any other context, or no client, leaves the previous
            // value.
            if (BindingServiceClient != null)
            {
                if (BindingServiceClient.BindingPickerContext is CompositeBindingPanelContext
                    || BindingServiceClient.BindingPickerContext is DataSourceBindingPanelContext)
                {
                    BindingContextType = BindingContextTypes.ePropertiesPanelContext;
                }
                else if (BindingServiceClient.BindingPickerContext is TriggerBindingPanelContext)
                {
                    BindingContextType = BindingContextTypes.eTriggerActionPanelContext;
                }
            }
        }

        protected void UpdateCurrentFeedback()
        {
            if (Feedbacks != null)
            {
                // Only entries requested by a NamedValueViewForBindingSourceVM count. For example,
                // a list holding just this edition view's eBindingHighlight entry still gives
                // eNone.
                IEnumerable<NamedValueFeedbackTypes> oFeedbacksFromBindingSourceView = Feedbacks
                    .Where(item => item.Requestor is NamedValueViewForBindingSourceVM)
                    .Select(item => item.FeedbackType);

                if (oFeedbacksFromBindingSourceView.Contains(NamedValueFeedbackTypes.eBindingHighlight))
                    CurrentFeedback = NamedValueFeedbackTypes.eBindingHighlight;
                else
                    CurrentFeedback = NamedValueFeedbackTypes.eNone;
            }
            else
            {
                CurrentFeedback = NamedValueFeedbackTypes.eNone;
            }
        }

        protected void UpdateBindingSourceFeedback()
        {
            // Highlighting takes priority over the bound state, and with neither, the feedback is
            // removed. A new object is made only when the kind differs. For example, highlighting
            // a bound value swaps eBindingSource for eBindingHighlight, and stopping while still
            // bound swaps it back.
            if(IsBindingSourceHighlighted)
            {
                if (BindingSourceFeedback == null || (BindingSourceFeedback != null && BindingSourceFeedback.FeedbackType != NamedValueFeedbackTypes.eBindingHighlight))
                    BindingSourceFeedback = new NamedValueFeedback(NamedValueFeedbackTypes.eBindingHighlight, this);
            }
            else if (ViewState == NamedValueViewStates.Bound)
            {
                if (BindingSourceFeedback == null || (BindingSourceFeedback != null && BindingSourceFeedback.FeedbackType != NamedValueFeedbackTypes.eBindingSource))
                    BindingSourceFeedback = new NamedValueFeedback(NamedValueFeedbackTypes.eBindingSource, this);
            }
            else
            {
                if (BindingSourceFeedback != null)
                    BindingSourceFeedback = null;
            }
        }


        public override void Dispose()
        {
            // Nulling the feedback first runs its setter hook, which removes it from the binding
            // source property before the base disposes.
            BindingSourceFeedback = null;
            base.Dispose();
        }
    }
}
