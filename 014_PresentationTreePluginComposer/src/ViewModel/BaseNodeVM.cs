/*
 * Represents one model object as a node in the presentation tree. The node mirrors the model's
 * name and sends renames to the presentation service inside an undo recording. It also tracks
 * display values such as level, icons and thumbnail sizes. The constructor subscribes the node to
 * two tree events declared on PresentationTreeVM. On a selection change, the node sets IsSelected
 * when its model is the old or new selection, and a newly selected node then bubbles
 * SelectedParentChanged with its parent sequence. On a drop-permission update, the node copies the
 * flag into IsAllowingDrop. ServicesLocator must be usable at construction, and the Name setter
 * needs VisualObject to be set.
 */
using System.ComponentModel;

using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.Presentation.Model.Common;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Controls.Converters;
using SellaNex.Attributes;
using System.ComponentModel.Composition;

using PresentationTree.Plugin.Composer.ViewModel.Events;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    [IFWViewModelInterfaceAttribute(Description = "BaseNodeVM", IsGenerated = true)]
    public class BaseNodeVM : AbstractBaseNodeVM
    {        
        /// <summary>
        /// The static field gives every node one shared event identity. Handlers and raised events
        /// are matched by that identity, so a parent registered for it hears about any descendant's
        /// selection.
        /// </summary>
        public static IFWTreeEvent SelectedParentChangedEvent = new IFWTreeEvent(
            "SelectedParentChanged", 
            IFWRoutingMode.Bubbling);

        /// <summary>
        /// Handlers are not kept in a delegate field. They are stored by the tree event mechanism
        /// under SelectedParentChangedEvent, so subscribers must use this event, or the shared
        /// identity, to attach and detach.
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<INamedModel>> SelectedParentChanged
        {
            add { AddTreeEventHandler(SelectedParentChangedEvent, value); }
            remove { RemoveTreeEventHandler(SelectedParentChangedEvent, value); }
        }
        
        public virtual int Level
        {
            get { return m_refLevel;}
            set
            {
                int refOldValue = m_refLevel;

                // Level follows the same sequence as the collection property above: validate,
                // update the field, run the hook, notify, then raise LevelChanged with old and new
                // values.
                if (this.ValidateLevelChange(refOldValue, value))
                {
                    m_refLevel = value;

                    this.HandleLevelChanged(refOldValue, m_refLevel);
                    this.NotifyPropertyChanged("Level");
                    this.RaiseLevelChanged(refOldValue, m_refLevel);
                }
            }
        }
        private int m_refLevel;

        public event IFWPropertyChangedEventHandler<int> LevelChanged;
        
        protected void RaiseLevelChanged(int refOldValue, int refNewValue)
        {
            if (LevelChanged != null)
            {
                LevelChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleLevelChanged(int refOldValue, int refNewValue)
        { 
        }

        protected virtual bool ValidateLevelChange(int refOldValue, int refRequestedValue)
        { 
            return (refOldValue != refRequestedValue);
        }

        public INamedModel VisualObject
        {
            get { return m_refVisualObject; }
            set
            {
                INamedModel refOldValue = m_refVisualObject;
              
                // Unlike Level, this setter raises no typed event. HandleVisualObjectChanged runs
                // before the notification, so the name sync and the PropertyChanged subscription
                // swap are finished when listeners react.
                if (this.m_refVisualObject != value)
                {
                    this.m_refVisualObject = value;
                    this.HandleVisualObjectChanged(refOldValue, this.VisualObject);
                    this.NotifyPropertyChanged("VisualObject");
                }
            }
        }
        protected INamedModel m_refVisualObject;
        
        public SequenceModel VisualObjectParent
        {
            get { return m_refVisualObjectParent; }
            set
            {
                // Holds the sequence that contains this node's model. The selection handler sends
                // it as the payload of SelectedParentChanged.
                if (this.m_refVisualObjectParent != value)
                {
                    this.m_refVisualObjectParent = value;
                    this.NotifyPropertyChanged("VisualObjectParent");
                }
            }
        }
        protected SequenceModel m_refVisualObjectParent;
        
        public SequenceItemModel SequenceItemModelRef
        {
            get { return m_refSequenceItemModelRef; }
            set
            {
                if (this.m_refSequenceItemModelRef != value)
                {
                    this.m_refSequenceItemModelRef = value;
                    this.NotifyPropertyChanged("SequenceItemModelRef");
                }
            }
        }
        protected SequenceItemModel m_refSequenceItemModelRef;

        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                if (this.m_refIcon != value)
                {
                    this.m_refIcon = value;
                    this.NotifyPropertyChanged("Icon");
                }
            }
        }
        /// <summary>
        /// Both icon strings start empty rather than null, so bindings read an empty path until an
        /// icon is assigned.
        /// </summary>
        protected string m_refIcon = "";

        public string IconOver
        {
            get { return m_refIconOver; }
            set
            {
                if (this.m_refIconOver != value)
                {
                    this.m_refIconOver = value;
                    this.NotifyPropertyChanged("IconOver");
                }
            }
        }
        protected string m_refIconOver = "";
        
        public string Name
        {
            get { return m_refName; }
            set
            {
                // A recording is started only when none is already running, so a rename that
                // happens inside a larger recorded action joins that action. If starting fails,
                // bIsRecordingAction stays false, and stop is called only for a recording this
                // setter opened itself.
                bool bIsRecordingAction = false;
                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    bIsRecordingAction = UndoHelper.TryStartActionRecording(ServicesLocator, "Set item name", null, false);
                }

                // The requested value is not stored here. It is written to the model through the
                // presentation service, and m_refName is then read back from the model, so the
                // node shows whatever name the model ended up with. This path dereferences
                // m_refVisualObject, so VisualObject must be non-null before Name is set.
                m_refPresentationService.SetModelPropertyValueByName(m_refVisualObject as AbstractModel, "Name", value);

                if (bIsRecordingAction)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator, null);
                }

                m_refName = m_refVisualObject.Name;
                // The notification fires on every assignment, even when the name read back is
                // unchanged.
                NotifyPropertyChanged("Name");
            }
        }
        private string m_refName;

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                m_refServicesLocator = value;
                // Notifies on every assignment. The presentation service is not resolved again
                // here; the constructor resolved it once.
                NotifyPropertyChanged("ServicesLocator");
            }
        }
        private IIFWServicesLocator m_refServicesLocator;

        private bool m_refIsRenaming;
        /// <summary>
        /// Notifies on every assignment, including one that sets the value it already holds.
        /// </summary>
        public bool IsRenaming
        {
            get { return m_refIsRenaming; }
            set
            {
                m_refIsRenaming = value;
                NotifyPropertyChanged("IsRenaming");
            }
        }

        /// <summary>
        /// Width, height and item size all default to 80.
        /// </summary>
        protected double m_refThumbnailWidth = 80;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description="Indicates the size of the thumbnail", DisplayedName=" ", Category=" ", IsBrowsable=false)]
        public double ThumbnailWidth
        {
            get { return m_refThumbnailWidth; }
            set
            {
                double refOldValue = m_refThumbnailWidth;

                // Same sequence as Level: the width changes only when the requested value differs,
                // and the hook runs before the notification and the ThumbnailWidthChanged event.
                if (this.ValidateThumbnailWidthChange(refOldValue, value))
                {
                    m_refThumbnailWidth = value;

                    this.HandleThumbnailWidthChanged(refOldValue, m_refThumbnailWidth);
                    this.NotifyPropertyChanged("ThumbnailWidth");
                    this.RaiseThumbnailWidthChanged(refOldValue, m_refThumbnailWidth);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ThumbnailWidthChanged;
        
        protected void RaiseThumbnailWidthChanged(double refOldValue, double refNewValue)
        {
            if (ThumbnailWidthChanged != null)
            {
                ThumbnailWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateThumbnailWidthChange(double refOldValue, double refRequestedValue)
        { 
            return (refOldValue != refRequestedValue);
        }

        protected double m_refThumbnailHeight = 80;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description="Indicates the size of the thumbnail", DisplayedName=" ", Category=" ", IsBrowsable=false)]
        public double ThumbnailHeight
        {
            get { return m_refThumbnailHeight; }
            set
            {
                double refOldValue = m_refThumbnailHeight;

                // Same sequence as ThumbnailWidth, and it uses its own hook and event.
                if (this.ValidateThumbnailHeightChange(refOldValue, value))
                {
                    m_refThumbnailHeight = value;

                    this.HandleThumbnailHeightChanged(refOldValue, m_refThumbnailHeight);
                    this.NotifyPropertyChanged("ThumbnailHeight");
                    this.RaiseThumbnailHeightChanged(refOldValue, m_refThumbnailHeight);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ThumbnailHeightChanged;
        
        protected void RaiseThumbnailHeightChanged(double refOldValue, double refNewValue)
        {
            if (ThumbnailHeightChanged != null)
            {
                ThumbnailHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateThumbnailHeightChange(double refOldValue, double refRequestedValue)
        { 
            return (refOldValue != refRequestedValue);
        }

        
        /// <summary>
        /// ItemSize has no validation, hook or typed event. Only the standard property notification
        /// is raised, and only when the value differs.
        /// </summary>
        protected double m_refItemSize = 80;
        public double ItemSize
        {
            get
            {
                return m_refItemSize;
            }
            set
            {
                if (this.m_refItemSize != value)
                {
                    this.m_refItemSize = value;
                    this.NotifyPropertyChanged("ItemSize");
                }
            }
        }

        public BaseNodeVM(IIFWServicesLocator servicesLocator)
        {            
            ServicesLocator = servicesLocator;

            // The service is resolved once here, so ServicesLocator must be non-null when the node
            // is built.
            m_refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            
            // Each handler is registered with a new delegate instance, and Dispose removes them
            // using fresh delegates for the same methods.
            AddTreeEventHandler(PresentationTreeVM.PresentationTreeSelectionChangedEventTreeEvent, new PresentationTreeSelectionChangedDelegate(OnPresentationTreeSelectionChanged));
            AddTreeEventHandler(PresentationTreeVM.IsAllowingDropUpdatedEventTreeEvent, new IsAllowingDropUpdatedDelegate(OnIsAllowingDropUpdated));
        }
        
        /// <summary>
        /// Attached to the model's PropertyChanged. When the model reports a Name change, its name
        /// is assigned back through the Name setter, which writes it through the service again and
        /// refreshes m_refName.
        /// </summary>
        private void BaseNodeVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                Name = m_refVisualObject.Name;
            }
        }

        /// <summary>
        /// The two checks are separate ifs using reference comparison. For example, if the
        /// selection moves from model A to model B, the node for A clears IsSelected, and the node
        /// for B sets it and raises SelectedParentChanged with its VisualObjectParent. If both
        /// values are this node's model, the node ends up selected.
        /// </summary>
        protected void OnPresentationTreeSelectionChanged(IFWTreeViewModel refSource, PresentationTreeSelectionChangedEventArgs e)
        {
            if (e.SelectionEventArgs.OldValue == VisualObject)
            {
                IsSelected = false;
            }
            if (e.SelectionEventArgs.NewValue == VisualObject)
            {
                IsSelected = true;
                RaiseEvent(new IFWTreeEventArgs<INamedModel>(SelectedParentChangedEvent, this, VisualObjectParent));
            }
        }

        protected void OnIsAllowingDropUpdated(IFWTreeViewModel refSource, IsAllowingDropUpdatedEventArgs e)
        {
            // Every node receiving the routed event takes the same flag, so one update switches
            // drop permission for all of them.
            IsAllowingDrop = e.IsAllowingDrop;
        }

        /// <summary>
        /// Models are cast to IFWTreeViewModel to reach PropertyChanged, so a model that is not one
        /// throws InvalidCastException. The handler detaches from the old model first, so a
        /// replaced model no longer drives this node's name.
        /// </summary>
        protected virtual void HandleVisualObjectChanged(INamedModel refOldValue, INamedModel refNewValue)
        {
            if (refOldValue != null)
            {
                ((IFWTreeViewModel)refOldValue).PropertyChanged -= BaseNodeVM_PropertyChanged;
            }

            if (refNewValue != null)
            {
                // The name is synced before the subscription is attached, so any change
                // notification caused by this write does not reach BaseNodeVM_PropertyChanged.
                Name = VisualObject.Name;
                ((IFWTreeViewModel)VisualObject).PropertyChanged += BaseNodeVM_PropertyChanged;
            }
        }

        protected virtual void HandleThumbnailWidthChanged(double refOldValue, double refNewValue)
        {
        }

        protected virtual void HandleThumbnailHeightChanged(double refOldValue, double refNewValue)
        {
        }

        private IPresentationService m_refPresentationService;

        public override void Dispose()
        {
            // The tree event handlers are removed before the models are cleared. Setting
            // VisualObject to null goes through its setter, which detaches from the model's
            // PropertyChanged.
            RemoveTreeEventHandler(PresentationTreeVM.PresentationTreeSelectionChangedEventTreeEvent, new PresentationTreeSelectionChangedDelegate(OnPresentationTreeSelectionChanged));
            RemoveTreeEventHandler(PresentationTreeVM.IsAllowingDropUpdatedEventTreeEvent, new IsAllowingDropUpdatedDelegate(OnIsAllowingDropUpdated));
            VisualObject = null;
            VisualObjectParent = null;
            SequenceItemModelRef = null;

            base.Dispose();
        }
    }
}
