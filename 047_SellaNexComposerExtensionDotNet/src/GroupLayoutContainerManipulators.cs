/*
 * Group-layout manipulators: two plain containers, plus one rich text and one text container. The
 * base GroupLayoutManipulator builds the typed content manipulator. The plain pair differs only in
 * the flag passed to GroupLayoutAdornerController. The text kinds show their content only while it
 * is being edited.
 */
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{
    #region Non Proportional Container
    public class NonProportionalGroupLayoutManipulator
        : GroupLayoutManipulator<ContentManipulator>
    {
        /// <summary>
        /// True here and false in ProportionalGroupLayoutManipulator; that flag is the only
        /// difference between the two classes.
        /// </summary>
        public override VisualAdornerController GetAdornerController()
        {
            return new GroupLayoutAdornerController(this, true);
        }
    }
    #endregion

    #region Proportional Container
    public class ProportionalGroupLayoutManipulator
        : GroupLayoutManipulator<ContentManipulator>
    {
        public override VisualAdornerController GetAdornerController()
        {
            return new GroupLayoutAdornerController(this, false);
        }
    }
    #endregion

    // Rich Text container
    public class RichTextGroupLayoutManipulator
        : GroupLayoutManipulator<RichTextContentManipulator>
    {
        /// <summary>
        /// Shows the rich text content only while editing is on; the old value is ignored.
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
    public class TextGroupLayoutManipulator
         : GroupLayoutManipulator<TextContentManipulator>
    {
        /// <summary>
        /// The same rule applies to text content: it is visible only during editing.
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
}
