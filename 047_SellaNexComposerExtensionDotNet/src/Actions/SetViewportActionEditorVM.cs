/*
 * Shows the viewport parameter of an invoke-service action as two editable values, a start date
 * and a duration. Assigning an InvokeServiceModel creates a stub for its "refViewport" parameter.
 * The stub's text is parsed into InitialStartDate and InitialTimespan, and edits to those two
 * properties are written back to the stub as a serialized viewport inside an undo recording. Both
 * directions share the m_bIgnoreViewportChanged flag, so loading does not write back and writing
 * does not reload. Initialize attaches the model, and Dispose detaches it and disposes the stub.
 */
using System;
using System.ComponentModel;

using SellaNex.Composer.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Composer.Extensibility.Helpers;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;

using Microsoft.Surface.Presentation.Input;

using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.Composer.Utilities.Model;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Collections;

namespace SellaNex.Composer.Extension.DotNet.Actions
{
    public class SetViewportActionEditorVM : IFWTreeViewModel, IActionEditor, INotifyPropertyChanged
    {
        public string Label
        {
            get { return m_refLabel; }
            protected set
            {
                if (m_refLabel != value)
                {
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }
        protected string m_refLabel = "";

        public string Description
        {
            get { return m_refDescription; }
            protected set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
        protected string m_refDescription = "";

        /// <summary>
        /// Each observable property below follows the same order on a real change: store the value,
        /// call the virtual Handle...Changed hook, raise PropertyChanged, then raise the typed
        /// ...Changed event with old and new values. This way the hook's side effects are done
        /// before any listener sees the change. Assigning an equal value does nothing.
        /// </summary>
        public VisualModel Model
        {
            get { return m_refModel; }
            protected set
            {
                VisualModel refOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;

                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        protected VisualModel m_refModel;

        public event IFWPropertyChangedEventHandler<VisualModel> ModelChanged;

        protected void RaiseModelChanged(VisualModel refOldValue, VisualModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<VisualModel>(refOldValue, refNewValue));
        }

        public InvokeServiceModel InvokeServiceModel
        {
            get { return m_refInvokeServiceModel; }
            protected set
            {
                InvokeServiceModel refOldValue = m_refInvokeServiceModel;

                if (m_refInvokeServiceModel != value)
                {
                    m_refInvokeServiceModel = value;

                    HandleInvokeServiceModelChanged(refOldValue, m_refInvokeServiceModel);
                    NotifyPropertyChanged("InvokeServiceModel");
                    RaiseInvokeServiceModelChanged(refOldValue, m_refInvokeServiceModel);
                }
            }
        }
        protected InvokeServiceModel m_refInvokeServiceModel;

        public event IFWPropertyChangedEventHandler<InvokeServiceModel> InvokeServiceModelChanged;

        protected void RaiseInvokeServiceModelChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            if (InvokeServiceModelChanged != null)
                InvokeServiceModelChanged(this, new IFWPropertyChangedEventArgs<InvokeServiceModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// A change made from the UI reaches HandleInitialStartDateChanged, which saves the
        /// viewport. A change made by UpdateViewport reaches the same hook but is skipped because
        /// the ignore flag is set. DateTime inequality compares ticks only, so a value that differs
        /// only in Kind counts as unchanged.
        /// </summary>
        public DateTime InitialStartDate
        {
            get { return m_refInitialStartDate; }
            set
            {
                DateTime refOldValue = m_refInitialStartDate;

                if (m_refInitialStartDate != value)
                {
                    m_refInitialStartDate = value;

                    HandleInitialStartDateChanged(refOldValue, m_refInitialStartDate);
                    NotifyPropertyChanged("InitialStartDate");
                    RaiseInitialStartDateChanged(refOldValue, m_refInitialStartDate);
                }
            }
        }
        /// <summary>
        /// Defaults to the current local time until a viewport is parsed from the parameter.
        /// </summary>
        protected DateTime m_refInitialStartDate = DateTime.Now;

        public event IFWPropertyChangedEventHandler<DateTime> InitialStartDateChanged;

        protected void RaiseInitialStartDateChanged(DateTime refOldValue, DateTime refNewValue)
        {
            if (InitialStartDateChanged != null)
                InitialStartDateChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
        }

        public int InitialTimespan
        {
            get { return m_refInitialTimespan; }
            set
            {
                int refOldValue = m_refInitialTimespan;

                if (m_refInitialTimespan != value)
                {
                    m_refInitialTimespan = value;

                    HandleInitialTimespanChanged(refOldValue, m_refInitialTimespan);
                    NotifyPropertyChanged("InitialTimespan");
                    RaiseInitialTimespanChanged(refOldValue, m_refInitialTimespan);
                }
            }
        }
        /// <summary>
        /// Default duration until a viewport is parsed; SaveViewport copies it into
        /// TimeFrameDuration unchanged.
        /// </summary>
        protected int m_refInitialTimespan = 42;

        public event IFWPropertyChangedEventHandler<int> InitialTimespanChanged;

        protected void RaiseInitialTimespanChanged(int refOldValue, int refNewValue)
        {
            if (InitialTimespanChanged != null)
                InitialTimespanChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Returns null, so this editor supplies no extension object.
        /// </summary>
        public IActionEditorExtension Extension
        {
            get
            {
                return null;
            }
        }

        protected ServicesLocator.Interfaces.IIFWServicesLocator m_refServicesLocator;
        /// <summary>
        /// Wraps the "refViewport" parameter of the current InvokeServiceModel. It is null when no
        /// model is assigned, and then saving and reloading are both skipped.
        /// </summary>
        protected ServiceParameterModelStub m_refViewportParameterStub;

        protected bool m_bDontImpactModel;
        /// <summary>
        /// Re-entrancy guard, set while values are copied in either direction between the stub and
        /// the two viewport properties, so a load does not trigger a save and a save does not
        /// trigger a reload.
        /// </summary>
        protected bool m_bIgnoreViewportChanged;


        /// <summary>
        /// Keeps the services locator for undo recording; no model is attached until Initialize
        /// runs.
        /// </summary>
        public SetViewportActionEditorVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, string strName, string strDescription)
        {
            m_refServicesLocator = refServicesLocator;
            Label = strName;
            Description = strDescription;
        }

        // -------------------------------------------------------------------
        protected void OnInitialStartDateValueModelChanged(object sender, IFWPropertyChangedEventArgs<ValuePropertyValueModel> args)
        {
            // Runs on every change of the stub's value model. When SaveViewport caused the change,
            // the flag is already set and the reload is skipped.
            if (!m_bIgnoreViewportChanged)
            {
                UpdateViewport();
            }
        }

        protected virtual void HandleModelChanged(VisualModel refOldValue, VisualModel refNewValue) { }

        /// <summary>
        /// Detaches from and disposes the previous stub before building one for the new model, so
        /// only the current model's parameter notifies this object. The final UpdateViewport loads
        /// the new viewport into the two properties; with a null model it does nothing.
        /// </summary>
        protected virtual void HandleInvokeServiceModelChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            if (m_refViewportParameterStub != null)
            {
                m_refViewportParameterStub.ValueModelChanged -= OnInitialStartDateValueModelChanged;
                m_refViewportParameterStub.Dispose();
                m_refViewportParameterStub = null;
            }

            if (refNewValue != null)
            {
                m_refViewportParameterStub = new ServiceParameterModelStub(refNewValue, "refViewport");
                m_refViewportParameterStub.ValueModelChanged += OnInitialStartDateValueModelChanged;
            }

            UpdateViewport();
        }

        /// <summary>
        /// Runs only for edits that did not come from UpdateViewport and only while a stub exists.
        /// The flag is raised before SaveViewport so the stub's resulting notification does not
        /// reload the values, and the undo recording groups the write into one step.
        /// </summary>
        protected virtual void HandleInitialStartDateChanged(DateTime refOldValue, DateTime refNewValue)
        {
            if(m_refViewportParameterStub != null && !m_bIgnoreViewportChanged)
            {
                m_bIgnoreViewportChanged = true;
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "Update initial start date");
                SaveViewport();
                UndoHelper.TryStopActionRecording(m_refServicesLocator);
                m_bIgnoreViewportChanged = false;
            }
        }

        /// <summary>
        /// Same save path as the start date hook, triggered by a duration change.
        /// </summary>
        protected virtual void HandleInitialTimespanChanged(int refOldValue, int refNewValue)
        {
            if (m_refViewportParameterStub != null && !m_bIgnoreViewportChanged)
            {
                m_bIgnoreViewportChanged = true;
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "Update initial start date");
                SaveViewport();
                UndoHelper.TryStopActionRecording(m_refServicesLocator);
                m_bIgnoreViewportChanged = false;
            }
        }

        // -------------------------------------------------------------------
        protected void UpdateViewport()
        {
            // Does nothing without a stub or while it has no value. If Parse yields null, the
            // current values are kept.
            if (m_refViewportParameterStub != null && m_refViewportParameterStub.Value != null)
            {
                // Set before assigning the properties so their hooks skip SaveViewport and the
                // parsed value is not written straight back.
                m_bIgnoreViewportChanged = true;
                IFWTimelineViewport refTimelineViewport = IFWTimelineViewport.Parse(m_refViewportParameterStub.Value);

                if (refTimelineViewport != null)
                {
                    InitialStartDate = refTimelineViewport.TimeFrameStart;
                    InitialTimespan = refTimelineViewport.TimeFrameDuration;
                }
                m_bIgnoreViewportChanged = false;
            }
        }
        protected void SaveViewport()
        {
            // Keeps only the calendar date and tags it as UTC without converting. A local start at
            // 14:30 on some day is saved as midnight UTC of that same day, so the time of day is
            // dropped.
            DateTime refStartDate = DateTime.SpecifyKind(InitialStartDate.Date, DateTimeKind.Utc);

            IFWTimelineViewport refTimelineViewport = new IFWTimelineViewport();
            refTimelineViewport.TimeFrameDuration = InitialTimespan;
            refTimelineViewport.TimeFrameStart = refStartDate;

            ValuePropertyValueModel refNewData = new ValuePropertyValueModel();
            refNewData.ExplicitValue = refTimelineViewport.ToString();
            // Assigning the stub's Value stores the serialized viewport text in the parameter.
            m_refViewportParameterStub.Value = refTimelineViewport.ToString();
        }

        // -------------------------------------------------------------------
        public void Initialize(Common.AbstractDesignCompositeVM refModel, DesignActionVM refInvokeService)
        {
            // Only an action whose model is an InvokeServiceModel is attached; otherwise the
            // current model stays. The assignment runs HandleInvokeServiceModelChanged, which
            // builds the stub and loads the viewport.
            if (refInvokeService.Model is InvokeServiceModel)
            {
                InvokeServiceModel = refInvokeService.Model as InvokeServiceModel;
            }
        }

        public override void Dispose()
        {
            // Clearing the model first makes HandleInvokeServiceModelChanged unsubscribe from and
            // dispose the stub before base disposal runs.
            InvokeServiceModel = null;
            base.Dispose();
        }
    }
}
