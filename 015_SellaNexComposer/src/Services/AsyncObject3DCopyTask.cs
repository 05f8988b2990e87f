/*
 * Copies a 3D model file into its own uniquely named folder under a destination directory,
 * together with the files it references, as background-worker work. DoAsyncWork picks a free
 * folder through MakeUniqueFolder and copies the model. It then either scans XAML ImageBrush
 * sources or imports the model with Assimp to collect texture paths and, for .obj files, mtllib
 * lines. Every referenced file goes through CopyDependency, which skips targets outside the folder
 * and records each copy through AddDependency. Non-XAML models are also converted by
 * assimp2json.exe into a JSON file beside the copy, and GetRenamePathOverride copies a whole model
 * folder under a new unique name.
 */
#region using

using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Assimp;
using System.Diagnostics;
using File = System.IO.File;
using Path = System.IO.Path;

#endregion

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Define the management of 3D object resources and especially their dependencies
    /// </summary>
    public class AsyncObject3DCopyTask : AbstractAsyncCopyTask
    {
        /// <summary>
        /// Async 3D object resource copy constructor
        /// </summary>
        /// <param name="projectResourceFolder">Project resource folder</param>
        public AsyncObject3DCopyTask(string projectResourceFolder) : base(projectResourceFolder)
        {}

        /// <summary>
        /// Duplicate a 3D object file, managing its dependencies
        /// </summary>
        /// <param name="sender">Background worker raising the work</param>
        /// <param name="e">Argument given</param>
        protected override void DoAsyncWork(object sender, DoWorkEventArgs e)
        {
            // The worker argument is read as an object array, with index 0 the source model path
            // and index 1 the destination directory; any other shape makes the method return
            // without setting e.Result.
            var argSource = e.Argument as object[];
            // Reset at the start of every run, before any argument check, so
            // GetResourceDependencies reports only files copied by this run and stays empty when
            // the arguments are rejected.
            listResourceDependencies = new List<ResourceDependencyDefinition>();

            if (argSource != null)
            {
                var strSourceSelectedPath = argSource[0] as string;
                var strDestinationPath = argSource[1] as string;

                if (strSourceSelectedPath != null)
                {
                    var fileTargetObject3D = new FileInfo(strSourceSelectedPath);

                    var strObject3DName = Path.GetFileNameWithoutExtension(fileTargetObject3D.Name);

                    // Nothing is copied and e.Result stays unset when the destination is null or
                    // does not exist.
                    if (strDestinationPath != null && Directory.Exists(strDestinationPath))
                    {
                        // The model's folder and file names both take the unique folder's name:
                        // for a model 'car' with folders 'car' and 'car_1' already present, the
                        // folder and the file become 'car_2'.
                        var di = MakeUniqueFolder(strDestinationPath, strObject3DName);
                        strDestinationPath = di.FullName;
                        strObject3DName = di.Name;
                        // Must run before File.Copy, which does not create missing directories.
                        Directory.CreateDirectory(strDestinationPath);
                        var strObject3DCopyPath = Path.Combine(strDestinationPath, strObject3DName + fileTargetObject3D.Extension);
                        File.Copy(strSourceSelectedPath, strObject3DCopyPath, true);
                        var strExtension = Path.GetExtension(strSourceSelectedPath);

                        // The extension is lowercased for this test, so '.XAML' also takes the
                        // XAML branch.
                        if (strExtension.ToLower() == ".xaml")
                        {
                            var xDocument = XDocument.Load(strSourceSelectedPath);

                            if (xDocument.Root != null)
                            {
                                // Any element whose local name contains 'ImageBrush' matches,
                                // whatever its namespace; the XAML is read from the source path,
                                // not from the copy.
                                var q = from x in xDocument.Root.DescendantNodes().OfType<XElement>()
                                        where x.Name.LocalName.Contains("ImageBrush")
                                        select x;

                                foreach (var element in q)
                                {
                                    var xAttribute = element.Attribute("ImageSource");

                                    if (xAttribute != null && fileTargetObject3D.DirectoryName != null)
                                    {
                                        string relativePath = xAttribute.Value;
                                        // ImageSource is resolved against the source model's
                                        // folder, and the same relative string is reused as the
                                        // target under the destination folder, so 'a.png' is
                                        // copied to '<dest>/a.png'.
                                        string dependencyPath = Path.Combine(fileTargetObject3D.DirectoryName, relativePath);

                                        CopyDependency(dependencyPath, strDestinationPath, relativePath);
                                    }
                                }
                            }
                        }

                        else
                        {
                            try
                            {
                                // Assimp loads the model only to enumerate material texture slots;
                                // no post-processing steps are requested.
                                AssimpImporter importer = new AssimpImporter();
                                Scene scene = importer.ImportFile(strSourceSelectedPath, PostProcessSteps.None);

                                // The flags and name lists below gather problems met while copying
                                // and feed only the warning message built after the loops.
                                bool bAbsolutePath = false;
                                bool bUnsupportedTga = false;
                                bool bMaterialBlend = false;
                                bool bTextureNotFound = false;
                                bool bMaterialNotFound = false;

                                List<string> textureNotFound = new List<string>();
                                List<string> unsupportedTextures = new List<string>();
                                List<string> materialNotFound = new List<string>();

                                if (scene.HasMaterials)
                                {
                                    foreach (var material in scene.Materials)
                                    {
                                        TextureSlot[] slots = material.GetAllTextures();

                                        foreach (TextureSlot texture in slots)
                                        {
                                            string extensionFile = Path.GetExtension(texture.FilePath);

                                            string dependencyPath = texture.FilePath;

                                            // A leading '/' is dropped, so the path is first tried
                                            // relative to the current working directory.
                                            if (dependencyPath[0] == '/')
                                                dependencyPath = dependencyPath.Substring(1, dependencyPath.Length - 1);

                                            string pathToCheck = "";
                                            // If the path as written does not exist, only its file
                                            // name is kept and looked for in the model's folder,
                                            // e.g. 'C:\tex\wood.png' becomes './wood.png', checked
                                            // as '<modelDir>/./wood.png'.
                                            if (!File.Exists(dependencyPath))
                                            {
                                                dependencyPath = dependencyPath.Replace("\\", "/");

                                                int lastSlash = dependencyPath.LastIndexOf("/");
                                                if (lastSlash == -1)
                                                {
                                                    dependencyPath = "./" + dependencyPath;
                                                }
                                                else
                                                {
                                                    // Substring(lastSlash) keeps the slash itself, so
                                                    // '.' plus '/wood.png' gives './wood.png'.
                                                    dependencyPath = "." + dependencyPath.Substring(lastSlash, dependencyPath.Length - lastSlash);
                                                }
                                                pathToCheck = Path.Combine(fileTargetObject3D.DirectoryName, dependencyPath);
                                            }
                                            else
                                            {
                                                // The file exists as written, so it is copied from
                                                // there, but the target is still flattened to
                                                // './name' inside the destination folder.
                                                pathToCheck = dependencyPath;

                                                dependencyPath = dependencyPath.Replace("\\", "/");

                                                int lastSlash = dependencyPath.LastIndexOf("/");

                                                dependencyPath = "./" + dependencyPath.Substring(lastSlash + 1);
                                            }

                                            // A missing texture is reported by its bare file name,
                                            // with the './' prefix stripped.
                                            if (File.Exists(pathToCheck))
                                                CopyDependency(pathToCheck, strDestinationPath, dependencyPath);
                                            else
                                            {
                                                bTextureNotFound = true;
                                                int lastSlash = dependencyPath.LastIndexOf("/");
                                                if (lastSlash != -1)
                                                    dependencyPath = dependencyPath.Substring(lastSlash + 1);
                                                textureNotFound.Add(dependencyPath);
                                            }


                                            // The extension comes from the raw texture path, so a
                                            // .tga, .psd or .gif texture is flagged even when it
                                            // was found and copied.
                                            string extLower = extensionFile.ToLower();

                                            if (extLower == ".tga" || extLower == ".psd" || extLower == ".gif")
                                            {
                                                bUnsupportedTga = true;
                                                int lastSlash = dependencyPath.LastIndexOf("/");

                                                if (lastSlash != -1)
                                                    dependencyPath = dependencyPath.Substring(lastSlash + 1);
                                                unsupportedTextures.Add(dependencyPath);
                                            }
                                        }
                                    }
                                }

                                // Unlike the XAML test, this comparison is exact, so only a
                                // lowercase '.obj' extension triggers the mtllib scan.
                                if (strExtension == ".obj")
                                {
                                    using (StreamReader f = new StreamReader(strSourceSelectedPath))
                                    {
                                        string line;
                                        while ((line = f.ReadLine()) != null)
                                        {
                                            if (line.StartsWith("mtllib"))
                                            {
                                                // Substring(7) skips the six letters of 'mtllib'
                                                // plus one separator, so 'mtllib scene.mtl' yields
                                                // 'scene.mtl'.
                                                string pathToCheck = line.Substring(7);
                                                string dependencyPath = "";
                                                // Same resolution as for textures, with the
                                                // variables' roles swapped: here dependencyPath is
                                                // the source file and pathToCheck the './name'
                                                // target.
                                                if (!File.Exists(pathToCheck))
                                                {
                                                    pathToCheck = pathToCheck.Replace("\\", "/");

                                                    int lastSlash = pathToCheck.LastIndexOf("/");
                                                    if (lastSlash == -1)
                                                    {
                                                        pathToCheck = "./" + pathToCheck;
                                                    }
                                                    else
                                                    {
                                                        pathToCheck = "." + pathToCheck.Substring(lastSlash, pathToCheck.Length - lastSlash);
                                                    }
                                                    dependencyPath = Path.Combine(fileTargetObject3D.DirectoryName, pathToCheck);
                                                }
                                                else
                                                {
                                                    dependencyPath = pathToCheck;

                                                    pathToCheck = pathToCheck.Replace("\\", "/");

                                                    int lastSlash = pathToCheck.LastIndexOf("/");

                                                    pathToCheck = "./" + pathToCheck.Substring(lastSlash + 1);
                                                }
                                                if (File.Exists(dependencyPath))
                                                    CopyDependency(dependencyPath, strDestinationPath, pathToCheck);
                                                else
                                                {
                                                    bMaterialNotFound = true;
                                                    int lastSlash = pathToCheck.LastIndexOf("/");
                                                    if (lastSlash != -1)
                                                        pathToCheck = pathToCheck.Substring(lastSlash + 1);
                                                    materialNotFound.Add(pathToCheck);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The warning is built and shown only when at least one flag is
                                // set; otherwise the import proceeds silently.
                                if (bUnsupportedTga || bMaterialBlend || bTextureNotFound || bMaterialNotFound)
                                {
                                    string strWarningMessage = "";

                                    if (bAbsolutePath)
                                    {
                                        strWarningMessage += "Your 3D model refers to a resource using an absolute path that cannot be found. Please correct the path in your 3D model file then reimport.";
                                    }

                                    if (bUnsupportedTga)
                                    {
                                        if (strWarningMessage.Length > 0)
                                            strWarningMessage += "\n";

                                        strWarningMessage += "This 3D model's contains unsupported texture file(s) :";
                                        // The counter is tested after each name is added, so each
                                        // list in the message shows at most six names.
                                        int i = 0;
                                        foreach (string str in unsupportedTextures)
                                        {
                                            strWarningMessage += "\n  - " + str;
                                            i++;
                                            if (i > 5)
                                                break;
                                        }
                                    }

                                    if (bMaterialBlend)
                                    {
                                        if (strWarningMessage.Length > 0)
                                            strWarningMessage += "\n";
                                        strWarningMessage += "3D model does not support material blend.";
                                    }

                                    if (bTextureNotFound)
                                    {
                                        if (strWarningMessage.Length > 0)
                                            strWarningMessage += "\n";

                                        strWarningMessage += "This 3D model's contains missing texture file(s) :";
                                        int i = 0;
                                        foreach (string str in textureNotFound)
                                        {
                                            strWarningMessage += "\n  - " + str;
                                            i++;
                                            if (i > 5)
                                                break;
                                        }
                                    }

                                    if (bMaterialNotFound)
                                    {
                                        if (strWarningMessage.Length > 0)
                                            strWarningMessage += "\n";

                                        strWarningMessage += "This 3D model's contains missing material file(s) :";

                                        int i = 0;
                                        foreach (string str in materialNotFound)
                                        {
                                            strWarningMessage += "\n  - " + str;
                                            i++;
                                            if (i > 5)
                                                break;
                                        }
                                    }

                                    // Closing sentence added to every warning, whichever flags
                                    // raised it.
                                    strWarningMessage += "\nYour model has been imported but rendering will be degraded.";

                                    // The worker runs off the UI thread, so the message box is
                                    // shown through the application dispatcher; Invoke blocks the
                                    // copy until the user closes the box.
                                    Application.Current.Dispatcher.Invoke(new Action(delegate
                                    {
                                        Microsoft.Windows.Controls.MessageBox.Show(
                                            strWarningMessage,
                                            "Incomplete 3D Model Import",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Hand);
                                    }));
                                }

                                // The JSON goes to the temp folder under the model's possibly
                                // suffixed name, then is copied beside the model as '<name>.json'.
                                string jsonMainFile = strObject3DName + ".json";

                                string cachePath = Path.GetTempPath() + strObject3DName + ".json";

                                // A leftover temp file is removed first so an old JSON cannot be
                                // copied in place of this run's output; CopyDependency does
                                // nothing if the converter writes no file.
                                if (File.Exists(cachePath))
                                    File.Delete(cachePath);

                                Process process = new Process();
                                process.StartInfo.FileName = "\"assimp2json.exe\"";
                                // The converter gets the source model path and the output JSON
                                // path, each wrapped in quotes so paths with spaces stay single
                                // arguments.
                                process.StartInfo.Arguments = "\"" + strSourceSelectedPath + "\" \"" + cachePath + "\" ";
                                process.StartInfo.CreateNoWindow = true;
                                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                process.StartInfo.UseShellExecute = false;
                                process.Start();
                                // Blocks the worker until the converter exits, so the JSON is
                                // complete before it is copied.
                                process.WaitForExit();

                                CopyDependency(cachePath, strDestinationPath, jsonMainFile);

                                // The temp copy is removed once it has been copied into the
                                // destination folder.
                                if (File.Exists(cachePath))
                                    File.Delete(cachePath);
                            }
                            catch (OutOfMemoryException)
                            {
                                // Out-of-memory and every other failure in the import branch are
                                // replaced by the same SystemException carrying a user-facing
                                // message; the background worker passes it on through its
                                // completion arguments.
                                string strErrorMessage = "Unable to import this 3D Model. " +
                                                         "For more details, please see [url=http://support.vendor.example/kb/assets/3d-model-asset/]our Knowledge Base[/url].";
                                throw new SystemException(strErrorMessage);
                            }
                            catch (Exception)
                            {
                                // Same message as the out-of-memory case, so callers cannot tell
                                // the two failures apart.
                                string strErrorMessage = "Unable to import this 3D Model. " +
                                                         "For more details, please see [url=http://support.vendor.example/kb/assets/3d-model-asset/]our Knowledge Base[/url].";
                                throw new SystemException(strErrorMessage);
                            }
                        }

                        // The result pairs the copied model's full path with the unique folder
                        // name; the worker's completion handler reads this pair.
                        e.Result = new[] { strObject3DCopyPath, di.Name };
                    }
                }
            }
        }

        /// <summary>
        /// Specific process to rename a 3D Object, managing its dependencies
        /// </summary>
        /// <param name="strOldObject3D">Old 3D Object resource path</param>
        /// <param name="strNewObject3D">New 3D Object resource path</param>
        /// <returns>Duplicate resource path</returns>
        protected override string GetRenamePathOverride(string strOldObject3D, string strNewObject3D)
        {
            // Stays empty if no file in the old folder matches the 3D object filter.
            var strRetour = "";
            var strPathObject3D = Path.GetDirectoryName(strOldObject3D);
            var diObject3D = new DirectoryInfo(strPathObject3D);

            // The new folder is named after the new file name without its extension and made
            // unique next to it.
            var diDestination = MakeUniqueFolder(Path.GetDirectoryName(strNewObject3D), Path.GetFileNameWithoutExtension(strNewObject3D));

            var strDestinationPath = diDestination.FullName;

            Directory.CreateDirectory(strDestinationPath);

            // Only files directly inside the old model's folder are copied; subfolders are not
            // walked.
            var arrFile = diObject3D.GetFiles();
            foreach (var fileInfo in arrFile)
            {
                // Files whose extension matches the filter take the destination folder's name,
                // keeping model file and folder names equal; the returned path is that of the last
                // such file copied.
                if (ResourcesLibraryService.s_rexObject3DFilter.Match(fileInfo.Extension).Success)
                {
                    var strRenamePath = Path.Combine(strDestinationPath, Path.GetFileNameWithoutExtension(strDestinationPath) + fileInfo.Extension);
                    strRetour = strRenamePath;
                    File.Copy(fileInfo.FullName, strRenamePath);
                }
                else
                {
                    var strFiles = Path.Combine(strDestinationPath, fileInfo.Name);
                    // Other files, such as textures, keep their own names in the new folder.
                    fileInfo.CopyTo(strFiles, false);
                }

            }

            return strRetour;
        }

        /// <summary>
        /// Return 3D object chained dependencies
        /// </summary>
        /// <returns>List of 3D object dependencies</returns>
        public override List<ResourceDependencyDefinition> GetResourceDependencies()
        {
            // Returns the list filled by the last DoAsyncWork run, handing the caller the list
            // object itself.
            return listResourceDependencies;
        }


        /// <summary>
        /// Returns true, matching DoAsyncWork, which places each copied model in its own folder.
        /// </summary>
        public override bool HasSubdirectory()
        {
            return true;
        }

        /// <summary>
        /// Tries '&lt;folder&gt;/&lt;name&gt;', then '&lt;name&gt;_1', '&lt;name&gt;_2' and so on,
        /// returning the first path with no existing directory; the directory is not created here,
        /// so callers must create it.
        /// </summary>
        protected DirectoryInfo MakeUniqueFolder(string strDestinationFolder, string strFolderName)
        {

            var path = Path.Combine(strDestinationFolder, strFolderName);
            var count = 1;

            while (true)
            {
                if (!Directory.Exists(path))
                {
                    return new DirectoryInfo(path);
                }

                path = Path.Combine(strDestinationFolder, strFolderName + @"_" + count);
                count++;
            }
        }

        /// <summary>
        /// Copies one referenced file to strSource under the destination and records it. Nothing
        /// happens when the source is missing, when the target resolves outside the destination
        /// folder (e.g. '../x.png'), or when the target already exists, so a texture shared by
        /// several materials is copied and recorded once.
        /// </summary>
        private void CopyDependency(string strSourcePath, string strDestinationFolder, string strSource)
        {
            if (File.Exists(strSourcePath))
            {
                string strDestinationDependency = Path.Combine(strDestinationFolder, strSource);
                if (!IsInsideFolder(strDestinationFolder, strDestinationDependency))
                    return;
                if (!File.Exists(strDestinationDependency))
                {
                    File.Copy(strSourcePath, strDestinationDependency, true);
                    AddDependency(strDestinationDependency);
                }
            }
        }

        private static bool IsInsideFolder(string strFolder, string strPath)
        {
            // Both paths are made absolute, and the folder ends with exactly one separator before
            // the case-insensitive prefix test, so '<dest>_1/x' is not counted as inside '<dest>'.
            string strFullFolder = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string strFullPath = Path.GetFullPath(strPath);
            return strFullPath.StartsWith(strFullFolder, StringComparison.OrdinalIgnoreCase);
        }

    }
}
