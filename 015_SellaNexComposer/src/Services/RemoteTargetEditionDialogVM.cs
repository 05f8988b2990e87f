using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Services.Services;
using SellaNex.Composer.Services.Services.RemotingManager;
using SellaNex.Composer.Wrapper;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.SystemCore;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility;

namespace SellaNex.Composer.Services
{
    public class RemoteTargetEditionDialogVM : WindowContent
    {

        #region RemoteTargetTypes property

        /// <summary>
        /// This property represents a list of remote targets that can be used.
        /// This is a standard instanciable property.
        /// </summary>
        public IFWObservableCollection<RemoteTargetTypeDefinitionVM> RemoteTargetTypes
        {
            get
            {
                return m_refRemoteTargetTypes;
            }
            set
            {
                IFWObservableCollection<RemoteTargetTypeDefinitionVM> refOldValue = m_refRemoteTargetTypes;

                if (m_refRemoteTargetTypes != value)
                {
                    m_refRemoteTargetTypes = value;

                    // The handler runs before listeners are notified, so subclasses can react to
                    // the new value first.
                    HandleRemoteTargetTypesChanged(refOldValue, m_refRemoteTargetTypes);
                    NotifyPropertyChanged("RemoteTargetTypes");
                    RaiseRemoteTargetTypesChanged(refOldValue, m_refRemoteTargetTypes);
                }
            }
        }
        protected IFWObservableCollection<RemoteTargetTypeDefinitionVM> m_refRemoteTargetTypes;
        #region RemoteTargetTypesChanged event

        /// <summary>
        /// This event is fired when the property "RemoteTargetTypes" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<RemoteTargetTypeDefinitionVM>> RemoteTargetTypesChanged;

        /// <summary>
        /// This method is used to raise easily the event "RemoteTargetTypesChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseRemoteTargetTypesChanged(IFWObservableCollection<RemoteTargetTypeDefinitionVM> refOldValue, IFWObservableCollection<RemoteTargetTypeDefinitionVM> refNewValue)
        {
            if (RemoteTargetTypesChanged != null)
            {
                RemoteTargetTypesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<RemoteTargetTypeDefinitionVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "RemoteTargetTypes" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleRemoteTargetTypesChanged(IFWObservableCollection<RemoteTargetTypeDefinitionVM> refOldValue, IFWObservableCollection<RemoteTargetTypeDefinitionVM> refNewValue)
        {
        }
        #endregion

        #region CurrentTargetTypeIndex property

        /// <summary>
        /// This property represents index of the target type to create/edit. To use with Extended Composer.
        /// This is a standard instanciable property.
        /// </summary>
        public int CurrentTargetTypeIndex
        {
            get
            {
                return m_refCurrentTargetTypeIndex;
            }
            set
            {
                int refOldValue = m_refCurrentTargetTypeIndex;

                if (m_refCurrentTargetTypeIndex != value)
                {
                    m_refCurrentTargetTypeIndex = value;

                    HandleCurrentTargetTypeIndexChanged(refOldValue, m_refCurrentTargetTypeIndex);
                    NotifyPropertyChanged("CurrentTargetTypeIndex");
                    RaiseCurrentTargetTypeIndexChanged(refOldValue, m_refCurrentTargetTypeIndex);
                }
            }
        }
        /// <summary>
        /// -1 means no type is selected through the index.
        /// </summary>
        protected int m_refCurrentTargetTypeIndex = -1;
        #region CurrentTargetTypeIndexChanged event

        /// <summary>
        /// This event is fired when the property "CurrentTargetTypeIndex" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> CurrentTargetTypeIndexChanged;

        /// <summary>
        /// This method is used to raise easily the event "CurrentTargetTypeIndexChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCurrentTargetTypeIndexChanged(int refOldValue, int refNewValue)
        {
            if (CurrentTargetTypeIndexChanged != null)
            {
                CurrentTargetTypeIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "CurrentTargetTypeIndex" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCurrentTargetTypeIndexChanged(int refOldValue, int refNewValue)
        {
            // The index is bounds-checked against the list. Out-of-range values, including the
            // initial -1, clear the selected type instead of throwing.
            if (RemoteTargetTypes != null && CurrentTargetTypeIndex >= 0 && CurrentTargetTypeIndex < RemoteTargetTypes.Count())
            {
                CurrentTargetType = RemoteTargetTypes[CurrentTargetTypeIndex];
            }
            else
            {
                CurrentTargetType = null;
            }
        }
        #endregion

        #region CurrentTargetType property

        /// <summary>
        /// This property represents the current remote target type. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public RemoteTargetTypeDefinitionVM CurrentTargetType
        {
            get
            {
                return m_refCurrentTargetType;
            }
            set
            {
                RemoteTargetTypeDefinitionVM refOldValue = m_refCurrentTargetType;

                if (m_refCurrentTargetType != value)
                {
                    m_refCurrentTargetType = value;

                    HandleCurrentTargetTypeChanged(refOldValue, m_refCurrentTargetType);
                    NotifyPropertyChanged("CurrentTargetType");
                    RaiseCurrentTargetTypeChanged(refOldValue, m_refCurrentTargetType);
                }
            }
        }
        protected RemoteTargetTypeDefinitionVM m_refCurrentTargetType;
        #region CurrentTargetTypeChanged event

        /// <summary>
        /// This event is fired when the property "CurrentTargetType" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<RemoteTargetTypeDefinitionVM> CurrentTargetTypeChanged;

        /// <summary>
        /// This method is used to raise easily the event "CurrentTargetTypeChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCurrentTargetTypeChanged(RemoteTargetTypeDefinitionVM refOldValue, RemoteTargetTypeDefinitionVM refNewValue)
        {
            if (CurrentTargetTypeChanged != null)
            {
                CurrentTargetTypeChanged(this, new IFWPropertyChangedEventArgs<RemoteTargetTypeDefinitionVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "CurrentTargetType" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCurrentTargetTypeChanged(RemoteTargetTypeDefinitionVM refOldValue, RemoteTargetTypeDefinitionVM refNewValue)
        {
            // Asset and collection targets live inside a space, a layer and a container, so those
            // parts of the dialog are enabled. Space targets have none of them. Any other kind,
            // including null, leaves the flags unchanged.
            if (refNewValue is RemoteAssetTargetTypeDefinitionVM)
            {
                SpaceSelectionActive = true;
                LayerSelectionActive = true;
                ContainerSelectionActive = true;
            }
            else if (refNewValue is RemoteCollectionTargetTypeDefinitionVM)
            {
                SpaceSelectionActive = true;
                LayerSelectionActive = true;
                ContainerSelectionActive = true;
            }
            else if (refNewValue is RemoteSpaceTargetTypeDefinitionVM)
            {
                SpaceSelectionActive = false;
                LayerSelectionActive = false;
                ContainerSelectionActive = false;
            }

            // Changing the type changes which fields are mandatory, so WPF is asked to re-evaluate
            // CanExecuteSubmitCommand.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region ContainerSelectionActive property

        /// <summary>
        /// This property represents the activity of the container selection part of the dialog. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public bool ContainerSelectionActive
        {
            get
            {
                return m_refContainerSelectionActive;
            }
            set
            {
                if (m_refContainerSelectionActive != value)
                {
                    m_refContainerSelectionActive = value;

                    NotifyPropertyChanged("ContainerSelectionActive");
                }
            }
        }
        protected bool m_refContainerSelectionActive;
        #endregion

        #region SpaceSelectionActive property

        /// <summary>
        /// This property represents the activity of the space selection part of the dialog. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public bool SpaceSelectionActive
        {
            get
            {
                return m_refSpaceSelectionActive;
            }
            set
            {
                if (m_refSpaceSelectionActive != value)
                {
                    m_refSpaceSelectionActive = value;

                    NotifyPropertyChanged("SpaceSelectionActive");
                }
            }
        }
        protected bool m_refSpaceSelectionActive;
        #endregion

        #region LayerSelectionActive property

        /// <summary>
        /// This property represents the activity of the layer selection part of the dialog. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public bool LayerSelectionActive
        {
            get
            {
                return m_refLayerSelectionActive;
            }
            set
            {
                if (m_refLayerSelectionActive != value)
                {
                    m_refLayerSelectionActive = value;

                    NotifyPropertyChanged("LayerSelectionActive");
                }
            }
        }
        protected bool m_refLayerSelectionActive;
        #endregion

        #region AvailableContainerInterfaces property

        /// <summary>
        /// This property represents The available container interfaces. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public IFWObservableCollection<ContainerTypeDefinitionVM> AvailableContainerInterfaces
        {
            get
            {
                return m_refAvailableContainerInterfaces;
            }
            set
            {
                IFWObservableCollection<ContainerTypeDefinitionVM> refOldValue = m_refAvailableContainerInterfaces;

                if (m_refAvailableContainerInterfaces != value)
                {
                    m_refAvailableContainerInterfaces = value;

                    HandleAvailableContainerInterfacesChanged(refOldValue, m_refAvailableContainerInterfaces);
                    NotifyPropertyChanged("AvailableContainerInterfaces");
                    RaiseAvailableContainerInterfacesChanged(refOldValue, m_refAvailableContainerInterfaces);
                }
            }
        }
        protected IFWObservableCollection<ContainerTypeDefinitionVM> m_refAvailableContainerInterfaces;
        #region AvailableContainerInterfacesChanged event

        /// <summary>
        /// This event is fired when the property "AvailableContainerInterfaces" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ContainerTypeDefinitionVM>> AvailableContainerInterfacesChanged;

        /// <summary>
        /// This method is used to raise easily the event "AvailableContainerInterfacesChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseAvailableContainerInterfacesChanged(IFWObservableCollection<ContainerTypeDefinitionVM> refOldValue, IFWObservableCollection<ContainerTypeDefinitionVM> refNewValue)
        {
            if (AvailableContainerInterfacesChanged != null)
            {
                AvailableContainerInterfacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ContainerTypeDefinitionVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "AvailableContainerInterfaces" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleAvailableContainerInterfacesChanged(IFWObservableCollection<ContainerTypeDefinitionVM> refOldValue, IFWObservableCollection<ContainerTypeDefinitionVM> refNewValue)
        {
        }
        #endregion

        #region CurrentContainerInterface property

        /// <summary>
        /// This property represents the current container interface. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public ContainerTypeDefinitionVM CurrentContainerInterface
        {
            get
            {
                return m_refCurrentContainerInterface;
            }
            set
            {
                ContainerTypeDefinitionVM refOldValue = m_refCurrentContainerInterface;

                if (m_refCurrentContainerInterface != value)
                {
                    m_refCurrentContainerInterface = value;

                    HandleCurrentContainerInterfaceChanged(refOldValue, m_refCurrentContainerInterface);
                    NotifyPropertyChanged("CurrentContainerInterface");
                    RaiseCurrentContainerInterfaceChanged(refOldValue, m_refCurrentContainerInterface);
                }
            }
        }
        protected ContainerTypeDefinitionVM m_refCurrentContainerInterface;
        #region CurrentContainerInterfaceChanged event

        /// <summary>
        /// This event is fired when the property "CurrentContainerInterface" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ContainerTypeDefinitionVM> CurrentContainerInterfaceChanged;

        /// <summary>
        /// This method is used to raise easily the event "CurrentContainerInterfaceChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCurrentContainerInterfaceChanged(ContainerTypeDefinitionVM refOldValue, ContainerTypeDefinitionVM refNewValue)
        {
            if (CurrentContainerInterfaceChanged != null)
            {
                CurrentContainerInterfaceChanged(this, new IFWPropertyChangedEventArgs<ContainerTypeDefinitionVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "CurrentContainerInterface" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCurrentContainerInterfaceChanged(ContainerTypeDefinitionVM refOldValue, ContainerTypeDefinitionVM refNewValue)
        {
        }
        #endregion

        #region CurrentName property

        /// <summary>
        /// This property represents The name of remote target to create. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public string CurrentName
        {
            get
            {
                return m_refCurrentName;
            }
            set
            {
                string refOldValue = m_refCurrentName;

                if (m_refCurrentName != value)
                {
                    m_refCurrentName = value;

                    HandleCurrentNameChanged(refOldValue, m_refCurrentName);
                    NotifyPropertyChanged("CurrentName");
                    RaiseCurrentNameChanged(refOldValue, m_refCurrentName);
                }
            }
        }
        protected string m_refCurrentName = "";
        #region CurrentNameChanged event

        /// <summary>
        /// This event is fired when the property "CurrentName" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CurrentNameChanged;

        /// <summary>
        /// This method is used to raise easily the event "CurrentNameChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCurrentNameChanged(string refOldValue, string refNewValue)
        {
            if (CurrentNameChanged != null)
            {
                CurrentNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "CurrentName" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCurrentNameChanged(string refOldValue, string refNewValue)
        {
            // Name, space and layer take part in validation. Each change asks WPF to requery
            // whether Submit is enabled.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region CurrentSpace property

        /// <summary>
        /// This property represents The name of space to select. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public string CurrentSpace
        {
            get
            {
                return m_refCurrentSpace;
            }
            set
            {
                string refOldValue = m_refCurrentSpace;

                if (m_refCurrentSpace != value)
                {
                    m_refCurrentSpace = value;

                    HandleCurrentSpaceChanged(refOldValue, m_refCurrentSpace);
                    NotifyPropertyChanged("CurrentSpace");
                    RaiseCurrentSpaceChanged(refOldValue, m_refCurrentSpace);
                }
            }
        }
        /// <summary>
        /// These bracketed defaults are placeholder values shown to the user. Being non-empty, they
        /// satisfy the mandatory space and layer checks for a new target.
        /// </summary>
        protected string m_refCurrentSpace = "[CurrentRemoteSpace]";
        #region CurrentSpaceChanged event

        /// <summary>
        /// This event is fired when the property "CurrentSpace" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CurrentSpaceChanged;

        /// <summary>
        /// This method is used to raise easily the event "CurrentSpaceChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCurrentSpaceChanged(string refOldValue, string refNewValue)
        {
            if (CurrentSpaceChanged != null)
            {
                CurrentSpaceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "CurrentSpace" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCurrentSpaceChanged(string refOldValue, string refNewValue)
        {
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region CurrentLayer property

        /// <summary>
        /// This property represents The name of layer to select. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public string CurrentLayer
        {
            get
            {
                return m_refCurrentLayer;
            }
            set
            {
                string refOldValue = m_refCurrentLayer;

                if (refOldValue != value)
                {
                    m_refCurrentLayer = value;

                    HandleCurrentLayerChanged(refOldValue, m_refCurrentLayer);
                    NotifyPropertyChanged("CurrentLayer");
                    RaiseCurrentLayerChanged(refOldValue, m_refCurrentLayer);
                }
            }
        }
        protected string m_refCurrentLayer = "[AnyRemoteLayer]";
        #region CurrentLayerChanged event

        /// <summary>
        /// This event is fired when the property "CurrentLayer" has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CurrentLayerChanged;

        /// <summary>
        /// This method is used to raise easily the event "CurrentLayerChanged".
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCurrentLayerChanged(string refOldValue, string refNewValue)
        {
            if (CurrentLayerChanged != null)
            {
                CurrentLayerChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// This method is called each time the property "CurrentLayer" has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleCurrentLayerChanged(string refOldValue, string refNewValue)
        {
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region CurrentErrorCaption property

        /// <summary>
        /// This property represents The error caption. To use in standard composer.
        /// This is a standard instanciable property.
        /// </summary>
        public string CurrentErrorCaption
        {
            get
            {
                return m_refCurrentErrorCaption;
            }
            set
            {
                if (m_refCurrentErrorCaption != value)
                {
                    m_refCurrentErrorCaption = value;

                    NotifyPropertyChanged("CurrentErrorCaption");
                }
            }
        }
        protected string m_refCurrentErrorCaption = "";
        #endregion
        
        #region IsEditingExistingTarget property

        /// <summary>
        /// This property represents whether this dialog box is currently used to edit an already existing target, or to create a brand-new one. To use in extended composer.
        /// This is a standard instanciable property.
        /// </summary>
        public bool IsEditingExistingTarget
        {
            get
            {
                return m_refIsEditingExistingTarget;
            }
            set
            {
                if (m_refIsEditingExistingTarget != value)
                {
                    m_refIsEditingExistingTarget = value;

                    NotifyPropertyChanged("IsEditingExistingTarget");
                }
            }
        }
        protected bool m_refIsEditingExistingTarget;
        #endregion
        
        #region RemotePresentation property

        /// <summary>
        /// This property represents the remote presentation that is currently edited and contains the target to create/modify. To use in extended composer.
        /// This is a standard instance property.
        /// </summary>
        public RemotePresentationModel RemotePresentation { get; protected set; }
        #endregion

        #region RemoteTarget property

        /// <summary>
        /// This property represents the remote target that is currently edited. To use in extended composer.
        /// This is a standard instance property.
        /// </summary>
        public RemoteCompositeModel RemoteTarget { get; protected set; }
        #endregion

        #region ServicesLocator property

        /// <summary>
        /// This property represents the IIFWServicesLocator used in by the class.
        /// This is a standard instance property.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor used in standard composer mode
        /// </summary>
        /// <param name="refServicesLocator"></param>
        /// <param name="refRemotePresentationModel"></param>
        public RemoteTargetEditionDialogVM(IIFWServicesLocator refServicesLocator, RemotePresentationModel refRemotePresentationModel)
            : base(WindowType.Normal)
        {
            Title = "Remote Target Selector";

            ServicesLocator = refServicesLocator;

            // The player wrapper and parts library must be available before the lists are built,
            // because every Build method reads from them.
            m_refPlayerWrapper = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.PlayerWrapper;
            m_refDesignPartsLibrary = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignPartsLibrary;

            IsEditingExistingTarget = false;
            this.ServicesLocator = refServicesLocator;
            this.RemotePresentation = refRemotePresentationModel;

            this.RemoteTargetTypes = new IFWObservableCollection<RemoteTargetTypeDefinitionVM>();
            this.AvailableContainerInterfaces = new IFWObservableCollection<ContainerTypeDefinitionVM>();

            // The build order fixes the list order: spaces, then assets, then collections.
            // CurrentTargetTypeIndex refers to positions in this list.
            BuildSpaceTargetTypesList();
            BuildAssetTargetTypesList();
            BuildGroupTargetTypesList();
            BuildContainerInterfacesList();

            // Nothing is preselected, so Submit stays disabled until the user chooses a type.
            // Setting null here raises no change notification, because the field is already null.
            this.CurrentTargetType = null;
            // First() requires at least one Pinboard container style from the player wrapper. With
            // none, the constructor throws InvalidOperationException.
            this.CurrentContainerInterface = this.AvailableContainerInterfaces.First();
        }
        /// <summary>
        /// Constructor used in extended composer mode
        /// </summary>
        /// <param name="refServicesLocator"></param>
        /// <param name="refRemoteCompositeModel"></param>
        public RemoteTargetEditionDialogVM(IIFWServicesLocator refServicesLocator, RemoteCompositeModel refRemoteCompositeModel)
            : base(WindowType.Normal)
        {
            Title = "Remote Target Selector";

            ServicesLocator = refServicesLocator;

            m_refPlayerWrapper = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.PlayerWrapper;
            m_refDesignPartsLibrary = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignPartsLibrary;

            IsEditingExistingTarget = true;
            this.ServicesLocator = refServicesLocator;
            // In edit mode the presentation is taken from the target itself, so edits and
            // uniqueness checks apply to the presentation that owns it.
            this.RemotePresentation = refRemoteCompositeModel.RemotePresentation;
            this.RemoteTarget = refRemoteCompositeModel;

            this.RemoteTargetTypes = new IFWObservableCollection<RemoteTargetTypeDefinitionVM>();
            this.AvailableContainerInterfaces = new IFWObservableCollection<ContainerTypeDefinitionVM>();

            BuildSpaceTargetTypesList();
            BuildAssetTargetTypesList();
            BuildGroupTargetTypesList();
            BuildContainerInterfacesList();

            // This must run after the type lists are built, because it looks the stored visual up
            // in RemoteTargetTypes. If the stored type is no longer offered, CurrentTargetType
            // becomes null and Submit stays disabled.
            PreparePropertiesForCurrentRemoteTarget();

            // Editing restores the container by matching both the container name and the parent
            // collection name stored on the target. If no listed container matches, for example
            // one that is not a Pinboard style, the selection becomes null and the asset and
            // collection checks refuse submission until the user picks one.
            if (refRemoteCompositeModel is RemoteContainableVisualModel)
                this.CurrentContainerInterface = this.AvailableContainerInterfaces.FirstOrDefault(item => (item.ContainerName == (refRemoteCompositeModel as RemoteContainableVisualModel).ExpectedContainer
                    && item.ParentCollectionName == (refRemoteCompositeModel as RemoteContainableVisualModel).ExpectedParentCollection));
        }

        #endregion

        /// <summary>
        /// This method is used to guess if the user can validate the selected remote target type.
        /// </summary>
        /// <param name="objArguments"></param>
        /// <returns></returns>
        protected override bool CanExecuteSubmitCommand(object objArguments)
        {
            // Both checks run each time WPF requeries commands. CheckNaming may set an error
            // caption, and the caption is cleared only when both checks pass.
            if (!CheckMandatoryFields() || !CheckNaming())
                return false;

            CurrentErrorCaption = "";
            return true;
        }

        /// <summary>
        /// This method is used to validate the selected remote target type. The presentation will be updated with the new remote target.
        /// </summary>
        /// <param name="objArguments"></param>
        protected override void ExecuteSubmitCommand(object objArguments)
        {
            // Recording starts before any model change. The new target, its addition to
            // RemoteReferences and every property write then fall into a single undoable action,
            // which is closed below.
            UndoHelper.TryStartActionRecording(ServicesLocator, "A new remote target", null, false);

            if (CurrentTargetType != null)
            {
                if (CurrentTargetType is RemoteAssetTargetTypeDefinitionVM)
                {
                    // A null RemoteTarget means the dialog was opened to create a target, so a new
                    // model is made and added to the presentation. When editing, the existing model
                    // is changed in place, unless it is of another kind, in which case it is replaced.
                    if (!(RemoteTarget is RemoteAssetModel))
                    {
                        if (RemoteTarget != null)
                            RemotePresentation.RemoteReferences.Remove(RemoteTarget);
                        RemoteTarget = new RemoteAssetModel();
                        RemotePresentation.RemoteReferences.Add(RemoteTarget);
                    }

                    (RemoteTarget as RemoteAssetModel).Name = CurrentName;
                    (RemoteTarget as RemoteAssetModel).Space = CurrentSpace;
                    (RemoteTarget as RemoteAssetModel).Layer = !string.IsNullOrWhiteSpace(CurrentLayer) ? CurrentLayer : null;
                    (RemoteTarget as RemoteAssetModel).ExpectedDomain = (CurrentTargetType as RemoteAssetTargetTypeDefinitionVM).DomainComponent;
                    (RemoteTarget as RemoteAssetModel).ExpectedVisual = (CurrentTargetType as RemoteAssetTargetTypeDefinitionVM).AssetView;
                    (RemoteTarget as RemoteAssetModel).ExpectedParentCollection = CurrentContainerInterface.ParentCollectionName;
                    (RemoteTarget as RemoteAssetModel).ExpectedContainer = CurrentContainerInterface.ContainerName;
                }
                else if (CurrentTargetType is RemoteCollectionTargetTypeDefinitionVM)
                {
                    if (!(RemoteTarget is RemoteCollectionModel))
                    {
                        if (RemoteTarget != null)
                            RemotePresentation.RemoteReferences.Remove(RemoteTarget);
                        RemoteTarget = new RemoteCollectionModel();
                        RemotePresentation.RemoteReferences.Add(RemoteTarget);
                    }

                    (RemoteTarget as RemoteCollectionModel).Name = CurrentName;
                    (RemoteTarget as RemoteCollectionModel).Space = CurrentSpace;
                    (RemoteTarget as RemoteCollectionModel).Layer = !string.IsNullOrWhiteSpace(CurrentLayer) ? CurrentLayer : null;
                    (RemoteTarget as RemoteCollectionModel).ExpectedVisual = (CurrentTargetType as RemoteCollectionTargetTypeDefinitionVM).CollectionView;
                    (RemoteTarget as RemoteCollectionModel).ExpectedParentCollection = CurrentContainerInterface.ParentCollectionName;
                    (RemoteTarget as RemoteCollectionModel).ExpectedContainer = CurrentContainerInterface.ContainerName;
                }
                else if (CurrentTargetType is RemoteSpaceTargetTypeDefinitionVM)
                {
                    if (!(RemoteTarget is RemoteSpaceModel))
                    {
                        if (RemoteTarget != null)
                            RemotePresentation.RemoteReferences.Remove(RemoteTarget);
                        RemoteTarget = new RemoteSpaceModel();
                        RemotePresentation.RemoteReferences.Add(RemoteTarget);
                    }

                    (RemoteTarget as RemoteSpaceModel).Name = CurrentName;
                    (RemoteTarget as RemoteSpaceModel).ExpectedVisual = (CurrentTargetType as RemoteSpaceTargetTypeDefinitionVM).SpaceView;
                }
            }
            // This closes the recording opened above. It runs even when no type is selected, so
            // the start and stop calls always come in pairs.
            UndoHelper.TryStopActionRecording(ServicesLocator, null);

            base.ExecuteSubmitCommand(objArguments);
        }

        #region Private

        /// <summary>
        /// This method is used to create a view model for each available asset remote target type.
        /// </summary>
        protected void BuildAssetTargetTypesList()
        {
            List<WrapperDomainComponentInfo> lstAvailableWrapperDomainComponents = m_refPlayerWrapper.GetAvailableDomainComponents();
            List<WrapperAssetVisualStyleInfo> lstAvailableWrapperAssetStyles = m_refPlayerWrapper.GetAvailableAssetVisualStyles();

            foreach (var refDomainComponent in lstAvailableWrapperDomainComponents)
            {
                // These domains are never offered as remote asset types. An asset type is produced
                // for each visual style of every remaining domain, so a domain with no styles adds
                // nothing.
                if (refDomainComponent.DomainName != "Unity application"        //On various applications
                    && refDomainComponent.DomainName != "DefaultParticle"
                    && refDomainComponent.DomainName != "Xps Document")          // On document viewer
                {
                    var lstAvailableWrapperAssetStylesByComponent = from item in lstAvailableWrapperAssetStyles
                                                                    where item.DomainName == refDomainComponent.DomainName
                                                                    select item;

                    foreach (var availableAsset in lstAvailableWrapperAssetStylesByComponent)
                    {
                        RemoteAssetTargetTypeDefinitionVM newRemoteTarget = new RemoteAssetTargetTypeDefinitionVM(m_refDesignPartsLibrary, refDomainComponent, availableAsset);
                        RemoteTargetTypes.Add(newRemoteTarget);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to create a view model for each available group remote target type.
        /// </summary>
        protected void BuildGroupTargetTypesList()
        {
            List<WrapperCollectionVisualStyleInfo> lstAvailableWrapperCollectionStyles = m_refPlayerWrapper.GetAvailableCollectionVisualStyles();

            foreach (var availableCollection in lstAvailableWrapperCollectionStyles)
            {
                // Collection styles with these names are left out of the list.
                if (availableCollection.Name != "Effects stack"
                    && availableCollection.Name != "PinboardInputHost")   // Hide the effects stack remote collection
                {
                    RemoteCollectionTargetTypeDefinitionVM newRemoteTarget = new RemoteCollectionTargetTypeDefinitionVM(m_refDesignPartsLibrary, availableCollection);
                    RemoteTargetTypes.Add(newRemoteTarget);
                }
            }
        }

        /// <summary>
        /// This methos is used to create a view model for each available remote target type.
        /// </summary>
        protected void BuildSpaceTargetTypesList()
        {
            List<WrapperSpaceVisualStyleInfo> lstAvailableWrapperSpaceStyles = m_refPlayerWrapper.GetAvailableSpaceVisualStyles();

            foreach (var availableSpace in lstAvailableWrapperSpaceStyles)
            {
                RemoteSpaceTargetTypeDefinitionVM newRemoteTarget = new RemoteSpaceTargetTypeDefinitionVM(m_refDesignPartsLibrary, availableSpace);
                RemoteTargetTypes.Add(newRemoteTarget);
            }
        }

        /// <summary>
        /// This method is used to create a view model for each available container interfaces.
        /// </summary>
        protected void BuildContainerInterfacesList()
        {
            var availableContainerInterfaces = m_refPlayerWrapper.GetAvailableContainerStyles();

            foreach (WrapperContainerStyleInfo refWrapperContainerStyleInfo in availableContainerInterfaces)
            {
                // Only containers whose collection view is "Pinboard" are offered. The constructor
                // for new targets depends on at least one passing this filter.
                if (refWrapperContainerStyleInfo.CollectionViewName == "Pinboard")
                {
                    ContainerTypeDefinitionVM newContainerTypeDefinitionVM = new ContainerTypeDefinitionVM(m_refDesignPartsLibrary, refWrapperContainerStyleInfo);
                    AvailableContainerInterfaces.Add(newContainerTypeDefinitionVM);
                }
            }

        }

        /// <summary>
        /// This method is used to initialize the GUI properties according to the current remote target.
        /// </summary>
        protected void PreparePropertiesForCurrentRemoteTarget()
        {
            if (RemoteTarget != null)
            {
                if (RemoteTarget is RemoteAssetModel)
                {
                    RemoteAssetModel refRemoteAsset = RemoteTarget as RemoteAssetModel;
                    CurrentTargetType = RemoteTargetTypes.OfType<RemoteAssetTargetTypeDefinitionVM>().Where(item => item.DomainComponent == refRemoteAsset.ExpectedDomain
                        && item.AssetView == refRemoteAsset.ExpectedVisual).FirstOrDefault();

                    CurrentSpace = (RemoteTarget as RemoteAssetModel).Space;
                    // A stored null layer is shown as null. CheckMandatoryFields then blocks
                    // Submit until a layer is entered.
                    CurrentLayer = (RemoteTarget as RemoteAssetModel).Layer;
                    CurrentName = (RemoteTarget as RemoteAssetModel).Name;
                }
                else if (RemoteTarget is RemoteCollectionModel)
                {
                    RemoteCollectionModel refRemoteCollection = RemoteTarget as RemoteCollectionModel;
                    CurrentTargetType = RemoteTargetTypes.OfType<RemoteCollectionTargetTypeDefinitionVM>().Where(item => item.CollectionView == refRemoteCollection.ExpectedVisual).FirstOrDefault();

                    CurrentSpace = (RemoteTarget as RemoteCollectionModel).Space;
                    CurrentLayer = (RemoteTarget as RemoteCollectionModel).Layer;
                    CurrentName = (RemoteTarget as RemoteCollectionModel).Name;
                }
                else if (RemoteTarget is RemoteSpaceModel)
                {
                    RemoteSpaceModel refRemoteSpace = RemoteTarget as RemoteSpaceModel;
                    CurrentTargetType = RemoteTargetTypes.OfType<RemoteSpaceTargetTypeDefinitionVM>().Where(item => item.SpaceView == refRemoteSpace.ExpectedVisual).FirstOrDefault();
                    CurrentName = (RemoteTarget as RemoteSpaceModel).Name;
                }
            }
        }

        /// <summary>
        /// This method is used to guess if the user has filled all mandatory fields.
        /// </summary>
        /// <returns></returns>
        protected bool CheckMandatoryFields()
        {
            if (CurrentTargetType != null)
            {
                // Assets and collections need a name, a space, a layer and a container.
                // Whitespace-only strings count as empty.
                if (CurrentTargetType is RemoteAssetTargetTypeDefinitionVM       // Mandatory fields for follower
                    || CurrentTargetType is RemoteCollectionTargetTypeDefinitionVM)      // Mandatory fields for container
                {
                    return (!string.IsNullOrWhiteSpace(CurrentName) && !string.IsNullOrWhiteSpace(CurrentSpace) && !string.IsNullOrWhiteSpace(CurrentLayer) && CurrentContainerInterface != null);
                }
                else if (CurrentTargetType is RemoteSpaceTargetTypeDefinitionVM) // Mandatory fields for space
                {
                    return !string.IsNullOrWhiteSpace(CurrentName);
                }
            }
            // This is reached with no type selected, or with a definition of an unlisted kind. The
            // caption is cleared, so no stale naming error is shown.
            CurrentErrorCaption = "";
            return false;
        }

        /// <summary>
        /// This method is used to guess if the target name is unique in the current presentation.
        /// </summary>
        /// <returns></returns>
        protected bool CheckNaming()
        {
            if (CurrentTargetType != null && RemotePresentation != null)
            {
                if (CurrentTargetType is RemoteAssetTargetTypeDefinitionVM)
                {
                    var refAssetName = CurrentName;
                    var refAssetSpace = CurrentSpace;
                    var refAssetLayer = !string.IsNullOrWhiteSpace(CurrentLayer) ? CurrentLayer : null;

                    // Assets must be unique by the combination of name, space and layer, not by
                    // name alone. For example, "A" in space S1 and "A" in space S2 may coexist.
                    RemoteAssetModel refNamedRemoteAsset = RemotePresentation.GetRemoteAsset(refAssetName, refAssetSpace, refAssetLayer);

                    // Finding the edited target itself is not a clash. Without the reference
                    // check, resubmitting an unchanged target would always be reported as a
                    // duplicate.
                    if (refNamedRemoteAsset != null && refNamedRemoteAsset != RemoteTarget)
                    {
                        CurrentErrorCaption = "This asset already exists in the current remote presentation. Please use unique asset name.";
                        return false;
                    }
                    return true;
                }
                else if (CurrentTargetType is RemoteCollectionTargetTypeDefinitionVM)
                {
                    var refCollectionName = CurrentName;
                    var refCollectionSpace = CurrentSpace;
                    var refCollectionLayer = !string.IsNullOrWhiteSpace(CurrentLayer) ? CurrentLayer : null;

                    RemoteCollectionModel refNamedRemoteCollection = RemotePresentation.GetRemoteCollection(refCollectionName, refCollectionSpace, refCollectionLayer);

                    if (refNamedRemoteCollection != null && refNamedRemoteCollection != RemoteTarget)
                    {
                        CurrentErrorCaption = "This collection already exists in the current remote presentation. Please use unique collection name.";
                        return false;
                    }
                    return true;
                }
                else if (CurrentTargetType is RemoteSpaceTargetTypeDefinitionVM)
                {
                    var refSpaceName = CurrentName;

                    // Spaces must be unique by name only.
                    RemoteSpaceModel refNamedRemoteSpace = RemotePresentation.GetRemoteSpace(refSpaceName);

                    if (refNamedRemoteSpace != null && refNamedRemoteSpace != RemoteTarget)
                    {
                        CurrentErrorCaption = "This space already exists in the current remote presentation. Please use unique space name.";
                        return false;
                    }
                    return true;
                }
            }
            // Without a type or a presentation, the name is treated as invalid, so Submit stays
            // disabled.
            return false;
        }
        #endregion

        #region wrapper element properties

        protected AbstractPlayerWrapper m_refPlayerWrapper;

        protected IDesignPartsLibrary m_refDesignPartsLibrary;
        #endregion

        #region method

        /// <summary>
        /// This method is used to close the dialog. GUI is in charge of this method.
        /// This method is an instance method
        /// </summary>
        public void Close()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
