/*
 * Slide-show manipulators for plain, rich text and text content. SlideShowManipulator builds the
 * typed content manipulator. These classes choose the adorner controller, and the two text kinds
 * make their content visible only while editing.
 */
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{
    #region Default Container
    public class DefaultSlideShowManipulator
        : SlideShowManipulator<ContentManipulator>
    {
        public override VisualAdornerController GetAdornerController()
        {
            return new ContainerAdornerController(this, true);
        }
    }

    // Rich Text container
    public class RichTextSlideShowManipulator
        : SlideShowManipulator<RichTextContentManipulator>
    {
        /// <summary>
        /// Shows the rich text content when editing starts and hides it when editing ends.
        /// </summary>
        protected override void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            ContentManipulator.IsVisible = refNewValue;
        }
        public override VisualAdornerController GetAdornerController()
        {
            return new RichTextAdornerController(this);
        }
    }

    // Text container
    public class TextSlideShowManipulator
         : SlideShowManipulator<TextContentManipulator>
    {
        /// <summary>
        /// Text content follows the same rule and is shown only during editing.
        /// </summary>
        protected override void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            ContentManipulator.IsVisible = refNewValue;
        }
        public override VisualAdornerController GetAdornerController()
        {
            return new TextAdornerController(this);
        }
    }
    #endregion
}
