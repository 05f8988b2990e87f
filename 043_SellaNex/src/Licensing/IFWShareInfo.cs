/*
 * Holds the details of a shared experience, plus any error reported for it, and stores them as one
 * file. Serialize writes the bytes that IFWBinaryHelper.GetBytes produces, and Parse reads the
 * whole file back and hands it to IFWBinaryHelper.ReadFromBytes, so the two work as a pair on the
 * same path.
 */
using System;
using System.IO;
using System.Text;

namespace SellaNex.Licensing
{ 
    [Serializable]
    public class IFWShareInfo
    {
        public string ShareId { get; set; }

        public string ApiKey { get; set; }
        
        public string ExperienceId { get; set; }
        
        public string ExperienceName { get; set; }
        
        public string ExperienceFileName { get; set; }
        
        public string ExperienceUrl { get; set; }

        public long ExperienceSize { get; set; }

        public DateTime ExperienceLastUpdate { get; set; }

        public bool IsDownloadRequired { get; set; }

        public string SnapshotUrl { get; set; }

        public int ApiNumber { get; set; }

        public string MinPlayerVersion { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorTitle { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }

        public void Serialize(string path)
        {
            // FileMode.Create replaces any existing file at path, so an earlier share file is
            // overwritten rather than appended to.
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var buffer = SellaNex.IO.IFWBinaryHelper.GetBytes(this);

                fs.Write(buffer, 0, buffer.Length);
                // Flush(true) pushes the written bytes through to the disk before the stream is
                // closed, not just out of the stream's own buffer.
                fs.Flush(true);
            }
        }

        public static IFWShareInfo Parse(string path)
        {
            IFWShareInfo info = null;

            using (var fs = File.OpenRead(path))
            {
                // The buffer is sized to the whole file, so Parse expects the file to hold one
                // serialized IFWShareInfo and nothing else.
                var buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int) fs.Length);

                info = SellaNex.IO.IFWBinaryHelper.ReadFromBytes<IFWShareInfo>(buffer);
            }

            return info;
        }
    }
}
