using System;
using System.Collections.Generic;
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
    [XmlTypeAttribute(TypeName="NetPain")]
    [XmlRootAttribute("NetPain", Namespace = "", IsNullable = true)]
    public class NetPain
    {
        public List<NetPainWindow> Windows = new List<NetPainWindow>();

        [XmlElement(ElementName = "PainLevel")]
        private String painLevel;

        [XmlElement(ElementName = "PlayTimeout")]
        private int playTimeout;

        [XmlElement(ElementName = "PlayTimeoutStartCountDown")]
        private int playTimeoutStartCountDown;

        [XmlElement(ElementName = "BuyUrl")]
        private String buyUrl;

        [XmlElement(ElementName = "WatermarkUrl")]
        private String watermarkUrl;

        public string PainLevel
        {
            get
            {
                return this.painLevel;
            }
            set
            {
                this.painLevel = value;
            }
        }

        public int PlayTimeout
        {
            get
            {
                return this.playTimeout;
            }
            set
            {
                this.playTimeout = value;
            }
        }

        public int PlayTimeoutStartCountDown
        {
            get
            {
                return this.playTimeoutStartCountDown;
            }
            set
            {
                this.playTimeoutStartCountDown = value;
            }
        }

        public string BuyUrl
        {
            get
            {
                return this.buyUrl;
            }
            set
            {
                this.buyUrl = value;
            }
        }

        public string WatermarkUrl
        {
            get
            {
                return this.watermarkUrl;
            }
            set
            {
                this.watermarkUrl = value;
            }
        }
    }


    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [XmlTypeAttribute(TypeName="NetPainWindow")]
    [XmlRootAttribute("NetPainWindow", Namespace = "", IsNullable = true)]
    public class NetPainWindow
    {
        [XmlElement(ElementName = "Name")]
        private String name;

        [XmlElement(ElementName = "Display")]
        private bool display;

        [XmlElement(ElementName = "DisplayDuration")]
        private int displayDuration;

        [XmlElement(ElementName = "Url")]
        private String url;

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

        public bool Display
        {
            get
            {
                return this.display;
            }
            set
            {
                this.display = value;
            }
        }

        public int DisplayDuration
        {
            get
            {
                return this.displayDuration;
            }
            set
            {
                this.displayDuration = value;
            }
        }

        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }
    }

}
