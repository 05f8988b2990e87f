/*
 * Requests a flip of the presentation when invoked, raising FlipPresentationRequestedEventArgs
 * with the flip animation Duration. Duration is copied from a FlipPresentationModel when Model is
 * set and when the model reports a "Duration" change. Otherwise it stays at its one-second
 * default.
 */
using SellaNex.Assets.Attachments;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Visuals.Presentation.Events;
using System;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Describes a View model for flipping the presentation.
    /// </summary>
    public class FlipPresentationActionVM : AbstractActionVM
    {

        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                // Field initializers run before the base constructor, so the one-second default
                // already exists here. The model's Duration then replaces it whenever the model is
                // a FlipPresentationModel.
                SynchronizeVMFromModel("Duration");
            }
        }

        /// <summary>
        /// Instantiate the VM with its <see cref="ServicesLocator"/>, <see cref="AttachedObject"/> and associated <paramref name="refModel"/>
        /// </summary>
        public FlipPresentationActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, FlipPresentationModel refModel)
            : base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        /// <summary>
        /// Synchronize View Model from <see cref="Model"/> changes.
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize"></param>
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            base.SynchronizeVMFromModel(strModelPropertyNameToSynchronize);
            FlipPresentationModel flipModel = Model as FlipPresentationModel;
            if (flipModel == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Duration":
                    // The value is copied as is, so a zero or negative TimeSpan from the model is
                    // not rejected here.
                    Duration = flipModel.Duration;
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the flip animation duration.
        /// </summary>
        public TimeSpan Duration
        {
            get{ return m_refDuration; }
            set
            {
                // Equal TimeSpans are ignored, so a resent duration raises no PropertyChanged.
                if (m_refDuration != value)
                {
                    m_refDuration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// Instantiate the VM.
        /// </summary>
        public FlipPresentationActionVM()
            : base()
        {
        }

        public override void Invoke(IActionArguments refArguments)
        {
            // Duration is read at invocation time, so the latest synced value is the one sent.
            RaiseEvent(new FlipPresentationRequestedEventArgs(this, Duration));
        }

        public override void Dispose()
        {
            base.Dispose();
            Model = null;
        }

        /// <summary>
        /// This default is used when no FlipPresentationModel supplies a duration, for instance
        /// after the parameterless constructor.
        /// </summary>
        protected TimeSpan m_refDuration = TimeSpan.FromSeconds(1);
    }
}
