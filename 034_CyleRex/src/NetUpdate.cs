using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

namespace CyleRex
{
        [Serializable()]
        [DesignerCategoryAttribute("code")]
        [DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
        [XmlTypeAttribute(TypeName = "Update")]
        [XmlRootAttribute("Update", Namespace = "", IsNullable = true)]
        public class NetUpdate
        {
        #region Members
        private string name;

        private string application;

        private NetBuildEnum buildType;

        private string version;

        private string changeLog;

        private string link;

        private bool mandatoryUpdate;

        private string fileName;

        #endregion

        #region Properties

        /// <remarks/>
        [XmlElementAttribute("FileName")]
        public string FileName {
            get {
                return this.fileName;
            }
            set {
                this.fileName = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Name")]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        [XmlElementAttribute("ApplicationType")]
        public string Application
        {
            get
            {
                return this.application;
            }
            set
            {
                this.application = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("BuildType")]
        public NetBuildEnum BuildType
        {
            get
            {
                return this.buildType;
            }
            set
            {
                this.buildType = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Version")]
        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("ChangeLog")]
        public string ChangeLog
        {
            get
            {
                return this.changeLog;
            }
            set
            {
                this.changeLog = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Link")]
        public string Link
        {
            get
            {
                return this.link;
            }
            set
            {
                this.link = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("MandatoryUpdate")]
        public bool MandatoryUpdate
        {
            get
            {
                return this.mandatoryUpdate;
            }
            set
            {
                this.mandatoryUpdate = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Build type of an update; the values of SellaNex.Licensing.BuildType.
    /// </summary>
    [Serializable()]
    public enum NetBuildEnum
    {
        MINOR,
        MAJOR,
        FIX,
        BETA,
        PRIVATE
    }
}
