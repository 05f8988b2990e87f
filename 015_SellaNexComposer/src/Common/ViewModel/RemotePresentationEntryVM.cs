/*
 * Represents one remote target in a presentation menu and keeps its caption in step with the
 * remote presentation model it wraps. Setting RemotePresentation moves the targeting-change
 * subscription from the old model to the new one, then notifies bindings and raises
 * RemotePresentationChanged. When the model's targeting changes, or after the edit command hands
 * the model to the remoting manager service, PresentationCaption is re-announced and then rebuilt
 * from the current targeting on the next read. Dispose clears the model through the same setter,
 * so the subscription is released.
 */
#region Using Directives

using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using System;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public class RemotePresentationEntryVM : TargetPresentationEntryVM
    {
        #region Members

        protected RemotePresentationModel m_refRemotePresentation;
        protected IFWDelegateCommand m_refEditRemotePresentation;

        #endregion

        #region Events

        /// <summary>
        /// Raised by the RemotePresentation setter after the property notification, with the old
        /// and the new model.
        /// </summary>
        public event IFWPropertyChangedEventHandler<RemotePresentationModel> RemotePresentationChanged;

        #endregion

        #region RaiseX methods

        protected void RaiseRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            if (RemotePresentationChanged != null)
                RemotePresentationChanged(this, new IFWPropertyChangedEventArgs<RemotePresentationModel>(refOldValue, refNewValue));
        }

        #endregion Events

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #region Properties

        public RemotePresentationModel RemotePresentation
        {
            get { return m_refRemotePresentation; }
            // The order is fixed: the subscription is moved first, then the property change is
            // raised, then RemotePresentationChanged, so listeners see a model that already
            // reports its targeting changes here. Assigning the current instance does nothing.
            protected set
            {
                if(m_refRemotePresentation != value)
                {
                    var refOldValue = m_refRemotePresentation;
                    m_refRemotePresentation = value;
                    HandleRemotePresentationChanged(refOldValue, m_refRemotePresentation);

                    NotifyPropertyChanged("RemotePresentation");
                    RaiseRemotePresentationChanged(refOldValue, m_refRemotePresentation);
                }
            }
        }

        public override string PresentationCaption
        {
            // The caption is not cached, because each read rebuilds the text, so raising a
            // PresentationCaption notification is enough to refresh it.
            get { return ComputePresentationCaption(); }
        }

        public IFWDelegateCommand EditRemotePresentation
        {
            get { return m_refEditRemotePresentation; }
            set
            {
                if(m_refEditRemotePresentation != value)
                {
                    m_refEditRemotePresentation = value;
                    NotifyPropertyChanged("EditRemotePresentation");
                }
            }
        }

        #endregion

        #region Constructors

        public RemotePresentationEntryVM(IIFWServicesLocator refServicesLocator, RemotePresentationModel refPresentationDefinition)
        {
            ServicesLocator = refServicesLocator;
            // The model is assigned through the setter, so a non-null model gets the targeting
            // subscription at once, while passing null leaves the field null and raises nothing.
            RemotePresentation = refPresentationDefinition;
            EditRemotePresentation = new IFWDelegateCommand(ExecuteEditRemotePresentation);
        }

        #endregion

        #region EventHandling

        protected void OnRemotePresentationTargetingChanged(object sender, IFWPropertyChangedEventArgs<RemotePresentationTargetingModel> args)
        {
            // The targeting supplies the caption text, so re-announcing PresentationCaption makes
            // bindings read the new targeting.
            NotifyPropertyChanged("PresentationCaption");
        }

        #endregion

        #region Action handlers

        protected void ExecuteEditRemotePresentation(object refParameters)
        {
            // The edit is skipped when no remoting manager service is registered; otherwise the
            // caption is re-announced after the edit call returns, so bindings re-read it from the
            // edited model.
            if (ServicesLocator.HasService<IRemotingManagerService>()) {
                ServicesLocator.Resolve<IRemotingManagerService>().EditRemotePresentation(RemotePresentation);
                NotifyPropertyChanged("PresentationCaption");
            }
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Either side may be null, for example null to model in the constructor and model to null
        /// in Dispose.
        /// </summary>
        protected virtual void HandleRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemotePresentationTargetingChanged -= OnRemotePresentationTargetingChanged;
            }

            if(refNewValue != null)
            {
                refNewValue.RemotePresentationTargetingChanged += OnRemotePresentationTargetingChanged;
            }
        }

        /// <summary>
        /// Builds the caption from the targeting kind. Strict targeting with name "Kiosk" and no
        /// device gives "On all devices running TelveFen Experience 'Kiosk'". Returns an empty
        /// string when there is no model, no targeting, or an unknown targeting kind.
        /// </summary>
        protected string ComputePresentationCaption()
        {
            if (RemotePresentation != null && RemotePresentation.RemotePresentationTargeting != null) {
                if (RemotePresentation.RemotePresentationTargeting is RemotePresentationStrictTargetingModel) {
                    var srpm = RemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel;
                    // Trimming writes back to the targeting model itself, so reading the caption
                    // also strips leading and trailing spaces from the stored names. Only space
                    // characters are removed, and a name made only of spaces becomes empty rather
                    // than null, so it still counts as present.
                    if (srpm.PresentationName != null) {
                        srpm.PresentationName = srpm.PresentationName.TrimStart(' ');
                        srpm.PresentationName = srpm.PresentationName.TrimEnd(' ');
                    }
                    if (srpm.DeviceName != null) {
                        srpm.DeviceName = srpm.DeviceName.TrimStart(' ');
                        srpm.DeviceName = srpm.DeviceName.TrimEnd(' ');
                    }
                    // The four branches cover each null or non-null pair of the trimmed names; a
                    // name trimmed to empty counts as present and yields quotes around nothing.
                    if (srpm.PresentationName != null && srpm.DeviceName != null)
                        return "On TelveFen Experience '" + srpm.PresentationName + "' running on device '" + srpm.DeviceName + "'";
                    else if (srpm.PresentationName != null && srpm.DeviceName == null)
                        return "On all devices running TelveFen Experience '" + srpm.PresentationName + "'";
                    else if (srpm.PresentationName == null && srpm.DeviceName != null)
                        return "On all TelveFen Experiences running on device '" + srpm.DeviceName + "'";
                    else
                        return "On all TelveFen Experiences running on all devices";
                }
                else if (RemotePresentation.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel) {
                    var armpm = RemotePresentation.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel;
                    // The single combined name gets the same in-place trimming as in the strict
                    // case.
                    if (armpm.PresentationOrDeviceName != null) {
                        armpm.PresentationOrDeviceName = armpm.PresentationOrDeviceName.TrimStart(' ');
                        armpm.PresentationOrDeviceName = armpm.PresentationOrDeviceName.TrimEnd(' ');
                    }
                    if (armpm.PresentationOrDeviceName != null)
                        return "On experience or device named '" + armpm.PresentationOrDeviceName + "'";
                    else
                        return "On all experiences running on all devices";
                }
            }
            return "";
        }

        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Method to properly dispose everything created by this ViewModel
        /// </summary>
        public override void Dispose()
        {
            // Going through the setter unsubscribes from the old model's targeting event and
            // notifies listeners with a null new value before the base disposal runs.
            RemotePresentation = null;
            base.Dispose();
        }
        #endregion IDisposable implementation
    }
}
