namespace SellaNex.Presentation.Model.Common
{
    /// <summary>
    /// Description des parties d'une experience
    /// </summary>
    public enum PartEnumType
    {
        /// <summary>
        /// partie visuelle d'un visiteur ou d'un écran
        /// </summary>
        Visual,
        /// <summary>
        /// Règles gérant les interactions entre les visiteurs ou parties visuelles de l'experience
        /// </summary>
        Domain,
        /// <summary>
        /// Partie pouvant contenir visiteurs, écrans ou autres contextes
        /// </summary>
        Container,
        // Parties nommées par les appelants, hors des trois ci-dessus
        _DATA_,
        _DIMENSIONS_,
        ACTIVITY,
        All,
        APPLICATION,
        Asset,
        AtomicBehaviour,
        Attached,
        AttachedProperty,
        Attribute,
        BE,
        Binding,
        Boolean,
        Collection,
        CollectionPart,
        Composite,
        CompositeLayer,
        CompositeView,
        Content,
        Context,
        Core,
        Cue,
        CV_EXPLICIT,
        Design,
        DrawingBoard,
        Element,
        External,
        Framework,
        GroupLayout,
        Input,
        Instance,
        Int,
        INTRINSIC,
        Invalid,
        ItemPickerCollection,
        Layout,
        LibraryAnimationManager,
        LIST,
        Local,
        Method,
        Model,
        ModelControllerDefinition,
        Native,
        NotSelected,
        Original,
        Parameter,
        PartCollection,
        PARTIALVIEW,
        Pinboard,
        Presenter,
        Property,
        PropertyDefinition,
        Runtime,
        Screen,
        ScreenView,
        Service,
        StartingGesture,
        Static,
        String,
        Style,
        Styles,
        SYSTEM,
        Timeline,
        Url,
        Value,
        VGROUP,
        WIDGET
    }
}
