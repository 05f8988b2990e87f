using System;
using System.CodeDom.Compiler;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.ComponentModel;

namespace CyleRex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetLicense")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetLicense")]
    public class NetLicense {
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="IsValid")]
        private bool isValid;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Version")]
        private int version;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Status")]
        private int status;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Title")]
        private string title;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Message")]
        private string message;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="License")]
        private byte[] license;
        
        public bool IsValid {
            get {
                return this.isValid;
            }
            set {
                this.isValid = value;
            }
        }
        
        public int Version {
            get {
                return this.version;
            }
            set {
                this.version = value;
            }
        }
        
        public int Status {
            get {
                return this.status;
            }
            set {
                this.status = value;
            }
        }
        
        public string Title {
            get {
                return this.title;
            }
            set {
                this.title = value;
            }
        }
        
        public string Message {
            get {
                return this.message;
            }
            set {
                this.message = value;
            }
        }
        
        public byte[] License {
            get {
                return this.license;
            }
            set {
                this.license = value;
            }
        }
    }
    
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MessageAddress")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="MessageAddress")]
    public class NetMessageAddress {
        
        public string Name;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string UserId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GroupId;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetUpdateApplication")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetUpdateApplication")]
    public class NetUpdateApplication {
        
        private string name;
        
        private string application;
        
        private NetBuildEnum buildType;
        
        private string version;
        
        private string changeLog;
        
        private string link;
        
        private bool mandatoryUpdate;
        
        private string fileName;
        
        private System.DateTime _CreationDate;
        
        private bool isUpdateAlowed;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="FileName")]
        public string FileName {
            get {
                return this.fileName;
            }
            set {
                this.fileName = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ApplicationType")]
        public string Application {
            get {
                return this.application;
            }
            set {
                this.application = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="BuildType")]
        public NetBuildEnum BuildType {
            get {
                return this.buildType;
            }
            set {
                this.buildType = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Version")]
        public string Version {
            get {
                return this.version;
            }
            set {
                this.version = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ChangeLog")]
        public string ChangeLog {
            get {
                return this.changeLog;
            }
            set {
                this.changeLog = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Link")]
        public string Link {
            get {
                return this.link;
            }
            set {
                this.link = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="MandatoryUpdate")]
        public bool MandatoryUpdate {
            get {
                return this.mandatoryUpdate;
            }
            set {
                this.mandatoryUpdate = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CreationDate")]
        public System.DateTime CreationDate {
            get {
                return this._CreationDate;
            }
            set {
                this._CreationDate = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="IsUpdateAlowed")]
        public bool IsUpdateAlowed {
            get {
                return this.isUpdateAlowed;
            }
            set {
                this.isUpdateAlowed = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ExperienceKind")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="ExperienceKind")]
    public class NetExperienceKind {
        
        public const string Public = "PUBLIC";
        
        public const string Private = "PRIVATE";
        
        public const string Shared = "SHARED";
        
        public const string Sample = "SAMPLE";
        
        public const string Template = "TEMPLATE";
        
        public const string CreateMyXP = "CREATEMYXP";
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Experience")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="Experience")]
    public class NetExperience {
        
        private long serverIdField;
        
        private string experienceIdField;
        
        private string nameField;
        
        private System.Uri locationField;
        
        private string thumbnailField;
        
        private string descriptionField;
        
        private System.DateTime uploadDateField;
        
        private System.Nullable<System.DateTime> lastModificationDateField;
        
        private int rankField;
        
        private string kindField;
        
        private NetExperienceShare sharedByField;
        
        private long sizeField;
        
        private string apiNumberField;
        
        private int nbWritersField;
        
        private int nbReadersField;

        private System.Collections.Generic.List<NetExperienceShare> sharedWith;

        private string storageNameField;
        
        public long ServerId {
            get {
                return this.serverIdField;
            }
            set {
                this.serverIdField = value;
            }
        }
        
        public string ExperienceId {
            get {
                return this.experienceIdField;
            }
            set {
                this.experienceIdField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public System.Uri Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        public string Thumbnail {
            get {
                return this.thumbnailField;
            }
            set {
                this.thumbnailField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public System.DateTime UploadDate {
            get {
                return this.uploadDateField;
            }
            set {
                this.uploadDateField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LastModificationDate {
            get {
                return this.lastModificationDateField;
            }
            set {
                this.lastModificationDateField = value;
            }
        }
        
        public int Rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        public string Kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
        
        public NetExperienceShare SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
        
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        public string ApiNumber {
            get {
                return this.apiNumberField;
            }
            set {
                this.apiNumberField = value;
            }
        }
        
        public int NbWriters {
            get {
                return this.nbWritersField;
            }
            set {
                this.nbWritersField = value;
            }
        }
        
        public int NbReaders {
            get {
                return this.nbReadersField;
            }
            set {
                this.nbReadersField = value;
            }
        }

        public System.Collections.Generic.List<NetExperienceShare> SharedWith
        {
            get
            {
                return this.sharedWith;
            }
            set
            {
                this.sharedWith = value;
            }
        }
        
        public string StorageName {
            get {
                return this.storageNameField;
            }
            set {
                this.storageNameField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ExperienceShare")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="ExperienceShare")]
    public class NetExperienceShare {
        
        private System.Guid shareExperienceIdField;
        
        private System.DateTime shareDateField;
        
        private string shareDescriptionField;
        
        private string sharedToField;
        
        private string sharedByField;
        
        public System.Guid ShareExperienceId {
            get {
                return this.shareExperienceIdField;
            }
            set {
                this.shareExperienceIdField = value;
            }
        }
        
        public System.DateTime ShareDate {
            get {
                return this.shareDateField;
            }
            set {
                this.shareDateField = value;
            }
        }
        
        public string ShareDescription {
            get {
                return this.shareDescriptionField;
            }
            set {
                this.shareDescriptionField = value;
            }
        }
        
        public string SharedTo {
            get {
                return this.sharedToField;
            }
            set {
                this.sharedToField = value;
            }
        }
        
        public string SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ExperienceV2")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="ExperienceV2")]
    public class NetExperienceV2 {
        
        private long serverIdField;
        
        private string experienceIdField;
        
        private string nameField;
        
        private System.Uri locationField;
        
        private string thumbnailField;
        
        private string descriptionField;
        
        private System.DateTime uploadDateField;
        
        private System.Nullable<System.DateTime> lastModificationDateField;
        
        private int rankField;
        
        private string kindField;
        
        private NetExperienceShareV2 sharedByField;
        
        private long sizeField;
        
        private string apiNumberField;
        
        private int nbWritersField;
        
        private int nbReadersField;
        
        private System.Collections.Generic.List<NetExperienceShareV2> sharedWithField;
        
        private string storageNameField;
        
        private System.Nullable<System.DateTime> lockedDateField;
        
        private string lockedByEmailField;
        
        private string lockedByNameField;
        
        private int statusField;
        
        public long ServerId {
            get {
                return this.serverIdField;
            }
            set {
                this.serverIdField = value;
            }
        }
        
        public string ExperienceId {
            get {
                return this.experienceIdField;
            }
            set {
                this.experienceIdField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public System.Uri Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        public string Thumbnail {
            get {
                return this.thumbnailField;
            }
            set {
                this.thumbnailField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public System.DateTime UploadDate {
            get {
                return this.uploadDateField;
            }
            set {
                this.uploadDateField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LastModificationDate {
            get {
                return this.lastModificationDateField;
            }
            set {
                this.lastModificationDateField = value;
            }
        }
        
        public int Rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        public string Kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
        
        public NetExperienceShareV2 SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
        
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        public string ApiNumber {
            get {
                return this.apiNumberField;
            }
            set {
                this.apiNumberField = value;
            }
        }
        
        public int NbWriters {
            get {
                return this.nbWritersField;
            }
            set {
                this.nbWritersField = value;
            }
        }
        
        public int NbReaders {
            get {
                return this.nbReadersField;
            }
            set {
                this.nbReadersField = value;
            }
        }
        
        public System.Collections.Generic.List<NetExperienceShareV2> SharedWith {
            get {
                return this.sharedWithField;
            }
            set {
                this.sharedWithField = value;
            }
        }
        
        public string StorageName {
            get {
                return this.storageNameField;
            }
            set {
                this.storageNameField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LockedDate {
            get {
                return this.lockedDateField;
            }
            set {
                this.lockedDateField = value;
            }
        }
        
        public string LockedByEmail {
            get {
                return this.lockedByEmailField;
            }
            set {
                this.lockedByEmailField = value;
            }
        }
        
        public string LockedByName {
            get {
                return this.lockedByNameField;
            }
            set {
                this.lockedByNameField = value;
            }
        }
        
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ExperienceShareV2")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="ExperienceShareV2")]
    public class NetExperienceShareV2 {
        
        private System.Guid shareExperienceIdField;
        
        private System.DateTime shareDateField;
        
        private string shareDescriptionField;
        
        private string sharedToField;
        
        private string sharedByField;
        
        private NetExperienceRights shareRightsField;
        
        public NetExperienceShareV2() {
            this.shareRightsField = new NetExperienceRights();
        }
        
        public System.Guid ShareExperienceId {
            get {
                return this.shareExperienceIdField;
            }
            set {
                this.shareExperienceIdField = value;
            }
        }
        
        public System.DateTime ShareDate {
            get {
                return this.shareDateField;
            }
            set {
                this.shareDateField = value;
            }
        }
        
        public string ShareDescription {
            get {
                return this.shareDescriptionField;
            }
            set {
                this.shareDescriptionField = value;
            }
        }
        
        public string SharedTo {
            get {
                return this.sharedToField;
            }
            set {
                this.sharedToField = value;
            }
        }
        
        public string SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
        
        public NetExperienceRights ShareRights {
            get {
                return this.shareRightsField;
            }
            set {
                this.shareRightsField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ExperienceRights")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="ExperienceRights")]
    public class NetExperienceRights {
        
        public const byte READ = 1;
        
        public const byte WRITE = 2;
        
        public const byte SHARE = 4;
        
        public const byte OWNER = 8;
        
        public const byte PLAY = 16;
        
        public byte Rights { get; set; }
        
        public NetExperienceRights() {
            Rights = 1;
        }
        
        public bool this[byte rights] 
        {
            get {
                return ((Rights & rights) == rights);
            }
            set {
                if (value)
                {
                    Rights = (byte)(Rights | rights);
                }
                else
                {
                    Rights = (byte)(Rights & ~rights);
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ExperienceKind")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="ExperienceKind")]
    public class NetExperienceKindV3 {
        
        public const string All = "ALL";
        
        public const string Mine = "MINE";
        
        public const string SharedWithMe = "SHAREDWITHME";
        
        public const string CreateMyXP = "CREATEMYXP";
        
        public const string Market = "MARKET";
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetExperienceV3")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetExperienceV3")]
    public class NetExperienceV3 {
        
        private long serverIdField;
        
        private string experienceIdField;
        
        private string nameField;
        
        private System.Uri locationField;
        
        private string thumbnailField;
        
        private string descriptionField;
        
        private System.DateTime uploadDateField;
        
        private System.Nullable<System.DateTime> lastModificationDateField;
        
        private int rankField;
        
        private string kindField;
        
        private NetExperienceShareV3 sharedByField;
        
        private long sizeField;
        
        private string apiNumberField;
        
        private int nbWritersField;
        
        private int nbReadersField;
        
        private System.Collections.Generic.List<NetExperienceShareV3> sharedWithField;
        
        private string storageNameField;
        
        private System.Nullable<System.DateTime> lockedDateField;
        
        private string lockedByEmailField;
        
        private string lockedByNameField;
        
        private int statusField;
        
        private MarketV3 marketField;        
        
        private string platformField;
        
        private int heightField;
        
        private int widthField;
        
        private System.Uri watermarkField;

        private string comment;

        public long ServerId {
            get {
                return this.serverIdField;
            }
            set {
                this.serverIdField = value;
            }
        }
        
        public string ExperienceId {
            get {
                return this.experienceIdField;
            }
            set {
                this.experienceIdField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public System.Uri Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        public string Thumbnail {
            get {
                return this.thumbnailField;
            }
            set {
                this.thumbnailField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public System.DateTime UploadDate {
            get {
                return this.uploadDateField;
            }
            set {
                this.uploadDateField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LastModificationDate {
            get {
                return this.lastModificationDateField;
            }
            set {
                this.lastModificationDateField = value;
            }
        }
        
        public int Rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        public string Kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
        
        public NetExperienceShareV3 SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
        
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        public string ApiNumber {
            get {
                return this.apiNumberField;
            }
            set {
                this.apiNumberField = value;
            }
        }
        
        public int NbWriters {
            get {
                return this.nbWritersField;
            }
            set {
                this.nbWritersField = value;
            }
        }
        
        public int NbReaders {
            get {
                return this.nbReadersField;
            }
            set {
                this.nbReadersField = value;
            }
        }
        
        public System.Collections.Generic.List<NetExperienceShareV3> SharedWith {
            get {
                return this.sharedWithField;
            }
            set {
                this.sharedWithField = value;
            }
        }
        
        public string StorageName {
            get {
                return this.storageNameField;
            }
            set {
                this.storageNameField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LockedDate {
            get {
                return this.lockedDateField;
            }
            set {
                this.lockedDateField = value;
            }
        }
        
        public string LockedByEmail {
            get {
                return this.lockedByEmailField;
            }
            set {
                this.lockedByEmailField = value;
            }
        }
        
        public string LockedByName {
            get {
                return this.lockedByNameField;
            }
            set {
                this.lockedByNameField = value;
            }
        }
        
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public MarketV3 Market {
            get {
                return this.marketField;
            }
            set {
                this.marketField = value;
            }
        }
        
        public string Platform {
            get {
                return this.platformField;
            }
            set {
                this.platformField = value;
            }
        }
        
        public int Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        public int Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        public System.Uri Watermark {
            get {
                return this.watermarkField;
            }
            set {
                this.watermarkField = value;
            }
        }

        public string Comment {
            get {
                return this.comment;
            }
            set {
                this.comment = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetExperienceShareV3")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetExperienceShareV3")]
    public class NetExperienceShareV3 {
        
        private System.Guid shareExperienceIdField;
        
        private System.DateTime shareDateField;
        
        private string shareDescriptionField;
        
        private string sharedToField;
        
        private string sharedByField;
        
        private NetExperienceRights shareRightsField;
        
        public NetExperienceShareV3() {
            this.shareRightsField = new NetExperienceRights();
        }
        
        public System.Guid ShareExperienceId {
            get {
                return this.shareExperienceIdField;
            }
            set {
                this.shareExperienceIdField = value;
            }
        }
        
        public System.DateTime ShareDate {
            get {
                return this.shareDateField;
            }
            set {
                this.shareDateField = value;
            }
        }
        
        public string ShareDescription {
            get {
                return this.shareDescriptionField;
            }
            set {
                this.shareDescriptionField = value;
            }
        }
        
        public string SharedTo {
            get {
                return this.sharedToField;
            }
            set {
                this.sharedToField = value;
            }
        }
        
        public string SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
        
        public NetExperienceRights ShareRights {
            get {
                return this.shareRightsField;
            }
            set {
                this.shareRightsField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MarketV3")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="MarketV3")]
    public class MarketV3 {
        
        private System.Guid marketIdField;
        
        private string nameField;
        
        private string descriptionField;
        
        private string tagsField;
        
        private System.DateTime creationDateField;
        
        private System.DateTime lastUpdateDateField;
        
        private bool isFreeField;
        
        private bool isTryAllowedField;
        
        private decimal priceField;
        
        private bool isPurchasedField;
        
        private System.Nullable<System.DateTime> purchaseDateField;
        
        private System.Collections.Generic.List<System.Uri> mediasField;
        
        private int popularityField;
        
        private int rankField;
        
        private int likeField;
        
        private int unlikeField;

        private string comment;

        public MarketV3() {
            this.mediasField = new System.Collections.Generic.List<System.Uri>();
        }
        
        public System.Guid MarketId {
            get {
                return this.marketIdField;
            }
            set {
                this.marketIdField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public string Tags {
            get {
                return this.tagsField;
            }
            set {
                this.tagsField = value;
            }
        }
        
        public System.DateTime CreationDate {
            get {
                return this.creationDateField;
            }
            set {
                this.creationDateField = value;
            }
        }
        
        public System.DateTime LastUpdateDate {
            get {
                return this.lastUpdateDateField;
            }
            set {
                this.lastUpdateDateField = value;
            }
        }
        
        public bool IsFree {
            get {
                return this.isFreeField;
            }
            set {
                this.isFreeField = value;
            }
        }
        
        public bool IsTryAllowed {
            get {
                return this.isTryAllowedField;
            }
            set {
                this.isTryAllowedField = value;
            }
        }
        
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        public bool IsPurchased {
            get {
                return this.isPurchasedField;
            }
            set {
                this.isPurchasedField = value;
            }
        }
        
        public System.Nullable<System.DateTime> PurchaseDate {
            get {
                return this.purchaseDateField;
            }
            set {
                this.purchaseDateField = value;
            }
        }
        
        public System.Collections.Generic.List<System.Uri> Medias {
            get {
                return this.mediasField;
            }
            set {
                this.mediasField = value;
            }
        }
        
        public int Popularity {
            get {
                return this.popularityField;
            }
            set {
                this.popularityField = value;
            }
        }
        
        public int Rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        public int Like {
            get {
                return this.likeField;
            }
            set {
                this.likeField = value;
            }
        }
        
        public int Unlike {
            get {
                return this.unlikeField;
            }
            set {
                this.unlikeField = value;
            }
        }

        public string Comment {
            get {
                return this.comment;
            }
            set {
                this.comment = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetExperienceKindV4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetExperienceKindV4")]
    public class NetExperienceKindV4 {
        
        public const string All = "ALL";
        
        public const string Mine = "MINE";
        
        public const string SharedWithMe = "SHAREDWITHME";
        
        public const string CreateMyXP = "CREATEMYXP";
        
        public const string Market = "MARKET";
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetExperienceV4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetExperienceV4")]
    public class NetExperienceV4 {
        
        private long serverIdField;
        
        private string experienceIdField;
        
        private string nameField;
        
        private System.Uri locationField;
        
        private string thumbnailField;
        
        private string descriptionField;
        
        private System.DateTime uploadDateField;
        
        private System.Nullable<System.DateTime> lastModificationDateField;
        
        private int rankField;
        
        private string kindField;
        
        private NetExperienceShareV4 sharedByField;
        
        private long sizeField;
        
        private string apiNumberField;
        
        private int nbWritersField;
        
        private int nbReadersField;
        
        private System.Collections.Generic.List<NetExperienceShareV4> sharedWithField;
        
        private string storageNameField;
        
        private System.Nullable<System.DateTime> lockedDateField;
        
        private string lockedByEmailField;
        
        private string lockedByNameField;
        
        private int statusField;
        
        private MarketV4 marketField;
        
        private string platformField;
        
        private int heightField;
        
        private int widthField;
        
        private System.Uri watermarkField;

        private string comment;

        public long ServerId {
            get {
                return this.serverIdField;
            }
            set {
                this.serverIdField = value;
            }
        }
        
        public string ExperienceId {
            get {
                return this.experienceIdField;
            }
            set {
                this.experienceIdField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public System.Uri Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        public string Thumbnail {
            get {
                return this.thumbnailField;
            }
            set {
                this.thumbnailField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public System.DateTime UploadDate {
            get {
                return this.uploadDateField;
            }
            set {
                this.uploadDateField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LastModificationDate {
            get {
                return this.lastModificationDateField;
            }
            set {
                this.lastModificationDateField = value;
            }
        }
        
        public int Rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        public string Kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
        
        public NetExperienceShareV4 SharedBy {
            get {
                return this.sharedByField;
            }
            set {
                this.sharedByField = value;
            }
        }
        
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        public string ApiNumber {
            get {
                return this.apiNumberField;
            }
            set {
                this.apiNumberField = value;
            }
        }
        
        public int NbWriters {
            get {
                return this.nbWritersField;
            }
            set {
                this.nbWritersField = value;
            }
        }
        
        public int NbReaders {
            get {
                return this.nbReadersField;
            }
            set {
                this.nbReadersField = value;
            }
        }
        
        public System.Collections.Generic.List<NetExperienceShareV4> SharedWith {
            get {
                return this.sharedWithField;
            }
            set {
                this.sharedWithField = value;
            }
        }
        
        public string StorageName {
            get {
                return this.storageNameField;
            }
            set {
                this.storageNameField = value;
            }
        }
        
        public System.Nullable<System.DateTime> LockedDate {
            get {
                return this.lockedDateField;
            }
            set {
                this.lockedDateField = value;
            }
        }
        
        public string LockedByEmail {
            get {
                return this.lockedByEmailField;
            }
            set {
                this.lockedByEmailField = value;
            }
        }
        
        public string LockedByName {
            get {
                return this.lockedByNameField;
            }
            set {
                this.lockedByNameField = value;
            }
        }
        
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public MarketV4 Market {
            get {
                return this.marketField;
            }
            set {
                this.marketField = value;
            }
        }
        
        public string Platform {
            get {
                return this.platformField;
            }
            set {
                this.platformField = value;
            }
        }
        
        public int Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
        
        public int Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        public System.Uri Watermark {
            get {
                return this.watermarkField;
            }
            set {
                this.watermarkField = value;
            }
        }

        public string Comment {
            get {
                return this.comment;
            }
            set {
                this.comment = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "NetExperienceShareV4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true, ElementName = "NetExperienceShareV4")]
    public class NetExperienceShareV4
    {

        private System.Guid shareExperienceIdField;

        private System.DateTime shareDateField;

        private string shareDescriptionField;

        private string sharedToField;

        private string sharedByField;

        private NetExperienceRights shareRightsField;

        public NetExperienceShareV4()
        {
            this.shareRightsField = new NetExperienceRights();
        }

        public System.Guid ShareExperienceId
        {
            get
            {
                return this.shareExperienceIdField;
            }
            set
            {
                this.shareExperienceIdField = value;
            }
        }

        public System.DateTime ShareDate
        {
            get
            {
                return this.shareDateField;
            }
            set
            {
                this.shareDateField = value;
            }
        }

        public string ShareDescription
        {
            get
            {
                return this.shareDescriptionField;
            }
            set
            {
                this.shareDescriptionField = value;
            }
        }

        public string SharedTo
        {
            get
            {
                return this.sharedToField;
            }
            set
            {
                this.sharedToField = value;
            }
        }

        public string SharedBy
        {
            get
            {
                return this.sharedByField;
            }
            set
            {
                this.sharedByField = value;
            }
        }

        public NetExperienceRights ShareRights
        {
            get
            {
                return this.shareRightsField;
            }
            set
            {
                this.shareRightsField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "MarketV4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true, ElementName = "MarketV4")]
    public class MarketV4
    {

        private System.Guid marketIdField;

        private string nameField;

        private string descriptionField;

        private string tagsField;

        private System.DateTime creationDateField;

        private System.DateTime lastUpdateDateField;

        private bool isFreeField;

        private bool isTryAllowedField;

        private bool isSoldAsPlayOnlyField;

        private string sellerNameField;

        private string sellerEmailField;

        private string sellerDescriptionField;

        private decimal priceField;

        private bool isEuroField;

        private bool isPurchasedField;

        private System.Nullable<System.DateTime> purchaseDateField;

        private System.Collections.Generic.List<System.Uri> mediasField;

        private int popularityField;

        private int rankField;

        private int likeField;

        private int unlikeField;

        private string comment;

        public MarketV4()
        {
            this.mediasField = new System.Collections.Generic.List<System.Uri>();
        }

        public System.Guid MarketId
        {
            get
            {
                return this.marketIdField;
            }
            set
            {
                this.marketIdField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public string Tags
        {
            get
            {
                return this.tagsField;
            }
            set
            {
                this.tagsField = value;
            }
        }

        public System.DateTime CreationDate
        {
            get
            {
                return this.creationDateField;
            }
            set
            {
                this.creationDateField = value;
            }
        }

        public System.DateTime LastUpdateDate
        {
            get
            {
                return this.lastUpdateDateField;
            }
            set
            {
                this.lastUpdateDateField = value;
            }
        }

        public bool IsFree
        {
            get
            {
                return this.isFreeField;
            }
            set
            {
                this.isFreeField = value;
            }
        }

        public bool IsTryAllowed
        {
            get
            {
                return this.isTryAllowedField;
            }
            set
            {
                this.isTryAllowedField = value;
            }
        }

        public bool IsSoldAsPlayOnly
        {
            get
            {
                return this.isSoldAsPlayOnlyField;
            }
            set
            {
                this.isSoldAsPlayOnlyField = value;
            }
        }

        public string SellerName
        {
            get
            {
                return this.sellerNameField;
            }
            set
            {
                this.sellerNameField = value;
            }
        }

        public string SellerEmail
        {
            get
            {
                return this.sellerEmailField;
            }
            set
            {
                this.sellerEmailField = value;
            }
        }

        public string SellerDescription
        {
            get
            {
                return this.sellerDescriptionField;
            }
            set
            {
                this.sellerDescriptionField = value;
            }
        }

        public decimal Price
        {
            get
            {
                return this.priceField;
            }
            set
            {
                this.priceField = value;
            }
        }

        public bool IsEuro
        {
            get
            {
                return this.isEuroField;
            }
            set
            {
                this.isEuroField = value;
            }
        }

        public bool IsPurchased
        {
            get
            {
                return this.isPurchasedField;
            }
            set
            {
                this.isPurchasedField = value;
            }
        }

        public System.Nullable<System.DateTime> PurchaseDate
        {
            get
            {
                return this.purchaseDateField;
            }
            set
            {
                this.purchaseDateField = value;
            }
        }

        public System.Collections.Generic.List<System.Uri> Medias
        {
            get
            {
                return this.mediasField;
            }
            set
            {
                this.mediasField = value;
            }
        }

        public int Popularity
        {
            get
            {
                return this.popularityField;
            }
            set
            {
                this.popularityField = value;
            }
        }

        public int Rank
        {
            get
            {
                return this.rankField;
            }
            set
            {
                this.rankField = value;
            }
        }

        public int Like
        {
            get
            {
                return this.likeField;
            }
            set
            {
                this.likeField = value;
            }
        }

        public int Unlike
        {
            get
            {
                return this.unlikeField;
            }
            set
            {
                this.unlikeField = value;
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataSet")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="DataSet")]
    public class NetDataSet {
        
        private string m_refPath;
        
        private string nameField;
        
        private string groupIdField;
        
        private NetDataSetVersion versionField;
        
        private string idField;
        
        private bool idFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Path")]
        public string Path {
            get {
                return this.m_refPath;
            }
            set {
                this.m_refPath = value;
            }
        }
        
        public bool IsAvailable {
            get {
                
                if (this.Version.Files == null)
                    return true;
                
                foreach (NetDataSetFile file in this.Version.Files) {
                    
                    if (file.Status != FileStatus.Downloaded)
                        return false;
                }
                
                return true;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Name")]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="GroupId")]
        public string GroupId {
            get {
                return this.groupIdField;
            }
            set {
                this.groupIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Version")]
        public NetDataSetVersion Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Id")]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Version")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="Version")]
    public class NetDataSetVersion {
        
        private string descriptionField;
        
        private string versionField;
        
        private string tagField;
        
        private string urlField;
        
        private System.Collections.ObjectModel.ObservableCollection<NetDataSetFile> filesField;
        
        private string idField;
        
        private bool idFieldSpecified;

        private int size;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Size")]
        public int Size 
        {
            get 
            { 
                return size; 
            }
            set
            {
                size = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="Description")]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Version")]
        public string VersionValue {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Tag")]
        public string Tag {
            get {
                return this.tagField;
            }
            set {
                this.tagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI", ElementName="Url")]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(ElementName="Files")]
        [System.Xml.Serialization.XmlArrayItemAttribute("File", IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<NetDataSetFile> Files {
            get {
                return this.filesField;
            }
            set {
                this.filesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Id")]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
        
        public virtual bool ShouldSerializeFiles() {
            return ((this.Files != null) 
                        && (this.Files.Count > 0));
        }
    }
    
    public class KeyHelper {
        
        internal static string MakePublicKey(string privateKey) {
            
            System.Security.Cryptography.MD5CryptoServiceProvider md5CryptoService = new System.Security.Cryptography.MD5CryptoServiceProvider();
            
            byte[] byMessage = md5CryptoService.ComputeHash(System.Text.Encoding.ASCII.GetBytes(privateKey));

            md5CryptoService.Dispose();
            
            return System.Convert.ToBase64String(byMessage);
        }
    }
    
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Application")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="Application")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NetApplication
    {
        
        private string name;
        
        private string group;
        
        private string dataset;
        
        private string version;
        
        private string description;
        
        private string fullname;
        
        private System.Collections.ObjectModel.ObservableCollection<NetDataSetFile> files;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Group")]
        public string Group {
            get {
                return this.group;
            }
            set {
                this.group = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DataSet")]
        public string DataSet {
            get {
                return this.dataset;
            }
            set {
                this.dataset = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Version")]
        public string Version {
            get {
                return this.version;
            }
            set {
                this.version = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Description")]
        public string Description {
            get {
                return this.description;
            }
            set {
                this.description = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="FullName")]
        public string FullName {
            get {
                return this.fullname;
            }
            set {
                this.fullname = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(ElementName="Files")]
        [System.Xml.Serialization.XmlArrayItemAttribute("File", IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<NetDataSetFile> Files {
            get {
                return this.files;
            }
            set {
                this.files = value;
            }
        }
    }
    
    public class Version
    {
        
        public new static string ToString() {
            
            System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            
            return v.ToString();
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UpdatePlugins")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false, ElementName="UpdatePlugins")]
    public class NetUpdatePlugins {
        
        private System.Collections.ObjectModel.ObservableCollection<NetUpdatePlugin> updates;
        
        [System.Xml.Serialization.XmlElementAttribute("Update")]
        public System.Collections.ObjectModel.ObservableCollection<NetUpdatePlugin> Updates {
            get {
                return this.updates;
            }
            set {
                this.updates = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NetUpdateApplications")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false, ElementName="NetUpdateApplications")]
    public class NetUpdateApplications {
        
        private System.DateTime _MSUExirationDate;
        
        private System.Collections.ObjectModel.ObservableCollection<NetUpdateApplication> updates;
        
        private int _NbDaysRemaining;
        
        private bool _ForceUpgrade;
        
        public NetUpdateApplications() {
            this._ForceUpgrade = false;
            this._NbDaysRemaining = 0;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Update")]
        public System.Collections.ObjectModel.ObservableCollection<NetUpdateApplication> Updates {
            get {
                return this.updates;
            }
            set {
                this.updates = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MSUExpirationDate")]
        public System.DateTime MSUExpirationDate {
            get {
                return this._MSUExirationDate;
            }
            set {
                this._MSUExirationDate = value;
            }
        }
        
        public int NbDaysRemaining {
            get {
                return this._NbDaysRemaining;
            }
            set {
                this._NbDaysRemaining = value;
            }
        }
        
        public bool ForceUpgrade {
            get {
                return this._ForceUpgrade;
            }
            set {
                this._ForceUpgrade = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UpdatePlugin")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="UpdatePlugin")]
    public class NetUpdatePlugin {
        
        private string name;
        
        private string plugin;
        
        private int identifier;
        
        private NetBuildEnum buildType;
        
        private string version;
        
        private string changeLog;
        
        private string link;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PluginType")]
        public string Plugin {
            get {
                return this.plugin;
            }
            set {
                this.plugin = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="BuildType")]
        public NetBuildEnum BuildType {
            get {
                return this.buildType;
            }
            set {
                this.buildType = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Version")]
        public string Version {
            get {
                return this.version;
            }
            set {
                this.version = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ChangeLog")]
        public string ChangeLog {
            get {
                return this.changeLog;
            }
            set {
                this.changeLog = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Link")]
        public string Link {
            get {
                return this.link;
            }
            set {
                this.link = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Identifier")]
        public int Identifier {
            get {
                return this.identifier;
            }
            set {
                this.identifier = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Country")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="Country")]
    public class NetCountry {
        
        private int countryIdField;
        
        private string countryCodeField;
        
        private string countryNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CountryId")]
        public int CountryId {
            get {
                return this.countryIdField;
            }
            set {
                this.countryIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CountryCode")]
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                this.countryCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="CountryName")]
        public string CountryName {
            get {
                return this.countryNameField;
            }
            set {
                this.countryNameField = value;
            }
        }
    }
    
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Deployment")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="Deployment")]
    public class NetDeployment {
        
        public System.Guid DeploymentId;
        
        public string DeploymentName;
        
        public bool IsDefault;
        
        public string Configuration;
        
        public System.Guid LicenseId;
        
        public byte[] Data;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Deployments")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true, ElementName="Deployments")]
    public class NetDeployments {
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Deployment")]
        public System.Collections.ObjectModel.ObservableCollection<NetDeployment> Deployments = new System.Collections.ObjectModel.ObservableCollection<NetDeployment>();
    }
}

namespace CyleRex
{    
	[GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code"), DebuggerStepThroughAttribute()]
	[XmlRootAttribute(Namespace="", IsNullable=false, ElementName="Updates")]
	[XmlTypeAttribute(TypeName="Updates")]
	public class NetUpdates
	{
	    [XmlElementAttribute("Update")]
	    public System.Collections.ObjectModel.ObservableCollection<NetUpdate> Updates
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
	    private System.Collections.ObjectModel.ObservableCollection<NetUpdate> updates;
	}

	[GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code"), DebuggerStepThroughAttribute()]
	[XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetApplicationType")]
	[XmlTypeAttribute(TypeName="NetApplicationType")]
	public class NetApplicationType
	{
	    public const string PLAYER = "TelveFenPresentationPlayer";
	    public const string COMPOSER = "TelveFenPresentationComposer";
    }

	[GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[SerializableAttribute()]
	[DesignerCategoryAttribute("code"), DebuggerStepThroughAttribute()]
	[XmlRootAttribute(Namespace="", IsNullable=true, ElementName="NetMessagingWindow")]
	[XmlTypeAttribute(TypeName="NetMessagingWindow")]
	public class NetMessagingWindow
	{
	    [XmlElementAttribute(ElementName="ShowMessagingWindow")]
	    private bool showMessagingWindow;
	    [XmlElementAttribute(ElementName="MinDisplayDuration")]
	    private int minDisplayDuration;
	    [XmlElementAttribute(ElementName="MessageUrl")]
	    private string messageUrl;
	    
	    public bool ShowMessagingWindow
	    {
	        get{
	            return showMessagingWindow;
	        }
	        set{
	            showMessagingWindow=value;
	        }
	    }
	    public int MinDisplayDuration
	    {
	        get{
	            return minDisplayDuration;
	        }
	        set{
	            minDisplayDuration=value;
	        }
	    }
	    public string MessageUrl
	    {
	        get{
	            return messageUrl;
	        }
	        set{
	            messageUrl=value;
	        }
	    }
    }
    
	[XmlRootAttribute(Namespace = "", IsNullable = true, ElementName = "Details")]
	[XmlTypeAttribute(TypeName = "Details")]
	public class NetDetails
	{
        /// <summary>
        /// Gets or sets the flag indicating if the operation was successful.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Gets or sets the API key.
        /// </summary>
        public string ApiKey { get; set; }
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Gets or sets the error title.
        /// </summary>
        public string ErrorTitle { get; set; }
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }
    }

	public enum FileStatus
	{
		NotAvailable,
		Downloaded,
		Downloading,
		DownloadFailed,
		BadFormedUri
	}
	public enum FileType
	{
		Application,
		Data
	}
	[ServiceContract]
	public interface IIFSServicesClient : IIFSServicesHost
	{

		[OperationContract(AsyncPattern = true, Action = "GetExperiences", ReplyAction = "GetExperiencesResult")]
		IAsyncResult BeginGetExperiences(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, AsyncCallback callback, object asyncState);

		List<NetExperience> EndGetExperiences(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesFrom", ReplyAction = "GetExperiencesFromResult")]
		IAsyncResult BeginGetExperiencesFrom(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email, AsyncCallback callback, object asyncState);

		List<NetExperience> EndGetExperiencesFrom(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesV2", ReplyAction = "GetExperiencesV2Result")]
		IAsyncResult BeginGetExperiencesV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, AsyncCallback callback, object asyncState);

		List<NetExperienceV2> EndGetExperiencesV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesFromV2", ReplyAction = "GetExperiencesFromV2Result")]
		IAsyncResult BeginGetExperiencesFromV2(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string email, AsyncCallback callback, object asyncState);

		List<NetExperienceV2> EndGetExperiencesFromV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesV3", ReplyAction = "GetExperiencesV3Result")]
		IAsyncResult BeginGetExperiencesV3(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds, AsyncCallback callback, object asyncState);

		List<NetExperienceV3> EndGetExperiencesV3(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "GetExperiencesV4", ReplyAction = "GetExperiencesV4Result")]
		IAsyncResult BeginGetExperiencesV4(string key, string deviceId, string deviceName, string application, string version, string licenseId, string userId, string kinds, AsyncCallback callback, object asyncState);

		List<NetExperienceV4> EndGetExperiencesV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseActivation", ReplyAction = "LicenseActivationReply")]
		IAsyncResult BeginLicenseActivation(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		byte[] EndLicenseActivation(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseCheck", ReplyAction = "LicenseCheckReply")]
		IAsyncResult BeginLicenseCheck(string key, string device, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		byte[] EndLicenseCheck(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseActivationV2", ReplyAction = "LicenseActivationV2Reply")]
		IAsyncResult BeginLicenseActivationV2(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseActivationV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseCheckV2", ReplyAction = "LicenseCheckV2Reply")]
		IAsyncResult BeginLicenseCheckV2(string key, string device, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseCheckV2(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseRelease", ReplyAction = "LicenseReleaseReply")]
		IAsyncResult BeginLicenseRelease(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseRelease(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetNewFreeLicense", ReplyAction = "GetNewFreeLicenseReply")]
        IAsyncResult BeginGetNewFreeLicense(string key, string deviceId, string deviceName, string username, string password, AsyncCallback callback, object asyncState);

        NetLicense EndGetNewFreeLicense(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseActivationV3", ReplyAction = "LicenseActivationV3Reply")]
        IAsyncResult BeginLicenseActivationV3(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseActivationV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseActivationFloatingV3", ReplyAction = "LicenseActivationFloatingV3Reply")]
        IAsyncResult BeginLicenseActivationFloatingV3(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseActivationFloatingV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseCheckV3", ReplyAction = "LicenseCheckV3Reply")]
        IAsyncResult BeginLicenseCheckV3(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseCheckV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LicenseChangeStatus", ReplyAction = "LicenseChangeStatusReply")]
        IAsyncResult BeginLicenseChangeStatus(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, short status, AsyncCallback callback, object asyncState);

        NetLicense EndLicenseChangeStatus(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="LogIn", ReplyAction="LogInReply")]
		IAsyncResult BeginLogIn(string key, string deviceId, string deviceName, string application, string version, string username, string password, AsyncCallback callback, object asyncState);
		
		NetLicense EndLogIn(IAsyncResult result);


        #region ServiceWithStrongTypes
		[OperationContract(AsyncPattern = true, Action = "LicenseActivationV4", ReplyAction = "LicenseActivationV4Reply")]
		IAsyncResult BeginLicenseActivationV4(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseActivationV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseActivationFloatingV4", ReplyAction = "LicenseActivationFloatingV4Reply")]
		IAsyncResult BeginLicenseActivationFloatingV4(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseActivationFloatingV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LicenseCheckV4", ReplyAction = "LicenseCheckV4Reply")]
		IAsyncResult BeginLicenseCheckV4(string key, string device, string deviceName, Guid UserId, Guid LicenseId, string application, string version, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		NetLicense EndLicenseCheckV4(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "LogInV2", ReplyAction = "LogInV2Reply")]
		IAsyncResult BeginLogInV2(string key, string deviceId, string deviceName, string application, string version, string username, string password, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);
		
		NetLicense EndLogInV2(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "LogInWithAPIKey", ReplyAction = "LogInWithAPIKeyReply")]
        IAsyncResult BeginLogInWithAPIKey(string key, string deviceId, string deviceName, string application, string version, string os, Nullable<Guid> sessionId, string aipKey, AsyncCallback callback, object asyncState);

        NetLicense EndLogInWithAPIKey(IAsyncResult result);
        #endregion


        [OperationContract(AsyncPattern=true, Action="GetGroups", ReplyAction="GetGroupsReply")]
        IAsyncResult BeginGetGroups(string key, AsyncCallback callback, object asyncState);
		
		NetGroups EndGetGroups(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="GetStatus", ReplyAction="GetStatusReply")]
		IAsyncResult BeginGetStatus(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);
		
		NetStatus EndGetStatus(IAsyncResult result);
		
		[OperationContract(AsyncPattern=true, Action="GetUpdateApplications", ReplyAction="GetUpdateApplicationsReply")]
        IAsyncResult BeginGetUpdateApplications(string key, string device, Guid userId, Guid LicenseId, string application, string version, bool isManual, AsyncCallback callback, object asyncState);
		
		NetUpdateApplications EndGetUpdateApplications(IAsyncResult result);
		
		[OperationContract(AsyncPattern=true, Action="GetUpdates", ReplyAction="GetUpdatesReply")]
		IAsyncResult BeginGetUpdates(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);
		
		NetUpdates EndGetUpdates(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetManualUpdates", ReplyAction = "GetManualUpdatesReply")]
        IAsyncResult BeginGetManualUpdates(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);

        NetUpdates EndGetManualUpdates(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="GetDownloads", ReplyAction="GetDownloadsReply")]
		IAsyncResult BeginGetDownloads(string key, string device, Guid userId, Guid LicenseId, string application, string version, AsyncCallback callback, object asyncState);
		
		NetUpdates EndGetDownloads(IAsyncResult result);
				
        [OperationContract(AsyncPattern = true, Action = "GetUpdatePlugins", ReplyAction = "GetUpdatePluginsReply")]
         IAsyncResult BeginGetUpdatePlugins(string key, string device, Guid userId, Guid LicenseId, string application, string version, NetUpdatePlugins plugins, AsyncCallback callback, object asyncState);
		
		NetUpdatePlugins EndGetUpdatePlugins(IAsyncResult result);
		
		[OperationContract(AsyncPattern=true, Action="ApplicationReportCrash", ReplyAction="ApplicationReportCrashReply")]
        IAsyncResult BeginApplicationReportCrash(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrash(IAsyncResult result);

		[OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV2", ReplyAction = "ApplicationReportCrashV2Reply")]
		IAsyncResult BeginApplicationReportCrashV2(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV2(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV3", ReplyAction = "ApplicationReportCrashV3Reply")]
				IAsyncResult BeginApplicationReportCrashV3(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV3(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV4", ReplyAction = "ApplicationReportCrashV4Reply")]
				IAsyncResult BeginApplicationReportCrashV4(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV4(IAsyncResult result);
		
        [OperationContract(AsyncPattern = true, Action = "ApplicationReport", ReplyAction = "ApplicationReportReply")]
        IAsyncResult BeginApplicationReport(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string action, int iValue, string sValue, AsyncCallback callback, object asyncState);

		void EndApplicationReport(IAsyncResult result);

		#region ServiceWithStrongTypes
		[OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV5", ReplyAction = "ApplicationReportCrashV5Reply")]
		IAsyncResult BeginApplicationReportCrashV5(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string extraInformation, byte[] ifx, string history, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV5(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "ApplicationReportCrashV6", ReplyAction = "ApplicationReportCrashV6Reply")]
		IAsyncResult BeginApplicationReportCrashV6(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string systemVersion, string systemArchitecture, string exception, string email, string comment, string uniqueCrashId, string crashType, bool automatic, long sessionDuration, string extraInformation, byte[] ifx, string history, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		void EndApplicationReportCrashV6(IAsyncResult result);
		
		[OperationContract(AsyncPattern = true, Action = "ApplicationReportV2", ReplyAction = "ApplicationReportV2Reply")]
		IAsyncResult BeginApplicationReportV2(string key, string device, Guid? userId, Guid? licenseId, string application, string version, string action, int iValue, string sValue, string os, Nullable<Guid> sessionId, AsyncCallback callback, object asyncState);

		void EndApplicationReportV2(IAsyncResult result);
		#endregion

        [OperationContract(AsyncPattern = true, Action = "GetApplications", ReplyAction = "GetApplicationsReply")]
        IAsyncResult BeginGetApplications(string key, string device, AsyncCallback callback, object asyncState);
		
		NetApplications EndGetApplications(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetDataSets", ReplyAction = "GetDataSetsReply")]
        IAsyncResult BeginGetDataSets(string key, string device, AsyncCallback callback, object asyncState);
		
		NetDataSets EndGetDataSets(IAsyncResult result);

        [OperationContract(AsyncPattern=true, Action="SetDevice", ReplyAction="SetDeviceReply")]
        IAsyncResult BeginSetDevice(string key, NetDevice device, AsyncCallback callback, object asyncState);
		
		bool EndSetDevice(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetMessageWindow", ReplyAction = "GetMessageWindowReply")]
        IAsyncResult BeginGetMessageWindow(string key, string device, Guid userId, Guid licenseId, string application, string version, bool skipMessage, AsyncCallback callback, object asyncState);
		
		NetMessagingWindow EndGetMessageWindow(IAsyncResult result);

		[OperationContract(AsyncPattern=true, Action="GetInformations", ReplyAction="GetInformationsReply")]
        IAsyncResult BeginGetInformations(string key, AsyncCallback callback, object asyncState);
		
		string EndGetInformations(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "GetDeployments", ReplyAction = "GetDeploymentsReply")]
        IAsyncResult BeginGetDeployments(string key, string deviceKey, AsyncCallback callback, object asyncState);

		NetDeployments EndGetDeployments(IAsyncResult result);
    }

    #region Commerce
    [ServiceContract]
    public interface IIFSServicesCommerceHost
    {
		[OperationContract(Action="ActivityStartSession", ReplyAction="ActivityStartSessionReply")]
		[WebInvokeAttribute(UriTemplate="/activitystart?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        Guid ActivityStartSession(string key, string deviceId, DateTime dateUTC, string username, string password, Nullable<Guid> licenceId);

		[OperationContract(Action="ActivityLog", ReplyAction="ActivityLogReply")]
		[WebInvokeAttribute(UriTemplate="/activity?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ActivityLog(string key, Guid sessionId, NetActivity activity);

		[OperationContract(Action="ActivityLogs", ReplyAction="ActivityLogsReply")]
		[WebInvokeAttribute(UriTemplate="/activities?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ActivityLogs(string key, Guid sessionId, List<NetActivity> activities);
    }

    [ServiceContract]
    public interface IIFSServicesCommerceClient : IIFSServicesCommerceHost
    {
    }
    #endregion
}
