using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Security.Policy;

namespace CyleRex
{
	#region Message Data Contract
    [XmlTypeAttribute(TypeName = "Message")]
    [Serializable()]
    [XmlRootAttribute("Message", Namespace = "", IsNullable = true)]
    public class NetMessage
    {
        public string MessageId;
        public Guid UserId;
        public Int64 CreationDate;
        [XmlElement(IsNullable = true)]
        public Int64? ReplyTo;
        public string Kind;
        public string MessageBoxName;

        public NetMessageAddress From;
        public List<NetMessageAddress> To;
        [XmlElement(IsNullable = true)]
        public List<NetMessageAddress> CC;
        [XmlElement(IsNullable = true)]
        public List<NetMessageAddress> BCC;

        public String Subject;
        public String Body;
        public Boolean IsHtml;

        public List<NetMessageAttachment> Attachments = new List<NetMessageAttachment>();

        public XmlElement Metadata;
    }

    [XmlRootAttribute("LogOn", Namespace = "", IsNullable = true)]
    [XmlTypeAttribute(TypeName = "LogOn")]
    public class NetLogOn
    {
        public Boolean Result { get; set; }
        public String LicenseId { get; set; }
        public String UserId { get; set; }
        public String EditionLevel { get; set; }

        public String ErrorCode { get; set; }
        public String ErrorTitle { get; set; }
        public String ErrorMessage { get; set; }
    }

    [XmlRootAttribute("NetLogOnWithAPIKey", Namespace = "", IsNullable = true)]
    [XmlTypeAttribute(TypeName = "NetLogOnWithAPIKey")]
    public class NetLogOnWithAPIKey
    {
        public Boolean Result { get; set; }
        public String LicenseId { get; set; }
        public String UserId { get; set; }
        public String UserName { get; set; }
        public String EditionLevel { get; set; }

        public String ErrorCode { get; set; }
        public String ErrorTitle { get; set; }
        public String ErrorMessage { get; set; }
    }

    [XmlRootAttribute("NetLogOnFull", Namespace = "", IsNullable = true)]
    [XmlTypeAttribute(TypeName = "NetLogOnFull")]
    public class NetLogOnFull
    {
        public Boolean Result { get; set; }
        public String LicenseId { get; set; }
        public String UserId { get; set; }
        public String UserName { get; set; }
        public String EditionLevel { get; set; }
        public Int64 ServerDate { get; set; }

        public byte[] Hash { get; set; }
        public String ErrorCode { get; set; }
        public String ErrorTitle { get; set; }
        public String ErrorMessage { get; set; }
    }
    
    
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Applications")]
    [System.Xml.Serialization.XmlRootAttribute("Applications", Namespace = "", IsNullable = false)]
    public class NetApplications
    {

        private System.Collections.ObjectModel.ObservableCollection<NetApplication> applications;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Application")]
        public System.Collections.ObjectModel.ObservableCollection<NetApplication> Applications
        {
            get
            {
                return this.applications;
            }
            set
            {
                this.applications = value;
            }
        }
    }

    [XmlTypeAttribute(TypeName = "MessageBox")]
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlRootAttribute("MessageBox", Namespace = "", IsNullable = true)]
    public class NetMessageBox
    {
        [XmlElement(ElementName = "Name")]
        public String Name;
    }

    [Serializable()]
    [XmlRootAttribute("Group", Namespace = "", IsNullable = true)]
    [XmlTypeAttribute(TypeName = "Group")]
    public class NetGroup
    {
        public String GroupId;
        public String GroupName;
        public String GroupPath;
        public String Kind;
        public String Description;
    }

    /// <summary>
    /// Data Contract to Log Activity
    /// </summary>

    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Activity")]
    [System.Xml.Serialization.XmlRootAttribute("Activity", Namespace = "", IsNullable = true)]
    public class NetActivity
    {
        #region Constructors
        public NetActivity() { }
        #endregion

        #region Members
        private System.DateTime dateUTC = DateTime.UtcNow;
        private System.Nullable<Guid> pathId = null;
        private string space;
        private string target;
        private string action;
        private double argNumber;
        private string argString;
        #endregion

        #region Properties
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DateUTC")]
        public System.DateTime DateUTC
        {
            get
            {
                return this.dateUTC;
            }
            set
            {
                this.dateUTC = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Space")]
        public string Space
        {
            get
            {
                return this.space;
            }
            set
            {
                this.space = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Target")]
        public string Target
        {
            get
            {
                return this.target;
            }
            set
            {
                this.target = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Action")]
        public string Action
        {
            get
            {
                return this.action;
            }
            set
            {
                this.action = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ArgNumber")]
        public double ArgNumber
        {
            get
            {
                return this.argNumber;
            }
            set
            {
                this.argNumber = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ArgString")]
        public string ArgString
        {
            get
            {
                return this.argString;
            }
            set
            {
                this.argString = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PathId")]
        public System.Nullable<Guid> PathId
        {
            get
            {
                return this.pathId;
            }
            set
            {
                this.pathId = value;
            }
        }

        #endregion
    }

    #endregion
}
