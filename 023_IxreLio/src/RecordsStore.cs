/*
 * Holds a list of AnalyticsRecord objects and packs them into one binary block, prefixing each
 * record's bytes with their length. It also unpacks such blocks, and can save and load the list as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

namespace IxreLio
{
    public class RecordsStore
    {
        public static byte[] s_arrBuffer = new byte[1000000];

        public List<AnalyticsRecord> Records { get; protected set; }

        public RecordsStore() { Records = new List<AnalyticsRecord>(); }

        /// <summary>
        /// No overall count is written, so the reader relies on the array's end. Example: records
        /// of 22 and 30 bytes give 4+22+4+30 = 60 bytes, and no records give an empty array.
        /// </summary>
        public byte[] CreateBuffer()
        {
            int nOffset = 0;
            foreach (var rec in Records)
            {
                var arrBuffer = rec.CreateBuffer();

                int nCount = arrBuffer.Length;

                var arrBufferSize = BitConverter.GetBytes(nCount);
                Array.Copy(arrBufferSize, 0, s_arrBuffer, nOffset, arrBufferSize.Length);
                nOffset += arrBufferSize.Length;
                Array.Copy(arrBuffer, 0, s_arrBuffer, nOffset, arrBuffer.Length);
                nOffset += arrBuffer.Length;
            }

            byte[] arrFinalBuffer = new byte[nOffset];
            Array.Copy(s_arrBuffer, arrFinalBuffer, nOffset);

            return arrFinalBuffer;
        }
        /// <summary>
        /// Reads length-prefixed records until the end of the array. With bCleanup false, the
        /// decoded records are appended to those already held.
        /// </summary>
        public void InitializeFromBuffer(byte[] arrBuffer, bool bCleanup)
        {
            int nOffset = 0;

            if (bCleanup)
                Records.Clear();

            while (nOffset < arrBuffer.Length)
            {
                AnalyticsRecord rec = new AnalyticsRecord();

                int nCount = BitConverter.ToInt32(arrBuffer, nOffset);
                nOffset += 4;

                byte[] arrRecordBuffer = new byte[nCount];
                Array.Copy(arrBuffer, nOffset, arrRecordBuffer, 0, nCount);
                nOffset += nCount;

                rec.InitializeFromBuffer(arrRecordBuffer);
                Records.Add(rec);
            }
        }

        public void SaveToIFL(string path)
        {
            // Json.NET writes only the public Records property here, producing an object with a
            // Records array.
            System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }
        public static RecordsStore LoadFromIFL(string path)
        {
            string strDataToImport = System.IO.File.ReadAllText(path);
            return JsonConvert.DeserializeObject(strDataToImport, typeof(RecordsStore)) as RecordsStore;
        }
    }
}
