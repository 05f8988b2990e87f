/*
 * Turns an error code object into a user-facing title and message for a dialog, optionally tuned
 * for the running application. On first use, Initialize builds two two-level tables: an
 * application key maps to an inner table from code object to text. GetTitle and GetMessage use the
 * same lookup order: the white-label table for the application (only when the switch is on), then
 * the application's own table, then the shared "ANY" table. Each then fills in the caller's format
 * arguments. Any failure is logged and swallowed, and a code with no text comes back as "Error: "
 * followed by the code's ToString, so callers always get a non-empty string for a non-null code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Licensing;
using SellaNex.Helpers;

namespace SellaNex.Presentation.Common.Helpers
{
    public static class ErrorRessourcesHelper
    {
        #region Fields

        /// <summary>
        /// Guards the one-time table build in Initialize. It is set only as the last step inside
        /// the lock, so a thread that sees it true finds every inner table already filled.
        /// </summary>
        private static bool s_bHasBeenInitialized = false;
        /// <summary>
        /// Private lock object used only by Initialize, so no outside code can lock on it and stall
        /// the table build.
        /// </summary>
        private static object s_refInitializeLock = new object();

        /// <summary>
        /// Outer key is an application key ("ANY", "Player", "Player_WhiteLabel", "Composer").
        /// Inner key is the error code object as passed by callers. Codes from LicenseCheckCodes,
        /// OpenProjectReturnCode and TelveFenErrorCode share each inner table, so a lookup matches
        /// only through the stored key's own Equals and GetHashCode. Callers must pass the same
        /// kind of value that is used as the key here.
        /// </summary>
        private static Dictionary<string, Dictionary<object, string>> s_refErrorTitles;
        /// <summary>
        /// Holds message templates under the same application keys and code objects as the title
        /// tables. A code can have a title in one application table and its message in another. For
        /// example, a Player title may be overridden while the message still comes from "ANY".
        /// </summary>
        private static Dictionary<string, Dictionary<object, string>> s_refErrorMessages;

        /// <summary>
        /// Last-resort application key. Both lookups fall back to this table when the application
        /// table has no entry for the code.
        /// </summary>
        private const string AnyApplication = "ANY";
        /// <summary>
        /// Appended to an application name to form the white-label key. For example, "Player" plus
        /// this suffix gives "Player_WhiteLabel". Only that white-label key is registered in
        /// Initialize.
        /// </summary>
        private const string WhitLabelApplicationSuffix = "_WhiteLabel";

        /// <summary>
        /// Message box icons shipped in this assembly's Resources/Images.
        /// </summary>
        public const string errorImageUri = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png";
        /// <summary>
        /// Like the error icon above, these are WPF pack URIs that resolve only while this assembly
        /// is loaded in the running application.
        /// </summary>
        public const string warningImageUri = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png";
        public const string infoImageUri = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png";
        public const string questionImageUri = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png";
        #endregion Fields

        #region Properties

        /// <summary>
        /// Process-wide switch read at the start of every lookup, with no locking. Changing it
        /// affects all later GetTitle and GetMessage calls from any caller.
        /// </summary>
        public static bool IsWhiteLabelMessageEnabled { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Fills both table sets exactly once, using double-checked locking. The first check skips
        /// the lock once the tables exist. The second check, inside the lock, stops a thread that
        /// waited on the lock from rebuilding tables another thread has just built.
        /// </summary>
        private static void Initialize()
        {
            if (s_bHasBeenInitialized)
                return;

            lock (s_refInitializeLock)
            {
                if (s_bHasBeenInitialized)
                    return;

                // Fresh outer tables are assigned inside the lock, before the flag is set. A
                // thread that still sees the flag false waits on the lock instead of reading
                // half-built tables.
                s_refErrorTitles = new Dictionary<string, Dictionary<object, string>>();
                s_refErrorMessages = new Dictionary<string, Dictionary<object, string>>();

                // Eight inner tables, a title table and a message table for each of the four
                // application keys. They are registered below while still empty and filled
                // afterwards. That works because the outer table holds references to the same
                // dictionary objects.
                Dictionary<object, string> refPlayerWithWhiteBrandingTitles = new Dictionary<object, string>();
                Dictionary<object, string> refPlayerTitles = new Dictionary<object, string>();
                Dictionary<object, string> refPlayerWithWhiteBrandingMessages = new Dictionary<object, string>();
                Dictionary<object, string> refPlayerMessages = new Dictionary<object, string>();
                Dictionary<object, string> refComposerTitles = new Dictionary<object, string>();
                Dictionary<object, string> refComposerMessages = new Dictionary<object, string>();
                Dictionary<object, string> refAnyTitles = new Dictionary<object, string>();
                Dictionary<object, string> refAnyMessages = new Dictionary<object, string>();

                // Outer keys come from ApplicationEnum.ToString, so they match the keys GetTitle
                // and GetMessage build from their application argument. Add throws if a key is
                // registered twice.
                s_refErrorTitles.Add(AnyApplication, refAnyTitles);
                s_refErrorTitles.Add(ApplicationEnum.Player.ToString(), refPlayerTitles);
                s_refErrorTitles.Add(ApplicationEnum.Player.ToString() + WhitLabelApplicationSuffix, refPlayerWithWhiteBrandingTitles);
                s_refErrorTitles.Add(ApplicationEnum.Composer.ToString(), refComposerTitles);

                s_refErrorMessages.Add(AnyApplication, refAnyMessages);
                s_refErrorMessages.Add(ApplicationEnum.Player.ToString(), refPlayerMessages);
                s_refErrorMessages.Add(ApplicationEnum.Player.ToString() + WhitLabelApplicationSuffix, refPlayerWithWhiteBrandingMessages);
                s_refErrorMessages.Add(ApplicationEnum.Composer.ToString(), refComposerMessages);

                // Entries are set with the indexer rather than Add, so assigning the same code
                // twice keeps the later text instead of throwing.
                refAnyTitles[LicenseCheckCodes.Error_101] = "Invalid license";
                refAnyMessages[LicenseCheckCodes.Error_101] = "Your license is not valid.\nPlease select a valid license file.";

                refAnyTitles[LicenseCheckCodes.Error_102] = "Invalid license";
                refAnyMessages[LicenseCheckCodes.Error_102] = "Your license is not valid.\nPlease select a valid license file.";

                refAnyTitles[LicenseCheckCodes.Error_103] = "Incorrect license";
                refAnyMessages[LicenseCheckCodes.Error_103] = "Your license applies to a different product.\nPlease enter the appropriate license key.";

                refAnyTitles[LicenseCheckCodes.Error_104] = "License already activated";
                refAnyMessages[LicenseCheckCodes.Error_104] = "Your license has already been activated on another machine.\nPlease select a valid license key.";

                refAnyTitles[LicenseCheckCodes.Error_105] = "Expired license";
                // This code has no "ANY" message, only Composer and Player ones. Its title still
                // comes from "ANY", because neither application table gives it a title.
                refComposerMessages[LicenseCheckCodes.Error_105] = "Your license has expired.\nTo use Composer Free Edition, ensure that your Internet connection is working and allows TelveFen to access the Internet.\nOtherwise, please enter a valid license key for Pro or Enterprise Edition.";
                refPlayerMessages[LicenseCheckCodes.Error_105] = "Your license has expired.\nPlease select a valid license key.";

                refAnyTitles[LicenseCheckCodes.Error_106] = "Incompatible license";
                refAnyMessages[LicenseCheckCodes.Error_106] = "Your license is newer than and thus not compatible with this version of the product. Please update your product.";

                refAnyTitles[LicenseCheckCodes.Error_107] = "Invalid license";
                // Several messages embed [url=...]text[/url] markup, which string.Format passes
                // through unchanged because it only interprets braces. The markup is left for the
                // displaying code to handle.
                refAnyMessages[LicenseCheckCodes.Error_107] = "Your license is not valid.\nPlease [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 107.";

                refAnyTitles[LicenseCheckCodes.Error_202] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_202] = "Your license could not be verified due to a time mismatch error.\nPlease set your computer clock to the present time and date, then restart the application.";

                refAnyTitles[LicenseCheckCodes.Error_203] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_203] = "Your license must be verified by our server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_204] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_204] = "License cannot be verified.\nPlease ensure that your Internet connection is working and allow the application to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_205] = "Unable to activate TelveFen";
                // As with the other codes that set only Composer and Player messages, GetMessage
                // finds these through the application's own table and never needs the "ANY"
                // message table.
                refComposerMessages[LicenseCheckCodes.Error_205] = "TelveFen Composer requires activation by our server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";
                refPlayerMessages[LicenseCheckCodes.Error_205] = "TelveFen Player requires activation by our server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_206] = "Unable to contact the TelveFen license server";
                refAnyMessages[LicenseCheckCodes.Error_206] = "TelveFen requires Internet access to complete license activation.\nPlease make sure your PC permits this access.\n\nIf you can access the Internet using a Web browser on your PC, a corporate firewall may be blocking TelveFen. In this case, contact your IT organization about permitting TelveFen access to the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_207] = "Unable to upgrade your license";
                refAnyMessages[LicenseCheckCodes.Error_207] = "Your license needs to be upgraded by our server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_208] = "Unable to communicate with license server";
                refComposerMessages[LicenseCheckCodes.Error_208] = "As a user of the Free Edition of TelveFen Composer, you must be connected to the Internet every time you launch Composer.\nPlease ensure your Internet connection is working and that TelveFen is permitted to access the Internet.\n\nTo work offline, you must [url=http://www.vendor.example/platform/pricing/]upgrade to either Composer Pro or Enterprise Edition[/url].";
                refPlayerMessages[LicenseCheckCodes.Error_208] = "TelveFen Player is unable to communicate with our license server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_209] = "Unable to communicate with license server";
                refAnyMessages[LicenseCheckCodes.Error_209] = "As a user of the Free Edition of TelveFen Composer, you must be connected to the Internet every time you play an experience.\nPlease ensure your Internet connection is working and that TelveFen is permitted to access the Internet.\n\nTo work offline, you must [url=http://www.vendor.example/platform/pricing/]upgrade to either Composer Pro or Enterprise Edition[/url].";

                // Code 016 shows the full override. The Player title comes from the Player table
                // ("Unable to activate TelveFen Player") instead of the "ANY" title, and the same
                // holds for the message.
                refAnyTitles[LicenseCheckCodes.Error_210] = "Unable to activate TelveFen";
                // Both applications override the shared title here. For Composer, GetTitle stops
                // at the Composer table and never reaches the "ANY" title above.
                refComposerTitles[LicenseCheckCodes.Error_210] = "Unable to activate TelveFen Composer";
                refComposerMessages[LicenseCheckCodes.Error_210] = "TelveFen Composer requires activation by our server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";
                refPlayerTitles[LicenseCheckCodes.Error_210] = "Unable to activate TelveFen Player";
                refPlayerMessages[LicenseCheckCodes.Error_210] = "TelveFen Player requires activation by our server.\nPlease ensure that your Internet connection is working and allows TelveFen to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_211] = "Unable to activate TelveFen";
                refComposerTitles[LicenseCheckCodes.Error_211] = "Unable to activate TelveFen Composer";
                // Composer overrides the title and both applications supply messages, but the
                // Player has no title of its own. A Player GetTitle call falls through to the
                // "ANY" title above.
                refComposerMessages[LicenseCheckCodes.Error_211] = "Your PC appears to be offline and this is preventing TelveFen Composer from accessing the license server. Try again after ensuring your computer is online.";
                refPlayerMessages[LicenseCheckCodes.Error_211] = "Your PC appears to be offline and this is preventing TelveFen Player from accessing the license server. Try again after ensuring your computer is online.";

                refAnyTitles[LicenseCheckCodes.Error_212] = "Cannot connect to the Server";
                // The message names the running application, so the text differs between the
                // Composer and Player tables while the title is shared.
                refComposerMessages[LicenseCheckCodes.Error_212] = "Your license cannot be released. Composer will retain the current license.";
                refPlayerMessages[LicenseCheckCodes.Error_212] = "Your license cannot be released. TelveFen Player will retain the current license.";

                refAnyTitles[LicenseCheckCodes.Error_213] = "Cannot connect to the Server";
                refComposerMessages[LicenseCheckCodes.Error_213] = "Your PC appears to be offline and this is preventing TelveFen Composer from accessing the license server. Try again after ensuring your computer is online.";
                refPlayerMessages[LicenseCheckCodes.Error_213] = "Your PC appears to be offline and this is preventing TelveFen Player from accessing the license server. Try again after ensuring your computer is online.";

                refAnyTitles[LicenseCheckCodes.Error_214] = "Logout failure: Unable to contact license server";
                refComposerMessages[LicenseCheckCodes.Error_214] = "Logging out requires access to the TelveFen license server. Ensure your PC has a live Internet connection and can access http://dashboard.vendor.example then try again.";
                refPlayerMessages[LicenseCheckCodes.Error_214] = "Logging out requires access to the TelveFen license server. Ensure your PC has a live Internet connection and can access http://dashboard.vendor.example then try again.";

                refAnyTitles[LicenseCheckCodes.Error_301] = "License file not found";
                refAnyMessages[LicenseCheckCodes.Error_301] = "License file not found.\nPlease select a valid license file.";

                refAnyTitles[LicenseCheckCodes.Error_302] = "License file access rights error";
                refAnyMessages[LicenseCheckCodes.Error_302] = "Your current license file cannot be accessed properly.\nPlease ensure you have read and write permissions set for the \"C:\\ProgramData\\SellaNex\\\" directory and its contents.";

                refAnyTitles[LicenseCheckCodes.Error_303] = "License check";
                refAnyMessages[LicenseCheckCodes.Error_303] = "The existing license file appears to be corrupted.\nPlease select a valid license file.";

                refAnyTitles[LicenseCheckCodes.Error_304] = "License file corruption";
                refAnyMessages[LicenseCheckCodes.Error_304] = "Your current license file appears to be corrupted.\nPlease enter a license. If further attempts don't work, [url=http://support.vendor.example/discussions/installation]contact our Support team[/url]  and let them know you have encountered error 304.";

                refAnyTitles[LicenseCheckCodes.Error_305] = "License file access rights error";
                refAnyMessages[LicenseCheckCodes.Error_305] = "Your current license file cannot be accessed properly.\nPlease restart the application.";

                refAnyTitles[LicenseCheckCodes.Error_306] = "TelveFen Player requires a license to run";
                refAnyMessages[LicenseCheckCodes.Error_306] = "TelveFen Player requires a license to run. Connect to your license dashboard to download licenses you already own or head to the Pricing Page to purchase a new license.";

                refAnyTitles[LicenseCheckCodes.Error_307] = "Logout failure: Unable to delete license file";
                refAnyMessages[LicenseCheckCodes.Error_307] = " Logging out requires deletion of the existing license file. Please retry. You might want to restart Composer before attempting to log out.";

                refAnyTitles[LicenseCheckCodes.Error_308] = "Logout failure: Additional Composers are running";
                refAnyMessages[LicenseCheckCodes.Error_308] = "Make sure no other instance of Composer is running then try to log out again.";

                refAnyTitles[LicenseCheckCodes.Error_402] = "License server error";
                refAnyMessages[LicenseCheckCodes.Error_402] = "There is a problem on the SellaNex license server and it is preventing us from validating your license. Please [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 402.";

                refAnyTitles[LicenseCheckCodes.Error_501] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_501] = "We are having trouble validating your license. It may be corrupted.\nPlease ensure that your Internet connection is working and then restart TelveFen If the problem continues, [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 501.";

                refAnyTitles[LicenseCheckCodes.Error_502] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_502] = "We are having trouble validating your license. It may be corrupted.\nPlease ensure that your Internet connection is working and then restart TelveFen. If the problem continues, [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 502.";

                refAnyTitles[LicenseCheckCodes.Error_503] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_503] = "Your license appears to be corrupted.\nPlease contact our Support team at http://support.vendor.example/discussions/installation and let them know you have encountered Error 503.";

                refAnyTitles[LicenseCheckCodes.Error_504] = "Licence verification error";
                refAnyMessages[LicenseCheckCodes.Error_504] = "We are having trouble validating your license. It may be corrupted.\nPlease contact our Support team at http://support.vendor.example/discussions/installation and let them know you have encountered Error 504.";

                refAnyTitles[LicenseCheckCodes.Error_601] = "Insufficient user rights";
                refAnyMessages[LicenseCheckCodes.Error_601] = "Your Windows account does not have sufficient user rights to run the application. Please contact your local IT Help Desk and request xxxx rights or [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 601.";

                refAnyTitles[LicenseCheckCodes.Error_602] = "Unable to launch Composer";
                refAnyMessages[LicenseCheckCodes.Error_602] = "A Windows error has prevented Composer from launching. If this happens again, please [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 602.";

                // Codes of a second code type go into the same inner tables as the license codes.
                // They can sit side by side only as long as their key objects do not compare equal
                // to one another.
                refAnyTitles[OpenProjectReturnCode.Error_701] = "Unable to play project";
                refAnyMessages[OpenProjectReturnCode.Error_701] = "This project appears to have been edited outside of Composer. Please save it before switching to Play Mode.";

                refAnyTitles[OpenProjectReturnCode.Error_702] = "Unable to load project";
                refAnyMessages[OpenProjectReturnCode.Error_702] = "This project appears to be corrupted.\nPlease [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 702.";

                refAnyTitles[OpenProjectReturnCode.Error_703] = "Unable to load project";
                // The single placeholder {0} appears twice, so one format argument fills both
                // spots.
                refAnyMessages[OpenProjectReturnCode.Error_703] = "This project was created using Composer Free Edition installed on {0}.\nThe Pro and Enterprise Edition of Composer cannot open Free Edition projects created on different PCs.\nTo open this project you must first [url=http://www.vendor.example/platform/pricing/]upgrade Composer Free Edition[/url] installed on {0} and then resave the experience using that machine.";

                refAnyTitles[OpenProjectReturnCode.Error_704] = "Project generated using Enterprise Edition";
                refAnyMessages[OpenProjectReturnCode.Error_704] = "This project includes assets unique to Composer Enterprise Edition. To save the project on this PC, you must either upgrade to an Enterprise license or remove the unsupported assets before saving it.";

                refAnyTitles[OpenProjectReturnCode.Error_705] = "Project contains unique Enterprise Edition features";
                // Needs two format arguments. If the caller passes fewer, string.Format throws,
                // the exception is logged, and the raw template with its braces is returned.
                refAnyMessages[OpenProjectReturnCode.Error_705] = "The {0} edition does not allow you to save the following assets:\n{1}\nPlease remove them before saving this project.";

                refAnyTitles[OpenProjectReturnCode.Error_706] = "Project upgraded to Pro Edition";
                refAnyMessages[OpenProjectReturnCode.Error_706] = "This project has been upgraded to Pro Edition.\nAll Free Edition limitations have been removed. Thanks for using TelveFen!";

                refAnyTitles[OpenProjectReturnCode.Error_707] = "Project upgraded to Enterprise Edition";
                refAnyMessages[OpenProjectReturnCode.Error_707] = "This project has been upgraded to Enterprise Edition.\nAll Free Edition limitations have been removed. Thanks for using TelveFen!";

                refAnyTitles[OpenProjectReturnCode.Error_708] = "Saving as Free Edition project";
                refAnyMessages[OpenProjectReturnCode.Error_708] = "Saving this project will convert it into a Free Edition project.\nIn order to open this Free Edition project in Player or in the Pro and Enterprise Editions of Composer, [url=http://www.vendor.example/platform/pricing/]you will  have to upgrade Composer Free on this PC to either Pro or Enterprise[/url] and then resave your project.";

                refAnyTitles[OpenProjectReturnCode.Error_709] = "Project upgraded to Enterprise Edition";
                refAnyMessages[OpenProjectReturnCode.Error_709] = "This project has been upgraded to Enterprise Edition.\nYou can now incorporate Enterprise Edition-specific features.";

                refAnyTitles[OpenProjectReturnCode.Error_710] = "Saving as Free Edition project";
                refAnyMessages[OpenProjectReturnCode.Error_710] = "Saving this project will convert it into a Free Edition project.\nIn order to open this Free Edition project in Player or in the Pro and Enterprise Editions of Composer, [url=http://www.vendor.example/platform/pricing/]you will  have to upgrade Composer Free on this PC to either Pro or Enterprise[/url] and then resave your project.";

                refAnyTitles[OpenProjectReturnCode.Error_711] = "Saving as Pro Edition project";
                refAnyMessages[OpenProjectReturnCode.Error_711] = "If you save this project it will be stripped of Enterprise Edition-specific features.\nIf you don't wish to lose these features, use Save As to create a copy of this project instead.";

                refAnyTitles[OpenProjectReturnCode.Error_712] = "Unknown TelveFen Composer Edition";
                refAnyMessages[OpenProjectReturnCode.Error_712] = "This project can not be saved.\nPlease [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 712.";

                refAnyTitles[OpenProjectReturnCode.Error_713] = "Unknown TelveFen Composer Edition";
                refAnyMessages[OpenProjectReturnCode.Error_713] = "This project can not be saved.\nPlease [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 713.";

                refAnyTitles[OpenProjectReturnCode.Error_714] = "Unable to play experience";
                refAnyMessages[OpenProjectReturnCode.Error_714] = "This experience was created using an old Trial version of TelveFen Composer that is no longer supported and thus cannot be played with this Player.\n\nPlease save this project using a [url=http://www.vendor.example/platform/pricing/]Pro or Enterprise Edition of Composer[/url] in order to play it.";

                refAnyTitles[OpenProjectReturnCode.Error_715] = "Unable to play experience";
                refAnyMessages[OpenProjectReturnCode.Error_715] = "This experience has been edited outside of of TelveFen Composer in a way that prevents it from being run with this Player.\n\nPlease save this project using a [url=http://www.vendor.example/platform/pricing/]Pro or Enterprise Edition of Composer[/url] in order to play it.";

                refAnyTitles[OpenProjectReturnCode.Error_716] = "Unable to play experience";
                refAnyMessages[OpenProjectReturnCode.Error_716] = "This experience was created using the Free Edition of Composer and thus cannot be played with TelveFen Player..\n\nTo play this experience using Player, upgrade Composer to the [url=http://www.vendor.example/platform/pricing/]Pro or Enterprise Edition[/url] and the resave your project.";

                refAnyTitles[OpenProjectReturnCode.Error_717] = "Unable to play experience";
                refAnyMessages[OpenProjectReturnCode.Error_717] = "This experience cannot be played with TelveFen Player.\nPlease [url=http://support.vendor.example/discussions/installation]contact our Support team[/url] and let them know you have encountered error 717.";

                refAnyTitles[OpenProjectReturnCode.Error_718] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_718] = "This project cannot be opened.\nPlease check that the file does exist and can be read.";

                refAnyTitles[OpenProjectReturnCode.Error_719] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_719] = "This project cannot be opened because it was created using a later version of TelveFen Composer.\nPlease update to the latest version.";

                refAnyTitles[OpenProjectReturnCode.Error_720] = "Unable to open project";
                // Needs four format arguments: {0} through {3}.
                refAnyMessages[OpenProjectReturnCode.Error_720] = "This project cannot be opened because the file '{0}' is invalid (Error at line {1} position {2} : {3}).\nPlease correct the file.";

                refAnyTitles[OpenProjectReturnCode.Error_721] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_721] = "This project cannot be opened because the file '{0}' is invalid (Error at line {1} position {2} : {3}).\nPlease correct the file.";

                refAnyTitles[OpenProjectReturnCode.Error_722] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_722] = "This project cannot be opened: {0}.\nUnexpected error, please [url=http://support.vendor.example/discussions/problems]contact our Support team[/url].";

                refAnyTitles[OpenProjectReturnCode.Error_723] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_723] = "You are trying to open a project from a zip file. Extract the project to a folder and open the .ifx file from that folder.";

                refAnyTitles[OpenProjectReturnCode.Error_724] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_724] = "This project cannot be opened.\nPlease [url=http://support.vendor.example/discussions/problems]contact our Support team[/url].";

                refAnyTitles[OpenProjectReturnCode.Error_725] = "Project access rights error ";
                refAnyMessages[OpenProjectReturnCode.Error_725] = "Your project folders cannot be created properly.\nPlease ensure you have read and write permissions set for the folder.";

                refAnyTitles[OpenProjectReturnCode.Error_726] = "Project access rights error ";
                refAnyMessages[OpenProjectReturnCode.Error_726] = "Your project folders cannot be created properly.\nPlease ensure you have read and write permissions set for the folder.";

                refAnyTitles[OpenProjectReturnCode.Error_727] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_727] = "This project includes assets with missing dependencies:\n\n{0}\n";
                // For this code the Player gets its own title, while the Player message matches
                // the shared one word for word. Composer gets the "ANY" title and message.
                refPlayerTitles[OpenProjectReturnCode.Error_727] = "Missing dependencies";
                refPlayerMessages[OpenProjectReturnCode.Error_727] = "This project includes assets with missing dependencies:\n\n{0}\n";

                refAnyTitles[OpenProjectReturnCode.Error_728] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_728] = "This project is already opened by the second composer";

                refAnyTitles[OpenProjectReturnCode.Error_729] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_729] = "The project path or a nested path is too long";

                refAnyTitles[OpenProjectReturnCode.Error_730] = "Unable to save project";
                refAnyMessages[OpenProjectReturnCode.Error_730] = "Unable to read system data. A copy of your work has been saved but to continue you must first [url=http://support.vendor.example/discussions/problems]contact our Support team[/url]. Tell them you encountered Error Code 730. ";

                refAnyTitles[OpenProjectReturnCode.Error_731] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_731] = "The file doesn't exist";

                refAnyTitles[OpenProjectReturnCode.Error_732] = "Unable to open project";
                refAnyMessages[OpenProjectReturnCode.Error_732] = "Unauthorized to open this project.";

                refAnyTitles[OpenProjectReturnCode.Error_733] = "Warning";
                refAnyMessages[OpenProjectReturnCode.Error_733] = "For optimal video performance, you need to install DirectX 9 on this PC. For additional details and instructions, visit [url=http://support.vendor.example/kb/assets/video-asset#direct-x-9-and-windows]this page[/url].";

                refAnyTitles[OpenProjectReturnCode.Error_734] = "TelveFen Warning";
                refAnyMessages[OpenProjectReturnCode.Error_734] = "Experience sharing and deployment requires more than just storing your experiences in DropBox. You must configure TelveFen to use Dropbox by following the directions found [url=http://support.vendor.example/kb/publish-share-and-deploy-experiences/adding-a-cloud-storage-option]here[/url].";

                refAnyTitles[OpenProjectReturnCode.Error_735] = "TelveFen Warning";
                refAnyMessages[OpenProjectReturnCode.Error_735] = "Looks like you're working with an experience in a Dropbox folder. Don't forget to use Composer's publishing capability if you want to share and deploy this experience. Publishing instructions can be found [url=http://support.vendor.example/kb/publish-share-and-deploy-experiences/publish-an-experience]here[/url].";

                refAnyTitles[OpenProjectReturnCode.Error_736] = "Forbidden Access";
                refAnyMessages[OpenProjectReturnCode.Error_736] = "You are not allowed to directly add, delete or modify contents in the TelveFen folder we created in your DropBox account. That's what the publishing capability of Composer is for. Publishing instructions can be found [url=http://support.vendor.example/kb/publish-share-and-deploy-experiences/publish-an-experience]here[/url].";

                // The Player overrides both title and message. Composer finds neither in its own
                // tables and gets the shared text.
                refAnyTitles[LicenseCheckCodes.Error_801] = "Unable to activate TelveFen";
                refPlayerTitles[LicenseCheckCodes.Error_801] = "Unable to activate TelveFen Player";
                refAnyMessages[LicenseCheckCodes.Error_801] = "To activate TelveFen please ensure that your Internet connection is working and allows TelveFen to access the Internet.";
                refPlayerMessages[LicenseCheckCodes.Error_801] = "To activate this Player please ensure that your Internet connection is working and allows TelveFen to access the Internet.";

                refAnyTitles[LicenseCheckCodes.Error_802] = "Unable to activate TelveFen";
                refPlayerTitles[LicenseCheckCodes.Error_802] = "Unable to activate TelveFen Player";
                // For this code and the next two, only the Player title is overridden, so both
                // applications share the "ANY" message.
                refAnyMessages[LicenseCheckCodes.Error_802] = "Your activation file cannot be accessed properly.\nPlease ensure you have read and write permissions set for this file.";

                refAnyTitles[LicenseCheckCodes.Error_803] = "Unable to activate TelveFen";
                refPlayerTitles[LicenseCheckCodes.Error_803] = "Unable to activate TelveFen Player";
                // The {0} placeholder is filled from the caller's args, so GetMessage must be
                // given at least one argument for this code.
                refAnyMessages[LicenseCheckCodes.Error_803] = "Your activation file cannot be found in {0}.";

                refAnyTitles[LicenseCheckCodes.Error_804] = "Unable to activate TelveFen";
                refPlayerTitles[LicenseCheckCodes.Error_804] = "Unable to activate TelveFen Player";
                refAnyMessages[LicenseCheckCodes.Error_804] = "Your activation file appears to be corrupted.";

                // Codes of a third code type join the same shared tables. None of them has an
                // application-specific override here.
                refAnyTitles[TelveFenErrorCode.Code_10001] = "Warning";
                refAnyMessages[TelveFenErrorCode.Code_10001] = "For optimal video performance, you need to install DirectX 9 on this PC. For additional details and instructions, visit [url=http://support.vendor.example/kb/assets/video-asset-for-version-47#direct-x-9-and-windows]this page[/url].";

                refAnyTitles[TelveFenErrorCode.Code_10002] = "Unused content detected";
                refAnyMessages[TelveFenErrorCode.Code_10002] = "Your experience contains unused content. Do you want to remove it before publishing?";

                refAnyTitles[TelveFenErrorCode.Code_10003] = "Your experience has been published";
                refAnyMessages[TelveFenErrorCode.Code_10003] = "If you would like to share or deploy this experience, open the Management Console.";

                refAnyTitles[TelveFenErrorCode.Code_10004] = "Unable to proceed";
                refAnyMessages[TelveFenErrorCode.Code_10004] = "The autoupdate has been disabled!";

                refAnyTitles[TelveFenErrorCode.Code_10005] = "Unsupported column header format in your Excel spreadsheet";
                // Uses {0}, {1} and {2}. A call with only two arguments throws inside Format and
                // returns the unformatted template.
                refAnyMessages[TelveFenErrorCode.Code_10005] = "Column headers in your Excel spreadsheet should only contain text.\nWe had trouble with a column header in the sheet '{0}', column number {1}.{2}\nUpdate the spreadsheet so you’re only using text in the indicated column header. If this error persists, please [url=http://support.vendor.example/discussions/problems]contact our Support team[/url].";

                refAnyTitles[TelveFenErrorCode.Code_10006] = "Unable to start the composer";
                refAnyMessages[TelveFenErrorCode.Code_10006] = "You are not allowed to write in the folder '{0}'. Please fix this or contact you IT to fix it.\nIf needed please contact the support at [url=http://support.vendor.example/discussions/problems]support.vendor.example[/url].\nThe composer will exit.";

                // Set only after every entry is in place. Moving this line earlier would let a
                // concurrent caller skip the lock and read tables that are still being filled.
                s_bHasBeenInitialized = true;
            }
        }

        /// <summary>
        /// Returns the dialog title for a code. A null code returns an empty string before the
        /// tables are even built. Example with license code 105 and application Player: the Player
        /// table has no title, so TryGetValue fails and the "ANY" title "Expired license" is
        /// returned. The args are applied only when the chosen template is not blank.
        /// </summary>
        public static string GetTitle(object error, ApplicationEnum application = ApplicationEnum.Composer, params object[] args)
        {
            if (error == null)
                return string.Empty;

            // Starts as null so the white-label step, when skipped, leaves nothing that would stop
            // the application lookup below.
            string sMessage = null;

            // Called on every request. After the first build it costs one flag read.
            Initialize();

            try
            {
                if(IsWhiteLabelMessageEnabled)
                {
                    // Uses the indexer, so an application with no registered white-label key
                    // throws KeyNotFoundException. The catch below logs it and the generic "Error:
                    // ..." text is returned. On a miss, TryGetValue sets sMessage to null.
                    s_refErrorTitles[application.ToString() + WhitLabelApplicationSuffix].TryGetValue(error, out sMessage);
                }

                // The application table is tried only when the white-label step found nothing
                // usable. Its TryGetValue overwrites sMessage either way. Only a true miss there
                // moves on to "ANY". A key that is present but holds blank text stops the search
                // and leads to the generic fallback.
                if (string.IsNullOrWhiteSpace(sMessage) && !s_refErrorTitles[application.ToString()].TryGetValue(error, out sMessage))
                {
                    // The last table consulted. If the code is absent here too, sMessage stays
                    // null.
                    s_refErrorTitles[AnyApplication].TryGetValue(error, out sMessage);
                }

                // A template without placeholders ignores any args. Too few args for the
                // placeholders throws FormatException before the assignment, so sMessage keeps the
                // raw template and the template is returned as is.
                if (!string.IsNullOrWhiteSpace(sMessage))
                    sMessage = string.Format(sMessage, args);
            }
            catch (Exception ex)
            {
                // Logs the code's text and runtime type at high priority and goes on. The
                // exception never reaches the caller, so a dialog can still be shown.
                IFWLoggerHelper.WriteErrorEntry(null,
                                                        "Error while getting title for error '" + error.ToString() + "(" + error.GetType() + ")'.",
                                                        ex,
                                                        ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }

            // Covers unknown codes, blank entries and lookup failures. For example, an enum code
            // with no entry gives "Error: " followed by its member name.
            if (string.IsNullOrWhiteSpace(sMessage))
                sMessage = "Error: " + error.ToString();

            return sMessage;
        }

        /// <summary>
        /// Mirrors GetTitle over the message tables, with the same null handling, lookup order,
        /// formatting and fallback. Example with license code 212 and application Composer: "ANY"
        /// has no message for it, but the Composer table does, so the Composer text is returned.
        /// </summary>
        public static string GetMessage(object error, ApplicationEnum application = ApplicationEnum.Composer, params object[] args)
        {
            if (error == null)
                return string.Empty;

            string sMessage = null;

            Initialize();

            try
            {
                if (IsWhiteLabelMessageEnabled)
                {
                    // The same white-label step as in GetTitle, against the message tables. A
                    // missing white-label key throws and is caught below.
                    s_refErrorMessages[application.ToString() + WhitLabelApplicationSuffix].TryGetValue(error, out sMessage);
                }

                // A present but blank application entry ends the search here, just as in GetTitle,
                // without looking in "ANY".
                if (string.IsNullOrWhiteSpace(sMessage) && !s_refErrorMessages[application.ToString()].TryGetValue(error, out sMessage))
                {
                    s_refErrorMessages[AnyApplication].TryGetValue(error, out sMessage);
                }

                // Message templates carry most of the placeholders, such as a file name and
                // position for the project parse errors. Callers must pass arguments in template
                // order.
                if (!string.IsNullOrWhiteSpace(sMessage))
                    sMessage = string.Format(sMessage, args);
            }
            catch (Exception ex)
            {
                // Same logging as GetTitle, with text that names the message lookup so the two can
                // be told apart in the log.
                IFWLoggerHelper.WriteErrorEntry(null,
                                                        "Error while getting message for error '" + error.ToString() + "(" + error.GetType() + ")'.",
                                                        ex,
                                                        ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
            
            // Even when formatting or lookup failed, the caller gets a non-empty string that names
            // the code.
            if (string.IsNullOrWhiteSpace(sMessage))
                sMessage = "Error: " + error.ToString();

            return sMessage;
        }
        #endregion Methods

        /// <summary>
        /// Member names become outer table keys through ToString. Renaming a member, or adding one
        /// without registering matching tables in Initialize, makes the indexer lookups throw. The
        /// error is then logged and only the generic "Error: ..." text is returned.
        /// </summary>
        public enum ApplicationEnum
        {
            Player,
            Composer
        }
    }
}
