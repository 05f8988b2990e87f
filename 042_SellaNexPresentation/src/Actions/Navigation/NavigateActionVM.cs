/*
 * Keeps a navigation action's target screen name, remote target name, navigation type and screen
 * transition in step with its NavigateModel, and performs the navigation when invoked. A model
 * change resyncs all four properties by name through SynchronizeVMFromModel, which builds a fresh
 * screen transition from the transition model. The ScreenTransition setter moves a reference count
 * from the old transition to the new one, and Dispose clears the property so that count is
 * released. Invoke lets map-style arguments move a positionable transition and override the target
 * name, then asks the player navigation service to go there or, without that service, raises a
 * navigation request event.
 */
using System;
using System.Globalization;
using System.ComponentModel;

using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attachments;
using SellaNex.ServicesLocator;

using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using SellaNex.Presentation.Transitions.ScreenTransitions.Interfaces;
using SellaNex.Presentation.Services;

namespace SellaNex.Presentation.Actions.Navigation
{
    public class NavigateActionVM : AbstractActionVM
    {
        /// <summary>
        /// Transition used when navigating; it is set through ScreenTransition so that its
        /// reference count stays balanced.
        /// </summary>
        protected AbstractScreenTransition m_refScreenTransition;
        protected NavigationType           m_refType;

        #region C# Events

        /// <summary>
        /// The base handling runs first so that Model already refers to the new model before the
        /// four properties below read from it; a null new model leaves the current values as they
        /// are.
        /// </summary>
        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                SynchronizeVMFromModel("Target");
                SynchronizeVMFromModel("RemoteTarget");
                SynchronizeVMFromModel("Type");
                SynchronizeVMFromModel("Transition");
            }
        }

        #endregion C# Events

        #region public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)

        /// <summary>
        /// Copies the target space's name, the remote target, the navigation type and the screen
        /// transition from the <see cref="NavigateModel"/>. A null model value leaves the current one,
        /// but no transition in the model means none on the action.
        /// </summary>
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            base.SynchronizeVMFromModel(strModelPropertyNameToSynchronize);
            NavigateModel navigateModel = Model as NavigateModel;
            if (navigateModel == null)
                return;

            // Property names other than these four are left to the base class and change nothing
            // here.
            switch (strModelPropertyNameToSynchronize)
            {
                case "Target":
                    // A target that is not a space gives its value, as a space name.
                    if (navigateModel.GetTargetSpace() != null)
                        TargetScreenName = navigateModel.GetTargetSpace().Name;
                    else if (navigateModel.Target != null && navigateModel.Target.Data != null)
                        TargetScreenName = navigateModel.Target.Data.ToString();
                    break;
                case "RemoteTarget":
                    if (navigateModel.RemoteTarget != null)
                        RemoteTargetScreenName = navigateModel.RemoteTarget;
                    break;
                case "Type":
                    Type = navigateModel.Type;
                    break;
                case "Transition":
                    // Each sync builds a new transition instance, so the setter always sees a
                    // different reference and swaps the counted reference, unless old and new are
                    // both null.
                    ScreenTransition = navigateModel.Transition == null ? null : CreateScreenTransition(navigateModel.Transition);
                    break;
            }
        }

        /// <summary>
        /// The screen transition that consumes the given transition model, or null for none.
        /// </summary>
        static AbstractScreenTransition CreateScreenTransition(TransitionModel refModel)
        {
            // The tests run in this order and the first match wins; a model of none of these types
            // yields null, so the action ends up with no transition.
            if (refModel is BlackFadeTransitionModel) return new BlackFadeScreenTransition(refModel);
            if (refModel is CircularTransitionModel) return new CircularScreenTransition((CircularTransitionModel)refModel);
            if (refModel is CrossFadeTransitionModel) return new CrossFadeScreenTransition(refModel);
            if (refModel is SlideTransitionModel) return new SlideScreenTransition((SlideTransitionModel)refModel);
            if (refModel is WipeTransitionModel) return new WipeScreenTransition((WipeTransitionModel)refModel);
            if (refModel is ZoomInTransitionModel) return new ZoomInScreeenTransition((ZoomInTransitionModel)refModel);
            if (refModel is ZoomOutTransitionModel) return new ZoomOutScreeenTransition((ZoomOutTransitionModel)refModel);
            return null;
        }
        #endregion public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)

        #region INavigateActionVM Members

        /// <summary>
        /// Starts empty rather than null, so TargetScreenName returns a string even before any
        /// model sync.
        /// </summary>
        protected string m_strTargetScreenName = "";

        [Category("Common Properties")]
        public String TargetScreenName
        {
            get { return m_strTargetScreenName; }

            set
            {
                // Assigning the same string again raises no change notification.
                if (m_strTargetScreenName != value)
                {
                    m_strTargetScreenName = value;
                    NotifyPropertyChanged("TargetScreenName");
                }
            }
        }

        protected string m_strRemoteTargetScreenName = "";

        [IFWExposableProperty(EIFWExposedPropertyType.Exposable)]
        [Category("Common Properties")]
        public String RemoteTargetScreenName
        {
            get { return m_strRemoteTargetScreenName; }

            set
            {
                if (m_strRemoteTargetScreenName != value)
                {
                    m_strRemoteTargetScreenName = value;
                    NotifyPropertyChanged("RemoteTargetScreenName");
                }
            }
        }

        /// <summary>
        /// Specifies the transition to be used for this type of navigation
        /// </summary>
        [Category("Common Properties")]
        public AbstractScreenTransition ScreenTransition
        {
            get { return m_refScreenTransition; }

            set
            {
                AbstractScreenTransition chOldValue = m_refScreenTransition;

                // Compares references, so assigning the instance already held does nothing and
                // cannot count it twice.
                if (!Object.ReferenceEquals(m_refScreenTransition, value))
                {
                    m_refScreenTransition = value;
                    HandleScreenTransitionChanged(chOldValue, m_refScreenTransition);
                    NotifyPropertyChanged("ScreenTransition");
                }
            }
        }

        /// <summary>
        /// Releases the old transition's reference before taking one on the new transition; a null
        /// on either side skips that half.
        /// </summary>
        protected void HandleScreenTransitionChanged(AbstractScreenTransition refOldValue, AbstractScreenTransition refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }

        /// <summary>
        /// Represents the type of the navigation
        /// </summary>
        [Category("Common Properties")]
        public NavigationType Type
        {
            get { return m_refType; }

            set
            {
                NavigationType chOldValue = m_refType;

                if (m_refType != value)
                {
                    m_refType = value;
                    HandleTypeChanged(chOldValue, m_refType);
                    NotifyPropertyChanged("Type");
                }
            }
        }

        protected void HandleTypeChanged(NavigationType refOldValue, NavigationType refNewValue)
        {

        }


        [Obsolete("Use new ctor with this parameters NavigateActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, NavigateModel refModel)")]
        public NavigateActionVM() { }
        public NavigateActionVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, NavigateModel refModel)
            : base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        /// <summary>
        /// Invokes the command with arguments
        /// </summary>
        public override void Invoke(IActionArguments refArguments)
        {
            String strTargetNameCopy = TargetScreenName; // store value here, it can be changed by external players

            // Only map-style arguments can move the transition or change the target; any other
            // arguments navigate to the stored target with the transition as it is.
            if (refArguments is IAttributesMapArguments)
            {
                IAttributesMapArguments refAttributesMapArguments = refArguments as IAttributesMapArguments;

                // in that case, target screen name must be resolved
                if (ScreenTransition is IPositionableTransition)
                {
                    object chX = null;
                    double chTempX;
                    // X and Y are each optional: a missing key, or a value that does not convert
                    // to a double, leaves that coordinate as it was. The value is written onto the
                    // transition instance held by this action, so it stays for later invocations.
                    if (refAttributesMapArguments.MapAttributeNamesToValues.TryGetValue("X", out chX) &&
                        IFWMathHelper.TryConvertToDouble(chX, out chTempX, null, NumberStyles.Any))
                    {
                        (ScreenTransition as IPositionableTransition).X = chTempX;
                    }

                    object chY = null;
                    double chTempY;
                    if (refAttributesMapArguments.MapAttributeNamesToValues.TryGetValue("Y", out chY) &&
                        IFWMathHelper.TryConvertToDouble(chY, out chTempY, null, NumberStyles.Any))
                    {
                        (ScreenTransition as IPositionableTransition).Y = chTempY;
                    }
                }

                object chName = null;
                // A string under "TargetScreenName" replaces only the local copy, not the
                // property. For example, arguments holding "X" = "120" and "TargetScreenName" =
                // "Menu" set X to 120 on a positionable transition and navigate to "Menu", while
                // TargetScreenName keeps its value. Values that are not strings are ignored.
                if (refAttributesMapArguments.MapAttributeNamesToValues.TryGetValue("TargetScreenName", out chName) &&
                    chName is String)
                {
                    strTargetNameCopy = chName as String;
                }
            }

            // With a player navigation service registered, the navigation goes straight to it;
            // otherwise it is raised as an event carrying this action, its type, the resolved name
            // and the transition.
            if (ServicesLocator != null && ServicesLocator.HasService<IPlayerNavigationService>())
            {
                ServicesLocator.Resolve<IPlayerNavigationService>().GotoSpace(strTargetNameCopy, Type, ScreenTransition);
            }
            else
            {
                RaiseEvent(new Visuals.Presentation.Events.NavigationRequestedEventArgs(this, this.Type, strTargetNameCopy, ScreenTransition));
            }
        }

        /// <summary>
        /// Disposes the navigate action view model.
        /// </summary>
        public override void Dispose()
        {
            // Assigning null through the setter releases this action's reference on the transition
            // before the base class disposes.
            ScreenTransition = null;
            base.Dispose();
        }

        #endregion INavigateActionVM Members
    }
}
