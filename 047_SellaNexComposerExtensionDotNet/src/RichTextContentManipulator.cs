/*
 * Adds nothing to the base content manipulator; the constructor only passes the visual manipulator
 * to the base class.
 */
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{
    public class RichTextContentManipulator : ContentManipulator
    {
        public RichTextContentManipulator(VisualManipulator refVisualManipulator)
            : base(refVisualManipulator)
        {
        }
    }
}
