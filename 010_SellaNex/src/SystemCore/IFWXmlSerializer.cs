/*
 * Converts objects of any XmlSerializer-compatible type to and from XML strings and files. The
 * string methods are the core: SaveToFile writes the result of Serialize, and the file-loading
 * overloads read the whole file as text and pass it to Deserialize. Loading comes in one throwing
 * form and two try-style forms that report failure through a bool.
 */
#region

using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace SellaNex.SystemCore
{
    public class IFWXmlSerializer
    {
        #region Methods

        public string Serialize<T>(T obj)
        {
            StreamReader reader = null;
            MemoryStream stream = null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            try
            {
                stream = new MemoryStream();
                serializer.Serialize(stream, obj);
                // After writing, the stream position sits at the end. Rewinding to 0 is what lets
                // ReadToEnd return the XML instead of an empty string.
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);

                return reader.ReadToEnd();
            }

            finally
            {
                if (reader != null)
                    reader.Dispose();
                if (stream != null)
                    stream.Dispose();
            }
        }

        public T Deserialize<T>(string xml)
        {
            StringReader stringReader = null;

            try
            {
                stringReader = new StringReader(xml);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // A malformed document, or one that does not match T, raises an
                // InvalidOperationException from the serializer, which propagates to the caller.
                return (T)serializer.Deserialize(XmlReader.Create(stringReader));
            }

            finally
            {
                if (stringReader != null)
                    stringReader.Dispose();
            }
        }

        public void SaveToFile<T>(string fileName, T obj)
        {
            StreamWriter writer = null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            try
            {
                // The XML text is produced in memory first, so a serialization failure throws
                // before the file is created or overwritten.
                string str = Serialize(obj);

                FileInfo file = new FileInfo(fileName);
                // CreateText creates the file or truncates an existing one and writes UTF-8;
                // WriteLine adds a line break after the XML.
                writer = file.CreateText();
                writer.WriteLine(str);
                writer.Close();
            }
        
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }
        }

        /// <summary>
        /// Loads an object from an xml file
        /// </summary>
        /// <typeparam name="T">object type</typeparam>
        /// <param name="fileName">xml file path</param>
        /// <param name="obj">the T object</param>
        /// <param name="exception">the error occured while loading</param>
        /// <returns>true if the object is loaded</returns>
        public bool LoadFromFile<T>(string fileName, out T obj, out Exception exception)
        {
            // Outputs are set up front so they hold default(T) and null on the failure path too.
            exception = null;
            obj = default(T);

            try
            {
                obj = LoadFromFile<T>(fileName);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is caught and handed back instead of thrown, whether it comes from
                // a missing file, an access error or XML that does not fit T.
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Loads an object from an xml file
        /// </summary>
        /// <typeparam name="T">object type</typeparam>
        /// <param name="fileName">xml file path</param>
        /// <param name="obj">the T object</param>
        /// <returns>true if the object is loaded</returns>
        public bool LoadFromFile<T>(string fileName, out T obj)
        {
            Exception exception = null;
            // Same as the three-output overload with the exception discarded, so failure shows
            // only as false and default(T).
            return LoadFromFile<T>(fileName, out obj, out exception);
        }

        /// <summary>
        /// Loads an object from an xml file
        /// </summary>
        /// <typeparam name="T">object type</typeparam>
        /// <param name="fileName">xml file path</param>
        /// <returns>object instance</returns>
        public T LoadFromFile<T>(string fileName)
        {
            FileStream file = null;
            StreamReader reader = null;

            try
            {
                // FileMode.Open requires the file to exist, so a missing file makes this overload
                // throw FileNotFoundException.
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(file);
                string str = reader.ReadToEnd();
                // Reader and file are closed once the text is read, before deserializing. The
                // finally block disposes them again, which is harmless, and also covers the case
                // where reading throws.
                reader.Close();
                file.Close();
                return Deserialize<T>(str);
            }

            finally
            {
                if (file != null)
                    file.Dispose();
                if (reader != null)
                    reader.Dispose();
            }
        }

        #endregion
    }
}
