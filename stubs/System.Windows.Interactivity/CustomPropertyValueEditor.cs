// Stands in for System.Windows.Interactivity.CustomPropertyValueEditor and its attribute of the
// Blend SDK: tells the designer which editor a property takes. No designer runs here.
namespace System.Windows.Interactivity
{
    public enum CustomPropertyValueEditor
    {
        Element,
        Storyboard,
        StateName,
        ElementBinding,
        PropertyBinding
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomPropertyValueEditorAttribute : Attribute
    {
        public CustomPropertyValueEditorAttribute(CustomPropertyValueEditor customPropertyValueEditor)
        {
            CustomPropertyValueEditor = customPropertyValueEditor;
        }

        public CustomPropertyValueEditor CustomPropertyValueEditor { get; private set; }
    }
}
