/*
 * Appends a signature to a file and reads it back from the file's end. The trailer is the UTF-8
 * bytes of START_COMMENT, then the Base64 signature, then its byte length as hex digits, then
 * END_COMMENT. Reading walks backwards over these parts with seeks relative to SeekOrigin.End.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SellaNex.IO
{
    public static class IFWSignedFileUtils
    {
        public static string START_COMMENT = "<!-- ";
        public static string END_COMMENT = " -->";
        public static byte[] START_COMMENT_BYTES = System.Text.Encoding.UTF8.GetBytes(START_COMMENT);
        public static byte[] END_COMMENT_BYTES = System.Text.Encoding.UTF8.GetBytes(END_COMMENT);
        /// <summary>
        /// Width of the hex length field in the trailer, matching the X4 format that EmbedSignature
        /// writes.
        /// </summary>
        public const int LENGTH_BYTES = 4;

        /// <summary>
        /// Returns null when the end marker or the start marker is not found where expected.
        /// </summary>
        public static byte[] RetrieveSignature(Stream stream)
        {
            int length = -1;
            int startIndex = -END_COMMENT_BYTES.Length;
            byte[] lengthBytes;
            byte[] val;

            stream.Seek(startIndex, SeekOrigin.End);
            byte[] endCommentBytes = new byte[END_COMMENT_BYTES.Length];
            stream.Read(endCommentBytes, 0, END_COMMENT_BYTES.Length);

            if (END_COMMENT.Equals(Encoding.UTF8.GetString(endCommentBytes)))
            {
                startIndex -= LENGTH_BYTES;

                stream.Seek(startIndex, SeekOrigin.End);
                lengthBytes = new byte[LENGTH_BYTES];
                stream.Read(lengthBytes, 0, LENGTH_BYTES);
                // A length field that isn't hex text makes Int32.Parse throw.
                length = Int32.Parse(Encoding.UTF8.GetString(lengthBytes), NumberStyles.HexNumber);

                // Example: a 3-byte signature is 4 Base64 characters with field "0004", so
                // startIndex goes -4, -8, -12 and then -17, a 17-byte trailer.
                startIndex -= length;

                stream.Seek(startIndex, SeekOrigin.End);
                val = new byte[length];
                stream.Read(val, 0, length);
                byte[] realValue = Convert.FromBase64String(Encoding.UTF8.GetString(val));

                startIndex -= START_COMMENT_BYTES.Length;

                stream.Seek(startIndex, SeekOrigin.End);
                byte[] startCommentBytes = new byte[START_COMMENT_BYTES.Length];
                stream.Read(startCommentBytes, 0, START_COMMENT_BYTES.Length);

                if (START_COMMENT.Equals(Encoding.UTF8.GetString(startCommentBytes)))
                {
                    return realValue;
                }
            }

            return null;
        }

        public static Stream RetrieveNonSignedStream(Stream stream)
        {
            // RetrieveSignature leaves the stream near its end, so it is rewound before being
            // returned or wrapped.
            byte[] sig = RetrieveSignature(stream);
            stream.Seek(0, SeekOrigin.Begin);

            if (sig == null)
            {
                return stream;
            }

            // Trailer size is rebuilt from the decoded signature; for a 3-byte signature it is 4 +
            // 5 + 4 + 4 = 17.
            int length = Convert.ToBase64String(sig).Length + START_COMMENT_BYTES.Length + END_COMMENT_BYTES.Length + LENGTH_BYTES;

            return new IFWRangedStream(stream, 0, stream.Length - length);
        }

        public static void EmbedSignature(string file, byte[] sigData)
        {
            using (FileStream output = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                // Writing starts at the current end, so the trailer goes after whatever the file
                // already holds.
                output.Seek(output.Length, SeekOrigin.Begin);

                string signature = Convert.ToBase64String(sigData);
                byte[] sigBytes = Encoding.UTF8.GetBytes(signature);

                string length = sigBytes.Length.ToString("X4");
                byte[] lengthBytes = Encoding.UTF8.GetBytes(length);

                output.Write(START_COMMENT_BYTES, 0, START_COMMENT_BYTES.Length);
                output.Write(sigBytes, 0, sigBytes.Length);
                output.Write(lengthBytes, 0, LENGTH_BYTES);
                output.Write(END_COMMENT_BYTES, 0, END_COMMENT_BYTES.Length);
            }
        }
    }
}
