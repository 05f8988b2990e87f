/*
 * Opens a file read-only and splits it, through IFWSignedFileUtils, into the signature stored in
 * its trailer and a stream over the content before that trailer. Disposing the instance closes the
 * file through that stream.
 */
using System;
using System.IO;

namespace SellaNex.IO
{
    [Obsolete("This class has been replaced by IFWSignedXml")]
    public class IFWSignedFile : IDisposable
    {
        public Stream UnsignedStream{
            get;
            private set;
        }

        public byte[] Signature
        {
            get;
            private set;
        }

        public string FilePath { 
            get;
            private set;
        }

        public IFWSignedFile(string file)
        {
            FileStream s = new FileStream(file, FileMode.Open, System.IO.FileAccess.Read,FileShare.Read);
            FilePath = file;
            Signature = IFWSignedFileUtils.RetrieveSignature(s);
            // The unsigned stream either wraps the FileStream or is the FileStream itself, so
            // disposing it closes the file.
            UnsignedStream = IFWSignedFileUtils.RetrieveNonSignedStream(s);
        }

	    public void  Dispose()
	    {
           if (this.UnsignedStream != null)
           {
                UnsignedStream.Dispose();
                this.UnsignedStream = null;
                GC.SuppressFinalize(this);			 
           }	
	    }
 
        /// <summary>
        /// Lets an instance that was never disposed still release the file.
        /// </summary>
        ~IFWSignedFile()
        {
            Dispose();
        }
    }
}
