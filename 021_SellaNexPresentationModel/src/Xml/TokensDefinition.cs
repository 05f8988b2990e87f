/*
 * Holds the fixed texts of the presentation XML format: element names, attribute names, XML
 * namespace URIs and the URI prefixes for resources, data, contracts, visuals and mashup bindings.
 * Everything is a public const string on a static class, so there is no state and no call order.
 * C# inlines const values into every assembly that uses them, so after changing one here those
 * assemblies must be rebuilt. XML written with an old text will also no longer match. Many values
 * repeat under different constants, such as Name, Type, Uri, Conditions, Templates and Resources,
 * so only context tells them apart.
 */
namespace SellaNex.Presentation.Model.Xml
{
    public static class TokensDefinition
    {
        /// <summary>
        /// Xsi and Xi hold the standard W3C namespace URIs for XML Schema instance attributes and
        /// for XInclude. Namespace URIs compare as exact strings, so changing even one character
        /// gives a different namespace.
        /// </summary>
        public const string Attribut_Namespace_Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        public const string Attribut_Namespace_Xsd = "http://schemas.example/player/api5/ip.xsd";
        public const string Attribut_Namespace_Xi = "http://www.w3.org/2001/XInclude";

        #region Composite Part

        /// <summary>
        /// Name and Length recur in later regions (presentation, resource, dependency), so the same
        /// attribute text serves several element kinds.
        /// </summary>
        public const string Attribut_Composite_Name = "Name";
        public const string Attribut_Composite_Length = "Length";
        public const string Element_Composite_Properties = "Properties";

        #endregion

        #region Visual

        /// <summary>
        /// Visual and Style equal Attribut_VisualTemplate_Visual and Attribut_VisualTemplate_Style,
        /// so visuals and visual templates use the same attribute texts.
        /// </summary>
        public const string Attribut_Visual_Visual = "Visual";
        public const string Attribut_Visual_Style = "Style";

        #endregion

        #region IP

        /// <summary>
        /// The plural Layers and Spaces differ from the singular Layer and Space defined later, so
        /// a match on one never finds the other.
        /// </summary>
        public const string Element_Presentation = "Presentation";
        public const string Element_Presentation_Layers = "Layers";
        public const string Element_Presentation_Spaces = "Spaces";
        public const string Element_Presentation_SharedContracts = "SharedContracts";

        public const string Element_Presentation_ExternalAssets = "ExternalAssets";
        /// <summary>
        /// Resources has the same text as ExternalResource_Element_Resources, so a lookup by local
        /// name alone cannot tell the two apart without checking the parent element.
        /// </summary>
        public const string Element_Presentation_Resources = "Resources";
        public const string Attribut_Presentation_DataPath = "DataPath";

        /// <summary>
        /// Name equals the composite, attachment, sequence and other Name constants, and
        /// LastModificationDate equals the resource, dependency and CMS date attributes.
        /// </summary>
        public const string Attribut_Presentation_Id = "Id";
        public const string Attribut_Presentation_Original_Id = "OriginalId";
        public const string Attribut_Presentation_Name = "Name";
        public const string Attribut_Presentation_Language = "Language";
        /// <summary>
        /// Language is also the ChangeLanguage attribute text and the Element_Resource_Language
        /// element name, so the same text appears both as an attribute and as an element.
        /// </summary>
        public const string Attribut_Presentation_KeyboardLanguage = "KeyboardLanguage";
        public const string Attribut_Presentation_Width = "Width";
        public const string Attribut_Presentation_Height = "Height";
        public const string Attribut_Presentation_StartUpSpaceName = "StartUpSpaceName";
        public const string Attribut_Presentation_DataSetsFile = "DataSetsFile";
        public const string Attribut_Presentation_ShowLoadingIndicator = "ShowLoadingIndicator";
        public const string Attribut_Presentation_LoadingIndicatorStyle = "LoadingIndicatorStyle";
        public const string Attribut_Presentation_AllowRemoteControl = "AllowRemoteControl";
        public const string Attribut_Presentation_ApiNumber = "ApiNumber";
        public const string Attribut_Presentation_LastModificationDate = "LastModificationDate";
        public const string Attribut_Presentation_SnapshotPath = "SnapshotPath";
        public const string Attribut_Presentation_Platform = "Platform";
        public const string Attribut_Presentation_ApiKey = "ApiKey";
        public const string Attribut_Presentation_CreatorId = "CreatorId";
        public const string Attribut_Presentation_NavigateWithKeyboardEnabled = "NavigateWithKeyboardEnabled";

        /// <summary>
        /// Element_Templates holds the same text. XML keeps attribute and element names apart, so
        /// an attribute and a child element named Templates do not clash.
        /// </summary>
        public const string Attribut_Presentation_Templates = "Templates";

        /// <summary>
        /// BackgroundAsset is labelled as an element, while AutoReset and BackgroundColor are
        /// attributes.
        /// </summary>
        public const string Attribut_Space_AutoReset = "AutoReset";
        public const string Attribut_Space_BackgroundColor = "BackgroundColor";
        public const string Element_Space_BackgroundAsset = "BackgroundAsset";

        #endregion

        #region EventTrigger

        public const string Element_Attachments = "Attachments";
        public const string Attribut_Attachment_Name = "Name";

        /// <summary>
        /// EventType, EventName and Source appear nowhere else in the class, unlike the shared Name
        /// and Type texts.
        /// </summary>
        public const string Element_EventTrigger = "EventTrigger";
        public const string Attribut_EventTrigger_EventType = "EventType";
        public const string Attribut_EventTrigger_EventName = "EventName";
        public const string Attribut_EventTrigger_Source = "Source";

        /// <summary>
        /// Extension carries Name and Value. ComplexAttributes and Attribute are element names, and
        /// Attribute carries Key and Value. Value also matches the ValueParameter, CMSResource,
        /// Alternate and property-value condition attributes.
        /// </summary>
        public const string Element_Composer_Extensions = "ComposerExtensions";
        public const string Element_Composer_Extension = "Extension";
        public const string Attribut_Composer_Extension_Name = "Name";
        public const string Attribut_Composer_Extension_Value = "Value";
        public const string Element_Composer_Extension_Complex_Values = "ComplexAttributes";
        public const string Element_Composer_Extension_Attribute = "Attribute";
        public const string Attribut_Composer_Extension_Attribute_Key = "Key";
        public const string Attribut_Composer_Extension_Attribute_Value = "Value";

        #endregion

        #region TimerTrigger

        public const string Element_TimerTrigger = "TimerTrigger";
        public const string Attribut_TimerTrigger_Interval = "Interval";
        public const string Attribut_TimerTrigger_NumberOfTicks = "NumberOfTicks";

        #endregion TimerTriger

        #region InactivityTrigger

        /// <summary>
        /// TimeoutInSeconds and the user-activity DelayInSeconds put their unit in the attribute
        /// text itself. The timer's Interval has no unit in its text.
        /// </summary>
        public const string Element_InactivityTrigger = "InactivityTrigger";
        public const string Attribut_InactivityTrigger_TimeoutInSeconds = "TimeoutInSeconds";
        public const string Attribut_InactivityTrigger_RepeatTimer = "RepeatTimer";

        #endregion InactivityTrigger

        #region UserActivityTrigger

        public const string Element_UserActivityTrigger = "UserActivityTrigger";
        public const string Attribut_UserActivityTrigger_DelayInSeconds = "DelayInSeconds";

        #endregion UserActivityTrigger


        #region GestureTrigger

        /// <summary>
        /// GestureName is used here instead of the shared Name, so a lookup with any Name constant
        /// will not find it.
        /// </summary>
        public const string Element_GestureTrigger = "GestureTrigger";
        public const string Attribut_GestureTrigger_Name = "GestureName";
        public const string Attribut_GestureTrigger_Spec = "GestureSpec";

        #endregion GestureTrigger

        #region Condition

        /// <summary>
        /// Conditions and ComparisonCondition use the same Operator text. Element_Conditions also
        /// equals Element_VisualTemplate_Conditions, so one element name serves both groups.
        /// </summary>
        public const string Element_Conditions = "Conditions";
        public const string Attribut_Conditions_Operator = "Operator";

        public const string Element_ComparisonCondition = "ComparisonCondition";
        public const string Attribut_ComparisonCondition_Operator = "Operator";
        public const string Element_ComparisonCondition_LeftOperand = "LeftOperand";
        public const string Element_ComparisonCondition_RightOperand = "RightOperand";

        #endregion

        #region Parameter

        /// <summary>
        /// SourceParameter has no attribute constant. The InvokeService region defines separate
        /// Service-prefixed parameter element names, which never equal these.
        /// </summary>
        public const string Element_ValueParameter = "ValueParameter";
        public const string Attribut_ValueParameter_Value = "Value";

        public const string Element_ArgumentParameter = "ArgumentParameter";
        public const string Attribut_ArgumentParameter_ArgumentName = "ArgumentName";

        public const string Element_SourceParameter = "SourceParameter";

        #endregion

        #region ActionsGroup

        public const string Element_ActionsGroup = "ActionsGroup";
        public const string Attribut_ActionsGroup_Name = "Name";
        /// <summary>
        /// The name ties Delay to actions in general, not only to ActionsGroup.
        /// </summary>
        public const string Attribut_Action_Delay = "Delay";

        #endregion

        #region RemoteAction

        public const string Element_RemoteAction = "RemoteAction";

        #endregion

        #region NavigateAction
        /// <summary>
        /// Action element texts drop the Action suffix that their constants carry. Navigate,
        /// ChangeLanguage, CreateAsset, LaunchApplication, CallUrl, Exit and FlipPresentation are
        /// the names that are written, so searching the XML for NavigateAction finds nothing.
        /// </summary>
        public const string Element_NavigateAction = "Navigate";
        public const string Attribut_Navigate_Target = "Target";
        public const string Attribut_Navigate_Target_Extended = "TargetExtended";
        public const string Attribut_Navigate_RemoteTarget = "RemoteTarget";
        public const string Attribut_Navigate_Host = "Host";

        /// <summary>
        /// Type shares its text with the asset, contract, resource, property, InvokeService and
        /// remote-argument Type constants.
        /// </summary>
        public const string Attribut_Navigate_Type = "Type";

        /// <summary>
        /// Seven specific transition element names follow. Only Slide, Wipe and Circular have a
        /// Direction constant, all with the same text. Duration equals
        /// Attribut_FlipPresentationAction_Duration.
        /// </summary>
        public const string Element_Transition = "Transition";
        public const string Attribut_Transition_Duration = "Duration";
        public const string Element_CrossFadeTransition = "CrossFadeTransition";
        public const string Element_BlackFadeTransition = "BlackFadeTransition";
        public const string Element_ZoomInTransition = "ZoomInTransition";
        public const string Element_ZoomOutTransition = "ZoomOutTransition";
        public const string Element_SlideTransition = "SlideTransition";
        public const string Attribut_SlideTransition_Direction = "Direction";
        public const string Element_WipeTransition = "WipeTransition";
        public const string Attribut_WipeTransition_Direction = "Direction";
        public const string Element_CircularTransition = "CircularTransition";
        public const string Attribut_CircularTransition_Direction = "Direction";

        #endregion

        #region InvokeService

        public const string Element_InvokeServiceAction = "InvokeService";
        public const string Attribut_InvokeServiceAction_Target = "Target";
        /// <summary>
        /// PropertyPath equals the ConditionOnPropertyValue and ReferenceBindingValue attributes.
        /// Target, Type and Name reuse texts found in other regions.
        /// </summary>
        public const string Attribut_InvokeServiceAction_PropertyPath = "PropertyPath";
        public const string Attribut_InvokeServiceAction_Type = "Type";
        public const string Attribut_InvokeServiceAction_Name = "Name";
        /// <summary>
        /// ParamName is labelled for ServiceValueParameter. Only this parameter set has a Target
        /// kind.
        /// </summary>
        public const string Attribut_ServiceValueParameter_ParamName = "ParamName";
        public const string Element_ServiceValueParameter = "ServiceValueParameter";
        public const string Element_ServiceArgumentParameter = "ServiceArgumentParameter";
        public const string Element_ServiceSourceParameter = "ServiceSourceParameter";
        public const string Element_ServiceTargetParameter = "ServiceTargetParameter";

        #endregion

        #region Action

        public const string Element_ChangeLanguageAction = "ChangeLanguage";
        public const string Attribut_ChangeLanguageAction_Language = "Language";

        public const string Element_CreateAssetAction = "CreateAsset";
        public const string Attribut_CreateAssetAction_Target = "Target";

        /// <summary>
        /// LaunchApplication has ApplicationUri and Parameters, CallUrl has Url, and Exit has no
        /// attribute constant.
        /// </summary>
        public const string Element_LaunchApplicationAction = "LaunchApplication";
        public const string Attribut_LaunchApplicationAction_ApplicationUri = "ApplicationUri";
        public const string Attribut_LaunchApplicationAction_Parameters = "Parameters";

        public const string Element_CallUrlAction = "CallUrl";
        public const string Attribut_CallUrlAction_Url = "Url";

        public const string Element_ExitAction = "Exit";

        public const string Element_FlipPresentationAction = "FlipPresentation";
        public const string Attribut_FlipPresentationAction_Duration = "Duration";

        #endregion


        #region Space

        public const string Element_Space = "Space";

        #endregion

        #region Layer

        public const string Element_Layer = "Layer";

        #endregion

        #region Asset

        /// <summary>
        /// Asset and Contract use the same three attribute texts: Type, Domain and Uri. Dependency
        /// uses upper-case URI, which case-sensitive XML treats as a different name.
        /// </summary>
        public const string Element_Asset = "Asset";
        public const string Attribut_Asset_Type = "Type";
        public const string Attribut_Asset_Domain = "Domain";
        public const string Attribut_Asset_Uri = "Uri";

        #endregion

        #region Collection

        /// <summary>
        /// DataSource and Master are element names. The provider's Uri attribute has the same text
        /// as the asset and contract Uri.
        /// </summary>
        public const string Element_Collection = "Collection";
        public const string Element_Collection_DataSourceProvider = "DataSourceProvider";
        public const string Element_Collection_DataSourceProvider_DataSource = "DataSource";
        public const string Element_Collection_DataSourceProvider_Master = "Master";


        public const string Attribut_DataSourceProvider_Uri = "Uri";

        #endregion

        #region Group

        public const string Element_Group = "Group";
        public const string Element_Group_Items = "Items";

        #endregion

        #region ContainableVisual

        /// <summary>
        /// Container and ContainerStyle equal the ContainableVisualTemplate attributes.
        /// </summary>
        public const string Attribut_ContainableVisual_Container = "Container";
        public const string Attribut_ContainableVisual_ContainerStyle = "ContainerStyle";

        #endregion

        #region Uri

        public const string Uri_Prefix_Resource = "player://resources/";
        public const string Uri_Prefix_CMS = "player://cms/";
        public const string Uri_Prefix_Local = "player://local/";
        public const string Uri_Prefix_Data = "player://data/";
        public const string Uri_Prefix_Contract = "player://contracts/";
        public const string Uri_Prefix_External = "player://externals/";
        public const string Uri_Prefix_Converter = "player://converters/";
        public const string Uri_Prefix_Visual = "player://visuals/";

        public const string Uri_Prefix_Binding_Current = "current://";

        public const string Uri_Prefix_Binding_Mashup_Visual = "mashup://visuals/";
        public const string Uri_Prefix_Binding_Mashup_External = "mashup://externals/";
        public const string Uri_Prefix_Binding_Mashup_SharedContract = "mashup://sharedcontracts/";
        public const string Uri_Prefix_Binding_Mashup_Converters = "mashup://converters/";

        #endregion

        #region Contract

        public const string Element_Contract = "Contract";
        public const string Attribut_Contract_Type = "Type";
        public const string Attribut_Contract_Domain = "Domain";
        public const string Attribut_Contract_Uri = "Uri";

        #endregion

        #region ExternalAsset

        /// <summary>
        /// ExternalAssetName is used instead of the shared Name text.
        /// </summary>
        public const string Element_ExternalAsset = "ExternalAsset";
        public const string Attribut_ExternalAsset_DescriptorPath = "DescriptorPath";
        public const string Attribut_ExternalAsset_ExternalAssetName = "ExternalAssetName";

        #endregion

        #region Resource

        /// <summary>
        /// Key identifies a resource. Dependency carries Length, Archive, Width, Height and
        /// LastModificationDate with the same texts, but upper-case URI instead of Key.
        /// </summary>
        public const string Element_Resource = "Resource";
        public const string Attribut_Resource_Key = "Key";
        public const string Attribut_Resource_Type = "Type";
        public const string Attribut_Resource_Length = "Length";
        public const string Attribut_Resource_Archive = "Archive";
        public const string Attribut_Resource_Width = "Width";
        public const string Attribut_Resource_Height = "Height";
        public const string Attribut_Resource_LastModificationDate = "LastModificationDate";
        public const string Attribut_Resource_DefaultValue = "DefaultValue";
        public const string Element_Resource_Language = "Language";
        public const string Attribut_Resource_Language_Name = "Name";
        public const string Element_Resource_Dependencies = "Dependencies";
        public const string Element_Dependency = "Dependency";
        public const string Element_Infos = "Infos";
        public const string Attribut_Dependency_URI = "URI";
        public const string Attribut_Dependency_Length = "Length";
        public const string Attribut_Dependency_Archive = "Archive";
        public const string Attribut_Dependency_Width = "Width";
        public const string Attribut_Dependency_Height = "Height";
        public const string Attribut_Dependency_LastModificationDate = "LastModificationDate";

        /// <summary>
        /// Width and Height here have the same texts as the resource's own Width and Height.
        /// </summary>
        public const string Element_Resource_Alternate = "Alternate";
        public const string Attribute_Resource_Alternate_Value = "Value";
        public const string Attribute_Resource_Alternate_Width = "Width";
        public const string Attribute_Resource_Alternate_Height = "Height";
        public const string Attribute_Resource_Alternate_Encoding = "Encoding";

        #endregion


        #region Sequence

        public const string Element_Sequence = "Sequence";
        public const string Attribut_Sequence_Name = "Name";

        #endregion Sequence

        #region SpaceRef

        /// <summary>
        /// Attribut_SpaceRef_Space equals Element_Space, used here as an attribute. SpaceRef is
        /// distinct from Element_SpaceReference (SpaceReference).
        /// </summary>
        public const string Element_SpaceRef = "SpaceRef";
        public const string Attribut_SpaceRef_Name = "Name";
        public const string Attribut_SpaceRef_Space = "Space";

        #endregion SpaceRef

        #region Property

        public const string Element_Property = "Property";
        public const string Attribut_Property_Name = "Name";
        public const string Attribut_Property_Type = "Type";


        /// <summary>
        /// List, ListItem and Uri are element names. Uri has the same text as the Uri attributes,
        /// but as an element it sits among child nodes, not attributes.
        /// </summary>
        public const string Element_List = "List";
        public const string Element_ListItem = "ListItem";

        public const string Element_Uri = "Uri";

        #endregion Property

        #region InvokeService

        public const string InvokeService_Target_ContractsPrefix = "contracts://";
        public const string InvokeService_Target_VisualsPrefix = "visuals://";
        public const string InvokeService_Target_RemoteStrictPrefix = "remote://";
        public const string InvokeService_Target_RemoteAmbiguousPrefix = "remote_ambiguous://";

        /// <summary>
        /// A five-character literal with its brackets, so All without brackets is a different
        /// value.
        /// </summary>
        public const string InvokeService_RemoteTarget_Any = "[All]";

        /// <summary>
        /// The Asset, Group, Layer and Space type values equal Element_Asset, Element_Group,
        /// Element_Layer and Element_Space. Domain, Visual and Container equal attribute texts
        /// elsewhere, and ParentCollection appears only here.
        /// </summary>
        public const string InvokeService_RemoteArgument_Type = "Type";
        public const string InvokeService_RemoteArgument_Type_Asset = "Asset";
        public const string InvokeService_RemoteArgument_Type_Group = "Group";
        public const string InvokeService_RemoteArgument_Type_Layer = "Layer";
        public const string InvokeService_RemoteArgument_Type_Space = "Space";
        public const string InvokeService_RemoteArgument_ExpectedDomain = "Domain";
        public const string InvokeService_RemoteArgument_ExpectedVisual = "Visual";
        public const string InvokeService_RemoteArgument_ExpectedParentCollection = "ParentCollection";
        public const string InvokeService_RemoteArgument_ExpectedContainer = "Container";



        #endregion InvokeServcice

        #region PropertyValue

        /// <summary>
        /// Has a colon but no slashes, unlike the URI schemes above. Removing the six-character
        /// prefix from value:42 leaves 42.
        /// </summary>
        public const string PropertyValue_Prefix = "value:";

        #endregion PropertyValue

        #region External Resource

        /// <summary>
        /// The same texts as the presentation's Resources element and the Resource element's Key
        /// and Type, so only the region separates these constants.
        /// </summary>
        public const string ExternalResource_Element_Resources = "Resources";
        public const string ExternalResource_Element_Resource = "Resource";
        public const string ExternalResource_Attribut_Resource_Key = "Key";
        public const string ExternalResource_Attribut_Resource_Type = "Type";

        #endregion

        #region Templates

        #region Templates

        public const string Element_Templates = "Templates";

        #endregion

        #region Theme

        public const string Element_Theme = "Theme";

        #endregion

        #region ViualTemplate

        /// <summary>
        /// Element_VisualTemplate_Conditions equals Element_Conditions. Propagate has no
        /// counterpart on plain visuals, while Visual, Style, Container and ContainerStyle match
        /// the visual texts.
        /// </summary>
        public const string Element_VisualTemplate_Conditions = "Conditions";

        public const string Attribut_VisualTemplate_Visual = "Visual";
        public const string Attribut_VisualTemplate_Style = "Style";
        public const string Attribut_VisualTemplate_Propagate = "Propagate";

        public const string Attribut_ContainableVisualTemplate_Container = "Container";
        public const string Attribut_ContainableVisualTemplate_ContainerStyle = "ContainerStyle";

        #endregion ViualTemplate

        #region AssetTemplate (Conditions)

        public const string Element_AssetTemplate = "AssetTemplate";

        /// <summary>
        /// Contract is an attribute here, while Element_Contract has the same text as an element
        /// name.
        /// </summary>
        public const string Element_AssetTemplate_Conditions_ContractType = "ConditionOnContractType";
        public const string Attribut_AssetTemplate_Conditions_ContractType_Name = "Contract";

        public const string Element_AssetTemplate_Conditions_PropertyValue = "ConditionOnPropertyValue";
        public const string Attribut_AssetTemplate_Conditions_PropertyValue_PropertyPath = "PropertyPath";
        public const string Attribut_AssetTemplate_Conditions_PropertyValue_Value = "Value";

        #endregion

        #endregion

        #region Reference Composer

        #region References

        /// <summary>
        /// Each of the six reference element names appends Reference to an item kind.
        /// </summary>
        public const string Element_AssetReference = "AssetReference";
        public const string Element_CollectionReference = "CollectionReference";
        public const string Element_SpaceReference = "SpaceReference";
        public const string Element_ExternalAssetReference = "ExternalAssetReference";
        public const string Element_SharedContractReference = "SharedContractReference";
        public const string Element_ResourceReference = "ResourceReference";

        #endregion

        #region Models Mashup

        /// <summary>
        /// The root is just Mashup. All eight item element names start with Mashup, and
        /// MashupExternalConverters is the one plural name.
        /// </summary>
        public const string Element_ModelsMashup = "Mashup";
        public const string Element_MashupAsset = "MashupAsset";
        public const string Element_MashupCollection = "MashupCollection";
        public const string Element_MashupSpace = "MashupSpace";
        public const string Element_MashupExternalAsset = "MashupExternalAsset";
        public const string Element_MashupSharedContract = "MashupSharedContract";
        public const string Element_MashupExternalConverters = "MashupExternalConverters";
        public const string Element_MashupResource = "MashupResource";
        public const string Element_MashupSequence = "MashupSequence";

        public const string Attribute_ModelsMashup_ApiNumber = "ApiNumber";
        public const string Attribute_ModelsMashup_Name = "Name";
        public const string Attribute_ModelsMashup_Description = "Description";
        public const string Attribute_ModelsMashup_Category = "Category";
        public const string Attribute_ModelsMashup_Author = "Author";
        public const string Attribute_ModelsMashup_AuthorId = "AuthorId";
        public const string Attribute_ModelsMashup_Icon = "Icon";

        public const string Attribute_ModelsMashup_OriginalLocalPath = "OriginalLocalPath";
        public const string Attribute_ModelsMashup_OriginalDataPath = "OriginalDataPath";
        /// <summary>
        /// Only OriginalProcessID has upper-case ID, which matters because XML names are
        /// case-sensitive.
        /// </summary>
        public const string Attribute_ModelsMashup_OriginalProcessID = "OriginalProcessID";
        public const string Attribute_ModelsMashup_OriginalXpId = "OriginalXpId";

        public const string Attribute_MashupItem_ContextAlias = "ContextAlias";

        public const string Attribute_MashupVisual_Name = "Name";
        /// <summary>
        /// The written text is OriginalAbsoluteVisualPath, longer than the constant name.
        /// Attribute_VisualReference_AbsolutePath (AbsolutePath) is a different attribute.
        /// </summary>
        public const string Attribute_MashupVisual_OriginalAbsolutePath = "OriginalAbsoluteVisualPath";
        public const string Attribute_MashupContainableVisual_TargetLayer = "TargetLayer";
        public const string Attribute_MashupContainableVisual_CreateAsCollectionSibling = "CreateAsCollectionSibling";

        public const string Attribute_VisualReference_AbsolutePath = "AbsolutePath";

        #endregion

        #region CompositeReferenceBindingPropertyValue

        /// <summary>
        /// The written element names drop the Composite prefix of their constants:
        /// ReferenceBindingValue and ReferenceResourceValue.
        /// </summary>
        public const string Element_CompositeReferenceBindingPropertyValue = "ReferenceBindingValue";
        public const string Element_ResourceReferencePropertyValue = "ReferenceResourceValue";

        public const string Attribute_CompositeReferenceBindingPropertyValue_PropertyPath = "PropertyPath";
        public const string Attribute_CompositeReferenceBindingPropertyValue_FallbackValue = "FallbackValue";
        public const string Attribute_CompositeReferenceBindingPropertyValue_Reference = "Reference";

        #endregion
        
        #endregion

        #region Converters

        public const string Element_Presentation_Converters = "Converters";

        #region ConvertedValue

        /// <summary>
        /// ConvertedValue carries ConverterName and ConverterInstance attributes and a Parameter
        /// element name.
        /// </summary>
        public const string Element_ConvertedValue = "ConvertedValue";
        public const string Attribute_ConvertedValue_ConverterName = "ConverterName";
        public const string Attribute_ConvertedValue_ConverterInstance = "ConverterInstance";
        public const string Element_ConvertedValue_Parameter = "Parameter";

        #endregion

        #endregion

        #region CMS

        public const string Element_Presentation_CMS = "CMS";

        /// <summary>
        /// Key, Name and LastModificationDate reuse resource and presentation texts.
        /// StructureDefinition, CategoryName and ValueType appear only here.
        /// </summary>
        public const string Attribut_CMS_Structure_Definition = "StructureDefinition";
        public const string Attribut_CMS_Key = "Key";
        public const string Attribut_CMS_Name = "Name";
        public const string Attribut_CMS_Last_Modification_Date = "LastModificationDate";

        public const string Element_CMS_Category = "CMSCategory";
        public const string Attribut_CMS_Category_Name = "CategoryName";

        public const string Element_CMS_Resource = "CMSResource";
        public const string Attribut_CMS_Resource_Value = "Value";
        public const string Attribut_CMS_Resource_Value_Type = "ValueType";

        #endregion
    }
}
