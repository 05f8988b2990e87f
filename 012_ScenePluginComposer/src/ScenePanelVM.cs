/*
 * Holds the view-model state of the Scene panel. MEF exports it as an IPanel tied to the ".NET"
 * perspective. Most settable properties follow one sequence: keep the old value, return early when
 * nothing changes, store the new value, run a Handle…Changed hook, send a property-change
 * notification, and then raise a typed event carrying the old and new values. Zoom, the size
 * properties, TranslateX and TriggerThumbs skip the equality check, so every assignment notifies.
 * Assigning SceneManipulationManager passes it the current Model as a SpaceModel.
 */
using System;
using Scene.Plugin.Composer.ViewModel.CommandArgs;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.CodeDom.Compiler;

using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Utilities;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Controls;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace Scene.Plugin.Composer
{
    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]    
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        #region Fields

        #region Constants

        private const double m_dDropOffset = 20;
        private const string m_sPlayerWindowsHeader = "Use Player for Windows";
        private const string m_sPlayerTabletsHeader = "Use Player for Tablets/Kiosks";
        /// <summary>
        /// The Hide/Show and Disable/Enable constants form pairs of opposite labels, each pair with
        /// its own token string. They are private constants, so only this class can read them.
        /// </summary>
        private const string HIDE_DYNAMIC_GUIDES = "Hide dynamic alignment guides";
        private const string SHOW_DYNAMIC_GUIDES = "Show dynamic alignment guides";
        private const string DYNAMIC_GUIDES_VISIBILITY_TOKEN = "DYNAMIC_GUIDES_VISIBILITY";
        private const string DISABLE_MAGNETISM = "Disable magnetism";
        private const string ENABLE_MAGNETISM = "Enable magnetism";
        private const string MAGNETISM_AVAILABILITY_TOKEN = "MAGNETISM_AVAILABILITY";

        #endregion Constants

        //Variables signalees a la classe ScenePanelVM.partial
        private IExtensionCommandService refExtensionCommandService;
        private IPresentationService refPresentationService;
        private ISelectionService refSelectionService;
        private IPopUpMenuService refPopUpMenuService;
        private IResourcesLibraryService refResourcesLibraryService;
        /// <summary>
        /// The explicit null is the same as the default for a reference field, so this field and
        /// the other reference fields here start out empty until they are assigned.
        /// </summary>
        private IPlayerNamingService m_refPlayerNamingService = null;

        private bool m_bIsMouseOver = false;
        private System.Windows.Input.Cursor m_refOpenHandCursor;
        private bool m_bIsPreviewRunning = false;
        private INamedModel m_refCurrentEditedModelContent = null;
        private IKeyShortCutService refKeyshortcutService;

        private DropResourceCommandArgs m_refWaitingDragDropResources;

        private Adorner m_refLastSelectedAdorner;

        /// <summary>
        /// This protected field is a separate reference from the private refExtensionCommandService
        /// above, although both have the same service type. Derived classes see only this one, and
        /// nothing in this class's members copies one into the other.
        /// </summary>
        protected IExtensionCommandService m_refExtensionCommandService;
       
        private bool m_bCanUsePlayerHTML;

        private bool bIgnoreDynamicGuides;

        private bool bIgnoreMagnetism;
        private bool bIgnoreGuideLines;

        private bool bIgnoreGridChanges; 

        protected SceneManipulationManagerVM m_refSceneManipulationManager;
        /// <summary>
        /// Changing the manager goes through a virtual validation step first. With the default
        /// validation, assigning the same instance (or null when already null) is ignored, and no
        /// hook, notification or event follows.
        /// </summary>
        public SceneManipulationManagerVM SceneManipulationManager
        {
            get
            {
                return m_refSceneManipulationManager;
            }

            set
            {
                // The previous manager is captured before the field is overwritten so that the
                // hook and the event both receive the real old value rather than the new one.
                SceneManipulationManagerVM refOldValue = m_refSceneManipulationManager;
                if (ValidateSceneManipulationManagerChange(refOldValue, value))
                {
                    m_refSceneManipulationManager = value;
                    // The hook runs before the notification, so a binding that reacts to
                    // "SceneManipulationManager" already finds the new manager wired to the
                    // current SpaceModel.
                    HandleSceneManipulationManagerChanged(refOldValue, m_refSceneManipulationManager);

                    NotifyPropertyChanged("SceneManipulationManager");

                    // The typed event fires last. Its handlers see the field, the hook's changes
                    // and the notification already in place.
                    RaiseSceneManipulationManagerChanged(refOldValue, m_refSceneManipulationManager);
                }
            }
        }
        /// <summary>
        /// With the field: target, NonSerialized applies to the delegate field that backs the
        /// event. Subscribers are therefore left out when a formatter that honours this attribute
        /// serializes the object.
        /// </summary>
        [field: NonSerialized()]
        public event IFWPropertyChangedEventHandler<SceneManipulationManagerVM> SceneManipulationManagerChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached. The arguments carry both
        /// the replaced manager and its replacement, in that order.
        /// </summary>
        protected void RaiseSceneManipulationManagerChanged(SceneManipulationManagerVM refOldValue, SceneManipulationManagerVM refNewValue)
        {
            if (SceneManipulationManagerChanged != null)
            {
                SceneManipulationManagerChanged(this, new IFWPropertyChangedEventArgs<SceneManipulationManagerVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Derived classes can override this to veto a change. The default accepts any assignment
        /// whose reference differs from the current one; for example, swapping manager A for
        /// manager B passes, but assigning A over A fails.
        /// </summary>
        protected virtual Boolean ValidateSceneManipulationManagerChange(SceneManipulationManagerVM refOldValue, SceneManipulationManagerVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// A null new manager gets nothing, and the old manager is not touched here, so it keeps
        /// whatever SpaceModel it was given earlier.
        /// </summary>
        protected virtual void HandleSceneManipulationManagerChanged(SceneManipulationManagerVM refOldValue, SceneManipulationManagerVM refNewValue)
        {
            if (refNewValue != null)
            {
                // The "as" cast yields null when Model is null or is a CompositeModel that isn't a
                // SpaceModel, so the manager then receives a null SpaceModel rather than an
                // exception.
                refNewValue.SpaceModel = Model as SpaceModel;
            }
        }

        private ModalActionVisual m_actModalAction;

        private IIFWServicesLocator m_refPreviewWindowServicesLocator;
        protected bool m_refIsEasterEggVisible;
        protected Preview m_refPreview;
        protected PlayerPreviewWindow m_refPlayerPreviewWindow;
        protected TriggerThumb m_refSelectedTrigger;
        protected SpaceModel m_refPreviewStartupSpace;
        protected INamedModel m_refSelectedItemBeforePreview;
        protected bool m_refIsEditingAssetContent;
        protected CompositeModel m_refModel;

        [field: NonSerialized()]
        public event IFWPropertyChangedEventHandler<CompositeModel> ModelChanged;

        protected DesignLocalCompositeVM m_refSpaceComposite;

        [field: NonSerialized()]
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> SpaceCompositeChanged;

        private IFWSynchronizedCollection<DesignTriggerVM, TriggerThumb> m_refTriggerThumbs;
        protected ICopyPasteService m_refCopyPasteService;
        protected bool m_refIsSequenceSelected;
        protected bool m_refIsAlignmentToolboxVisible;
        /// <summary>
        /// The zoom factor starts at 0.0 until Zoom is first assigned, because numeric fields
        /// default to zero.
        /// </summary>
        protected double m_refZoom;

        [field: NonSerialized()]
        public event IFWPropertyChangedEventHandler<double> ZoomChanged;

        protected double m_refDesiredWidth;
        protected double m_refDesiredHeight;
        protected double m_refContentWidth;
        protected double m_refContentHeight;
        protected double m_refTranslateX;


        protected double m_refTranslateY;


        protected double m_refViewPortX;


        protected double m_refViewPortY;



        protected Boolean m_refShowRulersAndGridsWindow;

        protected RulersAndGridsVM m_refRulersAndGridsVM;

        protected System.Windows.Media.Color m_refGuideLinesColor;
        protected bool m_refIsMainGridVisible;
        protected bool m_refIsSecondaryGridVisible;


        [field: NonSerialized()]
        public event IFWPropertyChangedEventHandler<bool> GridsVisibilityChanged;

        /// <summary>
        /// Listener on Magnetism state
        /// </summary>
        private EventHandler<IFWGenericEventArgs<Key, ModifierKeys>> MagnetismStateChanged;

        /// <summary>
        /// Listener on changes of the count of active guidelines
        /// </summary>
        private EventHandler GuideLineChanged;

        /// <summary>
        /// Listener on guides visibility
        /// </summary>
        private EventHandler<IFWGenericEventArgs<GuideLineOrientation, double>> GuideLinesVisibilityChanged;

        #endregion Fields

        /// <summary>
        /// The panel name is a fixed string. Every instance reports "Scene" regardless of its model
        /// or state.
        /// </summary>
        public override string Name
        {
            get { return "Scene"; }
        }


        #region Properties (et methodes publiques sur les proprietes)

        /// <summary>
        /// Gets or sets a value indicating if the easter egg is visible
        /// </summary>
        public Boolean IsEasterEggVisible
        {
            get
            {
                return m_refIsEasterEggVisible;
            }
            set
            {
                if (m_refIsEasterEggVisible != value)
                {
                    m_refIsEasterEggVisible = value;
                    NotifyPropertyChanged("IsEasterEggVisible");
                }
            }
        }

        /// <summary> 
        /// Gets an instance of a IIFWServicesLocator which server will be used for Scene Preview content  
        /// </summary> 
        public IIFWServicesLocator PreviewWindowServicesLocator
        {
            get { return m_refPreviewWindowServicesLocator; }
            // The setter is private and sends no change notification, so bindings to this locator
            // only read whatever value it held when they first evaluated.
            private set { m_refPreviewWindowServicesLocator = value; }
        }

        /// <summary>
        /// Gets or sets the Preview to preview the current space
        /// </summary>
        public Preview Preview
        {
            get
            {
                return m_refPreview;
            }
            set
            {
                // Preview uses reference comparison, so assigning the instance already held does
                // not notify.
                if (m_refPreview != value)
                {
                    m_refPreview = value;
                    NotifyPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Gets or setsthe player window's datacontext to preview the current space
        /// </summary>
        public PlayerPreviewWindow PlayerPreviewWindow
        {
            get
            {
                return m_refPlayerPreviewWindow;
            }
            set
            {
                if (m_refPlayerPreviewWindow != value)
                {
                    m_refPlayerPreviewWindow = value;
                    NotifyPropertyChanged("PlayerPreviewWindow");
                }
            }
        }
        /// <summary>
        /// Returns true if the scene is visible. Returns false if not.
        /// </summary>
        public Boolean IsSceneVisible
        {
            get
            {
                Boolean refIsSceneVisible=false;

                // Evaluated fresh on each read from the services' current state. The && chain
                // short-circuits, so the selection service is only asked for a space once the
                // presentation service, its PresentationModel and its Presentation are all
                // non-null. This getter raises no change notification of its own.
                if ((refPresentationService != null) &&
                    (refPresentationService.PresentationModel != null) &&
                    (refPresentationService.Presentation != null) &&
                    (refSelectionService.GetSelectedSpace() != null))
                {
                    refIsSceneVisible = true;
                }

                return refIsSceneVisible;
            }
        }

        /// <summary> 
        /// Gets or sets the selected TriggerThumb 
        /// </summary> 
        public TriggerThumb SelectedTrigger
        {
            get { return m_refSelectedTrigger; }
            set
            {
                // The old trigger is read before the comparison so the hook can be given the
                // trigger being deselected.
                TriggerThumb refOldValue = m_refSelectedTrigger;

                if (m_refSelectedTrigger != value)
                {
                    m_refSelectedTrigger = value;

                    // The hook runs before the notification, mirroring the other properties, so
                    // dependent state is updated before bindings re-read SelectedTrigger.
                    HandleSelectedTriggerChanged(refOldValue, m_refSelectedTrigger);
                    NotifyPropertyChanged("SelectedTrigger");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the mouse left button is released.
        /// </summary>
        /// <value>True if it's released, false if it's not.</value>
        public Boolean IsMouseReleased
        {
            get
            {
                return m_bIsMouseReleased;
            }
            set
            {
                // This setter stores the value without any notification, so bindings are not told
                // when the mouse release state changes. The equality check only avoids a redundant
                // write.
                if (m_bIsMouseReleased != value)
                {
                    m_bIsMouseReleased = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the mouse is over a wpf item.
        /// </summary>
        /// <value>True if it's over a wpf item, false if it's not.</value>
        public Boolean IsMouseOver
        {
            get
            {
                return m_bIsMouseOver;
            }
            set
            {
                // Like IsMouseReleased, this is a plain flag with no notification; readers must
                // poll it.
                if (m_bIsMouseOver != value)
                {
                    m_bIsMouseOver = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the SpaceModel the preview start with
        /// </summary>
        public SpaceModel PreviewStartupSpace
        {
            get
            {
                return m_refPreviewStartupSpace;
            }
            set
            {
                if (m_refPreviewStartupSpace != value)
                {
                    m_refPreviewStartupSpace = value;
                    NotifyPropertyChanged("PreviewStartupSpace");
                }
            }
        }

        /// <summary> 
        /// Gets or sets the Selected Item before the preview started 
        /// </summary> 
        public INamedModel SelectedItemBeforePreview
        {
            get { return m_refSelectedItemBeforePreview; }
            set
            {
                if (m_refSelectedItemBeforePreview != value)
                {
                    m_refSelectedItemBeforePreview = value;
                    NotifyPropertyChanged("SelectedItemBeforePreview");
                }
            }
        }

        /// <summary>
        /// There is no setter, so the cursor can be replaced only through the backing field from
        /// inside the class, and no notification accompanies such a change.
        /// </summary>
        public System.Windows.Input.Cursor OpenHandCursor
        {
            get
            {
                return m_refOpenHandCursor;
            }
        }

        public Rect SelectedAssetArea
        {
            get
            {
                return m_refSelectedAssetArea;
            }
            set
            {
                // Rect is a value type and compares by coordinates, so assigning a new Rect with
                // the same X, Y, Width and Height does not notify.
                if (m_refSelectedAssetArea != value)
                {
                    m_refSelectedAssetArea = value;
                    NotifyPropertyChanged("SelectedAssetArea");
                }
            }
        }

        public Transform SelectedAssetTransform
        {
            get
            {
                return m_refSelectedAssetTransform;
            }
            set
            {
                // Transform is compared by reference, so a freshly created transform with
                // identical values still counts as a change and notifies.
                if (m_refSelectedAssetTransform != value)
                {
                    m_refSelectedAssetTransform = value;
                    NotifyPropertyChanged("SelectedAssetTransform");
                }
            }
        }

        public Boolean IsEditingAssetContent
        {
            get
            {
                return m_refIsEditingAssetContent;
            }
            set
            {
                if (m_refIsEditingAssetContent != value)
                {
                    m_refIsEditingAssetContent = value;
                    NotifyPropertyChanged("IsEditingAssetContent");
                }
            }
        }

        public CompositeModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                CompositeModel refOldValue = m_refModel;

                // The same sequence as the other typed properties: the old model is kept, the hook
                // runs, then the notification, then ModelChanged. Reassigning the current instance
                // does nothing.
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        /// <summary>
        /// Raises ModelChanged only when it has subscribers, passing the previous and the new
        /// model.
        /// </summary>
        protected void RaiseModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        public DesignLocalCompositeVM SpaceComposite
        {
            get
            {
                return m_refSpaceComposite;
            }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refSpaceComposite;
                // SpaceComposite follows the same order: hook, notification, then the typed event,
                // skipping identical references.
                if (m_refSpaceComposite != value)
                {
                    m_refSpaceComposite = value;
                    HandleSpaceCompositeChanged(refOldValue, m_refSpaceComposite);

                    NotifyPropertyChanged("SpaceComposite");

                    RaiseSpaceCompositeChanged(refOldValue, m_refSpaceComposite);
                }
            }
        }
        protected void RaiseSpaceCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (SpaceCompositeChanged != null)
            {
                SpaceCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
  
        public IFWSynchronizedCollection<DesignTriggerVM, TriggerThumb> TriggerThumbs
        {
            get
            {
                return m_refTriggerThumbs;
            }
            // There is no equality check, so reassigning the same collection still notifies
            // "TriggerThumbs" and causes bindings to re-read it.
            set
            {
                m_refTriggerThumbs = value;
                NotifyPropertyChanged("TriggerThumbs");
            }
        }

        public ICopyPasteService CopyPasteService
        {
            get
            {
                return m_refCopyPasteService;
            }
            set
            {
                // A reference comparison guards the notification; replacing the service with the
                // same instance is silent.
                if (m_refCopyPasteService != value)
                {
                    m_refCopyPasteService = value;
                    NotifyPropertyChanged("CopyPasteService");
                }
            }
        }


        public Boolean IsSequenceSelected
        {
            get
            {
                return m_refIsSequenceSelected;
            }
            set
            {
                // The sequence-selected flag notifies only on an actual true/false flip.
                if (m_refIsSequenceSelected != value)
                {
                    m_refIsSequenceSelected = value;
                    NotifyPropertyChanged("IsSequenceSelected");
                }
            }
        }

        public Boolean IsAlignmentToolboxVisible
        {
            get
            {
                return m_refIsAlignmentToolboxVisible;
            }
            set
            {
                if (m_refIsAlignmentToolboxVisible != value)
                {
                    m_refIsAlignmentToolboxVisible = value;
                    NotifyPropertyChanged("IsAlignmentToolboxVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the percent of zoom
        /// </summary>
        public virtual double Zoom
        {
            get
            {
                return m_refZoom;
            }
            set
            {
                // Because there is no equality guard, setting Zoom to 1.5 twice runs the hook and
                // raises ZoomChanged both times; the second event carries old = new = 1.5.
                double refOldValue = m_refZoom;

                ///!\ ne faire aucun controle: la manipulation se fait depuis le code behind
                m_refZoom = value;
                HandleZoomChanged(refOldValue, m_refZoom);

                //modifie depuis Scene/Canvas
                NotifyPropertyChanged("Zoom");

                // The event is raised after the notification, so ZoomChanged handlers observe the
                // already updated Zoom value.
                RaiseZoomChanged(refOldValue, m_refZoom);
            }
        }
        /// <summary>
        /// Fires ZoomChanged only when there are subscribers, with the previous and new zoom
        /// values.
        /// </summary>
        protected void RaiseZoomChanged(double refOldValue, double refNewValue)
        {
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        public virtual double DesiredWidth
        {
            get
            {
                return m_refDesiredWidth;
            }
            set
            {
                double refOldValue = m_refDesiredWidth;
                // Rounding to 10 decimals strips floating-point residue before storage. For
                // example, 100.00000000000001 becomes 100, so the hook and bindings see a clean
                // value. NaN and infinities pass through unchanged, and midpoints round to even.
                m_refDesiredWidth = Math.Round(value, 10);
                // The hook receives the rounded value, and the old value it gets is the previously
                // stored rounded width, so both sides of the comparison use the same precision.
                HandleDesiredWidthChanged(refOldValue, m_refDesiredWidth);

                NotifyPropertyChanged("DesiredWidth");
            }
        }

        public virtual double DesiredHeight
        {
            get
            {
                return m_refDesiredHeight;
            }
            set
            {
                double refOldValue = m_refDesiredHeight;
                // The height is rounded to 10 decimals in the same way as the width before its
                // hook and notification run.
                m_refDesiredHeight = Math.Round(value, 10);
                HandleDesiredHeightChanged(refOldValue, m_refDesiredHeight);

                NotifyPropertyChanged("DesiredHeight");
            }
        }

        public virtual double ContentWidth
        {
            get
            {
                return m_refContentWidth;
            }
            set
            {
                // The content size is rounded like the desired size but has no hook and no typed
                // event; only the "ContentWidth" notification is sent, on every assignment.
                m_refContentWidth = Math.Round(value, 10);
                NotifyPropertyChanged("ContentWidth");
            }
        }

        public virtual double ContentHeight
        {
            get
            {
                return m_refContentHeight;
            }
            set
            {
                // The content height mirrors ContentWidth: it is rounded to 10 decimals and
                // notified on every assignment, with no hook or event.
                m_refContentHeight = Math.Round(value, 10);
                NotifyPropertyChanged("ContentHeight");
            }
        }

        public virtual double TranslateX
        {
            get
            {
                return m_refTranslateX;
            }
            set
            {
                double refOldValue = m_refTranslateX;

                // Unlike the size properties, the translation is stored unrounded and without an
                // equality check, so even an unchanged offset runs the hook, the notification and
                // RaiseTranslateXChanged.
                m_refTranslateX = value;
                HandleTranslateXChanged(refOldValue, m_refTranslateX);
                NotifyPropertyChanged("TranslateX");
                RaiseTranslateXChanged(refOldValue, m_refTranslateX);

            }
        }

        #endregion Properties

        #region DelegateCommand

        /// <summary>
        /// These are backing fields for the panel's delegate commands. Only m_cmdCreateCollection
        /// is protected, so derived classes can reach it directly while the others stay private.
        /// </summary>
        private IFWDelegateCommand m_refPanCommand;

        private IFWDelegateCommand m_refSelectNextItemCommand;

        private IFWDelegateCommand m_refSelectPreviousItemCommand;

        protected IFWDelegateCommand m_cmdCreateCollection;

        private IFWDelegateCommand m_refKeyShortcutCommand;

        private IFWDelegateCommand m_refSetImageBackgroundCommand;

        private IFWDelegateCommand m_refSetVideoBackgroundCommand;

        private IFWDelegateCommand m_refAddSpaceCommand;

        private IFWDelegateCommand m_refAddSequenceCommand;
        
        private IFWDelegateCommand m_refToggleGridsVisibilityCommand;

        private IFWDelegateCommand m_refToggleGuidesVisibilityCommand;

        #endregion

        #region Fields (variables privees)
         
        /// <summary>
        /// These flags start as false until the class sets them.
        /// </summary>
        protected bool m_bIgnoreZoomAndTranslatesChanges;
        protected bool bHasViewportBeenInitialized;
        protected bool bIsWorkspaceReady;
        /// <summary>
        /// A DispatcherTimer raises Tick on the thread of the dispatcher it was created with, so
        /// its tick handlers can update these UI-bound fields without marshalling.
        /// </summary>
        protected DispatcherTimer refWorkspaceTimer;
        #endregion Fields
    }
}
