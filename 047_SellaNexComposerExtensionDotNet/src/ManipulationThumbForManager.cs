using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer.Manipulation.Managers;
using PresentationModel = SellaNex.Presentation.Model;

namespace SellaNex.Composer.Extension.DotNet
    {
    /// <summary>
    /// Thumb de manipulation : permet de gérer les déplacements non pas sur un item spécifique mais sur l'item qui
    /// hérite du ManipulationManager (pinboard, groupe dynamique, background individuel, ...)
    /// </summary>
    public abstract class ManipulationThumbForManager : Control, IDisposable
        {
        #region Variables membres

        /// <summary>
        /// Reference vers le PresentationService
        /// </summary>
        protected IPresentationService m_refPresentationService;

        /// <summary>
        /// Reference vers le parent de l'item sur laquelle on a implémenté un ManipulationAdorner
        /// </summary>
        protected UIElement m_refParentAdornedElement;

        /// <summary>
        /// Current Contact position
        /// </summary>
        protected Point m_ptPreviousContactPosition;

        /// <summary>
        /// First contact position
        /// </summary>
        protected Point m_ptFirstContactPosition;

        /// <summary>
        /// Current contact position (relative to the parent element)
        /// </summary>
        protected Point m_ptPreviousContactLocalPosition;

        /// <summary>
        /// Cumulated local delta
        /// </summary>
        protected Point m_ptCumulatedLocalDelta;

        /// <summary>
        /// Indique si un déplacement est en cours
        /// </summary>
        private bool m_bIsMoving;

        /// <summary>
        /// Cache de propriété pour la position
        /// </summary>
        protected Hashtable m_refPropertyCache = new Hashtable();

        #endregion

        #region Properties

        /// <summary>
        /// Manipulation Manager
        /// </summary>
        public CollectionManipulationManager ManipulationManager
            {
            get { return (CollectionManipulationManager)GetValue(ManipulationManagerProperty); }
            set { SetValue(ManipulationManagerProperty, value); }
            }

        /// <summary>
        /// Permet de spécifier le Manipulation Manager à utiliser
        /// </summary>
        public static readonly DependencyProperty ManipulationManagerProperty =
            DependencyProperty.Register("ManipulationManager", typeof(CollectionManipulationManager), typeof(
                ManipulationThumbForManager), new FrameworkPropertyMetadata(null, OnManipulationManagerChanged));

        private static void OnManipulationManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            var refThumb = (ManipulationThumbForManager)d;
            var refOldManipulationManager = (CollectionManipulationManager)e.OldValue;
            var refNewManipulationManager = refThumb.ManipulationManager;

            // The new value is read back from the property rather than taken from the event
            // arguments.
            refThumb.OnManipulationManagerChanged(refOldManipulationManager, refNewManipulationManager);
            }

        /// <summary>
        /// When the manipulation manager has changed
        /// </summary>
        protected virtual void OnManipulationManagerChanged(CollectionManipulationManager refOldManipulationManager,
            CollectionManipulationManager refNewManipulationManager)
            {
            }

        #region IsPressed

        /// <summary>
        /// Détermine si le thumb est pressée ou pas
        /// </summary>
        public bool IsPressed
            {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
            }

        /// <summary>
        /// Permet de spécifier si le thumb est  pressé ou pas
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(ManipulationThumbForManager),
                new FrameworkPropertyMetadata(false, OnIsPressedChanged));

        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            ((ManipulationThumbForManager)d).OnIsPressedChanged(e);
            }

        /// <summary>
        /// Méthode interne qui s'exécute lorsque IsPressed change
        /// </summary>
        protected virtual void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
            {
            // A change of IsPressed always raises the plain .NET event, so listeners not using WPF
            // bindings are told too.
            RaiseIsPressedChanged();
            }

        #endregion

        #region ServicesLocator

        /// <summary>
        /// Services Locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator
            {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
            }

        /// <summary>
        /// Propriété du Services Locator
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(ManipulationThumbForManager),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            ((ManipulationThumbForManager)d).OnServicesLocatorChanged(e);
            }

        /// <summary>
        /// On Services Locator Changed
        /// </summary>
        protected virtual void OnServicesLocatorChanged(DependencyPropertyChangedEventArgs e)
            {
            // The presentation service is resolved once per locator change; UpdateProperty relies
            // on it being set before the first uncached write.
            if (e.NewValue != null)
                {
                m_refPresentationService = ServicesLocator.Resolve<IPresentationService>();
                }
            }

        #endregion

        #region AdornedItem

        /// <summary>
        /// Item décorée par l'adorner
        /// </summary>
        public UIElement AdornedItem
            {
            get { return (UIElement)GetValue(AdornedItemProperty); }
            set { SetValue(AdornedItemProperty, value); }
            }

        /// <summary>
        /// Permet de spécifier l'item décorée par l'adorner
        /// </summary>
        public static readonly DependencyProperty AdornedItemProperty =
            DependencyProperty.Register("AdornedItem", typeof(UIElement), typeof(ManipulationThumbForManager),
                new FrameworkPropertyMetadata(null, OnAdornedItemChanged));

        private static void OnAdornedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            ((ManipulationThumbForManager)d).OnAdornedItemChanged(e);
            }

        /// <summary>
        /// On Adorned Item Changed
        /// </summary>
        protected virtual void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
            {
            if (e.NewValue != null)
                {
                // For framework view controls the drag reference is the visual control of the
                // parent view model, not the visual tree parent.
                var refAdornedControl = AdornedItem as IIFWViewControl;

                // On vérifie si l'item décorée est un IFWViewControl
                if (refAdornedControl != null && refAdornedControl.Interface != null)
                    {
                    // On récupère la IFWVisualVM lié au contrôle décoré
                    IFWVisualVM refVmAdorned = refAdornedControl.Interface.ParentVisual;

                    if (refVmAdorned != null)
                        {
                        // On récupère le parent du Visual Model du contrôle décoré
                        var refVmParent = refVmAdorned.Parent as IFWVisualVM;

                        if (refVmParent != null)
                            {
                            // On récupère le parent VisualControl du parent du contrôle décoré
                            m_refParentAdornedElement = refVmParent.VisualControl as UIElement;
                            // Returning here keeps the visual tree fallback below from overwriting
                            // the parent found through the view model.
                            return;
                            }
                        }
                    }

                // Fallback for other items: the direct visual tree parent, which may be null when
                // that parent is not a UIElement.
                m_refParentAdornedElement = VisualTreeHelper.GetParent(AdornedItem) as UIElement;
                }
            }

        #endregion

        #region IsPressedChanged

        /// <summary>
        /// Evénement qui signifie que la valeur de la propriété IsPressed a changé
        /// </summary>
        public event EventHandler IsPressedChanged;

        /// <summary>
        /// Méthode interne pour signifier que la valeur de la propriété IsPressed a changé
        /// </summary>
        protected void RaiseIsPressedChanged()
            {
            if (IsPressedChanged != null)
                IsPressedChanged(this, new EventArgs());
            }

        #endregion

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructor
        /// </summary>
        public ManipulationThumbForManager()
            {
            // Mouse Button DOWN
            MouseLeftButtonDown += OnMouseDownEvent;

            // Mouse Move
            MouseMove += OnMouseMoveEvent;

            // Mouse Button UP
            MouseLeftButtonUp += OnMouseUpEvent;

            // Si on change la visibilité du thumb
            IsVisibleChanged += OnThumbIsVisibleChanged;
            }

        #endregion

        #region Méthodes

        protected void OnThumbIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
            // Hiding or showing the thumb ends any pressed state, so a drag never resumes on a
            // thumb that was hidden mid-press.
            IsPressed = false;

            if (m_bIsMoving)
                {
                UndoHelper.TryStopActionRecording(ServicesLocator);
                m_bIsMoving = false;
                }
            }

        /// <summary>
        /// When mouse down
        /// </summary>
        protected virtual void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
            {
            // The press is handled even when no drag can start, so it never reaches the element
            // below the thumb.
            e.Handled = true;

            // A drag needs both the adorned item and its parent; without them no position is
            // recorded and IsPressed stays false.
            if (AdornedItem != null && m_refParentAdornedElement != null)
                {
                // Deltas are measured in parent coordinates from here; the first contact is kept
                // to compute local deltas against the adorned item.
                m_ptCumulatedLocalDelta = new Point(0, 0);
                m_ptPreviousContactPosition = e.GetPosition(m_refParentAdornedElement);
                m_ptPreviousContactLocalPosition = m_refParentAdornedElement.TranslatePoint(m_ptPreviousContactPosition,
                    AdornedItem);
                m_ptFirstContactPosition = m_ptPreviousContactPosition;
                Mouse.Capture(this);

                IsPressed = true;
                }
            }

        /// <summary>
        /// When mouse move
        /// </summary>
        protected virtual void OnMouseMoveEvent(object sender, MouseEventArgs e)
            {
            // Moves without a prior valid press are ignored, leaving them unhandled for other
            // elements.
            if (!IsPressed)
                {
                return;
                }

            e.Handled = true;

            if (AdornedItem != null && m_refParentAdornedElement != null)
                {
                // Undo recording starts on the first actual move, not on the press, so a click
                // without motion records no action.
                if (!m_bIsMoving)
                    {
                    m_bIsMoving = true;
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Moving element");
                    }

                // Incremental delta in parent coordinates since the previous move, e.g. from
                // (10,5) to (14,2) gives (4,-3).
                var contactDragDelta = new Point(e.GetPosition(m_refParentAdornedElement).X - m_ptPreviousContactPosition.X,
                    e.GetPosition(m_refParentAdornedElement).Y - m_ptPreviousContactPosition.Y);

                // Local delta is total since the first contact, in adorned item coordinates,
                // recomputed each move because the item may have moved.
                var localContactPosition = m_refParentAdornedElement.TranslatePoint(m_ptFirstContactPosition,
                    AdornedItem);
                var localTest = e.GetPosition(AdornedItem);
                var localDragDelta = new Point(e.GetPosition(AdornedItem).X - localContactPosition.X,
                    e.GetPosition(AdornedItem).Y - localContactPosition.Y);

                // On cumul les deltas
                m_ptCumulatedLocalDelta.X += contactDragDelta.X;
                // The running sum of parent deltas equals the total displacement since the press.
                m_ptCumulatedLocalDelta.Y += contactDragDelta.Y;

                // Traitement à implémenter spécifique à chaque thumb
                ManageDrag(contactDragDelta, localDragDelta);

                // On met à jour les informations du contact courant
                m_ptPreviousContactPosition = e.GetPosition(m_refParentAdornedElement);
                // This stores a position relative to the thumb, although the field was first set
                // in adorned item coordinates on press.
                m_ptPreviousContactLocalPosition = e.GetPosition(this);

                // On maintient la capture du contact pour ce thumb
                e.MouseDevice.Capture(this);
                }
            }

        /// <summary>
        /// When mouse up
        /// </summary>
        protected virtual void OnMouseUpEvent(object sender, MouseButtonEventArgs e)
            {
            e.Handled = true;

            if (IsPressed)
                {
                IsPressed = false;

                // on relache la capture de la souris
                Mouse.Capture(null);

                // Recording is stopped only if a move started it, keeping start and stop calls
                // paired.
                if (m_bIsMoving)
                    {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                    m_bIsMoving = false;
                    }
                }
            }

        /// <summary>
        /// Gère le drag en fonction d'un delta position
        /// </summary>
        protected virtual void ManageDrag(Point deltaPoint,
            Point localDeltaPoint)
            {
            }

        /// <summary>
        /// Gère les touches de clavier sur les poignées de l'Adorner
        /// </summary>
        protected virtual void ManageKeyDown(KeyEventArgs refEvent)
            {
            }

        /// <summary>
        /// Méthode interne utilisée par les Thumbs héritées de ManipulatorThumbForManager à implémenter pour gérer les
        /// touches de clavier sur les poignées de l'Adorner
        /// </summary>
        protected virtual void HandleKeyPressed(Key refKey,
            ModifierKeys refModifierKeys)
            {
            }

        /// <summary>
        /// Méthode interne d'appel au service de mise à jour des propriétés du pinboard ou du group layout,
        /// en passant par le cache des propriétés déjà modifiées
        /// </summary>
        protected void UpdateProperty(string propertyName, string value, bool bUndoable)
            {
            // Once a property model is cached, later writes set its value directly instead of
            // going through the presentation service again.
            if (m_refPropertyCache.ContainsKey(propertyName))
                {
                // Each undoable cached write is recorded as its own action.
                if (bUndoable)
                    {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Moving element");
                    }
                
                ((PresentationModel.Properties.PropertyModel)m_refPropertyCache[propertyName]).Value =
                                    new PresentationModel.Properties.ValuePropertyValueModel { ExplicitValue = value };

                if (bUndoable)
                    {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                    }
                }
            else
                {
                // Group layouts send InitialWidth and InitialHeight to the visual itself and every
                // other name to its container properties.
                if (ManipulationManager is GroupLayoutCollectionManipulationManager)
                    {
                    SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM refGroupLayoutCollection =
                        ((GroupLayoutCollectionManipulationManager)ManipulationManager).Collection;

                    PresentationModel.Visuals.ContainableVisualModel refGroupLayoutModel =
                        refGroupLayoutCollection.GetModel() as PresentationModel.Visuals.ContainableVisualModel;

                    if (propertyName == "InitialWidth" ||
                        propertyName == "InitialHeight")
                        {
                        PresentationModel.Properties.PropertyModel refPropertyModel =
                            m_refPresentationService.SetVisualProperty(refGroupLayoutModel, propertyName, value, bUndoable);

                        // Add throws on a duplicate key; the ContainsKey check above keeps each
                        // name added once.
                        m_refPropertyCache.Add(propertyName, refPropertyModel);
                        }
                    else
                        {
                        PresentationModel.Properties.PropertyModel refPropertyModel =
                            m_refPresentationService.SetContainerProperty(refGroupLayoutModel, propertyName, value, bUndoable);

                        m_refPropertyCache.Add(propertyName, refPropertyModel);
                        }
                    }
                else if (ManipulationManager is PinboardCollectionManipulationManager)
                    {
                    SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM refPinboardCollection =
                        ((PinboardCollectionManipulationManager)ManipulationManager).Collection;

                    PresentationModel.Visuals.ContainableVisualModel refPinboardModel =
                        refPinboardCollection.GetModel() as PresentationModel.Visuals.ContainableVisualModel;

                    PresentationModel.Properties.PropertyModel refPropertyModel =
                        m_refPresentationService.SetContainerProperty(refPinboardModel, propertyName, value, bUndoable);

                    m_refPropertyCache.Add(propertyName, refPropertyModel);
                    }
                }
            }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unhooks the handlers attached in the constructor; after this the cache is null and
        /// UpdateProperty must not be called again.
        /// </summary>
        public void Dispose()
            {
            MouseLeftButtonDown -= OnMouseDownEvent;
            MouseMove -= OnMouseMoveEvent;
            MouseLeftButtonUp -= OnMouseUpEvent;
            IsVisibleChanged -= OnThumbIsVisibleChanged;

            m_refPropertyCache.Clear();
            m_refPropertyCache = null;
            }

        #endregion
        }
    }
