using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

namespace CyleRex
{
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Status")]
    [System.Xml.Serialization.XmlRootAttribute("Status", Namespace = "", IsNullable = true)]
    public class NetStatus
    {

        private string state;

        private NetCrashReportEnum crashReport;

        private NetUpdateEnum updates;

        private string updatesHour;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("State")]
        public string State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CrashReport")]
        public NetCrashReportEnum CrashReport
        {
            get
            {
                return this.crashReport;
            }
            set
            {
                this.crashReport = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Updates")]
        public NetUpdateEnum Updates
        {
            get
            {
                return this.updates;
            }
            set
            {
                this.updates = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UpdatesHour")]
        public string UpdatesHour
        {
            get
            {
                return this.updatesHour;
            }
            set
            {
                this.updatesHour = value;
            }
        }
    }

    /// <summary>
    /// Crash report setting sent in Status; the values of SellaNex.Licensing.CrashReport.
    /// </summary>
    [Serializable()]
    public enum NetCrashReportEnum
    {
        SILENT,
        NO,
        CONFIRM
    }

    /// <summary>
    /// Auto-update setting sent in Status; the values of SellaNex.Licensing.Update.
    /// </summary>
    [Serializable()]
    public enum NetUpdateEnum
    {
        NO,
        SILENT,
        SHOW
    }

    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [XmlTypeAttribute(TypeName="Device")]
    [XmlRootAttribute("Device", Namespace = "", IsNullable=true)]
    public class NetDevice
    {

        private string deviceName;

        private string deviceKey;

        private string description;

        private string groupPath;

        private string country;

        private string address;

        public String GroupId;
        public Guid? UserId;

        /// <remarks/>
        [XmlElementAttribute("DeviceName")]
        public string DeviceName
        {
            get
            {
                return this.deviceName;
            }
            set
            {
                this.deviceName = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("DeviceKey")]
        public string DeviceKey
        {
            get
            {
                return this.deviceKey;
            }
            set
            {
                this.deviceKey = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Description")]
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("GroupPath")]
        public String GroupPath
        {
            get
            {
                return this.groupPath;
            }
            set
            {
                this.groupPath = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Country")]
        public string Country
        {
            get
            {
                return this.country;
            }
            set
            {
                this.country = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Address")]
        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }
    }
}
