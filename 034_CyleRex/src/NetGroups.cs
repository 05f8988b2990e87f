using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace CyleRex
{
    [Serializable]
    [XmlTypeAttribute(TypeName="Groups")]
    [XmlRoot("Groups", Namespace = "", IsNullable = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    public class NetGroups
    {
        private List<String> grouppath = new List<string>();

        [XmlElement(ElementName="Group")]
        public List<String> GroupsPath
        {
            get
            {
                return this.grouppath;
            }
            set
            {
                this.grouppath = value;
            }
        }
    }
}
