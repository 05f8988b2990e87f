/*
 * Backs a dialog for choosing which remote presentation a RemotePresentationModel targets, either
 * by presentation name, device name, or by leaving either one open to all. Two text properties and
 * four radio-style flags are kept in step through the Handle…Changed hooks that every setter
 * calls, so typing a name selects its "named" option and checking an "all" option clears the name.
 * The constructor seeds these from an existing model, if given. ExecuteSubmitCommand then writes a
 * strict targeting built from the current names into Result, creating and registering a new model
 * in the presentation service when none was passed in.
 */
using System;
using System.Windows.Input;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Pending edits live in the view-model fields until submit; Result is only modified inside
    /// ExecuteSubmitCommand, apart from being assigned the existing model in the constructor.
    /// </summary>
    public class RemotePresentationEditionDialogVM : WindowContent
    {
        #region Fields

            /// <summary>
            /// Both name fields start as "" rather than null, so a dialog opened without a model
            /// has blank names and the constructor's IsNullOrWhiteSpace checks select the "all"
            /// options.
            /// </summary>
            protected string m_refPresentationName = "";
            protected string m_refDeviceName = "";
            /// <summary>
            /// All four flags start false, which makes the constructor's assignments real changes
            /// whenever they set true, so their handlers and notifications run.
            /// </summary>
            protected bool? m_refIsAllPresentationsButtonChecked = false;
            protected bool? m_refIsNamedPresentationButtonChecked = false;
            protected bool? m_refIsAllDevicesButtonChecked = false;
            protected bool? m_refIsNamedDeviceButtonChecked = false;

        #endregion Fields
        #region Events

            public event IFWPropertyChangedEventHandler<string> PresentationNameChanged;

            #region Helpers (RaiseXXX)

            /// <summary>
            /// Checking for null first avoids invoking a delegate when nobody has subscribed; the
            /// same pattern is used by every Raise helper below.
            /// </summary>
            protected void RaisePresentationNameChanged(string refOldValue, string refNewValue)
            {
                if (this.PresentationNameChanged != null)
                {
                    this.PresentationNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
                }
            }

            #endregion Helpers (RaiseXXX)

            public event IFWPropertyChangedEventHandler<string> DeviceNameChanged;

            #region Helpers (RaiseXXX)

            protected void RaiseDeviceNameChanged(string refOldValue, string refNewValue)
            {
                if (this.DeviceNameChanged != null)
                {
                    this.DeviceNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
                }
            }

            #endregion Helpers (RaiseXXX)

            public event IFWPropertyChangedEventHandler<bool?> IsAllPresentationsButtonCheckedChanged;

            #region Helpers (RaiseXXX)

            protected void RaiseIsAllPresentationsButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
                if (this.IsAllPresentationsButtonCheckedChanged != null)
                {
                    this.IsAllPresentationsButtonCheckedChanged(this, new IFWPropertyChangedEventArgs<bool?>(refOldValue, refNewValue));
                }
            }

            #endregion Helpers (RaiseXXX)

            public event IFWPropertyChangedEventHandler<bool?> IsNamedPresentationButtonCheckedChanged;

            #region Helpers (RaiseXXX)

            protected void RaiseIsNamedPresentationButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
                if (this.IsNamedPresentationButtonCheckedChanged != null)
                {
                    this.IsNamedPresentationButtonCheckedChanged(this, new IFWPropertyChangedEventArgs<bool?>(refOldValue, refNewValue));
                }
            }

            #endregion Helpers (RaiseXXX)

            public event IFWPropertyChangedEventHandler<bool?> IsAllDevicesButtonCheckedChanged;

            #region Helpers (RaiseXXX)

            protected void RaiseIsAllDevicesButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
                if (this.IsAllDevicesButtonCheckedChanged != null)
                {
                    this.IsAllDevicesButtonCheckedChanged(this, new IFWPropertyChangedEventArgs<bool?>(refOldValue, refNewValue));
                }
            }

            #endregion Helpers (RaiseXXX)

            public event IFWPropertyChangedEventHandler<bool?> IsNamedDeviceButtonCheckedChanged;

            #region Helpers (RaiseXXX)

            protected void RaiseIsNamedDeviceButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
                if (this.IsNamedDeviceButtonCheckedChanged != null)
                {
                    this.IsNamedDeviceButtonCheckedChanged(this, new IFWPropertyChangedEventArgs<bool?>(refOldValue, refNewValue));
                }
            }

            #endregion Helpers (RaiseXXX)

        #endregion Events
        #region Methods (Constructors)

            /// <summary>
            /// Passing no model, or one whose targeting is neither strict nor ambiguous, leaves
            /// Result null, so submit will create and add a new RemotePresentationModel.
            /// </summary>
            public RemotePresentationEditionDialogVM(IIFWServicesLocator refServicesLocator, RemotePresentationModel refExistingModel = null)
                : base(WindowType.Normal)
            {
                this.Title = "Remote TelveFen Experience selector";

                this.ServicesLocator = refServicesLocator;

                // With strict targeting both names are copied, and null names become "" so the
                // view and the whitespace checks never see null.
                if (refExistingModel != null && refExistingModel.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
                {
                    this.Result = refExistingModel;
                    this.PresentationName = (refExistingModel.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).PresentationName != null ?
                                            (refExistingModel.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).PresentationName : "";
                    this.DeviceName = (refExistingModel.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).DeviceName != null ?
                                            (refExistingModel.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).DeviceName : "";
                }
                else if (refExistingModel != null && refExistingModel.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
                {
                    // Ambiguous targeting carries a single name that could be either a
                    // presentation or a device; it is shown as the presentation name and the
                    // device name is cleared.
                    this.Result = refExistingModel;
                    this.PresentationName = (refExistingModel.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName != null ?
                                            (refExistingModel.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName : "";
                    this.DeviceName = "";
                }

                // The name setters above have already checked the "named" options through their
                // handlers; these lines also cover blank names. Example: PresentationName "Lobby"
                // and DeviceName "" give presentations named, devices all.
                this.IsAllPresentationsButtonChecked = String.IsNullOrWhiteSpace(this.PresentationName);
                this.IsNamedPresentationButtonChecked = !String.IsNullOrWhiteSpace(this.PresentationName);
                this.IsAllDevicesButtonChecked = String.IsNullOrWhiteSpace(this.DeviceName);
                this.IsNamedDeviceButtonChecked = !String.IsNullOrWhiteSpace(this.DeviceName);
            }

        #endregion Methods (Constructors)
        #region Properties (view)
        #region Bindings to view

            public String PresentationName
            {
                get { return m_refPresentationName; }
                // Every setter follows the same order: store the value, run the Handle hook, raise
                // PropertyChanged, then raise the typed event, so cascaded changes made by the
                // hook are notified before this property's own notification.
                set
                {
                    string refOldValue = m_refPresentationName;
                    // The equality guard stops the mutual updates between names and flags from
                    // recursing, because reassigning an unchanged value does nothing.
                    if (m_refPresentationName != value)
                    {
                        m_refPresentationName = value;
                            
                        HandlePresentationNameChanged(refOldValue, m_refPresentationName);
                        NotifyPropertyChanged("PresentationName");
                        RaisePresentationNameChanged(refOldValue, m_refPresentationName);
                    }
                }
            }


            public String DeviceName
            {
                get { return m_refDeviceName; }
                set
                {
                    string refOldValue = m_refDeviceName;
                    if (m_refDeviceName != value)
                    {
                        m_refDeviceName = value;
                            
                        HandleDeviceNameChanged(refOldValue, m_refDeviceName);
                        NotifyPropertyChanged("DeviceName");
                        RaiseDeviceNameChanged(refOldValue, m_refDeviceName);
                    }
                }
            }

            
            /// <summary>
            /// Setting this to true clears PresentationName through
            /// HandleIsAllPresentationsButtonCheckedChanged; setting it to false has no side
            /// effect.
            /// </summary>
            public bool? IsAllPresentationsButtonChecked
            {
                get { return m_refIsAllPresentationsButtonChecked; }
                set
                {
                    bool? refOldValue = m_refIsAllPresentationsButtonChecked;
                    if (m_refIsAllPresentationsButtonChecked != value)
                    {
                        m_refIsAllPresentationsButtonChecked = value;
                            
                        HandleIsAllPresentationsButtonCheckedChanged(refOldValue, m_refIsAllPresentationsButtonChecked);
                        NotifyPropertyChanged("IsAllPresentationsButtonChecked");
                        RaiseIsAllPresentationsButtonCheckedChanged(refOldValue, m_refIsAllPresentationsButtonChecked);
                    }
                }
            }

            
            public bool? IsNamedPresentationButtonChecked
            {
                get { return m_refIsNamedPresentationButtonChecked; }
                set
                {
                    bool? refOldValue = m_refIsNamedPresentationButtonChecked;
                    if (m_refIsNamedPresentationButtonChecked != value)
                    {
                        m_refIsNamedPresentationButtonChecked = value;
                            
                        HandleIsNamedPresentationButtonCheckedChanged(refOldValue, m_refIsNamedPresentationButtonChecked);
                        NotifyPropertyChanged("IsNamedPresentationButtonChecked");
                        RaiseIsNamedPresentationButtonCheckedChanged(refOldValue, m_refIsNamedPresentationButtonChecked);
                    }
                }
            }

            public bool? IsAllDevicesButtonChecked
            {
                get { return m_refIsAllDevicesButtonChecked; }
                set
                {
                    bool? refOldValue = m_refIsAllDevicesButtonChecked;
                    if (m_refIsAllDevicesButtonChecked != value)
                    {
                        m_refIsAllDevicesButtonChecked = value;
                            
                        HandleIsAllDevicesButtonCheckedChanged(refOldValue, m_refIsAllDevicesButtonChecked);
                        NotifyPropertyChanged("IsAllDevicesButtonChecked");
                        RaiseIsAllDevicesButtonCheckedChanged(refOldValue, m_refIsAllDevicesButtonChecked);
                    }
                }
            }
            
            public bool? IsNamedDeviceButtonChecked
            {
                get { return m_refIsNamedDeviceButtonChecked; }
                set
                {
                    bool? refOldValue = m_refIsNamedDeviceButtonChecked;
                    if (m_refIsNamedDeviceButtonChecked != value)
                    {
                        m_refIsNamedDeviceButtonChecked = value;
                            
                        HandleIsNamedDeviceButtonCheckedChanged(refOldValue, m_refIsNamedDeviceButtonChecked);
                        NotifyPropertyChanged("IsNamedDeviceButtonChecked");
                        RaiseIsNamedDeviceButtonCheckedChanged(refOldValue, m_refIsNamedDeviceButtonChecked);
                    }
                }
            }

            #endregion Bindings to view
        #endregion Properties (view)
        #region Properties (model)

            /// <summary>
            /// Holds the model passed in or the one created at submit; the protected setter keeps
            /// callers from replacing it.
            /// </summary>
            public RemotePresentationModel Result
            {
                get;
                protected set;
            }

            /// <summary>
            /// Used to resolve the presentation service and for undo recording during submit.
            /// </summary>
            public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion Properties (model)
        #region Methods (protected, read & write)
        #region Events handlers

            /// <summary>
            /// Declared for the view to listen to; nothing in this class raises it.
            /// </summary>
            public event EventHandler CloseRequested;

            #region Helpers (RaiseXXX)

            protected void RaiseCloseRequested()
            {
                if (this.CloseRequested != null)
                {
                    this.CloseRequested(this, new EventArgs());
                }
            }

            #endregion Helpers (RaiseXXX)

        #endregion
        #region Methods without istance modification

        #region From IVisualContent interface

            /// <summary>
            /// Blank names are stored as null, meaning no restriction on that side, so "  " and ""
            /// both end up as null in the targeting.
            /// </summary>
            protected override void ExecuteSubmitCommand(object objArguments)
            {
                string refDeviceName = String.IsNullOrWhiteSpace(DeviceName) ? null : DeviceName;
                string refPresentationName = String.IsNullOrWhiteSpace(PresentationName) ? null : PresentationName;

                // The model creation and the targeting change happen between the start and stop of
                // one recorded undo action.
                UndoHelper.TryStartActionRecording(ServicesLocator, "A new remote presentation", null, false);

                // A new model is added to the presentation's RemotePresentations list only once;
                // an existing model is edited in place and not added again.
                if (this.Result == null)
                {
                    this.Result = new RemotePresentationModel();
                    this.ServicesLocator.Resolve<IPresentationService>().PresentationModel.RemotePresentations.Add(this.Result);
                }
                
                // The targeting is always replaced with a strict model, so a model that was loaded
                // with ambiguous targeting becomes strict, with its single name as the
                // presentation name.
                this.Result.RemotePresentationTargeting = new RemotePresentationStrictTargetingModel
                                                                {
                                                                    DeviceName = refDeviceName,
                                                                    PresentationName = refPresentationName
                                                                };

                UndoHelper.TryStopActionRecording(this.ServicesLocator, null);

                // The base submit runs only after the model is updated and the undo recording is
                // stopped.
                base.ExecuteSubmitCommand(objArguments);
            }

            #endregion From IVisualContent interface

            /// <summary>
            /// Only a non-blank name switches the options to "named"; clearing the text leaves the
            /// flags as they were.
            /// </summary>
            protected virtual void HandlePresentationNameChanged(string refOldValue, string refNewValue)
            {
                if (!String.IsNullOrWhiteSpace(this.PresentationName))
                {
                    this.IsAllPresentationsButtonChecked = false;
                    this.IsNamedPresentationButtonChecked = true;
                }

                // Asks WPF to re-evaluate command CanExecute states, since a command's
                // availability may depend on the names just edited.
                CommandManager.InvalidateRequerySuggested();
            }

            protected virtual void HandleDeviceNameChanged(string refOldValue, string refNewValue)
            {
                if (!String.IsNullOrWhiteSpace(this.DeviceName))
                {
                    this.IsAllDevicesButtonChecked = false;
                    this.IsNamedDeviceButtonChecked = true;
                }

                CommandManager.InvalidateRequerySuggested();
            }

            protected virtual void HandleIsAllPresentationsButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
                // Reads .Value directly, so this relies on the flag being set to true or false,
                // not null.
                if (refNewValue.Value)
                {
                    this.PresentationName = "";
                }
            }

            /// <summary>
            /// Intentionally empty hook that subclasses may override; unchecking "named" does not
            /// check "all" here.
            /// </summary>
            protected virtual void HandleIsNamedPresentationButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
            }

            /// <summary>
            /// Mirrors the presentation handler: checking "all devices" blanks DeviceName, and
            /// because the blank name does not change the flags, the update stops there.
            /// </summary>
            protected virtual void HandleIsAllDevicesButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
                if (refNewValue.Value)
                {
                    this.DeviceName = "";
                }
            }

            /// <summary>
            /// Empty override point, like its presentation counterpart.
            /// </summary>
            protected virtual void HandleIsNamedDeviceButtonCheckedChanged(bool? refOldValue, bool? refNewValue)
            {
            }

        #endregion Methods without istance modification
        #endregion Methods (protected, read & write)
    }
}
