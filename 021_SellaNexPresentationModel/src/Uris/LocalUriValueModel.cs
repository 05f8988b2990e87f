/*
 * Produces an absolute URI as Data from the player runtime status service's local folder plus a
 * relative path set on this model. UpdateData rebuilds it when the relative path changes, the
 * service is replaced, or the service reports a new local path. The runtime data path plays no
 * part here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Services;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Markup;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.Uris
{
    public class LocalUriValueModel : UriValueModel
    {
        #region Data property

        /// <summary>
        /// The last URI built by UpdateData. Only UpdateData assigns it.
        /// </summary>
        protected object m_refData = null;

        public override object Data
        {
            get { return m_refData; }
        }

        #endregion

        #region LocalRelativePath property

        /// <summary>
        /// Path appended to the runtime local folder. While it is null, Data stays null.
        /// </summary>
        protected string m_strLocalRelativePath = null;

        public string LocalRelativePath
        {
            get { return m_strLocalRelativePath; }
            set
            {
                string refOldValue = m_strLocalRelativePath;

                if (ValidateLocalPathChange(refOldValue, value))
                {
                    // Stored as given, without interning.
                    m_strLocalRelativePath = value;

                    HandleLocalPathChanged(refOldValue, m_strLocalRelativePath);
                    NotifyPropertyChanged("LocalRelativePath", refOldValue, value);

                    RaiseLocalRelativePathChanged(refOldValue, m_strLocalRelativePath);
                    // Rebuilding last makes DataChanged follow LocalRelativePathChanged.
                    UpdateData();
                }
            }
        }

        #endregion

        #region LocalRelativePathChanged event

        private IFWPropertyChangedEventHandler<string> m_dLocalRelativePathChangedHandler = null;

        /// <summary>
        /// Subscribes and unsubscribes with compare-exchange retry loops, so concurrent callers
        /// cannot overwrite each other's change to the delegate field.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LocalRelativePathChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<string> dPreviousHandler;
                IFWPropertyChangedEventHandler<string> dCurrentHandler = m_dLocalRelativePathChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<string> dNewHandler =
                        (IFWPropertyChangedEventHandler<string>)
                        Delegate.Combine(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dLocalRelativePathChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<string> dPreviousHandler;
                IFWPropertyChangedEventHandler<string> dCurrentHandler = m_dLocalRelativePathChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<string> dNewHandler =
                        (IFWPropertyChangedEventHandler<string>)
                        Delegate.Remove(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dLocalRelativePathChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }
        }

        /// <summary>
        /// Skipped without subscribers. It passes the old and new relative paths.
        /// </summary>
        protected void RaiseLocalRelativePathChanged(string refOldValue, string refNewValue)
        {
            if (m_dLocalRelativePathChangedHandler != null)
            {
                m_dLocalRelativePathChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Only the local path feeds Data, so this is the only service event handled.
        /// </summary>
        private void OnRuntimeLocalPathChanged(object sender, SellaNex.Events.IFWGenericEventArgs<string> e)
        {
            UpdateData();
        }

        #endregion

        #region Handles property change

        /// <summary>
        /// String inequality compares contents. The same text, or null over null, is no change.
        /// </summary>
        protected virtual bool ValidateLocalPathChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleLocalPathChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Handles the changes of the PlayerRuntimeStatusService property.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the PlayerRuntimeStatusService property.
        /// </param>
        /// <param name="refNewValue">
        /// The new value of the PlayerRuntimeStatusService property.
        /// </param>
        protected override void HandlePlayerRuntimeStatusServiceChanged(IPlayerRuntimeStatusService refOldValue,
            IPlayerRuntimeStatusService refNewValue)
        {
            // Moves the single subscription from the old service to the new one, so a replaced
            // service no longer triggers rebuilds.
            base.HandlePlayerRuntimeStatusServiceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                //
                // Unregister from reference status service events.
                //

                refOldValue.RuntimeLocalPathChanged -= OnRuntimeLocalPathChanged;
            }

            if (refNewValue != null)
            {
                //
                // Register to player runtime status service events.
                //
                refNewValue.RuntimeLocalPathChanged += OnRuntimeLocalPathChanged;
            }

            // Rebuilds Data immediately to reflect the new service or its absence.
            UpdateData();
        }

        /// <summary>
        /// Data is reset first; if the service, local folder or relative path is missing it stays
        /// null and DataChanged is raised only when Data held a value before.
        /// </summary>
        protected void UpdateData()
        {
            // Reset the data URI.
            object refOldData = m_refData;
            // Clearing first leaves Data null for any missing input or failed build.
            m_refData = null;

            // Needs the service, its local folder and a relative path. Any of them being null
            // skips the build.
            if (PlayerRuntimeStatusService != null &&
                PlayerRuntimeStatusService.RuntimeLocalPath != null &&
                LocalRelativePath != null)
            {
                // Compute the new data path.
                try
                {
                    string strRuntimeLocalPath = PlayerRuntimeStatusService.RuntimeLocalPath;
                    if (strRuntimeLocalPath != null &&
                        !strRuntimeLocalPath.EndsWith("\\") && !strRuntimeLocalPath.EndsWith("/"))
                    {
                        // Adds a separator only when the folder lacks one. For example,
                        // "C:\Player" with "media/a.png" becomes "C:\Player\media/a.png".
                        strRuntimeLocalPath += "\\";
                    }

                    // The single-argument Uri constructor requires an absolute result. A relative
                    // local folder therefore throws and ends in the catch.
                    m_refData = new Uri(strRuntimeLocalPath + LocalRelativePath);
                }
                catch (Exception)
                {
                    // An invalid combined path leaves Data null instead of propagating the
                    // exception.
                    m_refData = null;
                }

                // Raised whenever all inputs exist, even if the URI is unchanged or the build
                // failed.
                RaiseDataChanged();
            }
            else if (refOldData != null)
            {
                // A model that had no Data and still has none raises nothing.
                RaiseDataChanged();
            }
        }

        #region Constructor

        public LocalUriValueModel()
        {
            //
            // Constructor initialization
            //
        }

        #endregion

        /// <summary>
        /// Copies only the relative path through its setter. Data is then rebuilt against this
        /// model's own service.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is LocalUriValueModel)
            {
                var refDatumUriValueModel = refObj as LocalUriValueModel;

                LocalRelativePath = refDatumUriValueModel.LocalRelativePath;
            }
        }
    }
}
