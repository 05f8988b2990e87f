/*
 * Abstract WPF control that turns mouse input into a drag lifecycle and forwards clicks to an
 * IManipulationIntentClient. A left-button press captures the mouse. Gaining capture sets
 * IsPressed and calls StartThumbDragging, moves while captured call ExecuteThumbDragging, and
 * losing capture clears IsPressed and calls StopThumbDragging, so mouse capture, not button
 * events, bounds the drag. Presses, releases and double-clicks are also reported to the client
 * when one is set. Subclasses supply the three drag steps, and Dispose removes every handler the
 * constructor adds.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.ServicesLocator.Interfaces;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Scene.Plugin.Composer.Manipulation;
    /// <summary>
    /// 	<para>Base control for thumbs that forward mouse interactions to a manipulation intent client.</para>
    /// </summary>
    public abstract class IntentManipulationThumb : Control, IDisposable
    {
        #region Fields

        protected DateTime m_timDragStart;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Occurs when thumb dragging gets started.
        /// </summary>
        /// <param name="refArgs">Mouse event arguments</param>
        protected abstract void StartThumbDragging(MouseEventArgs refArgs);

        /// <summary>
        /// Occurs when thumb drag changes after an MouseMove,
        /// </summary>
        /// <param name="refArgs">Mouse event arguments</param>
        protected abstract void ExecuteThumbDragging(MouseEventArgs refArgs);

        /// <summary>
        /// Occurs when ending thumb dragging.
        /// </summary>
        /// <param name="refArgs">Mouse event arguments</param>
        protected abstract void StopThumbDragging(MouseEventArgs refArgs);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/sets the manipulation client.
        /// </summary>
        public IManipulationIntentClient ManipulationClient
        {
            // Backed by ManipulationClientProperty, so the client can also come from a binding or
            // style. It may be null, and every handler below checks for that.
            get { return (IManipulationIntentClient)GetValue( ManipulationClientProperty ); }
            set { SetValue( ManipulationClientProperty, value ); }
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty ManipulationClientProperty = DependencyProperty.Register(
            "ManipulationClient",
            typeof( IManipulationIntentClient ),
            typeof( IntentManipulationThumb ),
            new PropertyMetadata( null ) );

        #endregion

        #region IsPressed Dependency Property

        /// <summary>
        /// Defaults to false; each real change runs OnIsPressedChanged, which raises
        /// IsPressedChanged.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register( "IsPressed",
                                        typeof( bool ),
                                        typeof( IntentManipulationThumb ),
                                        new FrameworkPropertyMetadata( false, OnIsPressedChanged ) );

        public bool IsPressed
        {
            get { return (bool)GetValue( IsPressedProperty ); }
            set { SetValue( IsPressedProperty, value ); }
        }

        /// <summary>
        /// The dependency property system requires a static callback; this one forwards to the
        /// virtual instance method so subclasses can react.
        /// </summary>
        private static void OnIsPressedChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (IntentManipulationThumb)d ).OnIsPressedChanged( e );
        }

        /// <summary>
        /// An override that skips the base call stops IsPressedChanged from being raised.
        /// </summary>
        protected virtual void OnIsPressedChanged( DependencyPropertyChangedEventArgs e )
        {
            RaiseIsPressedChanged();
        }

        #endregion IsPressed Dependency Property

        #region IsPressedChanged Event

        public event EventHandler IsPressedChanged;
        protected void RaiseIsPressedChanged()
        {
            if ( IsPressedChanged != null )
            {
                IsPressedChanged( this, new EventArgs() );
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets/sets the ServiceLocator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Every handler attached here has a matching removal in Dispose.
        /// </summary>
        public IntentManipulationThumb( IIFWServicesLocator refServicesLocator, IManipulationIntentClient refManipulationClient )
        {
            ServicesLocator = refServicesLocator;

            ManipulationClient = refManipulationClient;

            PreviewMouseDown += OnPreviewMouseDown;
            MouseDoubleClick += OnMouseDoubleClick;

            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;

            GotMouseCapture += OnGotMouseCapture;
            LostMouseCapture += OnLostMouseCapture;

            MouseMove += OnMouseMove;

            IsVisibleChanged += OnThumbIsVisibleChanged;
        }

        #endregion

        #region Overridable Event Handlers

        /// <summary>
        /// Releasing capture here raises LostMouseCapture, which runs StopThumbDragging, so hiding
        /// or showing a thumb mid-drag ends the drag. Setting IsPressed to false afterwards causes
        /// no second change notification when the capture loss has already cleared it.
        /// </summary>
        protected virtual void OnThumbIsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if ( this.IsMouseCaptured )
            {
                this.ReleaseMouseCapture();
            }
            IsPressed = false;
        }


        /// <summary>
        /// Because this is a preview event, the client hears about a press of any button before
        /// MouseLeftButtonDown runs and before capture is taken.
        /// </summary>
        protected virtual void OnPreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            if ( ManipulationClient != null )
            {
                ManipulationClient.HandleClickPressedInteraction();
            }
        }

        #endregion

        #region Event Handlers

        protected void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // The drag itself starts in OnGotMouseCapture once capture succeeds.
            CaptureMouse();
        }

        /// <summary>
        /// The client is told of the release before capture is released, so
        /// HandleClickReleasedInteraction runs ahead of StopThumbDragging.
        /// </summary>
        protected virtual void OnMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if ( ManipulationClient != null )
            {
                ManipulationClient.HandleClickReleasedInteraction();
            }

            if ( this.IsMouseCaptured )
            {
                ReleaseMouseCapture();
            }
        }

        protected void OnGotMouseCapture( object sender, MouseEventArgs e )
        {
            // Any gain of capture starts a drag, including one not triggered by
            // OnMouseLeftButtonDown.
            IsPressed = true;

            StartThumbDragging( e );
        }

        protected void OnMouseMove( object sender, MouseEventArgs e )
        {
            // Moves without capture, such as hovering, are ignored.
            if ( this.IsMouseCaptured )
            {
                ExecuteThumbDragging( e );
            }
        }

        protected void OnLostMouseCapture( object sender, MouseEventArgs e )
        {
            // Runs for every loss of capture, whether it comes from a button release, a visibility
            // change or capture taken elsewhere.
            IsPressed = false;

            StopThumbDragging( e );
        }

        protected void OnMouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            if ( ManipulationClient != null )
            {
                ManipulationClient.HandleDoubleClickInteraction();
            }
        }

        #endregion

        #region Core Methods

        /// <summary>
        /// Only detaches handlers; ManipulationClient and ServicesLocator keep their values.
        /// </summary>
        public virtual void Dispose()
        {
            this.PreviewMouseDown -= OnPreviewMouseDown;
            MouseDoubleClick -= OnMouseDoubleClick;
            MouseLeftButtonDown -= OnMouseLeftButtonDown;
            MouseLeftButtonUp -= OnMouseLeftButtonUp;
            GotMouseCapture -= OnGotMouseCapture;
            LostMouseCapture -= OnLostMouseCapture;
            MouseMove -= OnMouseMove;
            IsVisibleChanged -= OnThumbIsVisibleChanged;
        }

        #endregion
    }
}
