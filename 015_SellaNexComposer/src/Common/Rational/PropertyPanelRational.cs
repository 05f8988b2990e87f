/*
 * Declares fixed numbers and display strings for property-panel categories as public static fields
 * of one static class, with no logic of its own. The POS_ numbers fall in bands: main categories
 * from 100 to 600 in steps of 100, container categories from 100 to 102, content categories from
 * 201 to 218, and a run from 900 to 902. Many other entries share 9999. The TITLE_ and ICON_
 * strings give the text and the icon names for those categories. None of the fields is const or
 * readonly, so any code can reassign one at runtime, and every later reader then sees the new
 * value.
 */
namespace SellaNex.Composer.Common.Rational
{
    /// <summary>
    /// Static, so it is never instantiated and members are read as PropertyPanelRational.FIELD.
    /// Several unrelated fields hold equal values, so a value alone does not show which field it
    /// came from.
    /// </summary>
    public static class PropertyPanelRational
    {
        #region Position

        // Main categories
        public static int POS_APPEARANCE = 100;
        /// <summary>
        /// Steps of 100 leave gaps between the main categories. For example, a value of 250 would
        /// fall between POS_TEXT at 200 and POS_BEHAVIOR at 300 in ascending order.
        /// </summary>
        public static int POS_TEXT = 200;
        public static int POS_BEHAVIOR = 300;
        public static int POS_CONTAINER_BEHAVIOR = 400;
        public static int POS_TOOLS = 500;
        public static int POS_TEXT_INPUT_KEYBOARD = 600;

        // Container categories
        public static int POS_CONTAINER_AND_CONTENT = 100;
        /// <summary>
        /// This band starts at 100, the same value as POS_APPEARANCE. 101 and 102 follow with no
        /// gap, so a new entry between them needs renumbering.
        /// </summary>
        public static int POS_VISIBILITY_AND_EFFECTS = 101;
        public static int POS_SPACE = 102;

        // Content categories
        public static int POS_VIDEO = 201;
        /// <summary>
        /// The content band runs from 201 to 218 in steps of one, except that 209 is unused, so
        /// POS_EXPORT sits at 210.
        /// </summary>
        public static int POS_AUDIO = 202;
        public static int POS_WEB_BROWSER = 203;
        public static int POS_FLASH = 204;
        public static int POS_THIRD_DIM_MODEL = 205;
        public static int POS_DEEP_ZOOM_IMAGE = 206;
        public static int POS_BING_MAPS = 207;
        public static int POS_IMAGE = 208;
        public static int POS_EXPORT = 210;
        public static int POS_TEXT_INPUT = 211;
        public static int POS_CHARACTERS = 212;
        public static int POS_DISPLAY_ANIMATION_EFFECT = 213;
        public static int POS_BUTTON = 214;
        public static int POS_TOGGLE_BUTTON = 215;
        public static int POS_WEBCAM = 216;
        public static int POS_ELLIPSE = 217;
        public static int POS_RECTANGLE = 218;

        // Other
        public static int POS_OVERALL_TIMESPAN = 9999;
        /// <summary>
        /// 9999 is shared by these two and by nine entries in the group below, so the number alone
        /// gives no order among them.
        /// </summary>
        public static int POS_INITIAL_VIEW = 9999;
        /// <summary>
        /// 214 is also the value of POS_BUTTON in the content band above.
        /// </summary>
        public static int POS_TIMELINE = 214;

        // Page 3, visual 
        public static int POS_APPEARANCE_STYLE = 9999;
        /// <summary>
        /// Nine entries in this group hold 9999. Only POS_DISPLAY_BUTTON, POS_MINIMIZE and
        /// POS_POSITION_SIZE_ORIENTATION carry other numbers.
        /// </summary>
        public static int POS_CONTROLS = 9999;
        public static int POS_TITLE = 9999;
        public static int POS_COLLECTION_APPEARANCE = 9999;
        public static int POS_COLLECTION_BEHAVIOR = 9999;
        public static int POS_ITEM_BEHAVIOR = 9999;
        public static int POS_INITIAL_VIEW_STATE = 9999;
        /// <summary>
        /// These two take 600, which POS_TEXT_INPUT_KEYBOARD also holds, and 700, which no other
        /// field here holds.
        /// </summary>
        public static int POS_DISPLAY_BUTTON = 600;
        public static int POS_MINIMIZE = 700;
        public static int POS_MOVE_RESIZE_AND_ROTATE = 9999;
        public static int POS_ON_ENTER = 9999;
        /// <summary>
        /// 900 opens a short run: POS_SIZE_AND_DATE is 901 and POS_POSITION_SIZE_ORIENTATION_3D is
        /// 902, so in ascending order those two come directly after this one.
        /// </summary>
        public static int POS_POSITION_SIZE_ORIENTATION = 900;

        // Size & Date
        public static int POS_SIZE_AND_DATE = 901;
        // 3D Position
        public static int POS_POSITION_SIZE_ORIENTATION_3D = 902;

        #endregion

        #region Title

        /// <summary>
        /// Each main category has a TITLE_ string with the text shown and an ICON_ string with an
        /// icon name rather than image data. Every ICON_ name here ends in CategoryIcon.
        /// </summary>
        public static string TITLE_APPEARANCE = "Appearance";
        public static string ICON_APPEARANCE = "AppearanceCategoryIcon";
        public static string TITLE_TEXT = "Text";
        public static string ICON_TEXT = "TextCategoryIcon";
        public static string TITLE_BEHAVIOR = "Behavior";
        public static string ICON_BEHAVIOR = "BehaviorCategoryIcon";
        public static string TITLE_CONTAINER_BEHAVIOR = "Container behavior";
        public static string ICON_CONTAINER_BEHAVIOR = "ContainerBehaviorCategoryIcon";
        public static string TITLE_TOOLS = "Tools";
        public static string ICON_TOOLS = "ToolsCategoryIcon";
        public static string TITLE_TEXT_INPUT_KEYBOARD = "Text input keyboard";
        public static string ICON_TEXT_INPUT_KEYBOARD = "TextInputKeyboardCategoryIcon";

        /// <summary>
        /// These two titles have no ICON_ companion, unlike the main categories above.
        /// </summary>
        public static string TITLE_CONTAINER_AND_CONTENT = "Content & Container";
        public static string TITLE_VISIBILITY_EFFECTS = "Visibility & Effects";

        /// <summary>
        /// The 2D and 3D titles share the single ICON_POSITION_SIZE_ORIENTATION name, because this
        /// class has no separate 3D icon field.
        /// </summary>
        public static string TITLE_POSITION_SIZE_ORIENTATION = "Position, Size & Orientation";
        public static string TITLE_POSITION_SIZE_ORIENTATION_3D = "3D Position";
        public static string ICON_POSITION_SIZE_ORIENTATION = "PositionSizeOrientationCategoryIcon";
        public static string TITLE_BACKGROUND_APPEARANCE = "Background appearance";

        public static string TITLE_SPACE = "Scene";

        // Size & Date
        public static string TITLE_SIZE_AND_DATE = "Size & Date";

        // Content categories
        public static string TITLE_VIDEO = "Video";
        public static string TITLE_AUDIO = "Audio";
        public static string TITLE_WEB_BROWSER = "Web Browser";
        public static string TITLE_FLASH = "Flash";
        public static string TITLE_THIRD_DIM_MODEL = "3D Model";
        public static string TITLE_DEEP_ZOOM_IMAGE = "Deep Zoom image";
        public static string TITLE_BING_MAPS = "Bing Maps";
        /// <summary>
        /// This title and the one on the next line have no POS_ counterpart in this class, unlike
        /// most titles in this group.
        /// </summary>
        public static string TITLE_DOCUMENT = "Document";
        public static string TITLE_YOUTUBE = "YouTube";
        public static string TITLE_ELLIPSE = "Ellipse";
        public static string TITLE_RECTANGLE = "Rectangle";

        public static string TITLE_IMAGE = "Images";

        public static string TITLE_TEXT_INPUT = "Text Input";
        /// <summary>
        /// These state titles and the guidance and password titles after them have no POS_ or ICON_
        /// companion here.
        /// </summary>
        public static string TITLE_TEXT_INPUT_NORMAL_STATE = "Normal state";
        public static string TITLE_TEXT_INPUT_EDIT_STATE = "Edit state";
        public static string TITLE_TEXT_INPUT_SELECTION_STATE = "Selection state";
        public static string TITLE_BEHAVIOR_INSTRUCTION = "Guidance";
        public static string TITLE_BEHAVIOR_PASSWORD = "Password";
        public static string TITLE_CHARACTERS = "Characters";
        public static string TITLE_EXPORT = "Export";
        public static string TITLE_OVERALL_TIMESPAN = "Overall timespan";
        public static string TITLE_VIEWPORT = "Viewport";
        public static string TITLE_INITIAL_VIEW = "Initial view";
        public static string TITLE_DISPLAY_ANIMATION_EFFECT = "Animation effect";

        public static string TITLE_DISPLAY_BUTTON = "Display buttons";
        public static string TITLE_DISPLAY_BUTTONS_STYLE = "Display buttons style";

        public static string TITLE_CONTROLS = "Controls";
        public static string TITLE_CONTROL_BUTTONS = "Control buttons";
        public static string TITLE_CONTROLS_CONTROLS_STYLE = "Controls style";

        public static string TITLE_TITLE = "Title";
        public static string TITLE_TITLE_TITLE_STYLE = "Title style";

        public static string TITLE_TOOLS_DRAWING_TOOLS = "Drawing tools";
        public static string TITLE_TOOLS_EXPORT_TOOL = "Sharing tool";
        public static string TITLE_TOOLS_BUTTONS_STYLE = "Tool buttons style";
        public static string TITLE_TOOL_BUTTONS = "Tool buttons";
        public static string TITLE_TOOLS_BUTTONS_POSITION_SIZE = "Tool buttons position & size";

        public static string TITLE_TEXT_INPUT_KEYBOARD_STYLE = "Keyboard style";

        public static string TITLE_APPEARANCE_STYLE = "Style";
        public static string TITLE_APPEARANCE_BACKGROUND_STYLE = "Background";
        public static string TITLE_APPEARANCE_COVER_STYLE = "Cover style";

        public static string TITLE_COLLECTION_BEHAVIOR = "Collection behavior";
        public static string TITLE_ITEM_BEHAVIOR = "Item behavior";

        public static string TITLE_CONTAINER = "Container";
        public static string TITLE_CONTENT = "Content";
        public static string TITLE_COLLECTION = "Collection";
        public static string TITLE_COLLECTION_APPEARANCE = "Collection appearance";
        public static string TITLE_ITEM_APPEARANCE = "Item appearance";
        public static string TITLE_MAP_PROVIDER = "Map provider";
        public static string TITLE_MAP = "Map";
        public static string TITLE_POSTER = "Poster";
        public static string TITLE_VISIBILITY = "Visibility";
        public static string TITLE_EFFECTS = "Effects";
        public static string TITLE_MINIMIZE = "Minimize";
        public static string TITLE_MOVE_RESIZE_AND_ROTATE = "Constraints";
        public static string TITLE_ON_ENTER = "On enter";
        public static string TITLE_SNAPSHOT = "Snapshot";

        public static string TITLE_TIMELINE = "Timeline";

        // Item category for primitives
        public static string TITLE_BUTTON = "Button";
        public static string TITLE_TOGGLE_BUTTON = "Toggle Button";
        /// <summary>
        /// This string equals TITLE_APPEARANCE_BACKGROUND_STYLE, since both read "Background", so
        /// comparing titles cannot tell these two apart.
        /// </summary>
        public static string TITLE_BUTTON_BACKGROUND = "Background";
        public static string TITLE_BUTTON_STATE = "State";

        public static string TITLE_SOFT_MOVE = "Item soft move";

        // Camera
        public static string TITLE_CAMERA = "Camera";
        /// <summary>
        /// This pairs with POS_WEBCAM at 216, while TITLE_CAMERA above has no POS_ counterpart.
        /// </summary>
        public static string TITLE_WEBCAM = "Webcam";

        #endregion
    }
}
