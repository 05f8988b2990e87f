/*
 * Base for library items in a tree view model: each carries a state view model, a services locator
 * and availability info, and each of the three setters runs a change hook, then property-changed
 * notification, then a typed event with the old and new values. UpdateState asks
 * ComputeDesiredState for a target state and swaps only when the kind of state, or an error's
 * message, differs. GetProperty and SetProperty find properties by name through Infos and report
 * failure as false instead of throwing. Dispose clears the state and the locator before disposing
 * the base.
 */
using System;
using System.ComponentModel;
using System.Security;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Infos;
using SellaNex.Assets.States;
using SellaNex.Attributes;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Common
{
    public abstract class IFWAbstractLibraryItem
        : IFWTreeViewModel
    {
        /// <summary>
        /// One static tree event shared by every instance, registered with Direct routing; the
        /// ActivityNotified add and remove accessors use it as their key.
        /// </summary>
        public static IFWTreeEvent ActivityNotifiedTreeEvent = new IFWTreeEvent("ActivityNotified", IFWRoutingMode.Direct);

        protected IFWAbstractLibraryItem() { }

        [Browsable(false)]
        public abstract IFWLibraryItemInfos Infos { get; }

        public abstract IFWCompositePartTypes PartType { get; }

        public abstract void RaiseActivityNotified();

        [IstarSync(skip = true)]
        public IFWAbstractStateVM State
        {
            get { return m_refState; }
            protected set
            {
                // The old value is kept before assignment so the hook and the event both get the
                // pair.
                IFWAbstractStateVM refOldValue = m_refState;
                if (m_refState != value)
                {
                    m_refState = value;
                    // The hook runs before the notifications, and the default hook disposes the
                    // old state, so StateChanged handlers receive an already disposed old value.
                    HandleStateChanged(refOldValue, m_refState);
                    NotifyPropertyChanged("State");
                    RaiseStateChanged(refOldValue, m_refState);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWAbstractStateVM> StateChanged;

        protected void RaiseStateChanged(IFWAbstractStateVM refOldValue, IFWAbstractStateVM refNewValue)
        {
            // Without subscribers the event field is null, so the check avoids a null invocation.
            if (StateChanged != null)
                StateChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractStateVM>(refOldValue, refNewValue));
        }

        #region ServicesLocator

        protected IIFWServicesLocator m_refServicesLocator;

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        [Browsable(false)]
        [IstarSync(skip = true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                var refOldValue = m_refServicesLocator;
                // This compares references, so assigning the same locator again runs no hook and
                // raises no events.
                if (refOldValue != value)
                {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }

            }
        }

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
        }

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue) { }

        #endregion

        #region AvailabilityInfo

        protected IFWAvailabilityInfo m_refAvailabilityInfo;

        public event IFWPropertyChangedEventHandler<IFWAvailabilityInfo> AvailabilityInfoChanged;

        public IFWAvailabilityInfo AvailabilityInfo
        {
            get { return m_refAvailabilityInfo; }
            protected set
            {
                var refOldValue = m_refAvailabilityInfo;
                // Unlike State and ServicesLocator, whether a change is accepted is an overridable
                // decision; if it returns false nothing is stored and no events fire.
                if (ValidateAvailabilityInfoChange(refOldValue, value))
                {
                    m_refAvailabilityInfo = value;
                    HandleAvailabilityInfoChanged(refOldValue, m_refAvailabilityInfo);
                    NotifyPropertyChanged("AvailabilityInfo");
                    RaiseAvailabilityInfoChanged(refOldValue, m_refAvailabilityInfo);
                }

            }
        }

        protected void RaiseAvailabilityInfoChanged(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refNewValue)
        {
            if (AvailabilityInfoChanged != null)
                AvailabilityInfoChanged(this, new IFWPropertyChangedEventArgs<IFWAvailabilityInfo>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateAvailabilityInfoChange(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refRequestedValue)
        {
            // The default accepts any change to a different reference, including a change to null.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAvailabilityInfoChanged(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refNewValue) { }

        #endregion

        public event IFWActivityNotifiedHandler ActivityNotified
        {
            // Handlers are stored by the tree view model under the shared static event key, not in
            // a delegate field of this class.
            add { AddTreeEventHandler(ActivityNotifiedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ActivityNotifiedTreeEvent, value); }
        }

        #region State Functions

        /// <summary>
        /// Starts as a nominal state, so State is not null until Dispose clears it.
        /// </summary>
        protected IFWAbstractStateVM m_refState = new IFWNominalStateVM();

        protected virtual void HandleStateChanged(IFWAbstractStateVM refOldValue, IFWAbstractStateVM refNewValue)
        {
            // The old state can be null when State is set again after being cleared.
            if (refOldValue != null)
                refOldValue.Dispose();
        }

        protected void UpdateState()
        {
            // The default always returns a new nominal instance, so subclasses override it to
            // report loading or error.
            IFWAbstractStateVM refDesiredState = ComputeDesiredState();
            if (refDesiredState is IFWNominalStateVM)
            {
                // Example: current nominal and desired nominal gives no assignment; the new
                // instance is dropped and no events fire.
                if (!(State is IFWNominalStateVM))
                    State = refDesiredState;
            }
            else if (refDesiredState is IFWErrorStateVM)
            {
                // Example: current error "A" and desired error "B" replaces the state; desired
                // error "A" keeps the current one.
                if (!(State is IFWErrorStateVM) || (State as IFWErrorStateVM).ErrorMessage != (refDesiredState as IFWErrorStateVM).ErrorMessage)
                    State = refDesiredState;
            }
            else if (refDesiredState is IFWLoadingStateVM)
            {
                if (!(State is IFWLoadingStateVM))
                    State = refDesiredState;
            }
            else
                State = refDesiredState;
        }

        protected virtual IFWAbstractStateVM ComputeDesiredState()
        {
            return new IFWNominalStateVM();
        }

        #endregion

        #region Property Get/Set Functions

        public virtual bool GetProperty(string strPropertyName, out Object refValue)
        {
            IFWPropertyInfo refInfo = Infos.GetPropertyByName(this, strPropertyName, true);

            if (refInfo != null && refInfo.HasGetMethod)
            {
                try
                {
                    // Any exception from the getter is swallowed and reported as false with a null
                    // value.
                    refValue = refInfo.GetPropertyValue(this);
                }
                catch (Exception)
                {
                    refValue = null;
                    return false;
                }

                return true;
            }

            // Reached when the name is unknown or the property has no getter.
            refValue = null;
            return false;
        }

        [IFWViewModelInterfaceMethod(Description = "Set any property of the element")]
        public virtual bool SetProperty([IFWViewModelInterfaceMethodArgument(Description = "Name of the property")] [IFWComposer(DisplayedName = "PropertyName")] string strPropertyName,
            [IFWComposer(DisplayedName = "Value")] [IFWViewModelInterfaceMethodArgument(Description = "Value of the property")] object refValue)
        {
            IFWPropertyInfo refInfo = Infos.GetPropertyByName(this, strPropertyName, true);

            if (refInfo != null && refInfo.HasSetMethod)
            {
                try
                {
                    // The value is passed through unchanged; a failure here is logged through the
                    // current ServicesLocator with high priority and turned into false.
                    refInfo.SetPropertyValue(this, refValue);
                }
                catch (Exception refException)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to set property " + strPropertyName + " with value " + refValue, refException,
                        SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                    return false;
                }
                return true;
            }

            // An unknown name or a property without a setter returns false without logging.
            return false;
        }

        #endregion
        public override void Dispose()
        {
            // Clearing State first lets the default hook dispose the current state; clearing the
            // locator raises ServicesLocatorChanged with null if one was set, before the base
            // disposal.
            State = null;
            ServicesLocator = null;
            base.Dispose();
        }
    }
}
