/*
 * Map manipulators: two plain containers that differ only in the flag passed to
 * MapAdornerController, plus one rich text and one text container. The base MapManipulator builds
 * the typed content manipulator in its constructor.
 */
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;

namespace SellaNex.Composer.Extension.DotNet
{
    #region Non Proportional Container
    public class NonProportionalMapManipulator
        : MapManipulator<ContentManipulator>
    {
        /// <summary>
        /// True here and false in ProportionalMapManipulator; the two classes differ in nothing
        /// else.
        /// </summary>
        public override VisualAdornerController GetAdornerController()
        {
            return new MapAdornerController(this, true);
        }
    }
    #endregion

    #region Proportional Container
    public class ProportionalMapManipulator
        : MapManipulator<ContentManipulator>
    {
        public override VisualAdornerController GetAdornerController()
        {
            return new MapAdornerController(this, false);
        }
    }
    #endregion

    // Rich Text container
    public class RichTextMapManipulator
        : MapManipulator<RichTextContentManipulator>
    {
        /// <summary>
        /// Unlike the other container families, the map rich text and text manipulators keep the
        /// inherited HandleIsEditingContentChanged and only choose their adorner.
        /// </summary>
        public override VisualAdornerController GetAdornerController()
        {
            return new RichTextAdornerController(this);
        }
    }

    // Text container
    public class TextMapManipulator
         : MapManipulator<TextContentManipulator>
    {
        public override VisualAdornerController GetAdornerController()
        {
            return new TextAdornerController(this);
        }
    }
}
