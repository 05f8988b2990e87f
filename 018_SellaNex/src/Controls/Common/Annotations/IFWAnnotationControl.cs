/*
 * Shows ink annotations over other content and switches between a read-only renderer and an
 * editable editor as the annotation configuration turns its tool on and off. Assigning
 * AnnotationConfiguration subscribes to its tool, erase-all and snapshot events and adds a
 * reference to it. Those events, along with load and visibility changes, all lead into
 * UpdateVisualStates, which picks the Disabled, ReadOnly or Editing state. Changing mode clones
 * the strokes from one child into the other and swaps which child sits in the template's root
 * grid. Strokes always exposes the collection of the current child. The template parts are fetched
 * and filled again each time a template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Controls.Common.Annotations
{
    /// <summary>
    /// Declares the named parts and the three visual states the template is expected to supply.
    /// Every part lookup below allows a part to be missing, because a failed lookup just leaves its
    /// field null.
    /// </summary>
    [TemplatePart( Name = "PART_AnnotationsMaskContainer", Type = typeof(Grid) )]
    [TemplateVisualState( Name = "AnnotationsDisabledState", GroupName = "AnnotationStates" )]
    [TemplateVisualState( Name = "AnnotationsReadOnlyState", GroupName = "AnnotationStates" )]
    [TemplateVisualState( Name = "AnnotationsEditingState", GroupName = "AnnotationStates" )]
    [TemplatePart( Name = "PART_GridRoot", Type = typeof(Grid) )]
    [TemplatePart( Name = "PART_FeedbackContainer", Type = typeof(ContentControl) )]
    public class IFWAnnotationControl : Control, IDisposable
    {
        /// <summary>
        /// Non-null only while editing. InitializeDrawingMode creates it and FinalizeDrawingMode
        /// disposes and clears it, so the rest of the class uses a null check on it to tell whether
        /// drawing mode is active.
        /// </summary>
        protected IFWAnnotationEditor           m_refEditor;
        /// <summary>
        /// Read-only view of the strokes, created on the first FinalizeDrawingMode. It is kept
        /// alive during editing, and entering editing clones its strokes into the editor.
        /// </summary>
        protected IFWAnnotationRenderer         m_refRenderer;

        /// <summary>
        /// The three part fields stay null until OnApplyTemplate runs, and also when the template
        /// lacks the part or the part has another type.
        /// </summary>
        protected Grid                          m_refPARTRoot;
        protected ContentControl               m_refPARTFeedbackContainer;
        protected Grid                          m_refPARTAnnotationsMaskContainer;

        /// <summary>
        /// Read-only to outside code. UpdateStrokes sets it through SetStrokes to the collection
        /// the current editor or renderer exposes.
        /// </summary>
        private static readonly DependencyPropertyKey StrokesPropertyKey =
            DependencyProperty.RegisterReadOnly( "Strokes", typeof(StrokeCollection), typeof(IFWAnnotationControl),
            new FrameworkPropertyMetadata( null, OnStrokesChanged ) );

        public static readonly DependencyProperty StrokesProperty = StrokesPropertyKey.DependencyProperty;

        public StrokeCollection Strokes
        {
            get { return ( StrokeCollection ) GetValue( StrokesProperty ); }
        }

        protected void SetStrokes( StrokeCollection value )
        {
            SetValue( StrokesPropertyKey, value );
        }

        private static void OnStrokesChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var annotationControl = ( IFWAnnotationControl ) d;

            var oldValue = e.OldValue as StrokeCollection;
            var newValue = annotationControl.Strokes;

            annotationControl.OnStrokesChanged( oldValue, newValue );
        }

        /// <summary>
        /// Hook for subclasses. It runs when UpdateStrokes hands over a different collection, for
        /// example on each switch between editor and renderer.
        /// </summary>
        protected virtual void OnStrokesChanged( StrokeCollection oldStrokes, StrokeCollection newStrokes )
        {
        }

        /// <summary>
        /// Starts as ReadOnly. As with any dependency property, setting the value it already holds
        /// does not run OnAnnotationStateChanged.
        /// </summary>
        private static readonly DependencyPropertyKey AnnotationStatePropertyKey =
            DependencyProperty.RegisterReadOnly( "AnnotationState", typeof( IFWAnnotationStates ), typeof( IFWAnnotationControl ),
            new FrameworkPropertyMetadata( IFWAnnotationStates.ReadOnly, OnAnnotationStateChanged ) );

        public static readonly DependencyProperty AnnotationStateProperty = AnnotationStatePropertyKey.DependencyProperty;

        public IFWAnnotationStates AnnotationState
        {
            get { return ( IFWAnnotationStates ) GetValue( AnnotationStateProperty ); }
        }

        protected void SetAnnotationState( IFWAnnotationStates value )
        {
            SetValue( AnnotationStatePropertyKey, value );
        }

        private static void OnAnnotationStateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var annotationControl = ( IFWAnnotationControl ) d;

            var oldValue = ( IFWAnnotationStates ) e.OldValue;
            var newValue = annotationControl.AnnotationState;

            annotationControl.OnAnnotationStateChanged( oldValue, newValue );
        }

        /// <summary>
        /// Maps each state to the template's visual state of the same name with animated
        /// transitions. If the template lacks that state, GoToState returns false and the visuals
        /// stay as they were.
        /// </summary>
        protected virtual void OnAnnotationStateChanged( IFWAnnotationStates oldAnnotationState, IFWAnnotationStates newAnnotationState )
        {
            switch ( newAnnotationState )
            {
                case IFWAnnotationStates.Disabled:
                    VisualStateManager.GoToState( this, "AnnotationsDisabledState", true );
                    break;
                case IFWAnnotationStates.ReadOnly:
                    VisualStateManager.GoToState( this, "AnnotationsReadOnlyState", true );
                    break;
                case IFWAnnotationStates.Editing:
                    VisualStateManager.GoToState( this, "AnnotationsEditingState", true );
                    break;
            }
        }

        /// <summary>
        /// Public and bindable. The change callback does all the wiring, so assigning null detaches
        /// the control from its configuration.
        /// </summary>
        public static readonly DependencyProperty AnnotationConfigurationProperty =
            DependencyProperty.Register( "AnnotationConfiguration", typeof( SellaNex.Common.IFWAnnotationConfiguration ), typeof( IFWAnnotationControl ),
            new FrameworkPropertyMetadata( null, OnAnnotationConfigurationChanged ) );

        public SellaNex.Common.IFWAnnotationConfiguration AnnotationConfiguration
        {
            get { return ( SellaNex.Common.IFWAnnotationConfiguration ) GetValue( AnnotationConfigurationProperty ); }
            set { SetValue( AnnotationConfigurationProperty, value ); }
        }

        private static void OnAnnotationConfigurationChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var annotationControl = ( IFWAnnotationControl ) d;

            var oldValue = ( SellaNex.Common.IFWAnnotationConfiguration ) e.OldValue;
            var newValue = annotationControl.AnnotationConfiguration;

            annotationControl.OnAnnotationConfigurationChanged( oldValue, newValue );
        }

        /// <summary>
        /// Detaches from the old configuration before attaching to the new one. If the old one had
        /// its tool on, FinalizeDrawingMode first moves the editor's strokes into a renderer. Its
        /// handlers are then removed so it no longer drives this control, and RemoveReference
        /// balances the AddReference made when it was attached.
        /// </summary>
        protected virtual void OnAnnotationConfigurationChanged( SellaNex.Common.IFWAnnotationConfiguration oldAnnotationConfiguration, SellaNex.Common.IFWAnnotationConfiguration newAnnotationConfiguration )
        {
            if ( oldAnnotationConfiguration != null )
            {
                if ( oldAnnotationConfiguration.IsToolActivated )
                {
                    FinalizeDrawingMode();
                }

                oldAnnotationConfiguration.IsToolActivatedChanged -= OnAnnotationConfigurationIsToolActivatedChanged;
                oldAnnotationConfiguration.EraseAllRequested -= OnAnnotationConfigurationEraseAllRequested;
                oldAnnotationConfiguration.IsInSnapshotModeChanged -= OnAnnotationConfigurationIsInSnapshotModeChanged;

                oldAnnotationConfiguration.RemoveReference();
            }

            // A configuration whose tool is already on starts editing at once. Only an existing
            // renderer is given the new configuration here, while a newly created editor reads
            // AnnotationConfiguration itself in InitializeDrawingMode.
            if ( newAnnotationConfiguration != null )
            {
                newAnnotationConfiguration.AddReference();

                newAnnotationConfiguration.IsToolActivatedChanged += OnAnnotationConfigurationIsToolActivatedChanged;
                newAnnotationConfiguration.EraseAllRequested += OnAnnotationConfigurationEraseAllRequested;
                newAnnotationConfiguration.IsInSnapshotModeChanged += OnAnnotationConfigurationIsInSnapshotModeChanged;

                if ( newAnnotationConfiguration.IsToolActivated )
                {
                    InitializeDrawingMode();
                }

                if ( m_refRenderer != null )
                {
                    m_refRenderer.AnnotationConfiguration = newAnnotationConfiguration;
                }
            }
        }

        /// <summary>
        /// Mirrors the configuration's IsToolActivated so XAML can bind to it. Writes to this
        /// property go to the configuration. The configuration's event writes back through
        /// SetCurrentValue, which leaves any binding on this property in place.
        /// </summary>
        public static readonly DependencyProperty IsToolActivatedProperty =
            DependencyProperty.Register( "IsToolActivated", typeof( bool ), typeof( IFWAnnotationControl ),
            new FrameworkPropertyMetadata( false, OnAnnotationConfigurationIsToolActivatedChanged ) );

        public bool IsToolActivated
        {
            get { return ( bool ) GetValue( IsToolActivatedProperty ); }
            set { SetValue( IsToolActivatedProperty, value ); }
        }

        /// <summary>
        /// Static dependency-property callback. It shares its name with the instance overload
        /// taking (object, IFWPropertyChangedEventArgs&lt;bool&gt;) that handles the
        /// configuration's event.
        /// </summary>
        private static void OnAnnotationConfigurationIsToolActivatedChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var annotationControl = ( IFWAnnotationControl ) d;

            var oldValue = ( bool ) e.OldValue;
            var newValue = annotationControl.IsToolActivated;

            annotationControl.OnAnnotationConfigurationIsToolActivatedChanged( oldValue, newValue );
        }

        /// <summary>
        /// Pushes the value into the configuration. If the configuration answers with
        /// IsToolActivatedChanged, the handler below sets the same value back, which raises no
        /// further property change, so the round trip stops there.
        /// </summary>
        protected virtual void OnAnnotationConfigurationIsToolActivatedChanged( bool oldIsToolActivated, bool newIsToolActivated )
        {
            if ( AnnotationConfiguration != null )
            {
                AnnotationConfiguration.IsToolActivated = newIsToolActivated;
            }
        }

        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register(
            "ServicesLocator", typeof ( SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ), typeof ( IFWAnnotationControl ),
            new FrameworkPropertyMetadata( null, OnServicesLocatorChanged ) );

        public SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator
        {
            get { return ( SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ) GetValue( ServicesLocatorProperty ); }
            set { SetValue( ServicesLocatorProperty, value ); }
        }

        private static void OnServicesLocatorChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var annotationControl = ( IFWAnnotationControl ) d;

            var oldValue = ( SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ) e.OldValue;
            var newValue = annotationControl.ServicesLocator;

            annotationControl.OnServicesLocatorChanged( oldValue, newValue );
        }

        /// <summary>
        /// Empty hook. The locator is otherwise only passed to the feedback provider's DoFeedback
        /// when the tool is switched on.
        /// </summary>
        protected virtual void OnServicesLocatorChanged( SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator oldServicesLocator, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator newServicesLocator )
        {
        }

        public static readonly DependencyProperty EditionModeFeedbackProperty = DependencyProperty.Register(
            "EditionModeFeedback", typeof( Features.IIFWFeedbackProvider ), typeof( IFWAnnotationControl ),
            new FrameworkPropertyMetadata( null, OnEditionModeFeedbackChanged ) );

        public Features.IIFWFeedbackProvider EditionModeFeedback
        {
            get { return ( Features.IIFWFeedbackProvider ) GetValue( EditionModeFeedbackProperty ); }
            set { SetValue( EditionModeFeedbackProperty, value ); }
        }

        private static void OnEditionModeFeedbackChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var annotationControl = ( IFWAnnotationControl ) d;

            var oldValue = ( Features.IIFWFeedbackProvider ) e.OldValue;
            var newValue = annotationControl.EditionModeFeedback;

            annotationControl.OnEditionModeFeedbackChanged( oldValue, newValue );
        }

        /// <summary>
        /// The new feedback starts hidden and becomes visible only when the tool is switched on, so
        /// replacing the provider hides it even while editing. Before a template is applied the
        /// container is null, and BindToTemplateParts places the feedback later.
        /// </summary>
        protected virtual void OnEditionModeFeedbackChanged( Features.IIFWFeedbackProvider oldEditionModeFeedback, Features.IIFWFeedbackProvider newEditionModeFeedback )
        {
            if ( m_refPARTFeedbackContainer != null )
            {
                m_refPARTFeedbackContainer.Visibility = Visibility.Hidden;
                m_refPARTFeedbackContainer.Content = newEditionModeFeedback;
            }
        }

        protected SellaNex.Converters.IFWColorToColorConverter    m_refColorToColorConverter = new SellaNex.Converters.IFWColorToColorConverter( );
        protected SellaNex.Converters.IFWInkEditingModeToSurfaceEditingModeConverter m_refInkEditingModeToSurfaceEditingModeConverter = new SellaNex.Converters.IFWInkEditingModeToSurfaceEditingModeConverter( );

        /// <summary>
        /// Makes WPF look up this type's default style, which supplies the template with its PART_
        /// elements and visual states.
        /// </summary>
        static IFWAnnotationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof( IFWAnnotationControl ), new FrameworkPropertyMetadata( typeof( IFWAnnotationControl ) ) );
        }

        /// <summary>
        /// Load, unload and visibility changes all end in UpdateVisualStates. Dispose removes these
        /// same three handlers.
        /// </summary>
        public IFWAnnotationControl()
        {
            IsVisibleChanged += OnIsVisibleChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Handles the configuration's own tool toggle. On activation the feedback is shown and run
        /// only when both a provider and its container exist. On deactivation the container's
        /// visibility is left unchanged. UpdateVisualStates then performs the actual mode switch.
        /// </summary>
        protected virtual void OnAnnotationConfigurationIsToolActivatedChanged( object sender, IFWPropertyChangedEventArgs<bool> args )
        {
            SetCurrentValue( IsToolActivatedProperty, args.NewValue );

            if ( args.NewValue )
            {
                if ( EditionModeFeedback != null )
                {
                    if ( m_refPARTFeedbackContainer != null )
                    {
                        m_refPARTFeedbackContainer.Visibility = Visibility.Visible;

                        EditionModeFeedback.DoFeedback( ServicesLocator );
                    }
                }
            }

            UpdateVisualStates( );
        }

        /// <summary>
        /// Clears whichever child currently holds the live strokes, checking the editor first.
        /// </summary>
        protected void OnAnnotationConfigurationEraseAllRequested( IFWTreeViewModel refSource, IFWTreeEventArgs refArgs )
        {
            ClearAllShapes( );
        }

        /// <summary>
        /// Snapshot mode only toggles the mask container, and both PrepareForSnapshot and
        /// RestoreAfterSnapshot act only while an editor exists.
        /// </summary>
        protected void OnAnnotationConfigurationIsInSnapshotModeChanged( object sender, IFWPropertyChangedEventArgs<bool> args )
        {
            if ( args.NewValue )
            {
                PrepareForSnapshot( );
            }
            else
            {
                RestoreAfterSnapshot( );
            }
        }

        /// <summary>
        /// Hiding the control turns the tool off in the configuration. UpdateVisualStates returns
        /// early while the control is hidden, so the switch back to the renderer happens once it is
        /// visible again.
        /// </summary>
        protected virtual void OnIsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if ( !IsVisible )
            {
                if ( AnnotationConfiguration != null )
                {
                    AnnotationConfiguration.IsToolActivated = false;
                }
            }

            UpdateVisualStates( );
        }

        /// <summary>
        /// Ensures a configuration exists once the control is loaded. A default one is created only
        /// if none was set or bound. Assigning it runs OnAnnotationConfigurationChanged, which
        /// subscribes to it and adds a reference.
        /// </summary>
        protected virtual void OnLoaded( object sender, RoutedEventArgs e )
        {
            if ( AnnotationConfiguration == null )
            {
                AnnotationConfiguration = new SellaNex.Common.IFWAnnotationConfiguration( );
            }

            UpdateVisualStates( );
        }

        /// <summary>
        /// A local null would replace a binding on this property, so only a configuration that is
        /// not data-bound, such as the default made in OnLoaded, is released. Releasing it runs the
        /// change callback, which detaches from it.
        /// </summary>
        protected virtual void OnUnloaded( object sender, RoutedEventArgs routedEventArgs )
        {
            if ( !BindingOperations.IsDataBound( this, AnnotationConfigurationProperty ) )
            {
                AnnotationConfiguration = null;
            }
        }

        /// <summary>
        /// Does nothing if an editor already exists. The renderer's strokes are cloned rather than
        /// shared, so edits leave the renderer untouched until FinalizeDrawingMode copies them
        /// back. The renderer is only removed from the grid, not disposed. Without a root grid the
        /// editor is created but not shown until BindToTemplateParts adds it.
        /// </summary>
        protected virtual void InitializeDrawingMode( )
        {
            if ( m_refEditor != null )
            {
                return;
            }

            m_refEditor = new IFWAnnotationEditor( )
                {
                    AnnotationConfiguration = AnnotationConfiguration,
                };

            if ( m_refPARTRoot != null )
            {
                if ( m_refRenderer != null )
                {
                    if ( m_refRenderer.Strokes != null )
                    {
                        m_refEditor.Strokes = m_refRenderer.Strokes.Clone( );
                    }

                    m_refPARTRoot.Children.Remove( m_refRenderer );
                }

                m_refPARTRoot.Children.Add( m_refEditor );
            }

            UpdateStrokes( );
        }

        /// <summary>
        /// Reverse of InitializeDrawingMode. It creates the renderer on first use, clones the
        /// editor's strokes into it, swaps the children in the root grid, then disposes and clears
        /// the editor. If CreateRenderer leaves no renderer, the editor is kept and stays active.
        /// </summary>
        protected virtual void FinalizeDrawingMode( )
        {
            if ( m_refEditor == null )
            {
                return;
            }

            if ( m_refRenderer == null )
            {
                CreateRenderer( );
            }

            if ( m_refRenderer != null )
            {
                if ( m_refEditor.Strokes != null )
                {
                    m_refRenderer.Strokes = m_refEditor.Strokes.Clone( );
                }

                if ( m_refPARTRoot != null )
                {
                    m_refPARTRoot.Children.Remove( m_refEditor );
                    m_refPARTRoot.Children.Add( m_refRenderer );
                }

                m_refEditor.Dispose( );
                m_refEditor = null;
            }

            UpdateStrokes( );
        }

        /// <summary>
        /// Overridable factory. It does not add the renderer to the grid; its callers do that.
        /// </summary>
        protected virtual void CreateRenderer( )
        {
            m_refRenderer = new IFWAnnotationRenderer( )
                {
                    AnnotationConfiguration = AnnotationConfiguration,
                };
        }

        /// <summary>
        /// Publishes the editor's strokes while editing, otherwise the renderer's. With neither
        /// child present, Strokes keeps its previous value.
        /// </summary>
        protected virtual void UpdateStrokes()
        {
            if ( m_refEditor != null )
            {
                SetStrokes( m_refEditor.Strokes );
            }
            else if ( m_refRenderer != null )
            {
                SetStrokes( m_refRenderer.Strokes );
            }
        }

        /// <summary>
        /// Central mode decision, skipped until the control is loaded, visible and has a
        /// configuration. With ShowAnnotations and IsToolActivated both true it enters drawing mode
        /// and sets Editing. With the tool off it finalizes and sets ReadOnly. With ShowAnnotations
        /// false it sets Disabled without touching the mode, so an existing editor stays in place.
        /// </summary>
        protected void UpdateVisualStates()
        {
            if ( AnnotationConfiguration == null ||
                    !IsLoaded || !IsVisible )
            {
                return;
            }

            if ( AnnotationConfiguration.ShowAnnotations )
            {
                if ( AnnotationConfiguration.IsToolActivated )
                {
                    InitializeDrawingMode( );
                    SetAnnotationState( IFWAnnotationStates.Editing );
                }
                else
                {
                    FinalizeDrawingMode( );
                    SetAnnotationState( IFWAnnotationStates.ReadOnly );
                }
            }
            else
            {
                SetAnnotationState( IFWAnnotationStates.Disabled );
            }
        }

        /// <summary>
        /// Collapsing the mask container takes it out of layout for the snapshot.
        /// RestoreAfterSnapshot makes it visible again, under the same requirement that an editor
        /// exists.
        /// </summary>
        protected virtual void PrepareForSnapshot( )
        {
            if ( m_refEditor == null )
            {
                return;
            }

            if ( m_refPARTAnnotationsMaskContainer != null )
            {
                m_refPARTAnnotationsMaskContainer.Visibility = Visibility.Collapsed;
            }
        }

        protected virtual void RestoreAfterSnapshot( )
        {
            if ( m_refEditor == null )
            {
                return;
            }

            if ( m_refPARTAnnotationsMaskContainer != null )
            {
                m_refPARTAnnotationsMaskContainer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Children are removed from the old parts before the references are replaced. An element
        /// can have only one visual parent, so adding the editor or renderer to the new grid while
        /// the old grid still held it would throw. Strokes and state are then evaluated again
        /// against the new parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            UnbindFromTemplateParts();

            ClearTemplateParts();
            GetTemplateParts();

            BindToTemplateParts();

            UpdateStrokes();
            UpdateVisualStates();
        }

        /// <summary>
        /// Strokes are scaled by the ratio of sizes, e.g. 200 to 300 wide gives 1.5. On first
        /// layout the previous size is 0, so no scale is applied.
        /// </summary>
        protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );

            // Without a configuration no scaling happens. X and Y are scaled separately: a resize
            // from 200x100 to 200x50 passes 1.0 and 0.5, so the strokes' aspect follows the
            // control's.
            if ( AnnotationConfiguration != null &&
                    sizeInfo.PreviousSize.Width > 0 && sizeInfo.PreviousSize.Height > 0 )
            {
                double dScaleX = sizeInfo.NewSize.Width / sizeInfo.PreviousSize.Width;
                double dScaleY = sizeInfo.NewSize.Height / sizeInfo.PreviousSize.Height;

                ApplyScale( dScaleX, dScaleY );
            }
        }

        /// <summary>
        /// The as casts leave a field null when the part is missing or has a different type.
        /// </summary>
        public void GetTemplateParts()
        {
            m_refPARTRoot = GetTemplateChild("PART_GridRoot") as Grid;

            m_refPARTFeedbackContainer = GetTemplateChild("PART_FeedbackContainer") as ContentControl;

            m_refPARTAnnotationsMaskContainer = GetTemplateChild( "PART_AnnotationsMaskContainer" ) as Grid;
        }

        /// <summary>
        /// Adds to the new root each child that currently exists. The feedback starts hidden until
        /// the tool is switched on.
        /// </summary>
        public void BindToTemplateParts()
        {
            if ( m_refPARTRoot != null )
            {
                if ( m_refEditor != null )
                {
                    m_refPARTRoot.Children.Add( m_refEditor );
                }

                if ( m_refRenderer != null )
                {
                    m_refPARTRoot.Children.Add( m_refRenderer );
                }
            }

            if ( m_refPARTFeedbackContainer != null && EditionModeFeedback != null )
            {
                m_refPARTFeedbackContainer.Visibility = Visibility.Hidden;
                m_refPARTFeedbackContainer.Content = EditionModeFeedback;
            }
        }

        /// <summary>
        /// Clear removes all of the root grid's children, not only the editor and renderer.
        /// </summary>
        public void UnbindFromTemplateParts()
        {
            if ( m_refPARTRoot != null )
            {
                m_refPARTRoot.Children.Clear();
            }

            if ( m_refPARTFeedbackContainer != null )
            {
                m_refPARTFeedbackContainer.Content = null;
            }
        }

        public void ClearTemplateParts()
        {
            m_refPARTRoot = null;
            m_refPARTFeedbackContainer = null;
        }

        /// <summary>
        /// Forwards the scale to both children when both exist, since the renderer is kept
        /// alongside the editor during editing.
        /// </summary>
        public void ApplyScale( double dScaleX, double dScaleY )
        {
            if ( m_refRenderer != null )
            {
                m_refRenderer.ApplyScale( dScaleX, dScaleY );
            }

            if ( m_refEditor != null )
            {
                m_refEditor.ApplyScale( dScaleX, dScaleY );
            }
        }

        /// <summary>
        /// Clears only the active child. While editing, the renderer's old strokes remain until
        /// FinalizeDrawingMode replaces them with a clone of the editor's strokes.
        /// </summary>
        public void ClearAllShapes( )
        {
            if ( m_refEditor != null )
            {
                m_refEditor.ClearAllStrokes( );
            }
            else if ( m_refRenderer != null )
            {
                m_refRenderer.ClearAllStrokes( );
            }
        }

        /// <summary>
        /// Removes the event handlers, takes the children out of the grid and disposes both
        /// children. Clearing AnnotationConfiguration then runs its change callback, which
        /// unsubscribes from the configuration and removes this control's reference.
        /// </summary>
        public virtual void Dispose( )
        {
            IsVisibleChanged -= OnIsVisibleChanged;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            UnbindFromTemplateParts( );
            ClearTemplateParts( );

            if ( m_refEditor != null )
            {
                m_refEditor.Dispose( );
            }

            if ( m_refRenderer != null )
            {
                m_refRenderer.Dispose( );
            }

            ServicesLocator = null;
            AnnotationConfiguration = null;
            EditionModeFeedback = null;
        }
    }
}
