/*
 * Defines the resource family for .swf animations that the Composer lists as "Flash animation". It
 * gives the base DesignResourceFamily a default asset path, a project folder, the accepted
 * extension and a .dax template, copies imported files with an AsyncFileCopyTask and supplies no
 * content converter. When a visual is added for such a resource, the base class builds it first.
 * This class then looks for the player plugin DLL and, if it is not found, asks through the dialog
 * service whether to install it. Whether that check still runs is kept per instance in
 * m_bCheckFlash.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Visuals;
using System;
using System.Diagnostics;
using System.IO;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extension.DotNet
{
    [ResourceFamilyDefinition]
    public class FlashResourceFamily : DesignResourceFamily
    {
        #region Properties

        public override string Name
        {
            get { return "Flash animation"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                return @"DefaultAssets/DefaultFlash.swf";
            }
        }



        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder)
        {
            return new AsyncFileCopyTask(currentProjectFolder);
        }

        public override string LocalDirectoryName
        {
            get { return @"Flashs"; }
        }

        public override string[] Extensions
        {
            get { return new string[] { @"swf" }; }
        }


        public override string MashUpFileName
        {
            get
            {
                // The template path is built from the folder of this assembly, so it follows the
                // install location: an assembly in <dir> yields
                // <dir>\Resources\DotNet\Resources\Flash\Flash.dax.
                string strDaxDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "Resources", "DotNet", "Resources");
                return System.IO.Path.Combine(strDaxDir, "Flash", "Flash.dax");
            }
        }

        public override string Icon
        {
            get { return "SmallIFWFlashFileIcon"; }
        }

        public override string IconOver
        {
            get { return "SmallIFWFlashFileIconOver"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWFlashFileIcon"; }
        }

        #endregion
        /// <summary>
        /// Per-instance flag that keeps the plugin check active. It turns false once a matching DLL
        /// is found or the user picks "Don't ask anymore", and after that
        /// AddDefaultVisualForResource skips both the lookup and the dialogs.
        /// </summary>
        bool m_bCheckFlash = true;
        public override ContainableVisualModel AddDefaultVisualForResource(AbstractModel refContainer, DesignResourceDefinition refResource)
        {
            // The visual is created by the base class before the check runs, so the check never
            // changes what is returned.
            ContainableVisualModel refNewVisual = base.AddDefaultVisualForResource(refContainer, refResource);

            bool bFlashFound = false;
            if (m_bCheckFlash)
            {
                // Any exception from the folder lookup, the dialogs or starting the browser is
                // caught and ignored, so the visual built above is still returned.
                try
                {
                    // Looks in the 32-bit system folder (SpecialFolder.SystemX86) under
                    // Macromed\Flash.
                    string Directory32 = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "Macromed\\Flash");
                    if (System.IO.Directory.Exists(Directory32))
                    {
                        string[] arrFiles = System.IO.Directory.GetFiles(Directory32, "*.dll");
                        foreach (var file in arrFiles)
                        {
                            // The match is on the file name prefix and is case-sensitive:
                            // NPSWF32_x.dll counts, npswf32.dll does not.
                            if (System.IO.Path.GetFileName(file).StartsWith("NPSWF32"))
                            {
                                bFlashFound = true;
                                m_bCheckFlash = false;
                                break;
                            }
                        }
                    }
                    else
                        bFlashFound = false;

                    // The prompt appears only when nothing was found and the resource's service
                    // locator can supply an IDialogService. Without that service the check ends
                    // silently and runs again on the next add, because m_bCheckFlash stays true.
                    if (!bFlashFound && refResource.ServicesLocator.HasService<IDialogService>())
                    {
                        var dialogService = refResource.ServicesLocator.Resolve<IDialogService>();
                        var result = dialogService.ShowMessageBox("Flash not found", "Flash Player is required to play Flash Animation and we couldn't find it. Do you want to install it ?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png", null, new MessageBoxAction { Action = () => true, DisplayName = "Yes", Name = "yes" },
                       new MessageBoxAction { Action = () => true, DisplayName = "No" },
                       new MessageBoxAction { Action = () => true, DisplayName = "Don't ask anymore",  Name = "never" });
                        // A null result ends the check with no further dialog, and m_bCheckFlash
                        // stays set.
                        if (result != null)
                        {
                            // Any result other than "never" shows a second message whose OK action
                            // opens the download page through Process.Start. "never" clears
                            // m_bCheckFlash so the question is not asked again by this instance.
                            if (result != "never")
                                dialogService.ShowMessageBox("Flash not found", "This will open a web browser to the Adobe web site. Please select your Operating System and the Flash Player for other browsers." +
                                                                "\nYou'll need to restart the Composer once the installation is completed.",
                                                              "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png", null,
                                                              new MessageBoxAction { Action = () => { Process.Start("http://get.adobe.com/flashplayer/otherversions"); return true; }, DisplayName = "OK" });
                            else
                                m_bCheckFlash = false;

                        }

                    }
                }
                catch (Exception)
                {
                }
            }
            return refNewVisual;
        }
    }
}
