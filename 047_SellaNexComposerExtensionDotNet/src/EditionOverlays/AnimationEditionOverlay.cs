/*
 * Provides the base WPF control for editing an animation action on the design scene, driven by a
 * chain of dependency properties whose change handlers each resolve the next. Setting DesignAction
 * resolves Target, Target resolves TargetViewModel, and TargetViewModel hands the runtime
 * composite to abstract store, initial-position and recall methods that a subclass supplies. Each
 * link takes a named reference on its new value and releases it on the old one. The constructor
 * hooks main-window key previews and minimizes the trigger action window. Once loaded, an adorner
 * hosting a new T is placed over the edited visual, and Dispose undoes all of this.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

using SellaNex.Composer.Extensibility.Services;
using SellaNex.Assets.Visuals;
using System.ComponentModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Controls;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;


namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    /// <summary>
    /// T is created through its parameterless constructor once the control loads, and it receives
    /// the viewport, the action and the edited controls from PrepareEditedItemAdorner.
    /// </summary>
    public abstract class AnimationEditionOverlay<T>
        : Control, IEditionOverlay
        where T : AnimationAdornerContent, new()
    {
        #region DesignAction property

        public static readonly DependencyProperty DesignActionProperty = DependencyProperty.Register("DesignAction", typeof(DesignActionVM), typeof(AnimationEditionOverlay<T>),
            new FrameworkPropertyMetadata(null, OnDesignActionChanged));

        [Description("Gets or sets the DesignAction property. This dependency property indicates the design action being edited."), Category("AnimationEditionOverlay Properties")]
        public DesignActionVM DesignAction { get { return (DesignActionVM)GetValue(DesignActionProperty); } set { SetValue(DesignActionProperty, value); } }
        /// <summary>
        /// Passes the old value and the current property value to the instance handler. By the time
        /// WPF runs this callback, the current value is already the new one. The other static
        /// callbacks below follow the same pattern.
        /// </summary>
        private static void OnDesignActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { (d as AnimationEditionOverlay<T>).OnDesignActionChanged((DesignActionVM)e.OldValue, (d as AnimationEditionOverlay<T>).DesignAction); }

        #endregion

        #region Target property

        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(DesignLocalCompositeVM), typeof(AnimationEditionOverlay<T>),
            new FrameworkPropertyMetadata(null, OnTargetChanged));

        [Description("Gets or sets the Target property. This dependency property indicates the action target."), Category("AnimationEditionOverlay Properties")]
        public DesignLocalCompositeVM Target { get { return (DesignLocalCompositeVM)GetValue(TargetProperty); } set { SetValue(TargetProperty, value); } }
        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { (d as AnimationEditionOverlay<T>).OnTargetChanged((DesignLocalCompositeVM)e.OldValue, (d as AnimationEditionOverlay<T>).Target); }

        #endregion
        
        #region TargetViewModel property

        public static readonly DependencyProperty TargetViewModelProperty = DependencyProperty.Register("TargetViewModel", typeof(IFWCompositeVM), typeof(AnimationEditionOverlay<T>),
            new FrameworkPropertyMetadata(null, OnTargetViewModelChanged));

        [Description("Gets or sets the TargetViewModel property. This dependency property indicates the action TargetViewModel."), Category("AnimationEditionOverlay Properties")]
        public IFWCompositeVM TargetViewModel { get { return (IFWCompositeVM)GetValue(TargetViewModelProperty); } set { SetValue(TargetViewModelProperty, value); } }
        private static void OnTargetViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { (d as AnimationEditionOverlay<T>).OnTargetViewModelChanged((IFWCompositeVM)e.OldValue, (d as AnimationEditionOverlay<T>).TargetViewModel); }

        #endregion
        
        #region Infos property

        /// <summary>
        /// Only an AnimationEditionOverlayInfos gets its stop request wired up in OnInfosChanged,
        /// but Dispose disposes whatever object is held.
        /// </summary>
        public static readonly DependencyProperty InfosProperty = DependencyProperty.Register("Infos", typeof(IDisposable), typeof(AnimationEditionOverlay<T>),
            new FrameworkPropertyMetadata(null, OnInfosChanged));

        public IDisposable Infos { get { return (IDisposable)GetValue(InfosProperty); } set { SetValue(InfosProperty, value); } }
        private static void OnInfosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { (d as AnimationEditionOverlay<T>).OnInfosChanged((IDisposable)e.OldValue, (d as AnimationEditionOverlay<T>).Infos); }

        #endregion

        #region IEditionOverlay implementation
        public static readonly DependencyProperty SceneViewportProperty = DependencyProperty.Register("SceneViewport", typeof(SceneViewportVM), typeof(AnimationEditionOverlay<T>), new UIPropertyMetadata(null));
        public SceneViewportVM SceneViewport
        {
            get
            {
                return (SceneViewportVM)GetValue(SceneViewportProperty);
            }
            set
            {
                SetValue(SceneViewportProperty, value);
            }
        }
        public IIFWServicesLocator ServicesLocator
        {
            get;
            protected set;
        }

        public bool HideDefaultAdorners
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Null until PrepareEditedItemAdorner runs after loading, and null again after
        /// CleanUpEditedItemAdorner, so key forwarding checks it first.
        /// </summary>
        protected T m_refItemAdornerContent = default(T);

        /// <summary>
        /// Setting DesignAction here already runs the whole change chain. The subclass's store and
        /// initial-position overrides therefore run before the derived constructor body, and they
        /// cannot rely on fields that body sets. Dispose detaches the main-window key handlers and
        /// restores the trigger action window.
        /// </summary>
        public AnimationEditionOverlay(IIFWServicesLocator refServicesLocator, DesignActionVM refDesignAction)
        {
            this.ServicesLocator = refServicesLocator;

            this.DesignAction = refDesignAction;

            this.Loaded += new RoutedEventHandler(OnLoaded);

            ServicesLocator.Resolve<ITriggerActionWindowService>().IsMinimized = true;

            Application.Current.MainWindow.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
            Application.Current.MainWindow.PreviewKeyUp += new KeyEventHandler(OnPreviewKeyUp);
        }

        #region Request release

        public event EventHandler RequestRelease;

        public void RaiseRequestRelease()
        {
            if (RequestRelease != null)
                RequestRelease(this, new EventArgs());
        }

        #endregion

        /// <summary>
        /// Unsubscribes itself so the adorner is built only on the first Loaded event. Removing a
        /// newly created delegate works because delegates compare equal by target and method.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(OnLoaded);

            PrepareEditedItemAdorner();
        }
        
        /// <summary>
        /// Marks every key as handled, so while the overlay is active no other handler in the main
        /// window acts on key presses. Escape and Return end the edit through RequestRelease. Any
        /// other key goes to the adorner content, together with the current modifiers, if that
        /// content exists.
        /// </summary>
        protected void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                RaiseRequestRelease();
                return;
            }
            if (m_refItemAdornerContent != null)
                m_refItemAdornerContent.HandleKeyPressed(e.Key, Keyboard.Modifiers);
        }
        protected void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        protected void OnInfosRequestStopEdition(object sender, EventArgs e)
        {
            RaiseRequestRelease();
        }

        /// <summary>
        /// Clears Target before dropping the old action's reference, so the target chain is
        /// released first. The composite from GetTarget is referenced under its own key, and that
        /// key is removed only after the Target setter has taken its "AEOv_T" reference, so the
        /// composite stays referenced throughout. A target that is not a DesignLocalVisualVM
        /// becomes a null Target.
        /// </summary>
        protected virtual void OnDesignActionChanged(DesignActionVM oldDesignAction, DesignActionVM newDesignAction)
        {
            if (oldDesignAction != null)
            {
                Target = null;
                oldDesignAction.RemoveReference("AEOv_DA");
            }
            if (newDesignAction != null)
            {
                newDesignAction.AddReference("AEOv_DA");
                AbstractDesignCompositeVM tempComposite = newDesignAction.GetTarget("AEOv_ODAC");
                if (tempComposite != null)
                {
                    Target = tempComposite as DesignLocalVisualVM;
                    tempComposite.RemoveReference("AEOv_ODAC");
                }
            }
        }

        #region OnApplyTemplate override

        protected System.Windows.Shapes.Path m_refPARTInitialPositionGhostPath = default(System.Windows.Shapes.Path);
        /// <summary>
        /// Outlines where the edited element sits before the animation. Its four corners are mapped
        /// into this overlay's coordinates and joined as a closed path: top-left, top-right,
        /// bottom-right, bottom-left. For a 100 by 50 element offset by (10, 20), the corners
        /// become (10, 20), (110, 20), (110, 70), (10, 70). If any step throws, for example when
        /// the two visuals share no common ancestor, the ghost is collapsed instead.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPARTInitialPositionGhostPath = GetTemplateChild("PART_InitialPositionGhostPath") as System.Windows.Shapes.Path;

            if (m_refPARTInitialPositionGhostPath != null && TargetViewModel != null && TargetViewModel is IFWVisualVM && (TargetViewModel as IFWVisualVM).VisualControl != null)
            {
                try
                {
                    FrameworkElement refEditedFrE = ((TargetViewModel as IFWVisualVM).VisualControl as FrameworkElement);

                    if (refEditedFrE != null)
                    {
                        GeneralTransform refTransform = refEditedFrE.TransformToVisual(this);
                        Point firstPoint = refTransform.Transform(new Point(0, 0));
                        Point secondPoint = refTransform.Transform(new Point(refEditedFrE.ActualWidth, 0));
                        Point thirdPoint = refTransform.Transform(new Point(0, refEditedFrE.ActualHeight));
                        Point fourthPoint = refTransform.Transform(new Point(refEditedFrE.ActualWidth, refEditedFrE.ActualHeight));

                        PathSegment line1 = new LineSegment(secondPoint, true);
                        PathSegment line2 = new LineSegment(fourthPoint, true);
                        PathSegment line3 = new LineSegment(thirdPoint, true);
                        PathSegment line4 = new LineSegment(firstPoint, true);

                        PathSegmentCollection pathSegmentCollection = new PathSegmentCollection() { line1, line2, line3, line4 };

                        PathFigure pathFigure = new PathFigure(firstPoint, pathSegmentCollection, true);

                        PathFigureCollection pathFigureCollection = new PathFigureCollection() { pathFigure };

                        PathGeometry targetedGeometry = new PathGeometry(pathFigureCollection);

                        m_refPARTInitialPositionGhostPath.Data = targetedGeometry;

                        m_refPARTInitialPositionGhostPath.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                catch (Exception)
                {
                    m_refPARTInitialPositionGhostPath.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Target properties

        /// <summary>
        /// Reads the Target property, which equals newTarget at this point. Clearing
        /// TargetViewModel first restores the old runtime item before its owner's reference is
        /// dropped. When the new definition is not a DesignLocalCompositeDefinitionVM,
        /// TargetViewModel is not assigned here.
        /// </summary>
        protected virtual void OnTargetChanged(DesignLocalCompositeVM oldTarget, DesignLocalCompositeVM newTarget)
        {
            if (oldTarget != null)
            {
                TargetViewModel = null;
                oldTarget.RemoveReference("AEOv_T");
            }
            if (newTarget != null)
            {
                newTarget.AddReference("AEOv_T");
                if (Target.Definition != null && Target.Definition is DesignLocalCompositeDefinitionVM)
                    TargetViewModel = (Target.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM;
            }
        }
        
        /// <summary>
        /// The order matters. The old composite gets its original properties back before its
        /// reference is released. The new composite has its originals stored before it is moved to
        /// the animation's start values, so a later recall has something to restore.
        /// </summary>
        protected virtual void OnTargetViewModelChanged(IFWCompositeVM oldTarget, IFWCompositeVM newTarget)
        {
            if (oldTarget != null)
            {
                RecallEditedItemOriginalProperties(oldTarget);
                oldTarget.RemoveReference("AEOv_T");
            }
            if (newTarget != null)
            {
                newTarget.AddReference("AEOv_T");
                StoreEditedItemOriginalProperties(newTarget);
                SetPropertiesToInitialAnimationTarget(newTarget);
            }
        }
        
        /// <summary>
        /// These three methods form a save, apply and restore cycle driven by
        /// OnTargetViewModelChanged. Recall receives the same composite that was earlier passed to
        /// store.
        /// </summary>
        protected abstract void StoreEditedItemOriginalProperties(IFWCompositeVM refComposite);

        protected abstract void SetPropertiesToInitialAnimationTarget(IFWCompositeVM refComposite);

        protected abstract void RecallEditedItemOriginalProperties(IFWCompositeVM refComposite);
        
        #endregion

        #region Infos properties

        /// <summary>
        /// Moves the RequestStopEdition subscription from the old infos to the new one, so a stop
        /// request from the current infos releases the overlay the same way Escape does.
        /// </summary>
        protected virtual void OnInfosChanged(IDisposable oldInfos, IDisposable newInfos)
        {
            if (oldInfos != null && oldInfos is AnimationEditionOverlayInfos)
            {
                (oldInfos as AnimationEditionOverlayInfos).RequestStopEdition -= new EventHandler(OnInfosRequestStopEdition);
            }
            if (newInfos != null && newInfos is AnimationEditionOverlayInfos)
            {
                (newInfos as AnimationEditionOverlayInfos).RequestStopEdition += new EventHandler(OnInfosRequestStopEdition);
            }
        }

        #endregion

        #region Generic resize functions

        protected AdornerLayer m_refAdornerLayer = default(AdornerLayer);
        protected EditionOverlayAdorner m_refItemAdorner = default(EditionOverlayAdorner);
        /// <summary>
        /// Does nothing unless Target and TargetViewModel are both set and an adorner layer exists
        /// above this control. TargetViewModel must be an IFWContainableVisualVM whose Parent is an
        /// IFWCollectionVM; otherwise member access on the null cast result throws. The content
        /// takes SceneViewport as it is at this moment, and a later SetViewport call does not reach
        /// it.
        /// </summary>
        protected void PrepareEditedItemAdorner()
        {
            if (Target != null && TargetViewModel != null)
            {
                m_refAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (m_refAdornerLayer != null)
                {
                    //create the item adorner content
                    m_refItemAdornerContent = new T();
                    m_refItemAdornerContent.SceneViewport = SceneViewport;
                    m_refItemAdornerContent.DesignAction = DesignAction;
                    m_refItemAdornerContent.EditedControl = (TargetViewModel as IFWContainableVisualVM).VisualControl as FrameworkElement;
                    m_refItemAdornerContent.CollectionControl = (TargetViewModel.Parent as IFWCollectionVM).VisualControl as FrameworkElement;
                    //create the item adorner
                    m_refItemAdorner = new EditionOverlayAdorner((TargetViewModel as IFWContainableVisualVM).VisualControl as UIElement, m_refItemAdornerContent);
                    //add the adorner
                    m_refAdornerLayer.Add(m_refItemAdorner);
                }
            }
        }

        /// <summary>
        /// Detaches the adorner from its layer before anything is disposed, then disposes the
        /// content before the adorner. Each field is nulled after release, so a second call does
        /// nothing.
        /// </summary>
        protected void CleanUpEditedItemAdorner()
        {
            if (m_refAdornerLayer != null)
            {
                if (m_refItemAdorner != null)
                    //remove the adorner
                    m_refAdornerLayer.Remove(m_refItemAdorner);
                //dereference the adorner layer
                m_refAdornerLayer = null;
            }

            if (m_refItemAdornerContent != null)
            {
                m_refItemAdornerContent.Dispose();
                m_refItemAdornerContent = null;
            }
            if (m_refItemAdorner != null)
            {
                m_refItemAdorner.Dispose();
                m_refItemAdorner = null;
            }
        }

        #endregion

        #region IEditionOverlay implementation
        public void SetViewport(SceneViewportVM refSceneViewport)
        {
            SceneViewport = refSceneViewport;
        }
        #endregion


        #region IFWDisposableObject and IDisposable implementation

         /// <summary>
         /// Releases in roughly the reverse order of setup. Key hooks and the minimized window are
         /// handled first, then the adorner, and then the Loaded handler in case the control never
         /// loaded. Setting Infos to null after disposing it still runs OnInfosChanged, which
         /// unhooks its stop request. Setting DesignAction to null cascades through Target and
         /// TargetViewModel, so the subclass recall restores the edited item and every reference is
         /// released.
         /// </summary>
         public virtual void Dispose()
        {
            Application.Current.MainWindow.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
            Application.Current.MainWindow.PreviewKeyUp -= new KeyEventHandler(OnPreviewKeyUp);
            ServicesLocator.Resolve<ITriggerActionWindowService>().IsMinimized = false;

            CleanUpEditedItemAdorner();
            Loaded -= new RoutedEventHandler(OnLoaded);

            if (Infos != null)
            {
                Infos.Dispose();
                Infos = null;
            }
            DesignAction = null;
            ServicesLocator = null;
        }

        #endregion
    }
}
