namespace SellaNex.Assets.Composites
{
    /// <summary>
    /// Values are implicit from 0, so inserting a member shifts every later one.
    /// </summary>
    public enum IFWCompositePartTypes
    {
        Domain = 0,
        Visual,
        Container,
        Undefined,
        // Names the callers use for other filters and parts than the three above.
        // Any (no part filter), All (all properties, all parts) and VisualANDContainerPart (the
        // part that has the service: Visual, then Container, then Domain) all mean every part.
        Any,
        All = Any,
        VisualANDContainerPart = Any,
        None,
        Main,
        Services,
        Templates,
        Children,
        AllContainers,
        ScreenView,
        Background,
        Model,
        ModelComposite,
        ePart_ParameterInput,
        Attachment,
        Property,
        Attachments,
        WidgetsAndOthers
    }
}
