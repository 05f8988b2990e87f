/*
 * XML-serializable result types for share lookups, generic call outcomes and a startup setting.
 * Each type uses XmlSerializer with an empty namespace, so public properties become child elements
 * named after the property.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace CyleRex
{
    /// <summary>
    /// Carries a share's experience details, with Result and the Error fields reporting failure.
    /// </summary>
    [XmlTypeAttribute(TypeName="Share")]
    [XmlRoot("Share", Namespace = "", IsNullable = true)]
    public class NetShare
    {
        public Boolean Result { get; set; }

        public String ShareId { get; set; }
        public String ApiKey { get; set; }
        public String ExperienceId { get; set; }
        public String ExperienceName { get; set; }
        public Int64 ExperienceSize { get; set; }
        public String ExperienceUrl { get; set; }
        public String SnapshotUrl { get; set; }
        public String ApiNumber { get; set; }
        public String MinPlayerVersion { get; set; }
        /// <summary>
        /// A DateTime element, serialized by XmlSerializer in its standard date-time text form.
        /// </summary>
        public DateTime LastUpdateDate { get; set; }
        public String ErrorCode { get; set; }
        public String ErrorTitle { get; set; }
        public String ErrorMessage { get; set; }
    }

    /// <summary>
    /// A generic outcome: the Result flag plus a code, title and message.
    /// </summary>
    [XmlRootAttribute("Result", Namespace = "", IsNullable = true)]
    [XmlTypeAttribute(TypeName = "Result")]
    public class NetResult
    {
        public Boolean Result { get; set; }
        public String Code { get; set; }
        public String Title { get; set; }
        public String Message { get; set; }
    }

    [XmlRootAttribute("StartUp", Namespace = "", IsNullable = true)]
    [XmlTypeAttribute(TypeName = "StartUp")]
    public class NetStartUp
    {
        /// <summary>
        /// Backing field, so LaunchLastExperience is false unless the XML sets it.
        /// </summary>
        private Boolean launchLastExperience;

        [XmlElement(ElementName = "LaunchLastExperience")]
        public Boolean LaunchLastExperience
        {
            get
            {
                return this.launchLastExperience;
            }
            set
            {
                this.launchLastExperience = value;
            }
        }
    }
}
