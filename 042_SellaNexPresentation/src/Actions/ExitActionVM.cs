/*
 * Asks the application to close when invoked, with no settings of its own beyond the base action's
 * Delay. Invoke does not raise the close request directly but queues it on the WPF application
 * dispatcher.
 */
using SellaNex.Assets.Attachments;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.ServicesLocator.Interfaces;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Describes a View model for exiting the presentation.
    /// </summary>
    public class ExitActionVM : AbstractActionVM
    {
        /// <summary>
        /// This adds nothing to the base, which subscribes to the model and syncs Delay.
        /// </summary>
        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Instantiate the VM with its <see cref="ServicesLocator"/>, <see cref="AttachedObject"/> and associated <paramref name="refModel"/>
        /// </summary>
        public ExitActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, ExitModel refModel)
            : base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        /// <summary>
        /// Instantiate the VM.
        /// </summary>
        public ExitActionVM()
            : base()
        {
        }

        public override void Invoke(IActionArguments refArguments)
        {
            // Background priority lets pending dispatcher work at higher priorities run first, and
            // Invoke returns before CloseApplicationRequestedTreeEvent is raised.
            // Application.Current must be non-null here.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart( () =>
            {
                RaiseEvent(new IFWTreeEventArgs(IFWCommonEvents.CloseApplicationRequestedTreeEvent, this));
            }));
        }

        public override void Dispose()
        {
            base.Dispose();
            Model = null;
        }
    }
}
