#pragma warning disable 0067 /* Events might be never used */


using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore;
using SellaNex.Composer.Extensibility.Attributes;
using System;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Events;
using System.ComponentModel.Composition;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel;
using SellaNex.Composer.Common;
using static SellaNex.Composer.ViewServices.KeyShortCutService;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.Contracts;
using SellaNex.Composer.ViewServices;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model;

    
    


namespace Scene.Plugin.Composer
{
    /// <summary>
    /// Provides a default base class implementation for the ScenePanelVM interface.
    /// </summary>
    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")] // Attribute managed manually
    [IFWViewModelInterface(Description = "ScenePanelVM", IsGenerated=true)] // Attribute managed manually
    public partial class ScenePanelVM : AbstractScenePanelVM // Base Class managed manually
    {
        /// <summary>
        /// Triggered when the x value of the translation is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Double> TranslateXChanged;
        /// <summary>
        /// Raise the event 'TranslateXChanged'.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTranslateXChanged(Double refOldValue, Double refNewValue)
        {
            // The handler is copied to a local first so a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference; the same pattern
            // is used by the other Raise methods that take a local copy.
            IFWPropertyChangedEventHandler<Double> eventListener = TranslateXChanged;
            if (eventListener != null)
            {
                eventListener(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Triggered when the y value of the translation is changed
        /// </summary>
        public virtual Double TranslateY
        {
            get
            {
                return m_refTranslateY;
            }
            set
            {
                // Unlike most properties here, TranslateY has no equality guard: assigning the
                // same value still runs the handler, notifies bindings and raises
                // TranslateYChanged with equal old and new values.
                Double refOldValue = m_refTranslateY;
                m_refTranslateY = value;

                // The handler runs before the property change notification, so bindings and
                // subscribers see any side effects the handler makes; moving it after would change
                // what listeners observe.
                HandleTranslateYChanged(refOldValue, m_refTranslateY);

                 NotifyPropertyChanged("TranslateY");

                // TranslateYChanged is raised last, after bindings are notified, and carries the
                // old value captured before assignment.
                RaiseTranslateYChanged(refOldValue, m_refTranslateY);

            }
        }
        /// <summary>
        /// Triggered when the y value of the translation is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Double> TranslateYChanged;
        /// <summary>
        /// Raise the event 'TranslateYChanged'.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseTranslateYChanged(Double refOldValue, Double refNewValue)
        {
            IFWPropertyChangedEventHandler<Double> eventListener = TranslateYChanged;
            if (eventListener != null)
            {
                eventListener(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Triggered when the x position value of the viewport is changed
        /// </summary>
        public virtual Double ViewPortX
        {
            get
            {
                return m_refViewPortX;
            }
            set
            {
                // ViewPortX has no equality guard and no handler hook; every assignment notifies
                // and raises ViewPortXChanged, even when the value is unchanged.
                Double refOldValue = m_refViewPortX;
                m_refViewPortX = value;

                 NotifyPropertyChanged("ViewPortX");

                RaiseViewPortXChanged(refOldValue, m_refViewPortX);

            }
        }
        /// <summary>
        /// Triggered when the x position value of the viewport is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Double> ViewPortXChanged;
        /// <summary>
        /// Raise the event 'ViewPortXChanged'.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseViewPortXChanged(Double refOldValue, Double refNewValue)
        {
            IFWPropertyChangedEventHandler<Double> eventListener = ViewPortXChanged;
            if (eventListener != null)
            {
                eventListener(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Triggered when the y position value of the viewport is changed
        /// </summary>
        public virtual Double ViewPortY
        {
            get
            {
                return m_refViewPortY;
            }
            set
            {
                // Like ViewPortX, ViewPortY always notifies and raises its event on assignment, so
                // setting it inside a ViewPortYChanged handler would recurse without end.
                Double refOldValue = m_refViewPortY;
                m_refViewPortY = value;

                 NotifyPropertyChanged("ViewPortY");

                RaiseViewPortYChanged(refOldValue, m_refViewPortY);

            }
        }
        /// <summary>
        /// Triggered when the y position value of the viewport is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Double> ViewPortYChanged;
        /// <summary>
        /// Raise the event 'ViewPortYChanged'.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseViewPortYChanged(Double refOldValue, Double refNewValue)
        {
            IFWPropertyChangedEventHandler<Double> eventListener = ViewPortYChanged;
            if (eventListener != null)
            {
                eventListener(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'ShowRulersAndGridsWindow' is changed
        /// </summary>
        public bool ShowRulersAndGridsWindow
        {
            get
            {
                return m_refShowRulersAndGridsWindow;
            }
            set
            {
                Boolean refOldValue = m_refShowRulersAndGridsWindow;



                // The equality check keeps repeated assignments of the same value from re-running
                // the handler or notifying bindings.
                if (m_refShowRulersAndGridsWindow != value)
                {
                    m_refShowRulersAndGridsWindow = value;

                    // Here the handler runs before the notification, whereas the grid properties
                    // below notify first and call their handler afterwards.
                    HandleShowRulersAndGridsWindowChanged(refOldValue, m_refShowRulersAndGridsWindow);

                    NotifyPropertyChanged("ShowRulersAndGridsWindow");
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'RulersAndGridsVM' is changed
        /// </summary>
        public virtual RulersAndGridsVM RulersAndGridsVM
        {
            get
            {
                return m_refRulersAndGridsVM;
            }
            set
            {
                RulersAndGridsVM refOldValue = m_refRulersAndGridsVM;



                // Reference comparison: assigning a different instance with equal content still
                // counts as a change and notifies.
                if (refOldValue != value)
                {
                    m_refRulersAndGridsVM = value;

                     NotifyPropertyChanged("RulersAndGridsVM");
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'AreGuideLinesVisible' is changed
        /// </summary>
        public bool AreGuideLinesVisible
        {
            get
            {
                return m_refAreGuideLinesVisible;
            }
            set
            {
                Boolean refOldValue = m_refAreGuideLinesVisible;

                // Whether the change goes ahead is decided by an overridable validator; by default
                // it only rejects a value equal to the current one, and a rejected value is
                // dropped silently with no notification.
                if (ValidateAreGuideLinesVisibleChange(refOldValue, value))
                {
                    m_refAreGuideLinesVisible = value;

                     NotifyPropertyChanged("AreGuideLinesVisible");

                }
            }
        }
        /// <summary>
        /// Validate if the property can be changed to the specified value
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>true if the value is allowed, otherwise false</returns>
        protected virtual bool ValidateAreGuideLinesVisibleChange(
            Boolean refOldValue,
            Boolean refRequestedValue)
        {
            // Default rule: accept any value that differs from the old one, so a derived class can
            // tighten it but should keep this check to avoid redundant notifications.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Triggered when the value of the property 'GuideLinesColor' is changed
        /// </summary>
        public System.Windows.Media.Color GuideLinesColor
        {
            get
            {
                return m_refGuideLinesColor;
            }
            set
            {
                System.Windows.Media.Color refOldValue = m_refGuideLinesColor;

                // Colors compare by channel values, so reassigning an identical color is rejected
                // by the default validator and raises nothing.
                if (ValidateGuideLinesColorChange(refOldValue, value))
                {
                    m_refGuideLinesColor = value;

                     NotifyPropertyChanged("GuideLinesColor");

                }
            }
        }
        /// <summary>
        /// Validate if the property can be changed to the specified value
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>true if the value is allowed, otherwise false</returns>
        protected virtual bool ValidateGuideLinesColorChange(
            System.Windows.Media.Color refOldValue,
            System.Windows.Media.Color refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Triggered when the value of the property 'IsMainGridVisible' is changed
        /// </summary>
        public bool IsMainGridVisible
        {
            get
            {
                return m_refIsMainGridVisible;
            }
            set
            {
                Boolean refOldValue = m_refIsMainGridVisible;



                if (m_refIsMainGridVisible != value)
                {
                    m_refIsMainGridVisible = value;

                     // For the grid properties the notification comes before the handler, so bound
                     // views already show the new value when the handler runs.
                     NotifyPropertyChanged("IsMainGridVisible");

                    HandleIsMainGridVisibleChanged(refOldValue, m_refIsMainGridVisible);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'IsSecondaryGridVisible' is changed
        /// </summary>
        public bool IsSecondaryGridVisible
        {
            get
            {
                return m_refIsSecondaryGridVisible;
            }
            set
            {
                Boolean refOldValue = m_refIsSecondaryGridVisible;



                if (m_refIsSecondaryGridVisible != value)
                {
                    m_refIsSecondaryGridVisible = value;

                     NotifyPropertyChanged("IsSecondaryGridVisible");

                    HandleIsSecondaryGridVisibleChanged(refOldValue, m_refIsSecondaryGridVisible);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'MainGridSpacingStep' is changed
        /// </summary>
        public int MainGridSpacingStep
        {
            get
            {
                return m_refMainGridSpacingStep;
            }
            set
            {
                Int32 refOldValue = m_refMainGridSpacingStep;



                // An unchanged spacing step is ignored; no range is enforced here, so zero or
                // negative steps reach the handler as given.
                if (m_refMainGridSpacingStep != value)
                {
                    m_refMainGridSpacingStep = value;

                     NotifyPropertyChanged("MainGridSpacingStep");

                    HandleMainGridSpacingStepChanged(refOldValue, m_refMainGridSpacingStep);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'SecondaryGridSpacingStep' is changed
        /// </summary>
        public int SecondaryGridSpacingStep
        {
            get
            {
                return m_refSecondaryGridSpacingStep;
            }
            set
            {
                Int32 refOldValue = m_refSecondaryGridSpacingStep;



                if (m_refSecondaryGridSpacingStep != value)
                {
                    m_refSecondaryGridSpacingStep = value;

                     NotifyPropertyChanged("SecondaryGridSpacingStep");

                    HandleSecondaryGridSpacingStepChanged(refOldValue, m_refSecondaryGridSpacingStep);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'MainGridColor' is changed
        /// </summary>
        public System.Windows.Media.Color MainGridColor
        {
            get
            {
                return m_refMainGridColor;
            }
            set
            {
                System.Windows.Media.Color refOldValue = m_refMainGridColor;



                if (m_refMainGridColor != value)
                {
                    m_refMainGridColor = value;

                     NotifyPropertyChanged("MainGridColor");

                    HandleMainGridColorChanged(refOldValue, m_refMainGridColor);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'SecondaryGridColor' is changed
        /// </summary>
        public System.Windows.Media.Color SecondaryGridColor
        {
            get
            {
                return m_refSecondaryGridColor;
            }
            set
            {
                System.Windows.Media.Color refOldValue = m_refSecondaryGridColor;



                if (m_refSecondaryGridColor != value)
                {
                    m_refSecondaryGridColor = value;

                     NotifyPropertyChanged("SecondaryGridColor");

                    HandleSecondaryGridColorChanged(refOldValue, m_refSecondaryGridColor);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'HorizontalLines' is changed
        /// </summary>
        public IFWObservableCollection<GuideLineVM> HorizontalLines
        {
            get
            {
                return m_refHorizontalLines;
            }
            set
            {
                IFWObservableCollection<GuideLineVM> refOldValue = m_refHorizontalLines;

                 // The collection reference is replaced without comparison or null check; the
                 // handler receives both old and new collections and may need to move
                 // subscriptions from the old one to the new one.
                 m_refHorizontalLines = value;

                 // The handler runs before bindings are told about the new collection.
                 HandleHorizontalLinesChanged(refOldValue, m_refHorizontalLines);

                  NotifyPropertyChanged("HorizontalLines");

            }
        }
        /// <summary>
        /// Triggered when the value of the property 'VerticalLines' is changed
        /// </summary>
        public IFWObservableCollection<GuideLineVM> VerticalLines
        {
            get
            {
                return m_refVerticalLines;
            }
            set
            {
                IFWObservableCollection<GuideLineVM> refOldValue = m_refVerticalLines;

                 m_refVerticalLines = value;

                 HandleVerticalLinesChanged(refOldValue, m_refVerticalLines);

                  NotifyPropertyChanged("VerticalLines");

            }
        }
        /// <summary>
        /// Triggered when the value of the property 'UsePlayerWindows' is changed
        /// </summary>
        public bool UsePlayerWindows
        {
            get
            {
                return m_refUsePlayerWindows;
            }
            set
            {
                Boolean refOldValue = m_refUsePlayerWindows;

                // Order for UsePlayerWindows is validate, assign, handle, notify bindings, then
                // raise UsePlayerWindowsChanged, so event subscribers run after the handler's side
                // effects.
                if (ValidateUsePlayerWindowsChange(refOldValue, value))
                {
                    m_refUsePlayerWindows = value;

                    HandleUsePlayerWindowsChanged(refOldValue, m_refUsePlayerWindows);

                     NotifyPropertyChanged("UsePlayerWindows");

                    RaiseUsePlayerWindowsChanged(refOldValue, m_refUsePlayerWindows);
                }
            }
        }
        /// <summary>
        /// Triggered when the value of the property 'UsePlayerWindows' has been changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> UsePlayerWindowsChanged;
        /// <summary>
        /// Raise the event 'UsePlayerWindowsChanged'.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseUsePlayerWindowsChanged(Boolean refOldValue, Boolean refNewValue)
        {
            IFWPropertyChangedEventHandler<Boolean> eventListener = UsePlayerWindowsChanged;
            if (eventListener != null)
            {
                eventListener(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validate if the property can be changed to the specified value
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>true if the value is allowed, otherwise false</returns>
        protected virtual bool ValidateUsePlayerWindowsChange(
            Boolean refOldValue,
            Boolean refRequestedValue)
        {
            // Only a real change is accepted by default, so UsePlayerWindowsChanged never fires
            // with equal old and new values unless a derived class overrides this.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handle the changes of the value of UsePlayerWindows
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleUsePlayerWindowsChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }
        /// <summary>
        /// Intercept the press on a key with a non null modifier
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<Key, ModifierKeys>> ShortcutDetected;
        /// <summary>
        /// Raise the event 'ShortcutDetected'.
        /// </summary>
        /// <param name="refFirstArgument">First argument.</param>
        /// <param name="refSecondArgument">Second argument.</param>
        protected void RaiseShortcutDetected(System.Windows.Input.Key refFirstArgument, System.Windows.Input.ModifierKeys refSecondArgument)
        {
            // This reads the event field twice, unlike the Raise methods that copy it to a local
            // first.
            if (ShortcutDetected != null)
            {
                ShortcutDetected(this, new IFWGenericEventArgs<Key, ModifierKeys>(refFirstArgument, refSecondArgument));
            }
        }
        /// <summary>
        /// Requests a reset of the viewport
        /// </summary>
        public event EventHandler RequestViewportReset;
        /// <summary>
        /// Raise the event 'RequestViewportReset'.
        /// </summary>
        protected void RaiseRequestViewportReset()
        {
            if (RequestViewportReset != null)
            {
                RequestViewportReset(this, new EventArgs());
            }
        }
        /// <summary>
        /// Triggered when a new guide line is added
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<GuideLineOrientation, Double>> GuideLineAdded;
        /// <summary>
        /// Raise the event 'LineAdded'.
        /// </summary>
        /// <param name="refGuideLineOrientation">Indicates if it's a horizontal or vertical line.</param>
        /// <param name="dPosition">The position in the orthogonal orientation.</param>
        protected void RaiseLineAdded(GuideLineOrientation refGuideLineOrientation, Double dPosition)
        {
            if (GuideLineAdded != null)
            {
                GuideLineAdded(this, new IFWGenericEventArgs<GuideLineOrientation, Double>(refGuideLineOrientation, dPosition));
            }
        }
    
        /// <summary>
        /// The command 'copycommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand CopyCommand { get; protected set;}

        /// <summary>
        /// The command 'cutcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand CutCommand { get; protected set;}

        /// <summary>
        /// The command 'pastecommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand PasteCommand { get; protected set;}

        /// <summary>
        /// The command 'deletecommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand DeleteCommand { get; protected set;}

        /// <summary>
        /// The command 'duplicatecommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand DuplicateCommand { get; protected set;}

        /// <summary>
        /// The command 'selectallcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand SelectAllCommand { get; protected set;}

        /// <summary>
        /// The command 'groupcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand GroupCommand { get; protected set;}

        /// <summary>
        /// The command 'ungroupcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand UngroupCommand { get; protected set;}

        /// <summary>
        /// The command 'dropcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand DropCommand { get; protected set;}

        /// <summary>
        /// The command 'pancommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand PanCommand
        {
            get
            {
                 // Created lazily on first access and cached, so every binding shares one command
                 // instance.
                 return m_refPanCommand ?? (m_refPanCommand = new IFWDelegateCommand(param => ExecutePanCommand(param), param => CanExecutePanCommand(param)));
            }
        }
        private void ExecutePanCommand(object param)
        {
            // Panning here only switches the cursor to the open hand cursor; the viewport itself
            // is moved elsewhere.
            Mouse.SetCursor(m_refOpenHandCursor);
        }
        private bool CanExecutePanCommand(object param)
        {
            // Panning is allowed only while the panel has focus, the mouse is over it and no
            // button is held.
            return IsFocused && m_bIsMouseOver && m_bIsMouseReleased;
        }

        /// <summary>
        /// The command 'selectnextitemcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand SelectNextItemCommand
        {
            get
            {
                 return m_refSelectNextItemCommand ?? (m_refSelectNextItemCommand = new IFWDelegateCommand(param => ExecuteSelectNextItemCommand(param), param => CanExecuteSelectNextItemCommand(param)));
            }
        }
        private void ExecuteSelectNextItemCommand(object param)
        {
        }
        private bool CanExecuteSelectNextItemCommand(object param)
        {
            // Selection stepping is offered only while the panel has focus, so the shortcut does
            // not act on other panels.
            return IsFocused;
        }

        /// <summary>
        /// The command 'selectpreviousitemcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand SelectPreviousItemCommand
        {
            get
            {
                 return m_refSelectPreviousItemCommand ?? (m_refSelectPreviousItemCommand = new IFWDelegateCommand(param => ExecuteSelectPreviousItemCommand(param), param => CanExecuteSelectPreviousItemCommand(param)));
            }
        }
        private void ExecuteSelectPreviousItemCommand(object param)
        {
        }
        private bool CanExecuteSelectPreviousItemCommand(object param)
        {
            return IsFocused;
        }

        /// <summary>
        /// The command 'createcollectioncommand'.
        /// </summary>
        public virtual SellaNex.MVVM.ViewModel.IFWDelegateCommand CreateCollectionCommand { get; protected set;}

        /// <summary>
        /// The command 'keyshortcutcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand KeyShortcutCommand
        {
            get
            {
                 return m_refKeyShortcutCommand ?? (m_refKeyShortcutCommand = new IFWDelegateCommand(param => ExecuteKeyShortcutCommand(param), param => CanExecuteKeyShortcutCommand(param)));
            }
        }
        private void ExecuteKeyShortcutCommand(object param)
        {
            // Parameters that are not a KeyShortCut, including null, are ignored without raising
            // ShortcutDetected.
            KeyShortCut key = param as KeyShortCut;
            if (key != null)
            {
                RaiseShortcutDetected(key.Key, key.Modifier);
            }
        }
        private bool CanExecuteKeyShortcutCommand(object param)
        {
            // Shortcuts are forwarded only while the panel is focused, so the same keys pressed in
            // other panels are not reported here.
            return IsFocused;
        }

        /// <summary>
        /// The command 'setimagebackgroundcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand SetImageBackgroundCommand
        {
            get
            {
                 return m_refSetImageBackgroundCommand ?? (m_refSetImageBackgroundCommand = new IFWDelegateCommand(param => ExecuteSetImageBackgroundCommand(param), param => CanExecuteSetImageBackgroundCommand(param)));
            }
        }
        /// <summary>
        /// Opens the editor of the selected space's background image.
        /// </summary>
        private void ExecuteSetImageBackgroundCommand(object param)
        {
            OpenSpaceBackgroundEditor("Image", "ScP_SEIBCmd");
        }

        /// <summary>
        /// Opens the editor of the selected space's background video.
        /// </summary>
        private void ExecuteSetVideoBackgroundCommand(object param)
        {
            OpenSpaceBackgroundEditor("Video", "ScP_SEVBCmd");
        }

        /// <summary>
        /// Opens the source editor of the given background property ("Image" or "Video") of the
        /// selected space; the composite is taken and released under the given tag.
        /// </summary>
        private void OpenSpaceBackgroundEditor(string strPropertyName, string strReferenceTag)
        {
            CompositeModel refSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSequenceOrSpace() as CompositeModel;
            if (refSpace == null)
                return;

            DesignLocalCompositeVM refComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSpace, strReferenceTag);
            if (refComposite != null)
            {
                DesignPropertyVM refProperty = refComposite.GetProperty(strPropertyName);
                if (refProperty != null)
                {
                    PropertyEditor refEditor = strPropertyName == "Image"
                        ? ((DesignBackgroundImagePropertyDefinitionVM)refProperty.Definition).CreatePropertyEditor(refProperty)
                        : ((DesignBackgroundVideoPropertyDefinitionVM)refProperty.Definition).CreatePropertyEditor(refProperty);

                    ContextualSourceEditorDialog.Open(refEditor as SpaceBackgroundAssetPropertyEditor);
                }

                refComposite.RemoveReference(strReferenceTag);
            }
        }

        private bool CanExecuteSetImageBackgroundCommand(object param)
        {
            // When the services locator or selection service is missing, the command stays
            // enabled; it is disabled only when a sequence is the current selection.
            if (ServicesLocator != null)
            {
                ISelectionService selectionService = ServicesLocator.Resolve<ISelectionService>();
                if (selectionService != null)
                {
                    INamedModel selectedSequence = selectionService.GetSelectedSequenceOrSpace();
                    // A sequence cannot take an image background; a space or any other selection,
                    // or no selection, keeps the command available.
                    if (selectedSequence is SequenceModel)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The command 'setvideobackgroundcommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand SetVideoBackgroundCommand
        {
            get
            {
                 return m_refSetVideoBackgroundCommand ?? (m_refSetVideoBackgroundCommand = new IFWDelegateCommand(param => ExecuteSetVideoBackgroundCommand(param), param => CanExecuteSetVideoBackgroundCommand(param)));
            }
        }
        private bool CanExecuteSetVideoBackgroundCommand(object param)
        {
            // Same rule as for image backgrounds: only a selected sequence disables setting a
            // video background.
            if (ServicesLocator != null)
            {
                ISelectionService selectionService = ServicesLocator.Resolve<ISelectionService>();
                if (selectionService != null)
                {
                    INamedModel selectedSequence = selectionService.GetSelectedSequenceOrSpace();
                    if (selectedSequence is SequenceModel)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The command 'addspacecommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand AddSpaceCommand
        {
            get
            {
                 return m_refAddSpaceCommand ?? (m_refAddSpaceCommand = new IFWDelegateCommand(param => ExecuteAddSpaceCommand(param), param => CanExecuteAddSpaceCommand(param)));
            }
        }
        private void ExecuteAddSpaceCommand(object param)
        {
            // The actual work is delegated to the extension command registered under
            // "ADD_SPACE_COMMAND"; if the service or that command is absent, executing does
            // nothing.
            if (ServicesLocator != null && ServicesLocator.HasService<IExtensionCommandService>())
            {
                IExtensionCommandService extensionCommandService = ServicesLocator.Resolve<IExtensionCommandService>();
                IFWDelegateCommand addSpaceCommand = extensionCommandService.GetCommand("ADD_SPACE_COMMAND");
                if (addSpaceCommand != null)
                {
                    addSpaceCommand.Execute(null);
                }
            }
        }
        /// <summary>
        /// Always enabled, even when the extension command it delegates to is not registered.
        /// </summary>
        private bool CanExecuteAddSpaceCommand(object param)
        {
            return true;
        }

        /// <summary>
        /// The command 'addsequencecommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand AddSequenceCommand
        {
            get
            {
                 return m_refAddSequenceCommand ?? (m_refAddSequenceCommand = new IFWDelegateCommand(param => ExecuteAddSequenceCommand(param), param => CanExecuteAddSequenceCommand(param)));
            }
        }
        private void ExecuteAddSequenceCommand(object param)
        {
            // Delegates to the extension command "ADD_SEQUENCE_COMMAND"; nothing happens when the
            // service or command is not available.
            if (ServicesLocator != null && ServicesLocator.HasService<IExtensionCommandService>())
            {
                IExtensionCommandService extensionCommandService = ServicesLocator.Resolve<IExtensionCommandService>();
                IFWDelegateCommand addSequenceCommand = extensionCommandService.GetCommand("ADD_SEQUENCE_COMMAND");
                if (addSequenceCommand != null)
                {
					addSequenceCommand.Execute(null);
				}
			}
        }
        /// <summary>
        /// Always enabled regardless of whether a sequence can be added, since the delegated
        /// command decides that when it runs.
        /// </summary>
        private bool CanExecuteAddSequenceCommand(object param)
        {
            return true;
        }

        /// <summary>
        /// The command 'togglegridsvisibilitycommand'.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand ToggleGridsVisibilityCommand
        {
            get
            {
                 // Lazily created like the other commands; its execute and can-execute methods
                 // live in another part of this partial class.
                 return m_refToggleGridsVisibilityCommand ?? (m_refToggleGridsVisibilityCommand = new IFWDelegateCommand(param => ExecuteToggleGridsVisibilityCommand(param), param => CanExecuteToggleGridsVisibilityCommand(param)));
            }
        }
    }
}
