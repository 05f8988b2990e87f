/*
 * Wraps one catalog descriptor file for the UI and keeps a list of its external assets in step
 * with that descriptor. The constructor stores the file name and local path, then reads the
 * descriptor through the descriptor manager it resolves from the services locator. Each time
 * Descriptor is set, HandleDescriptorChanged copies the Name, rebuilds ExternalAssets and moves
 * the obsolete-notification subscription from the old descriptor to the new one. When a descriptor
 * reports itself obsolete, a reload is queued on the main thread, and its result is assigned back
 * to Descriptor. Dispose sets Descriptor to null, which unsubscribes and empties the list.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.Common
{
    public class DesignCatalogVM : IFWViewModel
    {
        #region Attributes
        /// <summary>
        /// Kept so that the obsolete-notification handler and GetCatalogFileReference can resolve
        /// services long after the constructor has returned.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        protected string m_refName;
        public string Name
        {
            get { return m_refName; }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;

                    NotifyPropertyChanged("Name");
                }
            }
        }

        protected string m_refLocalPath;
        public string LocalPath
        {
            get { return m_refLocalPath; }
            set
            {
                // The old value is captured before the assignment so that HandleLocalPathChanged
                // receives both the previous path and the new one.
                string refOldValue = m_refLocalPath;
                if (m_refLocalPath != value)
                {
                    m_refLocalPath = value;

                    HandleLocalPathChanged(refOldValue, m_refLocalPath);
                    NotifyPropertyChanged("LocalPath");
                }
            }
        }

        protected string m_refFileName;
        public string FileName
        {
            get { return m_refFileName; }
            set
            {
                if (m_refFileName != value)
                {
                    m_refFileName = value;

                    NotifyPropertyChanged("FileName");
                }
            }
        }

        protected string m_refIcon;
        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;

                    NotifyPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// Each item is built with this catalog as its owner, and the list is rebuilt in place by
        /// HandleDescriptorChanged rather than replaced.
        /// </summary>
        protected List<DesignCatalogExternalAssetVM> m_refExternalAssets = null;
        public List<DesignCatalogExternalAssetVM> ExternalAssets
        {
            get { return m_refExternalAssets; }
            set
            {
                if (m_refExternalAssets != value)
                {
                    m_refExternalAssets = value;

                    NotifyPropertyChanged("ExternalAssets");
                }
            }
        }

        protected IIFWExternalAssetDescriptor m_refDescriptor = null;
        public IIFWExternalAssetDescriptor Descriptor
        {
            get { return m_refDescriptor; }
            set
            {
                // Interfaces cannot overload ==, so this compares references, and assigning the
                // same descriptor instance again does nothing.
                IIFWExternalAssetDescriptor refOldValue = m_refDescriptor;
                if (m_refDescriptor != value)
                {
                    m_refDescriptor = value;
                    // Name and ExternalAssets are rebuilt before the property notification and the
                    // DescriptorChanged event. Any listener therefore already sees the assets of
                    // the new descriptor.
                    HandleDescriptorChanged(refOldValue, m_refDescriptor);

                    NotifyPropertyChanged("Descriptor");
                    RaiseDescriptorChanged(refOldValue, m_refDescriptor);
                }
            }
        }

        /// <summary>
        /// Raised after the PropertyChanged notification and carries both the old and the new
        /// descriptor, so a handler can detach from the one being replaced.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWExternalAssetDescriptor> DescriptorChanged;
        protected void RaiseDescriptorChanged(IIFWExternalAssetDescriptor refOldValue, IIFWExternalAssetDescriptor refNewValue)
        {
            if (null != DescriptorChanged)
            {
                DescriptorChanged(this, new IFWPropertyChangedEventArgs<IIFWExternalAssetDescriptor>(refOldValue, refNewValue));
            }
        }
        #endregion //Attributes

        #region Constructors
        public DesignCatalogVM(IIFWServicesLocator refServicesLocator, string strCompleteFileName, string strLocalPath)
        {
            m_refServicesLocator = refServicesLocator;
            this.FileName = System.IO.Path.GetFileName(strCompleteFileName);
            this.LocalPath = strLocalPath;
            // The list must exist before Descriptor is assigned, because HandleDescriptorChanged
            // adds the new descriptor's assets to it.
            this.ExternalAssets = new List<DesignCatalogExternalAssetVM>();
        
            this.Descriptor = refServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>().ReadDescriptor(new Uri(strCompleteFileName), false);
           
        } 
        
        #endregion //Constructors

        #region Methods non public
        /// <summary>
        /// Detaching from the old descriptor first keeps a replaced descriptor from reaching this
        /// object through its obsolete event. When the new value is null, the list is emptied but
        /// Name keeps its last value.
        /// </summary>
        protected virtual void HandleDescriptorChanged(IIFWExternalAssetDescriptor refOldValue, IIFWExternalAssetDescriptor refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DescriptorObsoleteNotified -= new DescriptorPathEventHandler(OnDescriptorObsoleteNotified);

                this.ExternalAssets.Clear();
            }

            if (refNewValue != null)
            {
                this.Name = refNewValue.Name;

                refNewValue.DescriptorObsoleteNotified += new DescriptorPathEventHandler(OnDescriptorObsoleteNotified);


                // This list must be non-null, since a foreach over null throws
                // NullReferenceException.
                List<IFWExternalAssetSummary> listAvailableExternalAssets = refNewValue.GetAvailableExternalAssets();
                foreach (IFWExternalAssetSummary eachAvailableExternalAsset in listAvailableExternalAssets)
                {
                    this.ExternalAssets.Add(new DesignCatalogExternalAssetVM(this, eachAvailableExternalAsset));
                }
            }
        }

        protected void HandleLocalPathChanged(string refOldValue, string refNewValue)
        {
        }
        
        /// <summary>
        /// The sender must be the descriptor itself, otherwise nothing happens. The same applies
        /// when no invocation service is registered.
        /// </summary>
        protected void OnDescriptorObsoleteNotified(object sender, DescriptorPathEventArgs eventArgs)
        {
            IIFWExternalAssetDescriptor obsoleteDescriptor = sender as IIFWExternalAssetDescriptor;
            if (obsoleteDescriptor != null && m_refServicesLocator.HasService<IIFWInvokationService>())
            {
                // The workspace checks run when the action executes on the main thread, not when
                // the notification arrives.
                Action actionToExecute = () =>
                {
                    IWorkspaceLayoutManager currentManager = m_refServicesLocator.Resolve<IWorkspaceLayoutManager>();

                    // While the workspace is loading or closed, no reload is attempted and the
                    // obsolete descriptor stays assigned.
                    if (!(currentManager.CurrentState is WorkspaceLoadingState) &&
                        !(currentManager.CurrentState is WorkspaceClosedState) &&
                        this.m_refServicesLocator.HasService<IIFWExternalAssetDescriptorManager>())
                    {
                        try
                        {
                            // A new path given by the notification takes precedence. Otherwise the
                            // same source is read again.
                            if (!string.IsNullOrEmpty(eventArgs.NewDescriptorPath))
                            {
                                Uri newDescriptorUri = new Uri(eventArgs.NewDescriptorPath);
                                // Assigning here goes through the setter, which unsubscribes from
                                // the obsolete descriptor and rebuilds ExternalAssets from the new
                                // one.
                                this.Descriptor =
                                    this.m_refServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>()
                                        .ReadDescriptor(newDescriptorUri, false);
                            }
                            else
                            {
                                this.Descriptor =
                                    this.m_refServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>()
                                        .ReadDescriptor(obsoleteDescriptor.Source, false);
                            }
                        }
                        catch (Exception exception)
                        {
                            // If reading fails, Descriptor is left unchanged and stays subscribed
                            // to the obsolete one. The failure is logged at high priority and,
                            // when an error service exists, reported with the source and message.
                            IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "Error reloading descriptor", exception, ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                            if (this.m_refServicesLocator.HasService<ServicesLocator.Interfaces.Error.IIFWErrorService>())
                            {
                                this.m_refServicesLocator.Resolve<ServicesLocator.Interfaces.Error.IIFWErrorService>().NotifyError("Error reading descriptor from " + obsoleteDescriptor.Source + " : " + exception.Message);
                            }
                        }
                    }
                };

                m_refServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(actionToExecute, IFWInvokationPriorities.eHigh);
            }
        }
        #endregion //Methods non public

        #region methods public
        /// <summary>
        /// LocalPath must end with a separator. Example: LocalPath "widgets/" and FileName
        /// "cat.json" give "InterfaceAssets/widgets/cat.json". A null LocalPath concatenates as
        /// empty and gives "InterfaceAssets/cat.json".
        /// </summary>
        public DataUriValueModel GetCatalogFileReference()
        {
            DataUriValueModel catalogFileReference = new DataUriValueModel();
            catalogFileReference.ServicesLocator = m_refServicesLocator;
            catalogFileReference.DataRelativePath = "InterfaceAssets/" + this.LocalPath + this.FileName;

            return catalogFileReference;
        }

        /// <summary>
        /// Returns the first asset whose summary Name equals the given string, compared
        /// case-sensitively, or null when none matches.
        /// </summary>
        public DesignCatalogExternalAssetVM GetExternalAsset(string strExternalAssetType)
        {
            return this.ExternalAssets.Where((item) => 
                {
                    return item.Summary.Name == strExternalAssetType;
                }).FirstOrDefault();
        }

        public override void Dispose()
        {
            FileName = null;
            LocalPath = null;

            // Setting null runs HandleDescriptorChanged, which detaches from the descriptor's
            // obsolete event and clears ExternalAssets before the base disposal.
            Descriptor = null;

            base.Dispose();
        }

        protected int m_nDesignLibraryItemPlugInID = -1; 
	    #endregion //methods public
    }
}
