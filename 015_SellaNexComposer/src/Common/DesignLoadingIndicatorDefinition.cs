/*
 * Holds a loading indicator's name, display label and untyped preview object; the setters are
 * protected, so only this constructor or a subclass assigns them.
 */
namespace SellaNex.Composer.Common
{
    public class DesignLoadingIndicatorDefinition
    {
        public string Name { get; protected set; }
        public string DisplayName { get; protected set; }
        public object Preview { get; protected set; }

        public DesignLoadingIndicatorDefinition(string strName, string strDisplayName, object refPreview)
        {
            Name = strName;
            DisplayName = strDisplayName;
            Preview = refPreview;
        }
    }
}
