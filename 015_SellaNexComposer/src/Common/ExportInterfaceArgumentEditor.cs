/*
 * Lets the user pick an export interface by name for an action argument and stores the choice in
 * the argument's design value. The names come from the runtime controller reached through
 * IPlayerPerspectiveProviderService, with "All" placed first. Choosing "All" stores an explicit
 * null value. Choosing a name stores a composite binding to that interface with the path
 * "DomainComponent/ExportSelection". When the design value changes from elsewhere,
 * SelectedInterface is re-derived under a guard flag so the change is not written back.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class ExportInterfaceArgumentEditor : DefaultActionArgumentEditor
    {
        #region Properties

        public List<string> ExportInterfaceNames
        {
            get
            {
                // The list is rebuilt on every read. It is null when there is no services locator
                // or the controller returns no list; otherwise it holds "All" at index 0, followed
                // by each interface name in the controller's order.
                if (ServicesLocator == null)
                {
                    return null;
                }
                var lRes = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
                var lList = lRes.GetAvailableExportInterfaces();

                List<string> lOut = null;
                if (lList != null)
                {
                    lOut = new List<string>(lList.Select(item => item.Name));
                    lOut.Insert(0, "All");
                }

                return lOut;
            }
        }

        protected string m_refSelectedInterface;
        public string SelectedInterface
        {
            get { return m_refSelectedInterface; }
            set
            {
                var lOldValue = m_refSelectedInterface;
                if (m_refSelectedInterface != value)
                {
                    m_refSelectedInterface = value;
                    // Notification comes before the handler here, so bindings see the new name
                    // before the design value is updated.
                    NotifyPropertyChanged("SelectedInterface");

                    HandleSelectedInterfaceChanged(lOldValue, m_refSelectedInterface);
                }
            }
        }

        #endregion // Properties

        protected bool m_bIgnoreSelectedValueChanged;

        private void HandleSelectedInterfaceChanged(string refOldValue, string refNewValue)
        {
            if (m_bIgnoreSelectedValueChanged) return;

            // Null or blank names are ignored. The update is grouped as one undo record labelled
            // "Change export interface", and one-record mode is turned off afterwards even when no
            // interface matches.
            if (!string.IsNullOrWhiteSpace(refNewValue))
            {
                UndoHelper.EnableOneRecordMode(ServicesLocator, "Change export interface");

                if (refNewValue == "All")
                {
                    DesignNamedValue.SetValue(new DesignExplicityValueVM(null));
                }
                else
                {
                    var lRes = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
                    var lInterfaces = lRes.GetAvailableExportInterfaces();
                    // The first interface with exactly this name is used; if none matches, the
                    // design value is left as it was.
                    var lInterface = lInterfaces.FirstOrDefault(ia => ia.Name == refNewValue);

                    if (lInterface != null)
                    {
                        DesignNamedValue.SetValue(new DesignCompositeBindingValueVM(lInterface, "DomainComponent/ExportSelection"));
                    }
                }
                UndoHelper.DisableOneRecordMode(ServicesLocator, null);
            }
        }

        public ExportInterfaceArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);
        }

        protected override void HandleDesignNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleDesignNamedValueChanged(refOldValue, refNewValue);
            // While m_Updating is set, the selection is not re-derived.
            if (refNewValue != null && !m_Updating)
            {
                UpdateSelectedValueFromDesignValue(refNewValue.Value);
            }
        }

        protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnDesignNamedValueValueChanged(sender, args);

            if (!m_Updating)
            {
                UpdateSelectedValueFromDesignValue(args.NewValue);
            }
        }

        private void UpdateSelectedValueFromDesignValue(DesignValueVM value)
        {
            if (value != null)
            {
                // The guard keeps SelectedInterface's handler from writing the design value back
                // and adding an undo record. A composite binding shows its source's name, any
                // other non-null value shows "All", and null leaves the selection as it is.
                m_bIgnoreSelectedValueChanged = true;
                if (value is DesignCompositeBindingValueVM)
                {
                    SelectedInterface = ((DesignCompositeBindingValueVM) value).Source.Name;
                }
                else
                {
                    SelectedInterface = "All";
                }
                m_bIgnoreSelectedValueChanged = false;
            }
        } 
    }
}
