/*
 * Holds the string constants for the remote-control web services: base address paths, each with a
 * legacy counterpart, relative request paths written as composite format strings, and the names
 * that identify a USB export shared contract, its methods and their first parameter. No behaviour
 * lives here, so every value is fixed at compile time and is copied into any code that uses it.
 */
namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    public static class RemoteControlConstants
    {
        /// <summary>
        /// The hidden and inner addresses nest under this path, so "telvefen/hidden" and
        /// "telvefen/inner" both start with "telvefen/".
        /// </summary>
        public const string BASEADDRESS_UI_WEBSERVICES = "telvefen";
        public const string BASEADDRESS_UI_HIDDEN_WEBSERVICES = "telvefen/hidden";
        public const string BASEADDRESS_NONUI_WEBSERVICES = "telvefen/inner";

        /// <summary>
        /// Same layout as the three addresses above, under an older root segment.
        /// </summary>
        public const string LEGACY_BASEADDRESS_UI_WEBSERVICES = "telvefenpresentationplayer";
        public const string LEGACY_BASEADDRESS_UI_HIDDEN_WEBSERVICES = "telvefenpresentationplayer/hidden";
        public const string LEGACY_BASEADDRESS_NONUI_WEBSERVICES = "telvefenpresentationplayer/inner";

        /// <summary>
        /// Placeholders are numbered from zero and filled in order, so "Lobby", "Fade", "2", ""
        /// gives
        /// "presentation/gotospace?target=Lobby&amp;transition=Fade&amp;duration=2&amp;extraParams=".
        /// </summary>
        public const string WEBSERVICE_PRESENTATION_GOTOSPACE = "presentation/gotospace?target={0}&transition={1}&duration={2}&extraParams={3}";
        public const string WEBSERVICE_PRESENTATION_BACKWARD = "presentation/backward?transition={0}&duration={1}&extraParams={2}";
        public const string WEBSERVICE_PRESENTATION_FORWARD = "presentation/forward?transition={0}&duration={1}&extraParams={2}";
        public const string WEBSERVICE_PRESENTATION_NEXT = "presentation/next?transition={0}&duration={1}&extraParams={2}";
        public const string WEBSERVICE_PRESENTATION_PREVIOUS = "presentation/previous?transition={0}&duration={1}&extraParams={2}";
        public const string WEBSERVICE_PRESENTATION_EXIT = "presentation/exit";
        public const string WEBSERVICE_PRESENTATION_ROTATE = "presentation/rotate?duration={0}";
        public const string WEBSERVICE_PRESENTATION_RUNEXTERNALAPPLICATION = "presentation/runapplication?application={0}&parameters={1}";
        /// <summary>
        /// Whatever is placed in {0} lands inside a query string, so a URL holding '&amp;' or '?'
        /// must be escaped first or it will split into extra parameters.
        /// </summary>
        public const string WEBSERVICE_PRESENTATION_CALLURL = "presentation/callurl?url={0}";
        public const string WEBSERVICE_PRESENTATION_SNAPSHOT = "presentation/snapshot?quality={0}&desiredwidth={1}&desiredheight={2}";

        /// <summary>
        /// {0} and {1} sit side by side with no separator, so any '/' or '?' between them must come
        /// from the second argument.
        /// </summary>
        public const string WEBSERVICE_CURRENTSPACE_ACTION = "presentation/currentspace/{0}{1}";
        /// <summary>
        /// {0} and {1} are separated by '/', while {2} is appended directly after {1}.
        /// </summary>
        public const string WEBSERVICE_CURRENTSPACE_ASSETORCOLLECTION_ACTION = "presentation/currentspace/{0}/{1}{2}";

        /// <summary>
        /// Domain name of the shared contract; the method and parameter names below belong to it.
        /// </summary>
        public const string SHAREDCONTRACT_EXPORT_USB_DOMAIN = "USBExport";

        public const string SHAREDCONTRACT_EXPORT_USB_ADDITEM_METHOD = "AddItem";
        /// <summary>
        /// Parameter name only, with no value; it gives the name under which the item name is
        /// passed to AddItem.
        /// </summary>
        public const string SHAREDCONTRACT_EXPORT_USB_ADDITEM_METHOD_FIRST_PARAMETER = "strItemName";

        public const string SHAREDCONTRACT_EXPORT_USB_REMOVEITEM_METHOD = "RemoveItem";
        public const string SHAREDCONTRACT_EXPORT_USB_REMOVEITEM_METHOD_FIRST_PARAMETER = "strItemName";

        public const string SHAREDCONTRACT_EXPORT_USB_EXPORT_METHOD = "Export";

        public const string SHAREDCONTRACT_EXPORT_USB_CLEAR_METHOD = "Clear";
    }
}
