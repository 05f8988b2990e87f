/*
 * Saves the list of file entries to disk with BinaryFormatter and reads it back. On reading, a
 * binder restricts the stream to the list wrapper, its entries, arrays of entries and the generic
 * list of them. Each method opens and closes its own stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace SellaNex.Composer.Services.Services.ResourcesLibrary.Utils
{
    public class Serializer
    {

        /// <summary>
        /// Safes an object to the disk
        /// </summary>
        /// <param name="filename">The target file</param>
        /// <param name="objectToSerialize">The object to save</param>
        public void SerializeObject(string filename, ObjectToSerialize objectToSerialize)
        {
            Stream stream = File.Open(filename, FileMode.OpenOrCreate);
            BinaryFormatter refFormatter = new BinaryFormatter();
            refFormatter.Serialize(stream, objectToSerialize);
            stream.Close();
        }

        /// <summary>
        /// Deserializes an object from the file
        /// </summary>
        /// <param name="filename">The serialized file</param>
        /// <returns>Returns the serialized object</returns>
        public ObjectToSerialize DeSerializeObject(string filename)
        {
            ObjectToSerialize objectToSerialize;
            Stream stream = File.Open(filename, FileMode.Open);
            try
            {
                BinaryFormatter refFormatter = new BinaryFormatter();
                // The binder must be set before Deserialize runs. It throws on any type name
                // outside the allowed set, which aborts the read.
                refFormatter.Binder = new AllowedTypesBinder();
                objectToSerialize = (ObjectToSerialize)refFormatter.Deserialize(stream);
            }
            catch (Exception e)
            {
                // The stream is closed before the failure is rethrown; the new exception carries
                // the file name and keeps the original error as its inner exception.
                stream.Close();
                throw new Exception("The file " + filename + " could not be deserialized", e);
            }
            stream.Close();
            return objectToSerialize;
        }

        /// <summary>
        /// Only lets the types of the saved list be read back
        /// </summary>
        private sealed class AllowedTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Only type names are compared and assembly names are ignored. The List check matches
            /// the generic name up to the element's full name and a comma, as in
            /// List`1[[...FileToRemove, AssemblyName...]].
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string fileToRemoveName = typeof(FileToRemove).FullName;
                if (typeName == typeof(ObjectToSerialize).FullName
                    || typeName == fileToRemoveName
                    || typeName == fileToRemoveName + "[]"
                    || typeName.StartsWith("System.Collections.Generic.List`1[[" + fileToRemoveName + ",", StringComparison.Ordinal))
                {
                    // Returning null leaves type resolution to the formatter's default lookup from
                    // the names in the stream.
                    return null;
                }
                throw new SerializationException("Unexpected type " + typeName + " in serialized data");
            }
        }
    }
}
