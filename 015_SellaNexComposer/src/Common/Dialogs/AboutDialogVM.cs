using SellaNex.Common;
using SellaNex.Licensing;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SellaNex.Composer.Common.Dialogs
{
    public class AboutDialogVM : WindowContent
    {
        /// <summary>
        /// Stored only for callers and cleared in Dispose. Nothing else in this class reads it.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator = null;
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;

                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        protected string m_refMachineName = "";
        protected string m_refHostName = "";
        /// <summary>
        /// Keeps "?" when no IPv4 address is found.
        /// </summary>
        protected string m_refIpAddress = "?";

        public AboutDialogVM()
            : base()
        {
            this.Title = "";

            this.MachineName = Environment.MachineName;

            try
            {
                // Looks up the local host's addresses and keeps the first InterNetwork (IPv4) one.
                // A reverse lookup on that address then fills HostName. If no IPv4 address exists,
                // the second lookup is done on the string "?".
                IPHostEntry vrefIpHost = Dns.GetHostEntry(Dns.GetHostName());
                foreach(var vrefIpAddress in vrefIpHost.AddressList)
                {
                    if(vrefIpAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        this.IpAddress = vrefIpAddress.ToString();
                        break;
                    }
                }

                IPHostEntry vrefHost = Dns.GetHostEntry(this.IpAddress);
                this.HostName = vrefHost.HostName;
            }
            catch
            {
                // Any exception from either lookup lands here. IpAddress keeps whatever was last
                // set, and only HostName shows the failure text.
                this.HostName = "Not found !";
            }
        }

        /// <summary>
        /// Version number
        /// </summary>
        public string VersionNumber
        {
            get
            {
                return IFWApplicationDetails.ProductVersion;
            }
        }
        
        /// <summary>
        /// Version code name
        /// </summary>
        public string VersionCodeName
        {
            get
            {
                return IFWApplicationDetails.ProductCodeName;
            }
        }

        /// <summary>
        /// Version type
        /// </summary>
        public string VersionType
        {
            get
            {
                StringBuilder strVersionTypeBuilder = new StringBuilder();
                
                // AppendLine adds a line terminator, so the value always ends with a newline.
                strVersionTypeBuilder.AppendLine("Licensed Version");

                return strVersionTypeBuilder.ToString();
            }
        }

        /// <summary>
        /// License Id
        /// </summary>
        public string LicenseId
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                {
                    return IFWLicenseService.Instance.GetDisplayableLicenseId();
                }
                return "<Unknown>";
            }
        }

        /// <summary>
        /// Edition Level (Build/Configure/Training/...)
        /// </summary>
        public string EditionLevel
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                {
                    // The formatted edition is followed by " Edition".
                    return LicenseEditionLevel.GetLicenseEditionFormatted(IFWLicenseService.Instance.EditionLevel) + " Edition";
                }
                return "<Unknown>";
            }
        }

        public string CustomerEmail
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                {
                    return IFWLicenseService.Instance.CustomerEmail;
                }

                // Falls back to an empty string rather than "<Unknown>".
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the running MachineName
        /// </summary>
        public string MachineName
        {
            get
            {
                return m_refMachineName;
            }
            set
            {
                // Like HostName and IpAddress, this raises PropertyChanged only when the value
                // actually changes.
                if (m_refMachineName != value)
                {
                    m_refMachineName = value;

                    NotifyPropertyChanged("MachineName");
                }
            }
        }

        /// <summary>
        /// Gets the running HostName
        /// </summary>
        public string HostName
        {
            get
            {
                return m_refHostName;
            }
            set
            {
                if (m_refHostName != value)
                {
                    m_refHostName = value;

                    NotifyPropertyChanged("HostName");
                }
            }
        }
        
        /// <summary>
        /// Gets the running IpAddress / ?
        /// </summary>
        public string IpAddress
        {
            get
            {
                return m_refIpAddress;
            }
            set
            {
                if (m_refIpAddress != value)
                {
                    m_refIpAddress = value;

                    NotifyPropertyChanged("IpAddress");
                }
            }
        }

        /// <summary>
        /// Copyright line
        /// </summary>
        public string Copyright
        {
            get
            {
                // The end year is taken from the local clock on every read, so the text follows
                // the current year.
                string vstrYear = DateTime.Now.Year.ToString();
                return "Copyright (c) 2009-"+vstrYear+" SellaNex. All rights reserved.";
            }
        }

        public override void Dispose()
        {
            // Clears the locator, which notifies if it was set, before base disposal.
            this.ServicesLocator = null;

            base.Dispose();
        }
    }
}
