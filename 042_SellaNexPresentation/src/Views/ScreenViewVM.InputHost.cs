/*
 * Makes the screen view model an input host that shows one input visual at a time.
 * HandleInputRequest assigns RequestContext. That setter wraps the context in a new
 * IFWInputVisualVM, exposes it as CurrentInputVisual, and clears both when the requesting source
 * raises InputReleased. Each setter runs the same order: validate, store, handle side effects,
 * NotifyPropertyChanged, then raise its own event. The move and rotate actions pass their
 * arguments to the current visual's container when it supports position or orientation. The
 * parent-change override keeps a dispatched-event subscription on whichever parent is current.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Attributes;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Composites;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.EventArgs;




using SellaNex.Presentation.Infos;
using SellaNex.Input.Tag;

namespace SellaNex.Presentation.Views
{	
	public partial class ScreenViewVM : IFWAbstractViewVM, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView, IIFWInputHost, IIFWServicesClient
	{
		// Handlers of RequestContextChanged and CurrentInputVisualChanged, kept by their add and remove accessors.
		private IFWPropertyChangedEventHandler<IFWInputRequestContext> m_refRequestContextChanged;
		/// <summary>
		/// Both fields are null while nobody is subscribed. The event accessors write them only
		/// through Interlocked.CompareExchange.
		/// </summary>
		private IFWPropertyChangedEventHandler<IFWInputVisualVM> m_refCurrentInputVisualChanged;

		#region VisualEvents
		/// <summary>
		/// These static tree event descriptors are shared by every ScreenViewVM instance, and each
		/// is created with IFWRoutingMode.Direct.
		/// </summary>
		public static IFWTreeEvent EnteringTreeEvent = new IFWTreeEvent("Entering", IFWRoutingMode.Direct);
		public static IFWTreeEvent EnteredTreeEvent = new IFWTreeEvent("Entered", IFWRoutingMode.Direct);
		public static IFWTreeEvent LeavingTreeEvent = new IFWTreeEvent("Leaving", IFWRoutingMode.Direct);
		public static IFWTreeEvent LeftTreeEvent = new IFWTreeEvent("Left", IFWRoutingMode.Direct);
		public static IFWTreeEvent DrawingModeActivatedTreeEvent = new IFWTreeEvent("DrawingModeActivated", IFWRoutingMode.Direct);
		public static IFWTreeEvent DrawingModeDeactivatedTreeEvent = new IFWTreeEvent("DrawingModeDeactivated", IFWRoutingMode.Direct);
		#endregion

		#region Members
		/// <summary>
		/// Holds one ScreenViewInfos per Type. It is static, so every instance and every derived
		/// type sees the same map.
		/// </summary>
		internal static Dictionary<Type, ScreenViewInfos> s_mapTypeToInfos = new Dictionary<Type, ScreenViewInfos>();
		#endregion

		
		#region MoveBy
		/// <summary>
		/// The attributes publish this method to the composer and the view model interface. The
		/// DefaultValue entries (offsets 0, 0.5 s, linear, one run, PlayOnce, no delay, no reset)
		/// are metadata for those tools, not C# optional parameters.
		/// </summary>
		[IFWComposer(Category = "Text input keyboard", SubCategory = "Position", Family = " ", DisplayedName = "Move by", Description = "Move this asset by a given offset.", IsBrowsable = true)]
		[IFWComposerAnimatedAction(ImpactedProperties = new String[] { "X", "Y" })]
		[IFWViewModelInterfaceMethod(Description = "Move this asset by a given offset.")]
		public void AnimatedMoveBy([IFWComposer(DisplayedName = "X offset")]
		[IFWViewModelInterfaceMethodArgument(Description = "X offset", DefaultValue = 0.0)]double dX,
			[IFWComposer(DisplayedName = "Y offset")]
		[IFWViewModelInterfaceMethodArgument(Description = "Y offset", DefaultValue = 0.0)]double dY,
			[IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)][IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)][IFWComposer(DisplayedName = "Duration (in seconds)")]double dDuration,
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)][IFWComposer(DisplayedName = "Tweening type")]
		[IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]IFWTweeningTypes eTweeningTypes,
		[IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)][IFWComposer(DisplayedName = "Running count")][IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]long nRunningCount,
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)][IFWComposer(DisplayedName = "Repeat behavior")]
		[IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.PlayOnce)] IFWAnimationRepeatBehaviors eRepeatBehavior,
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)][IFWComposer(DisplayedName = "Delay before repeat")]
		[IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] double dDelayBeforeRepeat,
		[IFWComposer(DisplayedName = "Reset at end")]
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)][IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)] bool bResetAtEnd)
		{
			// Nothing happens when no input request is active or the container cannot be
			// positioned. Otherwise the arguments reach the container unchanged. For example, dX =
			// 10 and dY = -5 go on as 10 and -5, with no scaling or clamping.
			if (CurrentInputVisual != null && CurrentInputVisual.ContainerInterface is IIFWContainerWithPosition )
			{
				((IIFWContainerWithPosition)CurrentInputVisual.ContainerInterface).AnimatedMoveBy(dX, dY, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
			}              
					
		}
					
		#endregion
		
		#region RotateTo
		/// <summary>
		/// The -720 to 720 range constraint applies only to the composer. The method itself passes
		/// any dAngle through.
		/// </summary>
		[IFWViewModelInterfaceMethod(Description = "Rotate this asset to a specified orientation.")]
		[IFWComposerAnimatedAction(ImpactedProperties = new String[] { "Orientation" })]
		[IFWComposer(Category = "Text input keyboard", SubCategory = "Orientation", Family = " ", DisplayedName = "Rotate to", Description = "Rotate this asset to a specified orientation.", IsBrowsable = true)]
		public void RotateTo(
		[IFWComposerRangeConstraint(Min = -720, Max = 720, Precision = 1)][IFWComposer(DisplayedName = "Angle")]
		[IFWViewModelInterfaceMethodArgument(Description = "Specified angle", DefaultValue = 0.0)]double dAngle,
			[IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)][IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)][IFWComposer(DisplayedName = "Duration (in seconds)")]double dDuration,
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)][IFWComposer(DisplayedName = "Tweening type")]
		[IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]IFWTweeningTypes eTweeningTypes,
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)][IFWComposer(DisplayedName = "Running count")]
		[IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] long nRunningCount,
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)][IFWComposer(DisplayedName = "Repeat behavior")]
		[IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.PlayOnce)] IFWAnimationRepeatBehaviors eRepeatBehavior,
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)][IFWComposer(DisplayedName = "Delay before repeat")]
		[IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] double dDelayBeforeRepeat,
		[IFWComposer(DisplayedName = "Reset at end")]
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)][IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)] bool bResetAtEnd)
		{
			// Uses the same guard as AnimatedMoveBy, but the container must support orientation.
			// With no current input visual the call does nothing.
			if (CurrentInputVisual != null && CurrentInputVisual.ContainerInterface is IIFWContainerWithOrientation )
			{
				((IIFWContainerWithOrientation)CurrentInputVisual.ContainerInterface).RotateTo(dAngle, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
			}              
					
		}
		#endregion
		
		#region RotateBy
		/// <summary>
		/// The angle here is an offset added to the current orientation, with a composer range of
		/// -360 to 360. RotateTo takes an absolute angle instead.
		/// </summary>
		[IFWComposerAnimatedAction(ImpactedProperties = new String[] { "Orientation" })]
		[IFWViewModelInterfaceMethod(Description = "Rotate this asset by a given angle.")]
		[IFWComposer(Category = "Text input keyboard", SubCategory = "Orientation", Family = " ", DisplayedName = "Rotate by", Description = "Rotate this asset by a given angle.", IsBrowsable = true)]
		public void RotateBy(
		[IFWViewModelInterfaceMethodArgument(Description = "Specified angle offset", DefaultValue = 0.0)]
		[IFWComposerRangeConstraint(Min = -360, Max = 360, Precision = 1)][IFWComposer(DisplayedName = "Angle offset")]double dAngle,
			[IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)][IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)][IFWComposer(DisplayedName = "Duration (in seconds)")]double dDuration, [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)][IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)][IFWComposer(DisplayedName = "Tweening type")]IFWTweeningTypes eTweeningTypes,
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)][IFWComposer(DisplayedName = "Running count")]	[IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]long nRunningCount,
		[IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.PlayOnce)][IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)][IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)][IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)][IFWComposer(DisplayedName = "Delay before repeat")]double dDelayBeforeRepeat,
		[IFWComposer(DisplayedName = "Reset at end")]
		[IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)][IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)] bool bResetAtEnd)
		{
			// The call is silently skipped when there is no input visual or its container cannot
			// be oriented.
			if (CurrentInputVisual != null && CurrentInputVisual.ContainerInterface is IIFWContainerWithOrientation )
			{
				((IIFWContainerWithOrientation)CurrentInputVisual.ContainerInterface).RotateBy(dAngle, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
			}
		}
		#endregion
		
        #region Memory Management
        /// <summary>
        /// The handler comes off the old parent before the base processes the change and goes onto
        /// the new parent afterwards. This way the EventDispatchedTreeEvent subscription follows
        /// the parent instead of piling up on earlier ones.
        /// </summary>
        protected override void HandleParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveTreeEventHandler(IFWCompositeVM.EventDispatchedTreeEvent, new EventDispatchedHandler(OnParentVisualEventDispatched));
            }

            base.HandleParentVisualChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.AddTreeEventHandler(IFWCompositeVM.EventDispatchedTreeEvent, new EventDispatchedHandler(OnParentVisualEventDispatched));
            }
        }
        /// <summary>
        /// Clears AnnotationConfiguration before base disposal, so that property's own setter runs
        /// while the object is still intact.
        /// </summary>
        public override void Dispose()
        {
            AnnotationConfiguration = null;

            base.Dispose();
        }
        #endregion


        #region IIFWInputHost Members

        /// <summary>
        /// Assigning the value the property already holds is a no-op. No handler, notification or
        /// event runs.
        /// </summary>
        public IFWInputRequestContext RequestContext
        {
            get
            {
                return m_refRequestContext;
            }
            set
            {
                IFWInputRequestContext refOldValue = m_refRequestContext;

                if (ValidateRequestContextChange(refOldValue, value))
                {
                    m_refRequestContext = value;
                    // The side effects run before any notification. When RequestContext listeners
                    // fire, CurrentInputVisual already matches the new context.
                    HandleRequestContextChanged(refOldValue, m_refRequestContext);
                    NotifyPropertyChanged("RequestContext");
                    RaiseRequestContextChanged(refOldValue, m_refRequestContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWInputRequestContext> RequestContextChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWInputRequestContext> refHandler;
                IFWPropertyChangedEventHandler<IFWInputRequestContext> refExpectedHandler;
                refHandler = m_refRequestContextChanged;

                // This is a lock-free subscribe. Combine builds a new delegate, and
                // CompareExchange installs it only if m_refRequestContextChanged was not changed by another thread
                // meanwhile. Otherwise the loop retries with the fresher value.
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<IFWInputRequestContext> refValue = (IFWPropertyChangedEventHandler<IFWInputRequestContext>)System.Delegate.Combine(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref m_refRequestContextChanged, refValue, refExpectedHandler);
                }
                while (refHandler != refExpectedHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWInputRequestContext> refHandler;
                IFWPropertyChangedEventHandler<IFWInputRequestContext> refExpectedHandler;
                refHandler = m_refRequestContextChanged;

                // This is a lock-free unsubscribe with the same retry loop as add. Removing a
                // handler that was never added leaves m_refRequestContextChanged unchanged.
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<IFWInputRequestContext> refValue = (IFWPropertyChangedEventHandler<IFWInputRequestContext>)System.Delegate.Remove(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref m_refRequestContextChanged, refValue, refExpectedHandler);
                }
                while (refHandler != refExpectedHandler);
            }
        }

        /// <summary>
        /// Sends this as the sender along with the old and new contexts. It does nothing when there
        /// are no subscribers.
        /// </summary>
        protected void RaiseRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            if (m_refRequestContextChanged != null)
            {
                m_refRequestContextChanged(this, new IFWPropertyChangedEventArgs<IFWInputRequestContext>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// An override can veto a change by returning false. The default accepts any value whose
        /// reference differs from the current one, including null.
        /// </summary>
        protected virtual bool ValidateRequestContextChange(IFWInputRequestContext refOldValue, IFWInputRequestContext refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The old source loses the InputReleased subscription and has its edition stopped. Every
        /// non-null context then gets a fresh input visual, even when its RequestSource is null.
        /// For example, going from context A to B stops A's source and shows a new visual wrapping
        /// B. Going to null only clears the visual.
        /// </summary>
        protected virtual void HandleRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            if (refOldValue != null && refOldValue.RequestSource != null)
            {
                refOldValue.RequestSource.InputReleased -= OnRequestorSourceInputReleased;
                refOldValue.RequestSource.StopEdition();
            }

            if (refNewValue != null)
            {
                // ServicesLocator is passed to the new visual. HandleInputRequest refuses requests
                // while it is null.
                IFWInputVisualVM refInputVisual = new IFWInputVisualVM(ServicesLocator);
                refInputVisual.Context = refNewValue;

                if (refNewValue.RequestSource != null)
                {
                    refNewValue.RequestSource.InputReleased += OnRequestorSourceInputReleased;
                }

                // Assigning CurrentInputVisual starts that property's own chain: reference
                // counting, notification and the CurrentInputVisualChanged event.
                CurrentInputVisual = refInputVisual;
            }
            else
            {
                CurrentInputVisual = null;
            }
        }

        /// <summary>
        /// Only this class and derived classes can replace the visual. Like RequestContext, an
        /// equal reference is ignored.
        /// </summary>
        public IFWInputVisualVM CurrentInputVisual
        {
            get
            {
                return m_refCurrentInputVisual;
            }
            protected set
            {
                IFWInputVisualVM refOldValue = m_refCurrentInputVisual;

                if (m_refCurrentInputVisual != value)
                {
                    m_refCurrentInputVisual = value;
                    // Reference bookkeeping happens before observers hear of the change, so a
                    // listener never sees a visual that is not yet counted.
                    HandleCurrentInputVisualChanged(refOldValue, m_refCurrentInputVisual);
                    NotifyPropertyChanged("CurrentInputVisual");
                    RaiseCurrentInputVisualChanged(refOldValue, m_refCurrentInputVisual);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWInputVisualVM> CurrentInputVisualChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWInputVisualVM> refHandler;
                IFWPropertyChangedEventHandler<IFWInputVisualVM> refExpectedHandler;
                refHandler = m_refCurrentInputVisualChanged;

                // This is the same compare-and-retry subscribe as RequestContextChanged, applied
                // to m_refCurrentInputVisualChanged.
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<IFWInputVisualVM> refValue = (IFWPropertyChangedEventHandler<IFWInputVisualVM>)System.Delegate.Combine(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref m_refCurrentInputVisualChanged, refValue, refExpectedHandler);
                }
                while (refHandler != refExpectedHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWInputVisualVM> refHandler;
                IFWPropertyChangedEventHandler<IFWInputVisualVM> refExpectedHandler;
                refHandler = m_refCurrentInputVisualChanged;

                // This is the same compare-and-retry unsubscribe, applied to m_refCurrentInputVisualChanged.
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<IFWInputVisualVM> refValue = (IFWPropertyChangedEventHandler<IFWInputVisualVM>)System.Delegate.Remove(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref m_refCurrentInputVisualChanged, refValue, refExpectedHandler);
                }
                while (refHandler != refExpectedHandler);
            }
        }

        /// <summary>
        /// Passes this as the sender with old and new visuals. Without subscribers nothing is
        /// raised.
        /// </summary>
        protected void RaiseCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            if (m_refCurrentInputVisualChanged != null)
            {
                m_refCurrentInputVisualChanged(this, new IFWPropertyChangedEventArgs<IFWInputVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Keeps exactly one reference from this host on whichever visual is current. The outgoing
        /// visual releases its reference and the incoming one gains one, and null on either side is
        /// skipped.
        /// </summary>
        protected virtual void HandleCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
            }
        }

        /// <summary>
        /// Always reports true and discards assigned values. An override is the only way to switch
        /// the host off.
        /// </summary>
        public virtual bool InputHostIsEnabled
        {
            get
            {
                return true;
            }
            set
            {
                
            }
        }
       

        /// <summary>
        /// The flag blocks a nested request from inside the RequestContext assignment chain, for
        /// example one raised by a change handler. A nested request is still answered true, even
        /// though its context is not assigned. A false result means the host is disabled or has no
        /// services locator.
        /// </summary>
        public bool HandleInputRequest(IFWInputRequestContext refContext)
        {
            if (InputHostIsEnabled && ServicesLocator != null )
            {
                if (!m_bIsHandlingInputRequest)
                {
                    m_bIsHandlingInputRequest = true;
                    RequestContext = refContext;
                    m_bIsHandlingInputRequest = false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The cast assumes the args are IFWInputReleasedEventArgs and throws InvalidCastException
        /// otherwise. A release from any source other than the current context's source is ignored.
        /// </summary>
        protected void OnRequestorSourceInputReleased(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            IFWInputReleasedEventArgs refReleasedArgs = (IFWInputReleasedEventArgs)refArgs;

            if (RequestContext != null && refReleasedArgs.Requestor == RequestContext.RequestSource)
            {
                // Clearing through the setter reuses HandleRequestContextChanged. That
                // unsubscribes this handler, calls StopEdition on the releasing source and sets
                // CurrentInputVisual to null.
                RequestContext = null;
            }
        }
        #endregion

            
    }
}
