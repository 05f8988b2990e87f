/*
 * Creates storage provider objects from a storage type name, passing each the same storage id,
 * configuration string and logger. Two methods load a plug-in assembly from a per-type folder
 * under the running assembly's directory. They take its first exported type that implements
 * IStorageProvider and cache that Type in a static dictionary keyed by the type name, so later
 * calls only construct. A third method maps a fixed set of names straight to provider classes,
 * with no loading. Each method catches exceptions, logs them through the optional logger and
 * returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using TeldaRio.Interface;
using TeldaRio.Interface.Log;

namespace TeldaRio
{
    public class StorageFactory
    {
        /// <summary>
        /// Maps a storage type name to the provider Type found in its plug-in. Both loading methods
        /// share it, so whichever runs first for a name fills the entry the other then reuses.
        /// </summary>
        static readonly Dictionary<string,Type> LoadedTypes=new Dictionary<string,Type>();
        static readonly Dictionary<string, string> LoadedStorageTypes = new Dictionary<string,string>();

        /// <summary>
        /// On the first call for a type it loads and constructs, returning from inside the inner
        /// try. Later calls take the cached Type and reach the construction at the end.
        /// </summary>
        public static IStorageProvider __GetStorageProvider(long storageId,string type, string configuration,IStorageProviderLogger logger)
        {
            // CodeBase is a URI; its LocalPath is the file path of the running assembly, whose
            // folder is the base of the Providers tree.
            var location = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            var directory = Path.GetDirectoryName(location);
            // For type "Ftp" this gives
            // {directory}\Providers\Ftp\TeldaRio.Ftp.dll. The type name is
            // used verbatim as both folder and file name.
            // Path.Combine puts the platform's separator, a backslash on Windows.
            var filePath = Path.Combine(directory, "Providers", type, $"TeldaRio.{type}.dll");
            var path = Path.Combine(directory, "Providers", type);

            try
            {
                Type loadedType = null;

                // The ContainsKey check keeps the Add below from throwing on a duplicate key.
                if (!LoadedTypes.ContainsKey(type))
                {
                    logger?.Debug("GetStorageProvider: LoadFile :" + filePath);
                    var prevDir = System.IO.Directory.GetCurrentDirectory();
                    try
                    {
                        // While the plug-in assembly loads and its provider is built, relative
                        // paths resolve against the provider's own folder. The previous folder is
                        // put back after construction, or when loading or construction fails.
                        System.IO.Directory.SetCurrentDirectory(path);
                        var loadedAssembly = Assembly.LoadFile(filePath);
                        
                        // Takes the first exported type that is assignable to IStorageProvider. If
                        // there are several matches, the order comes from GetExportedTypes.
                        loadedType = loadedAssembly.GetExportedTypes().Where(exType => typeof(IStorageProvider).IsAssignableFrom(exType)).FirstOrDefault();
                        LoadedTypes.Add(type, loadedType);

                        // Activator needs a public constructor taking a long, a string and an
                        // IStorageProviderLogger, in that order; a provider without one throws
                        // here.
                        var storageProvider = (IStorageProvider)Activator.CreateInstance(loadedType, new object[] { storageId, configuration, logger });
                        System.IO.Directory.SetCurrentDirectory(prevDir);

                        return storageProvider;

                    }
                    catch (Exception ex)
                    {
                        // After a failed load, loadedType can still be null. The construction
                        // below then throws, and the outer catch logs the error and returns null.
                        System.IO.Directory.SetCurrentDirectory(prevDir);
                        logger?.Error("GetStorageProvider: LoadFile Error" + filePath, ex);
                    }
                }
                else
                    loadedType = LoadedTypes[type];

                // Reached for cached types, or after the inner catch has handled a failed first
                // load.
                return (IStorageProvider)Activator.CreateInstance(loadedType, new object[] { storageId, configuration, logger });
            }
            catch (Exception ex)
            {
                logger?.Error("GetStorageProvider:" + filePath, ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same cache as the method above. While loading, the current directory is the
        /// application's base folder, and construction always happens after the previous directory
        /// is restored.
        /// </summary>
        public static IStorageProvider _GetStorageProvider(long storageId, string type, string configuration, IStorageProviderLogger logger)
        {
            var location = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            var directory = Path.GetDirectoryName(location);
            var filePath = Path.Combine(directory, "Providers", type, $"TeldaRio.{type}.dll");

            try
            {
                Type loadedType = null;

                if (!LoadedTypes.ContainsKey(type))
                {
                    logger?.Debug("GetStorageProvider: LoadFile :" + filePath);
                    var prevDir = System.IO.Directory.GetCurrentDirectory();

                    try
                    {
                        System.IO.Directory.SetCurrentDirectory(directory);
                        var loadedAssembly = Assembly.LoadFile(filePath);
                        loadedType = loadedAssembly.GetExportedTypes().Where(exType => typeof(IStorageProvider).IsAssignableFrom(exType)).FirstOrDefault();
                        LoadedTypes.Add(type, loadedType);
                        System.IO.Directory.SetCurrentDirectory(prevDir);


                    }
                    catch(Exception ex)
                    {
                        System.IO.Directory.SetCurrentDirectory(prevDir);
                        logger?.Error("GetStorageProvider: LoadFile Error" + filePath, ex);
                    }
                }
                else
                    loadedType = LoadedTypes[type];

                // Runs for both fresh and cached types, so every call gets a new provider
                // instance.
                return (IStorageProvider)Activator.CreateInstance(loadedType, new object[] { storageId,configuration, logger });
            }
            catch (Exception ex)
            {
                logger?.Error("GetStorageProvider:" + filePath, ex);
                return null;
            }

        }

        /// <summary>
        /// The provider classes are referenced directly, and the switch matches names
        /// case-sensitively.
        /// </summary>
        public static IStorageProvider GetStorageProviderStatic(long storageId, string type, string configuration, IStorageProviderLogger logger)
        {
            try
            {
                IStorageProvider storageProvider = null;
                switch (type)
                {
                    case "AmazonS3":
                        storageProvider = new AmazonS3.S3StorageProvider(storageId,configuration, logger);
                        break;
                    case "Dropbox":
                        storageProvider = new Dropbox.DropboxStorageProvider(storageId,configuration, logger);
						break;
                    case "Box":
                        storageProvider = new Box.BoxStorageProvider(storageId, configuration, logger);
                        break;
                    case "Ftp":
                        storageProvider = new Ftp.FtpStorageProvider(storageId, configuration, logger);
                        break;
                    case "File":
                        storageProvider = new File.FileStorageProvider(storageId, configuration, logger);
                        break;
                    case "TelveFenCloud":
                        storageProvider = new TelveFenCloud.TelveFenCloudStorageProvider(storageId, configuration, logger);
                        break;
                    default:
                        // An unrecognized name leaves storageProvider null, so null is returned.
                        logger.Error("GetStorageProvider Provider not found:" + type, null);
                        break;
                }

                return storageProvider;
            }
            catch (Exception ex)
            {
                logger?.Error("GetStorageProvider Error: " + type, ex);
                return null;
            }

        }
    }
}
