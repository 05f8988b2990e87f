/*
 * Produces a URI as Data by joining three inputs: the player runtime status service's data path,
 * its local path when the data path is relative, and the relative path set on this model.
 * UpdateData rebuilds the URI whenever the relative path changes, the service is replaced, or the
 * service reports a new data or local path. The base class resolves the service and calls the
 * replacement hook.
 */
using SellaNex.MVVM.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SellaNex.Presentation.Common.Services;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Markup;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.Uris
{
    public class DataUriValueModel : UriValueModel
    {
        #region RelativeDataPath property

        /// <summary>
        /// Holds the suffix appended to the runtime data path. While it is null, Data stays null.
        /// </summary>
        protected string m_strDataRelativePath = null;

        public string DataRelativePath
        {
            get { return m_strDataRelativePath; }
            set
            {
                string refOldValue = m_strDataRelativePath;

                if (ValidateDataPathChange(refOldValue, value))
                {
                    // Interns the stored text so equal paths share one string instance. Validation
                    // already compares contents, so interning does not affect which assignments
                    // count as changes.
                    m_strDataRelativePath = (value != null ? String.Intern(value) : null);

                    HandleDataRelativePathChanged(refOldValue, m_strDataRelativePath);
                    NotifyPropertyChanged("DataRelativePath", refOldValue, value);

                    RaiseDataRelativePathChanged(refOldValue, m_strDataRelativePath);
                    // Recomputes Data last, so DataChanged follows DataRelativePathChanged.
                    UpdateData();
                }
            }
        }

        #endregion

        #region Data Propery

        /// <summary>
        /// Holds the last URI computed by UpdateData. Only UpdateData writes it.
        /// </summary>
        protected object m_refData = null;

        /// <summary>
        /// Read-only. It returns the cached URI without recomputing, or null when the inputs were
        /// incomplete or invalid.
        /// </summary>
        public override object Data
        {
            get { return m_refData; }
        }

        #endregion

        #region DataRelativePathChanged event

        private IFWPropertyChangedEventHandler<string> m_dDataRelativePathChangedHandler = null;

        /// <summary>
        /// Uses a compare-exchange loop that retries until the combined or reduced delegate is
        /// stored over the exact snapshot it was built from.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DataRelativePathChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<string> dPreviousHandler;
                IFWPropertyChangedEventHandler<string> dCurrentHandler = m_dDataRelativePathChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<string> dNewHandler =
                        (IFWPropertyChangedEventHandler<string>)
                        Delegate.Combine(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dDataRelativePathChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<string> dPreviousHandler;
                IFWPropertyChangedEventHandler<string> dCurrentHandler = m_dDataRelativePathChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<string> dNewHandler =
                        (IFWPropertyChangedEventHandler<string>)
                        Delegate.Remove(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dDataRelativePathChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }
        }

        /// <summary>
        /// Skipped without subscribers. Handlers receive the old and new relative paths, as
        /// interned by the setter.
        /// </summary>
        protected void RaiseDataRelativePathChanged(string refOldValue, string refNewValue)
        {
            if (m_dDataRelativePathChangedHandler != null)
            {
                m_dDataRelativePathChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// A new runtime data path changes the URI prefix, so Data is rebuilt.
        /// </summary>
        private void OnRuntimeDataPathChanged(object sender, SellaNex.Events.IFWGenericEventArgs<string> e)
        {
            UpdateData();
        }

        /// <summary>
        /// The local path matters only when the data path is relative, but Data is rebuilt on every
        /// change.
        /// </summary>
        private void OnRuntimeLocalPathChanged(object sender, SellaNex.Events.IFWGenericEventArgs<string> e)
        {
            UpdateData();
        }

        #endregion

        #region Handles property change

        /// <summary>
        /// String inequality compares contents. Assigning the same text, or null over null, is no
        /// change.
        /// </summary>
        protected virtual bool ValidateDataPathChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleDataRelativePathChanged(string refOldValue, string refNewValue)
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
            // Unsubscribes from the outgoing service before subscribing to the new one. Without
            // that, a replaced service would still trigger rebuilds here, and reattaching the same
            // service would subscribe twice.
            base.HandlePlayerRuntimeStatusServiceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                //
                // Unregister from reference status service events.
                //

                refOldValue.RuntimeDataPathChanged -= OnRuntimeDataPathChanged;
                refOldValue.RuntimeLocalPathChanged -= OnRuntimeLocalPathChanged;
            }

            if (refNewValue != null)
            {
                //
                // Register to player runtime status service events.
                //
                refNewValue.RuntimeDataPathChanged += OnRuntimeDataPathChanged;
                refNewValue.RuntimeLocalPathChanged += OnRuntimeLocalPathChanged;
            }

            // Rebuilds Data right away so it reflects the new service, or its absence, without
            // waiting for a path event.
            UpdateData();
        }
        /// <summary>
        /// Data is reset first; if any input is missing it stays null and DataChanged is raised only
        /// when Data held a value before.
        /// </summary>
        protected void UpdateData()
        {
            // Reset the data URI.
            object refOldData = m_refData;
            // Clearing first means any missing input or failure leaves Data null.
            m_refData = null;

            // All three inputs are required. The local path is optional and used only for relative
            // data paths.
            if (PlayerRuntimeStatusService != null &&
                PlayerRuntimeStatusService.RuntimeDataPath != null &&
                DataRelativePath != null)
            {
                // Compute the new data path.
                try
                {

                    //
                    // compute the new remote data path (examples: http://remote/PlayerData/Package/Theme ; PlayerData/Package/Theme)
                    //

                    Uri dataUri = new Uri(PlayerRuntimeStatusService.RuntimeDataPath, UriKind.RelativeOrAbsolute);
                    // OriginalString keeps the text exactly as given, without the normalization an
                    // absolute Uri would apply.
                    string filePath = dataUri.OriginalString;

                    // A relative data path is placed under the local folder. For example, local
                    // "C:\Player" with data path "PlayerData/Package/" gives
                    // "C:\Player\PlayerData/Package/". An absolute data path is used as is.
                    if (!dataUri.IsAbsoluteUri && PlayerRuntimeStatusService.RuntimeLocalPath !=null)
                    {
                        filePath = Path.Combine(PlayerRuntimeStatusService.RuntimeLocalPath, dataUri.OriginalString);
                    }

                    // Compute the new data path.
                    m_refData = new Uri(filePath + DataRelativePath, UriKind.RelativeOrAbsolute);
                }
                catch (Exception)
                {
                    // A malformed path or a Path.Combine failure leaves Data null instead of
                    // throwing to the caller.
                    m_refData = null;
                }

                // Raised whenever all inputs exist, even if the new URI equals the old one or the
                // build failed.
                RaiseDataChanged();
            }
            else if (refOldData != null)
            {
                // A model that had no Data before and still has none stays silent.
                RaiseDataChanged();
            }
        }

        #region Constructor

        public DataUriValueModel()
        {
            //
            // Constructor initialization
            //
        }

        #endregion

        /// <summary>
        /// Copies only the relative path. The service comes from this model's own services locator,
        /// so Data is rebuilt from the copy's service, not the source's.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is DataUriValueModel)
            {
                var refDatumUriValueModel = refObj as DataUriValueModel;

                DataRelativePath = refDatumUriValueModel.DataRelativePath;
            }
        }
    }
}
