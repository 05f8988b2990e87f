using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace CyleRex
{
    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [XmlTypeAttribute(TypeName = "DataSets")]
    [XmlRootAttribute("DataSets", Namespace = "", IsNullable = false)]
    public class NetDataSets
    {

        private System.Collections.ObjectModel.ObservableCollection<NetDataSet> dataSetField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DataSet")]
        public System.Collections.ObjectModel.ObservableCollection<NetDataSet> DataSet {
            get {
                return this.dataSetField;
            }
            set {
                this.dataSetField = value;
            }
        }
    }


    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [XmlTypeAttribute(TypeName = "File")]
    [XmlRootAttribute("File", Namespace = "", IsNullable = true)]
    public class NetDataSetFile
    {
        private string pathField;
        private string fileNameField;
        private string fullPathField;
        private string valueField;
        private FileStatus statusField;
        private string extraData;
        private string filePath;
        private Guid id;
        private string hashField;
        private FileType fileType = FileType.Data;
        private int size;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Path")]
        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="FullPath")]
        public string FullPath {
            get {
                return this.fullPathField;
            }
            set {
                this.fullPathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="FileName")]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Size")]
        public Int32 Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Id")]
        public Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Hash")]
        public string Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute(DataType="anyURI")]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FileStatus Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Type")]
        public FileType FileType
        {
            get
            {
                return this.fileType;
            }
            set
            {
                this.fileType = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "ExtraData")]
        public String ExtraData
        {
            get
            {
                return extraData;
            }
            set
            {
                extraData = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="FilePath")]
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }


    }
}
