/*
 * Derives names for project files that end in .ifx and may carry an edition level before that
 * extension, and renames a signed project on disk to match an edition level. RenameWithExtension
 * uses GetSimpleFileName to strip the old edition level, moves the project and its .json signature
 * file, then reloads the project from the new path. On failure it undoes the moves and shows an
 * error dialog. GetRecoveryFileName builds the recovery file name next to the project from the
 * same stripped name.
 */
using System;
using System.IO;
using SellaNex.Cryptography;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Helpers
{
    public static class TelveFenFileHelper
    {
        public const string RecoveryFileExtension = ".recovery";

        /// <summary>
        /// Returns the bare project name. For example, C:\p\Demo.pro.ifx gives Demo, Demo.ifx gives
        /// Demo, Demo.beta.ifx gives Demo.beta, and a non-.ifx file such as Demo.txt keeps its full
        /// name Demo.txt; null or empty input gives an empty string.
        /// </summary>
        public static string GetSimpleFileName(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return "";

            // FileName without file extension (ifx)
            string fileNameWithoutExe = Path.GetFileNameWithoutExtension(filePath);
            string fileExtension = Path.GetExtension(filePath);

            // SimpleFileName without edition level extension
            string simpleFileName = Path.GetFileNameWithoutExtension(fileNameWithoutExe);
            string editionLevelExtension = Path.GetExtension(fileNameWithoutExe);

            // Both extension checks are case-sensitive, so Demo.IFX is treated as a non-project
            // file and keeps its full name.
            if (fileExtension != ".ifx")
                return Path.GetFileName(filePath);
            else if (editionLevelExtension == ".free" || editionLevelExtension == ".pro")
                return simpleFileName;

            return fileNameWithoutExe;
        }

        public static string RenameWithExtension(IFWSignedXml signedProject, string localEditionLevel, IIFWServicesLocator servicesLocator)
        {
            string newExtension;
            string currentFilePath = signedProject.FilePath;
            string directory = Path.GetDirectoryName(currentFilePath);

            // Only the exact upper-case ENTERPRISE gets a plain .ifx; any other level is
            // lowercased into the name, so PRO turns Demo.ifx into Demo.pro.ifx.
            if (localEditionLevel != "ENTERPRISE")
                newExtension = "." + localEditionLevel.ToLower() + ".ifx";
            else
                newExtension = ".ifx";

            string newFilePath = directory + "\\" + GetSimpleFileName(currentFilePath) + newExtension;

            FileInfo refNewFile = new FileInfo(newFilePath);
            // If the target already exists, including when the project already has the right name,
            // nothing is moved and the current path is returned.
            if (!refNewFile.Exists)
            {
                bool projectMoved = false;
                bool signMoved = false;
                try
                {
                    File.Move(currentFilePath, newFilePath);
                    projectMoved = true;

                    // Change the associated signature
                    string oldSignFilePath = signedProject.FilePath + ".json";
                    string newSignFilePath = newFilePath + ".json";

                    // The signature moves only when it exists and its new name is free; otherwise
                    // it stays at the old name and the rename still goes ahead.
                    if (File.Exists(oldSignFilePath))
                    {
                        FileInfo newSignFilePathFileInfo = new FileInfo(newSignFilePath);

                        if (!newSignFilePathFileInfo.Exists)
                        {
                            File.Move(oldSignFilePath, newSignFilePath);
                            signMoved = true;
                        }
                    }

                    // Reload file path only if there is no problem with the signature change.
                    signedProject.ReloadFile(newFilePath);

                    // Any failure in the move or reload lands in the catch, which moves the files
                    // back and keeps the old path when it can.
                    return newFilePath;
                }
                catch
                {
                    // Put the project and its signature back at their previous names
                    try
                    {
                        // The signature goes back first; if that move fails, signMoved stays true
                        // and the project is left at the new path.
                        if (signMoved)
                        {
                            File.Move(newFilePath + ".json", currentFilePath + ".json");
                            signMoved = false;
                        }
                        if (projectMoved && !signMoved)
                        {
                            File.Move(newFilePath, currentFilePath);
                            projectMoved = false;
                        }
                    }
                    catch
                    {
                    }

                    // In case the file cannot be moved : show a message box error  
                    IDialogService dlgSvc = servicesLocator.Resolve<IDialogService>();
                    dlgSvc.ShowMessageBox("Unable to save this project", "This project could not be saved because it is being used by another process.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);

                    // Keep the current file path, or the new one when the project could not be moved back
                    return projectMoved ? newFilePath : currentFilePath;
                }
            }

            return currentFilePath;
        }

        public static string GetRecoveryFileName(string projectFile)
        {
            if (String.IsNullOrWhiteSpace(projectFile))
            {
                return null;
            }
            string fileDir = Path.GetDirectoryName(projectFile);
            string fileNameWithoutExt = GetSimpleFileName(projectFile);
            string recoveryFileName = fileNameWithoutExt + RecoveryFileExtension;
            // For C:\p\Demo.pro.ifx this gives C:\p\Demo.recovery, so every edition level of a
            // project shares one recovery file; null or blank input returns null.
            return Path.Combine(fileDir, recoveryFileName);
        }
    }
}
