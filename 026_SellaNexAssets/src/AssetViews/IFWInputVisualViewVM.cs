using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.Commands;
using SellaNex.Assets.Infos;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.AssetViews
{
    /// <summary>
    /// input visual's view view model
    /// (see <seealso cref="IFWAbstractContainableViewVM"/>)
    /// </summary>
    public class IFWInputVisualViewVM : IFWAbstractContainableViewVM
    {
        /// <summary>
        /// input provider info's from type
        /// </summary>
        public override IFWLibraryItemInfos Infos
        {
            // Infos are looked up from the runtime type, so a subclass gets the infos registered
            // for its own type rather than for this base class.
            get { return IFWInputVisualViewInfos.GetInfosForType(GetType()); }
        }

        /// <summary>
        /// part type
        /// </summary>
        public override IFWCompositePartTypes PartType
        {
            // Always Visual for this class and for subclasses that do not override it.
            get { return IFWCompositePartTypes.Visual; }
        }

        #region <Data>

        #region " Context "

        /// <summary>
        /// request context on asset
        /// </summary>
        protected IFWInputRequestContext m_refContext;

        /// <summary>
        /// rasie property change and invoke hooks
        /// </summary>
        public IFWInputRequestContext Context
        {
            get
            {
                return m_refContext;
            }

            set
            {
                var refOldValue = m_refContext;
                // The default check compares with != on the declared type, so assigning the same
                // reference is ignored and raises nothing. Overrides can also veto a real change,
                // and then the field keeps its old value.
                if (ValidateContextChange(refOldValue, value))
                {
                    m_refContext = value;
                    // The hook runs after the field is set but before any notification, so a
                    // subclass can adjust state that the PropertyChanged and ContextChanged
                    // listeners will then see.
                    HandleContextChanged(refOldValue, m_refContext);
                    NotifyPropertyChanged("Context");
                    // The typed event comes after the generic property notification, and both
                    // carry the value just stored.
                    RaiseContextChanged(refOldValue, m_refContext);
                }
            }
        }

        /// <summary>
        /// notifiers listeners about Value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInputRequestContext> ContextChanged;

        /// <summary>
        /// shortcut for invoking event
        /// </summary>
        protected void RaiseContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            // The event is read twice. If the last handler is removed between the check and the
            // call on another thread, the invocation can throw.
            if (ContextChanged != null)
                ContextChanged(this, new IFWPropertyChangedEventArgs<IFWInputRequestContext>(refOldValue, refNewValue));
        }

        /// <summary>
        /// return true if context change should or not be applied
        /// if return false Context is unchanged
        /// </summary>
        protected virtual bool ValidateContextChange(IFWInputRequestContext refOldValue, IFWInputRequestContext refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// behaviour when context changed
        /// </summary>
        protected virtual void HandleContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
        }

        #endregion

        #region " Size "

        /// <summary>
        /// asked visual size on scene
        /// </summary>
        protected IFWSize m_refDesiredSize;

        /// <summary>
        /// rasie property change and invoke hooks
        /// </summary>
        public IFWSize DesiredSize
        {
            get
            {
                return m_refDesiredSize;
            }

            set
            {
                var refOldValue = m_refDesiredSize;
                // Same rule as Context: with the default check, an equal reference means no hook
                // and no events. Whether an equal but distinct IFWSize counts as a change depends
                // on how that type defines !=.
                if (ValidateDesiredSizeChange(refOldValue, value))
                {
                    m_refDesiredSize = value;
                    // The hook runs before notifications, matching the order used for Context.
                    HandleDesiredSizeChanged(refOldValue, m_refDesiredSize);
                    NotifyPropertyChanged("DesiredSize");
                    RaiseDesiredSizeChanged(refOldValue, m_refDesiredSize);
                }
            }
        }

        /// <summary>
        /// notifiers listeners about Value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSize> DesiredSizeChanged;

        /// <summary>
        /// shortcut for invoking event
        /// </summary>
        protected void RaiseDesiredSizeChanged(IFWSize refOldValue, IFWSize refNewValue)
        {
            if (DesiredSizeChanged != null)
                DesiredSizeChanged(this, new IFWPropertyChangedEventArgs<IFWSize>(refOldValue, refNewValue));
        }

        /// <summary>
        /// return true if size change should or not be applied
        /// if return false Size is unchanged
        /// </summary>
        protected virtual bool ValidateDesiredSizeChange(IFWSize refOldValue, IFWSize refRequestedValue)
        {
            // Overriding this to always return true makes every assignment raise both
            // notifications, even when the value is the same.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// behaviour when size changed
        /// </summary>
        protected virtual void HandleDesiredSizeChanged(IFWSize refOldValue, IFWSize refNewValue)
        {
        }

        #endregion

        #endregion

        #region <Methods>

        /// <summary>
        /// send command to context
        /// </summary>       
        public void SendInputCommand(IIFWInputCommand refCommand)
        {
            // Without the invocation service nothing is queued and the command is lost. Only an
            // error entry is written and no exception reaches the caller.
            if (this.ServicesLocator.HasService<IIFWInvokationService>())
            {
                var refInvokationService = this.ServicesLocator.Resolve<IIFWInvokationService>();
                // The null checks run inside the queued action, so they see Context as it is when
                // the main thread runs it, not when the command was sent. A Context replaced or
                // cleared in between gets the command or drops it.
                refInvokationService.InvokeOnMainThread(() =>
                {
                    // A null command, a null Context or a Context without RequestSource is dropped
                    // silently here, with no log entry.
                    if (refCommand != null && Context != null && Context.RequestSource != null)
                        Context.RequestSource.HandleInputCommand(refCommand);
                }, IFWInvokationPriorities.eNormal);
            }
            else
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't send input command because there is no IIFWInvokationService service added to ServicesLocator !", IFWLogPriority.Medium);
        }

        #endregion
    }
}
