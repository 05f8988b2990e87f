#region Using Directives

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SellaNex.Assets.Collections.CollectionViewControls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers.Events;
using SellaNex.Assets.Controls;
using SellaNex.Assets.ViewControls;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Layouts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Animations.Tasks;
using SellaNex.Controls.Helpers.Animations;
using SellaNex.Maths;

#endregion

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// IFW implementation of IIFWContainerControl
    /// A container's control which represents an object able to contain collections
    /// </summary>
    [TemplatePart ( Name = "PART_VisualHost", Type = typeof( IFWVisualHostControl ) )]
    public abstract class IFWAbstractGroupContainerControl : Control, IIFWContainerControl, IIFWViewControl, IIFWServicesClient, IDisposable
	{
		#region Events
		public event EventHandler Disposing;

		protected void RaiseDisposing ( )
		{
			if ( Disposing != null )
				Disposing ( this, new EventArgs ( ) );
		}

        #region CenterChanged

        public event EventHandler<IFWGenericRoutedEventArgs<Point, Point>> CenterChanged
        {
            add
            {
                AddHandler ( CenterChangedEvent, value );
            }
            remove
            {
                RemoveHandler ( CenterChangedEvent, value );
            }
        }

        public static void AddCenterChangedHandler ( DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<Point, Point>> handler )
        {
            IFWRoutedEventHelper.AddHandler ( element, CenterChangedEvent, handler );
        }

        public static void RemoveCenterChangedHandler ( DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<Point, Point>> handler )
        {
            IFWRoutedEventHelper.RemoveHandler ( element, CenterChangedEvent, handler );
        }

        protected IFWGenericRoutedEventArgs<Point, Point> RaiseCenterChangedEvent ( Point ptOldCenter, Point ptNewCenter )
        {
            return RaiseCenterChangedEvent ( this, ptOldCenter, ptNewCenter );
        }

        /// <summary>
        /// A null target returns null without raising the event. Otherwise the args are returned so
        /// callers can inspect Handled.
        /// </summary>
        internal static IFWGenericRoutedEventArgs<Point, Point> RaiseCenterChangedEvent ( DependencyObject target, Point ptOldCenter, Point ptNewCenter )
        {
            if ( target == null )
                return null;

            IFWGenericRoutedEventArgs<Point, Point> args = new IFWGenericRoutedEventArgs<Point, Point> ( ptOldCenter, ptNewCenter )
            {
                RoutedEvent = CenterChangedEvent
            };

            IFWRoutedEventHelper.RaiseEvent ( target, args );
            return args;
        }

        #endregion

		#endregion

		#region Members
		/// <summary>
		/// These fields are found by walking the visual ancestors in OnApplyTemplate and stay null
		/// outside those panels.
		/// </summary>
		protected IFWResizePanel refResizePanel;

		protected IFWGroupCollectionViewControl groupCollectionViewControl;
		protected IFWGroupCollectionViewVM groupCollectionViewVM;

		protected bool m_bIsUserActionEnabled = false;

		private bool m_bUseTransitions = false;
		private VisualStateGroup m_refCloseStatesGroup = null;

        /// <summary>
        /// The area starts unbounded, so Center is not clamped until a parent size is supplied.
        /// </summary>
        protected Rect m_rctInternalMovingArea = new Rect( double.NegativeInfinity, double.NegativeInfinity, double.PositiveInfinity, double.PositiveInfinity );
        private Size m_refParentSize = new Size( 0, 0 );

        /// <summary>
        /// The target is kept in fields so the completion handler can set the exact final Center.
        /// </summary>
        protected Storyboard m_stbMoveToAnimation;
        protected double m_dTargetX;
        protected double m_dTargetY;

        #region Visual Parts

		protected IFWVisualHostControl m_refPARTVisualHost;

		#endregion

		#endregion

		#region Properties

		#region Interface

		/// <summary>
		/// Dependency property registration for the IFWAbstractGroupContainerControl's interface
		/// </summary>
		public static readonly DependencyProperty InterfaceProperty = DependencyProperty.Register (
			"Interface",
			typeof ( IFWAbstractViewVM ),
			typeof ( IFWAbstractGroupContainerControl ),
			new FrameworkPropertyMetadata ( null )
		);

		/// <summary>
		/// Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this .
		/// </summary>
		[Category ( "IFWListViewView Properties" )]
		[Description ( "Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this ." )]
		public IFWAbstractViewVM Interface
		{
			get
			{
				return ( IFWAbstractViewVM ) GetValue ( InterfaceProperty );
			}
			set
			{
				SetValue ( InterfaceProperty, value );
			}
		}

		#endregion

		#region ContainerInterface

		/// <summary>
		/// Dependency property registration for the IFWGroupContainerControl's ContainerInterface
		/// </summary>
		public static readonly DependencyProperty ContainerInterfaceProperty = DependencyProperty.Register (
			"ContainerInterface",
			typeof ( IFWContainerVM ),
			typeof ( IFWAbstractGroupContainerControl ),
			new FrameworkPropertyMetadata ( null, new PropertyChangedCallback ( OnContainerInterfaceChanged ) )
		);

		/// <summary>
		/// Gets or sets the ContainerInterface property. This dependency property indicates the ContainerInterface (viewmodel) of this container.
		/// </summary>
		[Category ( "VisualsCollectionIFWAbstractGroupContainerControl Properties" )]
		[Description ( "Gets or sets the ContainerInterface property. This dependency property indicates the ContainerInterface (viewmodel) of this container." )]
		public IFWContainerVM ContainerInterface
		{
			get
			{
				return ( IFWContainerVM ) GetValue ( ContainerInterfaceProperty );
			}
			set
			{
				SetValue ( ContainerInterfaceProperty, value );
			}
		}

		/// <summary>
		/// ContainerInterface Dependency property changed callback static pre-handler
		/// </summary>
		/// <param name="d">sender</param>
		/// <param name="e">event arguments</param>
		private static void OnContainerInterfaceChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			IFWAbstractGroupContainerControl sender = ( IFWAbstractGroupContainerControl ) d;
			IFWContainerVM oldValue = ( IFWContainerVM ) e.OldValue;

			IFWContainerVM newValue = sender.ContainerInterface;
			sender.OnContainerInterfaceChanged ( oldValue, newValue );
		}

		/// <summary>
		/// ContainerInterface Dependency property changed callback dynamic pre-behavior
		/// </summary>
		/// <param name="oldContainerInterface">old value</param>
		/// <param name="newContainerInterface">new value</param>
		protected virtual void OnContainerInterfaceChanged ( IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface )
		{
			// Release last interface if needed
			if ( oldContainerInterface != null )
			{
				// Clearing the template first prevents the old model's template from staying
				// applied if the new model has no style.
				Template = null;
				oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;

				IFWAbstractGroupContainerVM refGroupContainerVMOld = oldContainerInterface as IFWAbstractGroupContainerVM;
				if ( refGroupContainerVMOld != null )
				{
					refGroupContainerVMOld.XChanged -= OnXCoordinateChanged;
					refGroupContainerVMOld.YChanged -= OnYCoordinateChanged;

					refGroupContainerVMOld.WidthChanged -= OnWidthChanged;
					refGroupContainerVMOld.HeightChanged -= OnHeightChanged;

					refGroupContainerVMOld.MoveToRequested -= OnContainerInterfaceMoveToRequested;

					refGroupContainerVMOld.ShowAnimationRequested -= OnShowAnimationRequested;
					refGroupContainerVMOld.HideAnimationRequested -= OnHideAnimationRequested;
				}

				// remove reference
				oldContainerInterface.RemoveReference ( );
			}

			// Set new interface if needed
			if ( newContainerInterface != null )
			{
				// business rule
				if ( !IFWTypeHelper.IsInheritingType ( newContainerInterface.GetType ( ), typeof ( IIFWGroupContainerFamily ) ) )
				{
					throw new Exception ( "A IFWGroupContainerControl can only be associated with a container of family IIFWGroupContainerFamily !" );
				}

				// add reference
				newContainerInterface.AddReference ( );

				// update style
				UpdateStyle ( );

				// register style changed event
				newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;

				IFWAbstractGroupContainerVM refGroupContainerVMNew = newContainerInterface as IFWAbstractGroupContainerVM;
				if ( refGroupContainerVMNew != null )
				{
					// Center is seeded from the model before the handlers are attached, so this
					// assignment does not feed back through XChanged or YChanged.
					Center = new Point ( refGroupContainerVMNew.X, refGroupContainerVMNew.Y );

					refGroupContainerVMNew.XChanged += OnXCoordinateChanged;
					refGroupContainerVMNew.YChanged += OnYCoordinateChanged;

					refGroupContainerVMNew.WidthChanged += OnWidthChanged;
					refGroupContainerVMNew.HeightChanged += OnHeightChanged;

					refGroupContainerVMNew.MoveToRequested += OnContainerInterfaceMoveToRequested;

					refGroupContainerVMNew.ShowAnimationRequested += OnShowAnimationRequested;
					refGroupContainerVMNew.HideAnimationRequested += OnHideAnimationRequested;
				}

				// The initial position is applied right away. Edges are then set even if the
				// template has not been applied yet.
				InitializeTemplateParts ( );
			}

		}

		#endregion

		#region ServicesLocator

		/// <summary>
		/// Dependency property registration for the IFWGroupContainerControl's ServicesLocator
		/// </summary>
		public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register (
			"ServicesLocator",
			typeof ( IIFWServicesLocator ),
			typeof ( IFWAbstractGroupContainerControl ),
			new FrameworkPropertyMetadata ( null, new PropertyChangedCallback ( OnServicesLocatorChanged ) )
		);

		/// <summary>
		/// Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.
		/// </summary>
		[Category ( "VisualsCollectionIFWAbstractGroupContainerControl Properties" )]
		[Description ( "Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container." )]
		public IIFWServicesLocator ServicesLocator
		{
			get
			{
				return ( IIFWServicesLocator ) GetValue ( ServicesLocatorProperty );
			}
			set
			{
				SetValue ( ServicesLocatorProperty, value );
			}
		}

		/// <summary>
		/// ServicesLocator Dependency property changed callback static pre-handler
		/// </summary>
		/// <param name="d">sender</param>
		/// <param name="e">event arguments</param>
		private static void OnServicesLocatorChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			IFWAbstractGroupContainerControl sender = ( IFWAbstractGroupContainerControl ) d;
			IIFWServicesLocator oldValue = ( IIFWServicesLocator ) e.OldValue;

			IIFWServicesLocator newValue = sender.ServicesLocator;
			sender.OnServicesLocatorChanged ( oldValue, newValue );
		}

		/// <summary>
		/// ServicesLocator Dependency property changed callback dynamic pre-behavior
		/// </summary>
		/// <param name="oldServicesLocator">old value</param>
		/// <param name="newServicesLocator">new value</param>
		protected virtual void OnServicesLocatorChanged ( IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator )
		{
		}

		#endregion

        #region CloseState

        /// <summary>
        /// Dependency property registration for the IFWAbstractGroupContainerControl's CloseState
        /// </summary>
        public static readonly DependencyProperty CloseStateProperty = DependencyProperty.Register (
            "CloseState",
			typeof ( IFWClosableState ),
            typeof ( IFWAbstractGroupContainerControl ),
			new FrameworkPropertyMetadata ( IFWClosableState.Closed, new PropertyChangedCallback ( OnCloseStateChanged ) )
            );

        /// <summary>
        /// Gets or sets the CloseState property. This dependency property
        /// indicates the CloseState of this IFWAbstractGroupContainerControl.
        /// </summary>
        public IFWClosableState CloseState
        {
            get
            {
				return ( IFWClosableState ) GetValue ( CloseStateProperty );
            }
            set
            {
                SetValue ( CloseStateProperty, value );
            }
        }

        /// <summary>
        /// CloseState Dependency property changed callback static pre-handler
        /// </summary>
        /// <param name="d">sender</param>
        /// <param name="e">event arguments</param>
        private static void OnCloseStateChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            IFWAbstractGroupContainerControl control = ( IFWAbstractGroupContainerControl ) d;

			IFWClosableState oldValue = ( IFWClosableState ) e.OldValue;

			IFWClosableState newValue = control.CloseState;
            control.OnCloseStateChanged ( oldValue, newValue );
        }

        /// <summary>
        /// CloseState Dependency property changed callback dynamic pre-behavior
        /// </summary>
        /// <param name="oldCloseState">old value</param>
        /// <param name="newCloseState">new value</param>
		protected virtual void OnCloseStateChanged ( IFWClosableState oldCloseState, IFWClosableState newCloseState )
        {
            ManageCloseState ( newCloseState );
        }

        #endregion

        /// <summary>
        /// Dependency property registration for the IFWAbstractGroupContainerControl's MovingArea
        /// </summary>
        public static readonly DependencyProperty MovingAreaProperty = DependencyProperty.Register (
            "MovingArea",
            typeof ( Rect ),
            typeof ( IFWAbstractGroupContainerControl ),
            new FrameworkPropertyMetadata ( new Rect ( 0d, 0d, 1d, 1d ), new PropertyChangedCallback ( OnMovingAreaChanged ) )
            );

        /// <summary>
        /// Gets or sets the MovingAreaProperty property. This dependency property
        /// indicates the area where the center of this IFWAbstractGroupContainerControl can move.
        /// </summary>
        public Rect MovingArea
        {
            get
            {
                return ( Rect ) GetValue ( MovingAreaProperty );
            }
            set
            {
                SetValue ( MovingAreaProperty, value );
            }
        }

        /// <summary>
        /// MovingAreaProperty property changed handler
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMovingAreaChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( ( IFWAbstractGroupContainerControl ) d ).OnMovingAreaChanged ( e );
        }

        /// <summary>
        /// MovingAreaProperty property changed handler
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnMovingAreaChanged ( DependencyPropertyChangedEventArgs e )
        {
            // The last parent size is reused, so a MovingArea change takes effect without waiting
            // for a new parent size.
            UpdateInternalMovingArea ( m_refParentSize );
        }

        /// <summary>
        /// Dependency property registration for the IFWAbstractGroupContainerControl's CenterCoercer
        /// </summary>
        public static readonly DependencyProperty CenterCoercerProperty = DependencyProperty.Register (
            "CenterCoercer",
            typeof ( IFWDelegates.CoerceCenterDelegate ),
            typeof ( IFWAbstractGroupContainerControl ),
            new FrameworkPropertyMetadata ( null, new PropertyChangedCallback ( OnCenterCoercerChanged ) )
            );

        /// <summary>
        /// Gets or sets the CenterCoercer property. This dependency property
        /// indicates the CenterCoercer method to use for the center of this IFWAbstractGroupContainerControl.
        /// </summary>
        public IFWDelegates.CoerceCenterDelegate CenterCoercer
        {
            get
            {
                return ( IFWDelegates.CoerceCenterDelegate ) GetValue ( CenterCoercerProperty );
            }
            set
            {
                SetValue ( CenterCoercerProperty, value );
            }
        }

        /// <summary>
        /// CenterCoercerProperty property changed handler
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnCenterCoercerChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( ( IFWAbstractGroupContainerControl ) d ).OnCenterCoercerChanged ( e );
        }

        /// <summary>
        /// CenterCoercerProperty property changed handler
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCenterCoercerChanged ( DependencyPropertyChangedEventArgs e )
        {
            UpdateInternalMovingArea ( m_refParentSize );
        }
		#endregion

		#region Constructors
		static IFWAbstractGroupContainerControl ( )
		{
			// The default style key points at this abstract type, so derived controls share its
			// theme style unless they override the key.
			DefaultStyleKeyProperty.OverrideMetadata ( typeof ( IFWAbstractGroupContainerControl ), new FrameworkPropertyMetadata ( typeof ( IFWAbstractGroupContainerControl ) ) );

            #region Center

            Type refOwnerType = typeof(IFWAbstractGroupContainerControl);

            //----------------------------------------
            // Register Center DependencyProperty
            CenterProperty = DependencyProperty.Register (
				"Center",
				typeof (Point),
				refOwnerType,
				new FrameworkPropertyMetadata (
					new Point (double.NaN, double.NaN),
					new PropertyChangedCallback (OnCenterChanged),
					new CoerceValueCallback (OnCoerceCenterValue)
				)
			);

            //----------------------------------------
            // Register CenterChangedEvent RoutedEvent
            CenterChangedEvent = EventManager.RegisterRoutedEvent(

                //event name
                "CenterChanged",

                //routing strategy - bubble, tunnel or direct
                RoutingStrategy.Bubble,

                //type of the event handler delegate
                typeof(EventHandler<IFWGenericRoutedEventArgs<Point, Point>>),

                //owner type
                typeof(IFWAbstractGroupContainerControl)
                );

            #endregion
        }

        #region Center
        /// <summary>
        /// Dependency property registration for the IFWAbstractGroupContainerControl's Center
        /// </summary>
        public static readonly DependencyProperty CenterProperty;

        /// <summary>
        /// Gets or sets the Center property. This dependency property
        /// indicates the Center of this IFWAbstractGroupContainerControl.
        /// </summary>
        [Category("IFW AbstractGroupContainerControl Properties")]
        public Point Center
        {
            get
            {
                return (Point)GetValue(CenterProperty);
            }
            set
            {
                SetValue(CenterProperty, value);
            }
        }

        /// <summary>
        /// CenterProperty property changed handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnCenterChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            ( ( IFWAbstractGroupContainerControl ) sender ).OnCenterChanged ( e );
        }

        /// <summary>
        /// CenterProperty property changed handler
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCenterChanged ( DependencyPropertyChangedEventArgs e )
        {
            // The design mode check keeps the designer from raising events or writing into the
            // view model.
            if ( !DesignerProperties.GetIsInDesignMode ( this ) )
            {
                //test if the control is loaded and in a visual tree
                if ( !IsLoaded )
                    return;

                Point ptOldValue = ( Point ) e.OldValue;
                Point ptNewValue = ( Point ) e.NewValue;

                RaiseCenterChangedEvent ( ptOldValue, ptNewValue );

                // The write-back goes to Interface, while positions are read from
                // ContainerInterface. The view model is updated only when Interface is a group
                // container view model.
                if ( Interface != null )
                {
                    IFWAbstractGroupContainerVM interfaceCollVM = Interface as IFWAbstractGroupContainerVM;
                    if ( interfaceCollVM != null )
                    {
                        // Center is read again here rather than using e.NewValue, so the values
                        // written are the current coerced center.
                        interfaceCollVM.X = Center.X;
                        interfaceCollVM.Y = Center.Y;
                    }
                }
            }

        }

        /// <summary>
        /// CenterChanged event
        /// </summary>
        public static readonly RoutedEvent CenterChangedEvent;

        /// <summary>
        /// Center Dependency property CoerceValueCallback static handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="objCandidateValue">the new value</param>
        /// <returns></returns>
        protected static object OnCoerceCenterValue ( DependencyObject sender, object objCandidateValue )
        {
            IFWAbstractGroupContainerControl group = ( IFWAbstractGroupContainerControl ) sender;
            Point ptNewValue = ( Point ) objCandidateValue;

            //-------------------------------
            // If we are in design mode, do not apply any coerce
            if ( DesignerProperties.GetIsInDesignMode ( group ) )
                return ptNewValue;

            //-----------------------------
            // If the center coercer is null, use the internal moving area to restric the center
            if ( group.CenterCoercer == null )
            {
                // The center is clamped to the internal moving area, not to MovingArea itself.
                // That area is in parent pixels, for example MovingArea (0.1,0.1,0.8,0.8) on an
                // 800x600 parent gives x in [80,720] and y in [60,540].
                Rect rct = group.m_rctInternalMovingArea;
                // Before the first UpdateInternalMovingArea the area spans from negative to
                // positive infinity, so no clamping takes effect yet.
                if ( ptNewValue.X < rct.X ) ptNewValue.X = rct.X;
                if ( ptNewValue.Y < rct.Y ) ptNewValue.Y = rct.Y;
                if ( ptNewValue.X > rct.X + rct.Width ) ptNewValue.X = rct.X + rct.Width;
                if ( ptNewValue.Y > rct.Y + rct.Height ) ptNewValue.Y = rct.Y + rct.Height;
            }
            else
            {
                //-------------------------------------
                // Apply the coercer
                Point ptCurrentValue = group.Center;
                Tuple<double, double> currentTuple = new Tuple<double, double> ( ptCurrentValue.X, ptCurrentValue.Y );
                Tuple<double, double> candidateTuple = new Tuple<double, double> ( ptNewValue.X, ptNewValue.Y );
                // The coercer receives the candidate first and the current center second. When a
                // coercer is set, the moving area is ignored entirely.
                Tuple<double, double> result = group.CenterCoercer ( candidateTuple, currentTuple );
                ptNewValue = new Point ( result.Item1, result.Item2 );
            }

            return ptNewValue;
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Handles the move to the target coordinates event send by the associated collection interface.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event arguments</param>
		protected void OnContainerInterfaceMoveToRequested ( object sender, IFWMoveToRequestedEventArgs args )
		{
			MoveTo ( args.X, args.Y, args.Duration );
		}

		/// <summary>
		/// Handle the OnShowAnimationRequested event
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event arguments</param>
		protected void OnShowAnimationRequested ( object sender, IFWAnimationRequestedEventArgs args )
		{
			Open (
				args.VisibilityAnimationType,
				args.Duration,
				args.Easing,
				args.RepeatCount,
				args.DelayBeforeRepeat,
				args.ResetAtEnd,
				args.RepeatBehavior,
				args.EndAnimationDelegate
			);
		}

		/// <summary>
		/// Handle the OnHideAnimationRequested event
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event arguments</param>
		protected void OnHideAnimationRequested ( object sender, IFWAnimationRequestedEventArgs args )
		{
			Close (
				args.VisibilityAnimationType,
				args.Duration,
				args.Easing,
				args.RepeatCount,
				args.DelayBeforeRepeat,
				args.ResetAtEnd,
				args.RepeatBehavior,
				args.EndAnimationDelegate
			);
		}

		/// <summary>
		/// Handles the OnStyleChanged event send by the associated collection interface.
		/// </summary>
		/// <param name="refSource">source</param>
		/// <param name="refArgs">event arguments</param>
		protected void OnContainerInterfaceStyleChanged ( IFWTreeViewModel refSource, IFWTreeEventArgs refArgs )
		{
			UpdateStyle ( );
		}

		protected virtual void OnCloseVisualStateChanging ( object sender, VisualStateChangedEventArgs e )
		{
			// The flag marks CloseState changes coming from the visual state group.
			// ManageCloseState then skips starting another Open or Close and avoids a loop back
			// into the states.
			m_bIsUserActionEnabled = true;

			// Opening and Closing are reported only when transitions are used. The transitions
			// flag is never set true here.
			if ( m_bUseTransitions )
			{
				if ( e.NewState.Name == "Opened" )
				{
					CloseState = IFWClosableState.Opening;
				}
				else if ( e.NewState.Name == "Closed" )
				{
					CloseState = IFWClosableState.Closing;
				}
			}

			m_bIsUserActionEnabled = false;
		}

		protected virtual void OnCloseVisualStateChanged ( object sender, VisualStateChangedEventArgs e )
		{
			m_bIsUserActionEnabled = true;

			if ( e.NewState.Name == "Opened" )
			{
				CloseState = IFWClosableState.Opened;
			}
			else if ( e.NewState.Name == "Closed" )
			{
				CloseState = IFWClosableState.Closed;
			}

			m_bIsUserActionEnabled = false;
		}
		#endregion

        /// <summary>
        /// Animations event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnMoveToAnimationCompleted ( object sender, EventArgs e )
        {
            // The storyboard is removed before the final value is set; otherwise the held
            // animation value would keep overriding the Center set on the next line.
            StopMoveToAnimation();
            // The target is set explicitly so Center ends on the requested point even after the
            // animation is removed, still subject to coercion.
            Center = new Point(m_dTargetX, m_dTargetY);
        }
        #endregion

        #region Methods
        public override void OnApplyTemplate ( )
		{
			// The handlers are detached from the previous template's state group, because a
			// re-applied template otherwise leaves the old group raising into this control.
			if ( m_refCloseStatesGroup != null )
			{
				m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
				m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
			}

			base.OnApplyTemplate ( );


            // The ancestors are looked up here because the visual tree exists only once a template
            // is applied. groupCollectionViewVM keeps its previous value when no ancestor is
            // found.
            refResizePanel = IFWVisualHelper.FindAncestor<IFWResizePanel> ( this );
            groupCollectionViewControl = IFWVisualHelper.FindAncestor<IFWGroupCollectionViewControl> ( this );
			if ( groupCollectionViewControl != null )
			{
				groupCollectionViewVM = groupCollectionViewControl.TypedInterface;
			}

			if ( !DesignerProperties.GetIsInDesignMode ( this ) )
			{
				// The order matters: unbind from the old parts, clear them, fetch the new ones,
				// bind, and finally position.
				UnbindFromTemplateParts ( );
				ClearTemplateParts ( );
				GetTemplateParts ( );
				BindToTemplateParts ( );
				InitializeTemplateParts ( );
			}

			m_refCloseStatesGroup = ( VisualStateGroup ) GetTemplateChild ( "CloseStatesGroup" );
			if ( m_refCloseStatesGroup != null )
			{
				m_refCloseStatesGroup.CurrentStateChanging += OnCloseVisualStateChanging;
				m_refCloseStatesGroup.CurrentStateChanged += OnCloseVisualStateChanged;

				// The current CloseState is pushed into the new template's visual states; it
				// defaults to Closed.
				ManageCloseState ( CloseState );
			}
		}

		/// <summary>
		/// Removes the manual eventhandler assignments from the visual parts.
		/// </summary>
		protected virtual void UnbindFromTemplateParts ( )
		{
			// unbind manual eventhandlers from template parts
		}

		/// <summary>
		/// Sets the manual eventhandler assignments to the visual parts.
		/// </summary>
		protected virtual void BindToTemplateParts ( )
		{
			// bind manual eventhandlers to template parts
		}

		/// <summary>
		/// Retrieves and stores access to the visual part elements.
		/// </summary>
		protected virtual void GetTemplateParts ( )
		{
			// retrieve visual parts
		}

		/// <summary>
		/// Clears temporarily stored template parts
		/// </summary>
		protected virtual void ClearTemplateParts ( )
		{
			// clear template parts
		}

		/// <summary>
		/// Initializes the visual parts.
		/// </summary>
		protected virtual void InitializeTemplateParts ( )
		{
			UpdatePosition ( );
		}

		/// <summary>
		/// Updates style of this control according to his model style
		/// </summary>
		protected void UpdateStyle ( )
		{
			// This throws when ContainerInterface is null. The callers call it only while an
			// interface is set. A Style whose Data is not a ControlTemplate sets Template to null.
			if ( ContainerInterface.Style != null )
				Template = ContainerInterface.Style.Data as ControlTemplate;
		}

		/// <summary>
		/// Handles the common updateCoordinates event send by the associated viewmodel for x and y.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event arguments</param>
		protected void OnXCoordinateChanged ( object sender, IFWPropertyChangedEventArgs<double> args )
		{
			UpdatePosition ( );
		}

		/// <summary>
		/// Handles the updateCoordinates event send by the associated viewmodel
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event arguments</param>
		protected void OnYCoordinateChanged ( object sender, IFWPropertyChangedEventArgs<double> args )
		{
			UpdatePosition ( );
		}

		/// <summary>
		/// Handles the OnWidthChanged event send by the associated container interface.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event arguments</param>
		protected void OnWidthChanged ( object sender, IFWPropertyChangedEventArgs<double> args )
		{
			UpdatePosition ( );
		}

		/// <summary>
		/// Handles the OnHeightChanged event send by the associated container interface.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event arguments</param>
		protected void OnHeightChanged ( object sender, IFWPropertyChangedEventArgs<double> args )
		{
			UpdatePosition ( );
		}

		/// <summary>
		/// Updates the position regards to the viewmodel (used by the container name)
		/// </summary>
		protected virtual void UpdatePosition ( )
		{
			IFWAbstractGroupContainerVM containerInterface = ContainerInterface as IFWAbstractGroupContainerVM;
			if ( containerInterface == null )
				return;

			// A NaN X or Y means the container has not been placed yet. It takes a cascade
			// position from the surrounding group collection view model.
			if ( double.IsNaN ( containerInterface.X ) )
			{
				// Default X
				if ( groupCollectionViewVM == null )
					return;

				containerInterface.X = groupCollectionViewVM.GetCascadeXPosition ( );
			}

			if ( double.IsNaN ( containerInterface.Y ) )
			{
				// Default Y
				if ( groupCollectionViewVM == null )
					return;

				containerInterface.Y = groupCollectionViewVM.GetCascadeYPosition ( );
			}

			// A NaN width or height falls back to 100. For example X=300 with a NaN width gives
			// left 250 and right 350.
			double width = !double.IsNaN ( containerInterface.Width ) ? containerInterface.Width : 100;
			double height = !double.IsNaN ( containerInterface.Height ) ? containerInterface.Height : 100;

			double x1 = containerInterface.X - width / 2.0;
			double x2 = containerInterface.X + width / 2.0;
			double y1 = containerInterface.Y - height / 2.0;
			double y2 = containerInterface.Y + height / 2.0;

            // Center is set before the edges so it goes through coercion. The edges below come
            // from the view model values, so a clamped Center can differ from the drawn edges.
            Center = new Point ( containerInterface.X, containerInterface.Y );

            // The resize panel places the control by its four edge coordinates, computed from a
            // center point plus or minus half the size.
            IFWResizePanel.SetTop(this, y1);
            IFWResizePanel.SetBottom(this, y2);
            IFWResizePanel.SetLeft(this, x1);
            IFWResizePanel.SetRight(this, x2);
		}

        /// <summary>
        /// Update the coercing area depending on the current parent size
        /// </summary>
        /// <param name="refParentSize"></param>
        internal virtual void UpdateInternalMovingArea ( Size refParentSize )
        {
            m_refParentSize = refParentSize;
            // MovingArea is a fraction of the parent size. With a zero parent size the area
            // collapses to the point (0,0), and a center coerced against it becomes (0,0).
            m_rctInternalMovingArea = new Rect (
                MovingArea.X * refParentSize.Width,
                MovingArea.Y * refParentSize.Height,
                MovingArea.Width * refParentSize.Width,
                MovingArea.Height * refParentSize.Height
                );

            // A NaN center, the default, is left alone so an unplaced container is not snapped to
            // the area's corner. Re-coercing is skipped when a coercer is set, because the coercer
            // does not depend on this area.
            if ( !double.IsNaN ( Center.X ) && !double.IsNaN ( Center.Y ) && CenterCoercer == null )
                //apply coercing
                Center = ( Point ) OnCoerceCenterValue ( this, Center );
        }

		/// <summary>
		/// Opened and Closed run instantly with zero duration. Opening and Closing animate over 500
		/// ticks, since Open and Close read durations as TimeSpan ticks.
		/// </summary>
		private void ManageCloseState ( IFWClosableState refCloseState )
		{
			switch ( refCloseState )
			{
				case IFWClosableState.Opened:
					if ( !m_bIsUserActionEnabled )
						Open ( IFWVisibilityAnimationType.ShowItem,
							0L, IFWTweeningTypes.eLinear, 1L, 0L, false, IFWAnimationRepeatBehaviors.FixedCount, null );
					break;

				case IFWClosableState.Opening:
					if ( !m_bIsUserActionEnabled )
						Open ( IFWVisibilityAnimationType.ShowItem,
							500L, IFWTweeningTypes.eLinear, 1L, 0L, false, IFWAnimationRepeatBehaviors.FixedCount, null );
					break;

				case IFWClosableState.Closing:
					if ( !m_bIsUserActionEnabled )
						Close ( IFWVisibilityAnimationType.ShowItem,
							500L, IFWTweeningTypes.eLinear, 1L, 0L, false, IFWAnimationRepeatBehaviors.FixedCount, null );
					break;

				case IFWClosableState.Closed:
					if ( !m_bIsUserActionEnabled )
						Close ( IFWVisibilityAnimationType.ShowItem,
							0L, IFWTweeningTypes.eLinear, 1L, 0L, false, IFWAnimationRepeatBehaviors.FixedCount, null );
					break;

				default:
					break;
			}
		}

        protected void StopMoveToAnimation()
        {
            if (m_stbMoveToAnimation != null)
            {
                m_stbMoveToAnimation.Completed -= OnMoveToAnimationCompleted;
                m_stbMoveToAnimation.Remove(this);
                m_stbMoveToAnimation.Stop(this);
            }
            IsHitTestVisible = true;
        }
        #endregion

        #region API

        /// <summary>
        /// Start the open animation (only if the Is Animations is true)
        /// </summary>
        /// <param name="animationType">animation type</param>
        /// <param name="nDuration">animation duration in ticks</param>
        /// <param name="eTweeningTypes">animation tweening type</param>
        /// <param name="nRunningCount">animation repeat count</param>
        /// <param name="timeBeforeRepeat">animation time in ticks between two repeats</param>
        /// <param name="resetAtEnd">animation resets at end</param>
        /// <param name="eRepeatBehavior">animation repeat behavior</param>
        /// <param name="endAnimationDelegate">animation end delegate</param>
        public void Open(IFWVisibilityAnimationType animationType, long nDuration,
			IFWTweeningTypes eTweeningTypes, long nRunningCount, long timeBeforeRepeat,
			bool resetAtEnd, IFWAnimationRepeatBehaviors eRepeatBehavior, Action endAnimationDelegate)
		{
			// Without a services locator the state goes to "Opened" at once. Otherwise the batch is
			// started here and closed at the end of the method.
			if ( ServicesLocator == null )
			{
				VisualStateManager.GoToState ( this, "Opened", false );
				return;
			}
			ServicesLocator.Resolve<IIFWTasksSchedulerService> ( ).StartBatchTasksRegistrations ( );

			// A zero duration, an unloaded control or a missing visual child skips the animation
			// and only queues the change to the "Opened" state.
			if ( nDuration > 0L && IsLoaded && VisualChildrenCount > 0 )
			{
                var visual = GetVisualChild(0) as FrameworkElement;
				if ( visual != null && ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService> ( ) )
				{
					// ShowItem turns on both opacity and scale. ChangeOpacity and ChangeScale each
					// turn on one.
					bool isOpacityCmd = ( animationType == IFWVisibilityAnimationType.ChangeOpacity || animationType == IFWVisibilityAnimationType.ShowItem );
					bool isScaleCmd = ( animationType == IFWVisibilityAnimationType.ChangeScale || animationType == IFWVisibilityAnimationType.ShowItem );

					Storyboard storyboardOpen = IFWAnimationsHelper.CreateShowItemStoryboard (
						TimeSpan.FromTicks ( nDuration ),
						eTweeningTypes,
						isOpacityCmd,
						isScaleCmd );

					// Créer et démarrer la tache correspondante
                    var animationTask = new IFWStoryboardAnimationTask(storyboardOpen, visual, endAnimationDelegate,
                        nRunningCount, resetAtEnd, eRepeatBehavior, timeBeforeRepeat);
					ServicesLocator.Resolve<IIFWTasksSchedulerService> ( ).AddTask ( animationTask );
				}
			}
            // The "Opened" state change is queued as a zero-delay task in the same batch, not
            // applied immediately. This sets the order relative to the animation task.
            IFWDelegateTask stateTask = new IFWDelegateTask(0L, delegate
            {
                VisualStateManager.GoToState(this, "Opened", false);
            });
            // ServicesLocator was checked for null at the start of the method.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(stateTask);

            ServicesLocator.Resolve<IIFWTasksSchedulerService> ( ).StopBatchTasksRegistrations ( );
		}

        /// <summary>
        /// Start the close animation (only if the Is Animations is true)
        /// </summary>
        /// <param name="animationType">animation type</param>
        /// <param name="nDuration">animation duration in ticks</param>
        /// <param name="eTweeningTypes">animation tweening type</param>
        /// <param name="nRunningCount">animation repeat count</param>
        /// <param name="timeBeforeRepeat">animation time in ticks between two repeats</param>
        /// <param name="resetAtEnd">animation resets at end</param>
        /// <param name="eRepeatBehavior">animation repeat behavior</param>
        /// <param name="endAnimationDelegate">animation end delegate</param>
        public void Close(IFWVisibilityAnimationType animationType, long nDuration,
			IFWTweeningTypes eTweeningTypes, long nRunningCount, long timeBeforeRepeat,
			bool resetAtEnd, IFWAnimationRepeatBehaviors eRepeatBehavior, Action endAnimationDelegate)
		{
			// Close does no batching. With a zero duration or no visual child, the state goes to
			// "Closed" at once.
			if ( nDuration > 0L && VisualChildrenCount > 0 )
			{
                var visual = GetVisualChild(0) as FrameworkElement;
				// When the scheduler service is missing, no animation runs and the state is never
				// set to "Closed".
				if ( visual != null && ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService> ( ) )
				{
					bool isOpacityCmd = ( animationType == IFWVisibilityAnimationType.ChangeOpacity || animationType == IFWVisibilityAnimationType.ShowItem );
					bool isScaleCmd = ( animationType == IFWVisibilityAnimationType.ChangeScale || animationType == IFWVisibilityAnimationType.ShowItem );

					Storyboard storyboardClose = IFWAnimationsHelper.CreateHideItemStoryboard (
						 TimeSpan.FromTicks ( nDuration ),
						 eTweeningTypes,
						 isOpacityCmd,
						 isScaleCmd );

					//Create & start CloseTask
                    Action closeAnimationDelegate = delegate
                    {
                        if (endAnimationDelegate != null)
                        {
                            endAnimationDelegate();
                        }

                        // With resetAtEnd the visuals return to the start, so the "Closed" state
                        // is not applied. The caller's delegate runs first in either case.
                        if (!resetAtEnd)
                        {
                            VisualStateManager.GoToState(this, "Closed", false);
                        }
                    };

                    var animationTask = new IFWStoryboardAnimationTask(storyboardClose, visual, closeAnimationDelegate,
                        nRunningCount, resetAtEnd, eRepeatBehavior, timeBeforeRepeat);
					ServicesLocator.Resolve<IIFWTasksSchedulerService> ( ).AddTask ( animationTask );
				}
			}
            else
                VisualStateManager.GoToState(this, "Closed", false);
		}

        /// <summary>
        /// Move to the given position in a specified duration
        /// </summary>
        /// <param name="dTargetX">target X coordinate</param>
        /// <param name="dTargetY">target Y coordinate</param>
        /// <param name="dDurationInMilliseconds">animation duration in milliseconds</param>
        public void MoveTo(double dTargetX, double dTargetY, double dDurationInMilliseconds)
        {
            // Durations under 10 ms skip the storyboard and jump straight to the target. Zero and
            // negative durations also take this path.
            if (dDurationInMilliseconds < 10)
            {
                StopMoveToAnimation();
                Center = new Point(dTargetX, dTargetY);
                return;
            }

            // No animation starts when the center already equals the target. A running move is
            // left untouched in that case.
            if (IFWMathHelper.Equal(Center.X, dTargetX) && IFWMathHelper.Equal(Center.Y, dTargetY))
                return;

            // Only one move animation exists at a time. A new MoveTo cancels the previous one and
            // detaches its Completed handler, so the old target is never applied.
            StopMoveToAnimation();
            // Hit testing stays off for the whole move and is restored only by
            // StopMoveToAnimation, which runs on completion, on a new move and on Dispose.
            IsHitTestVisible = false;
            m_stbMoveToAnimation = new Storyboard();
            m_stbMoveToAnimation.Completed += OnMoveToAnimationCompleted;
            m_dTargetX = dTargetX;
            m_dTargetY = dTargetY;
            PointAnimation ptAnimation = new PointAnimation
            {
                From = new Point(Center.X, Center.Y),
                To = new Point(dTargetX, dTargetY),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut },
                Duration = new Duration(TimeSpan.FromMilliseconds(dDurationInMilliseconds))
            };
            Storyboard.SetTarget(ptAnimation, this);
            Storyboard.SetTargetProperty(ptAnimation, new PropertyPath(CenterProperty));
            m_stbMoveToAnimation.Children.Add(ptAnimation);
            // The storyboard animates CenterProperty, so every frame goes through the center
            // coercion and OnCenterChanged, which writes the animated value back to the view
            // model's X and Y.
            m_stbMoveToAnimation.Begin(this, true);
        }

        /// <summary>
        /// Dispose the Container Control and its Container Interface
        /// </summary>
        public virtual void Dispose ( )
		{
			// remove close animations event handlers
			if ( m_refCloseStatesGroup != null )
			{
				m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
				m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
			}

			// Disposing is raised before teardown, so subscribers still see the interfaces set.
			RaiseDisposing ( );
			this.DisposeGeneric ( );

            StopMoveToAnimation();
			UnbindFromTemplateParts ( );
			ClearTemplateParts ( );

			// Clearing ContainerInterface runs OnContainerInterfaceChanged. That unhooks the model
			// events, drops the template and releases the model reference.
			Interface = null;
			ContainerInterface = null;
		}
		#endregion
	}
}
