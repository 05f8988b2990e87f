/*
 * Remembers whether the last experience should be launched again and where it lives, stored as
 * XML. Serialize writes the object with XmlSerializer into a new or truncated file. Parse reads it
 * back and clears LastXpPath when the file it names no longer exists or cannot be checked, so
 * callers get either an existing path or null.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SellaNex.Helpers;

namespace SellaNex.Licensing
{
    /// <summary>
    /// Represent information about the experience the user try to open.
    /// </summary>
    [Serializable]
    public class IFWStartInfo
    {
        public bool LaunchLastXp { get; set; }
        public string LastXpPath { get; set; }

        public void Serialize(string file)
        {
            using (var fs = new FileStream(file, FileMode.Create))
            {
                var xmlSerializer = new XmlSerializer(typeof(IFWStartInfo));
                xmlSerializer.Serialize(fs, this);
            }
        }

        public static IFWStartInfo Parse(string file)
        {
            IFWStartInfo startInfo;

            // FileMode.Open throws when the file is missing, and Parse does not catch that, so
            // callers must handle a missing start file.
            using (var fs = new FileStream(file, FileMode.Open))
            {
                var xmlSerializer = new XmlSerializer(typeof(IFWStartInfo));
                startInfo = xmlSerializer.Deserialize(fs) as IFWStartInfo;

                // A blank path skips the existence check and is returned as it was read.
                if (string.IsNullOrWhiteSpace(startInfo.LastXpPath) == false)
                {
                    try
                    {
                        if (File.Exists(startInfo.LastXpPath) == false)
                            startInfo.LastXpPath = null;
                    }
                    catch (Exception)
                    {
                        // A failed check is logged and treated the same as a missing file.
                        IFWLoggerHelper.WriteErrorEntry(null, "Fail to check last XP file: " + startInfo.LastXpPath);
                        startInfo.LastXpPath = null;
                    }
                }
            }

            return startInfo;
        }
    }
}
