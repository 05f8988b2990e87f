/*
 * Converts objects of any type to and from XML with XmlSerializer, either through a file on disk
 * or through an in-memory string. Each method creates a new serializer for T and opens a reader or
 * writer. It releases that reader or writer in a finally block, so the file or stream is closed
 * even when serialization throws. No method catches exceptions, so I/O and serializer errors reach
 * the caller. The methods share no state and can be called in any order.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TeldaRio.Interface.Helpers
{
    public class IFSXmlSerializer
    {
        /*
         * Method that deserializes an object where filename is the file 
         * name/path where the object to desserialize is.
         */
        public static T Deserialize<T>(string filename)
        {
            var ser = new XmlSerializer(typeof(T));
            StreamReader reader = null;
            try
            {
                // A missing file is not an error here: no reader is opened and default(T) is
                // returned, which is null for reference types.
                if (File.Exists(filename))
                {
                    reader = new StreamReader(filename);
                    return (T)ser.Deserialize(reader);
                }
                return default(T);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }

        /*
         * method where obj is the object that we want to serialize,
         * filename is the file where we want to serialize. The method returns true
         * if returns successfully.
         */
        public static bool Serialize<T>(T obj, string filename)
        {
            var ser = new XmlSerializer(typeof(T));
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(filename);
                ser.Serialize(writer, obj);
                // Success is only ever reported as true, because a failure while opening the file
                // or serializing throws instead of returning false.
                return true;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }

        /*
         * Method that Serializes the object in a string
         */
        public static string StringSerialize<T>(T obj)
        {
            var ser = new XmlSerializer(typeof(T));
            var builder = new StringBuilder();
            var writer = new StringWriter(builder);
            try
            {
                ser.Serialize(writer, obj);
                // A StringWriter reports UTF-16 as its encoding, so the XML declaration in this
                // result names utf-16 even though the text is an ordinary .NET string.
                return builder.ToString();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }

        /*
         * Method for Serializing an object in a string UTF8 encoded
         */
        public static string StringUTF8Serialize<T>(T obj)
        {
            var ser = new XmlSerializer(typeof(T));
            MemoryStream ms = null;
            XmlTextWriter xtwriter = null;
            StreamReader reader = null;
            try
            {
                ms = new MemoryStream();
                // Serializing through a UTF-8 XmlTextWriter over raw bytes makes the declaration
                // name utf-8, unlike StringSerialize.
                xtwriter = new XmlTextWriter(ms, Encoding.UTF8);
                reader = new StreamReader(ms);
                ser.Serialize(xtwriter, obj);
                // Rewinds to the start so the reader decodes the bytes just written rather than
                // starting from the end of the stream.
                ms.Seek(0, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
            finally
            {
                if (xtwriter != null)
                {
                    xtwriter.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                }
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }

        /*
         * Method that Deserializes an xml to an object
         */
        public static T StringDeserialize<T>(string xml)
        {
            var ser = new XmlSerializer(typeof(T));
            StringReader reader = null;
            try
            {
                // A null xml makes the StringReader constructor throw, which leaves reader null,
                // so the finally block skips it.
                reader = new StringReader(xml);
                return (T)ser.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }
    }
}
