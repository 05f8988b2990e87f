/*
 * Holds one analytics event as string-keyed values of type bool, int, long, float, double,
 * DateTime, TimeSpan or string, and turns it into a flat byte frame and back. The copying
 * constructor passes every incoming value through ConvertRecordValue, which keeps supported value
 * types and re-types everything else from its text form. CreateBuffer writes the entries into a
 * shared static scratch array under a lock and returns a right-sized copy. InitializeFromBuffer
 * reads the same layout in the same field order, so the two methods must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace IxreLio
{
    public class AnalyticsRecord : Dictionary<string, object>
    {
        /// <summary>
        /// Shared scratch space for CreateBuffer, reused by all instances; one encoded record must
        /// fit in its 1,000,000 bytes, or Array.Copy throws once the offset runs past the end.
        /// </summary>
        public static byte[] s_arrBuffer = new byte[1000000];
        /// <summary>
        /// Serialises CreateBuffer calls from different threads, since they all write into the same
        /// s_arrBuffer.
        /// </summary>
        private static readonly object s_objBufferLock = new object();


        public AnalyticsRecord()
        {
        }

        /// <summary>
        /// Copies each entry of another dictionary and normalises its value, so every value copied
        /// in is one of the types CreateBuffer can encode; a null value becomes an empty string.
        /// </summary>
        public AnalyticsRecord(Dictionary<string, object> refRecord)
        {
            foreach (var refKeyValuePair in refRecord)
            {
                this[refKeyValuePair.Key] = ConvertRecordValue(refKeyValuePair.Value);
            }
        }

        /// <summary>
        /// Supported value types come back unchanged. Any other value is turned into text (decimal
        /// with the invariant culture, null as an empty string) and tried, in order, as bool, int,
        /// double and DateTime, falling back to the text itself. For example "42" becomes int 42,
        /// "5000000000" overflows int and becomes double 5E9, "1,000" fails int but passes double
        /// under NumberStyles.Any as 1000.0, and 2.5m becomes "2.5" and then double 2.5.
        /// </summary>
        protected object ConvertRecordValue(object value)
        {
            if (value is bool
                || value is int
                || value is long
                || value is float
                || value is double
                || value is DateTime
                || value is TimeSpan)
            {
                return value;
            }

            if (value != null)
            {
                if (!(value is string))
                {
                    value = value is decimal ? ((decimal)value).ToString(CultureInfo.InvariantCulture) : value.ToString();
                }
            }
            else
            {
                value = "";
            }

            string strValue = (string)value;

            bool bVal;
            // bool.TryParse accepts only "true" or "false", in any letter case and with
            // surrounding whitespace, so "1" or "yes" move on to the numeric checks.
            if (bool.TryParse(strValue, out bVal))
            {
                return bVal;
            }

            int iVal;
            // Uses the current culture with integer style, so only whole numbers within Int32
            // range succeed; larger whole numbers fall through to double.
            if (int.TryParse(strValue, out iVal))
            {
                return iVal;
            }

            double fVal;
            if (double.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out fVal))
            {
                return fVal;
            }

            DateTime refDate;
            // Parsed with the current culture, so which strings become dates depends on the
            // machine's settings.
            if (DateTime.TryParse(strValue, out refDate))
            {
                return refDate;
            }

            // Anything that nothing parsed stays a string, including the empty string made from
            // null.
            return value;
        }

        /// <summary>
        /// Layout: an Int32 entry count, then for each entry an Int32 key byte length, the UTF-16
        /// key bytes, a two-byte type code, an Int32 content length and the content bytes, all in
        /// the machine's byte order. A record holding only key "id" with int 7 gives 4 + (4 + 4 + 2
        /// + 4 + 4) = 22 bytes.
        /// </summary>
        public byte[] CreateBuffer()
        {
            lock (s_objBufferLock)
            {
            int iOffset = 0;
            var arrOffset = BitConverter.GetBytes(Count);
            Array.Copy(arrOffset, 0, s_arrBuffer, iOffset, arrOffset.Length);
            iOffset += arrOffset.Length;
            foreach (var refKeyValuePair in this)
            {
                var arrKeyName = Encoding.Unicode.GetBytes(refKeyValuePair.Key);

                // eObject is only a starting value; each branch below either picks a concrete type
                // or throws, so eObject is never written.
                var eType = RecordParamType.eObject;
                byte[] arrContent = null;
                object oValue = refKeyValuePair.Value;
                if (oValue is bool)
                {
                    eType = RecordParamType.eBool;
                    arrContent = BitConverter.GetBytes((bool)oValue);
                }
                else if (oValue is int)
                {
                    eType = RecordParamType.eInt;
                    arrContent = BitConverter.GetBytes((int)oValue);
                }
                else if (oValue is long)
                {
                    eType = RecordParamType.eLong;
                    arrContent = BitConverter.GetBytes((long)oValue);
                }
                else if (oValue is float)
                {
                    eType = RecordParamType.eFloat;
                    arrContent = BitConverter.GetBytes((float)oValue);
                }
                else if (oValue is double)
                {
                    eType = RecordParamType.eDouble;
                    arrContent = BitConverter.GetBytes((double)oValue);
                }
                else if (oValue is DateTime)
                {
                    eType = RecordParamType.eDateTime;
                    arrContent = BitConverter.GetBytes(((DateTime)oValue).Ticks);
                }
                else if (oValue is TimeSpan)
                {
                    eType = RecordParamType.eTimeSpan;
                    arrContent = BitConverter.GetBytes(((TimeSpan)oValue).Ticks);
                }
                else if (oValue is string)
                {
                    // The length written for a string is its UTF-16 byte count, two bytes per
                    // char, not its character count.
                    eType = RecordParamType.eString;
                    arrContent = Encoding.Unicode.GetBytes((string)oValue);
                }
                else
                {
                    // Reached for null and for types such as decimal that were set directly
                    // through the indexer instead of through the copying constructor.
                    throw new Exception("Unhandled value type !");
                }

                int iLength = arrKeyName.Length;
                var arrLength = BitConverter.GetBytes(iLength);
                Array.Copy(arrLength, 0, s_arrBuffer, iOffset, arrLength.Length);
                iOffset += arrLength.Length;
                Array.Copy(arrKeyName, 0, s_arrBuffer, iOffset, arrKeyName.Length);
                iOffset += arrKeyName.Length;

                // Casting the type code to char makes it exactly two bytes, which matches the
                // ToChar read in InitializeFromBuffer.
                var arrType = BitConverter.GetBytes((char)eType);
                Array.Copy(arrType, 0, s_arrBuffer, iOffset, arrType.Length);
                iOffset += arrType.Length;

                iLength = arrContent.Length;
                arrLength = BitConverter.GetBytes(iLength);
                Array.Copy(arrLength, 0, s_arrBuffer, iOffset, arrLength.Length);
                iOffset += arrLength.Length;
                Array.Copy(arrContent, 0, s_arrBuffer, iOffset, arrContent.Length);
                iOffset += arrContent.Length;
            }

            // The result is copied out of the shared buffer while the lock is still held, because
            // the next call overwrites s_arrBuffer.
            byte[] arrResult = new byte[iOffset];
            Array.Copy(s_arrBuffer, arrResult, iOffset);

            return arrResult;
            }
        }

        /// <summary>
        /// Reads the layout written by CreateBuffer and adds or overwrites entries in this record;
        /// existing keys that are not in the buffer are kept. The fixed steps of 4 and 2 bytes
        /// match the Int32 length fields and the char type code.
        /// </summary>
        public void InitializeFromBuffer(byte[] arrBuffer)
        {
            int iRecordCount;
            int iOffset = 0;

            iRecordCount = BitConverter.ToInt32(arrBuffer, iOffset);
            iOffset += 4;

            for (int i = 0; i != iRecordCount; ++i)
            {
                int iLength;

                iLength = BitConverter.ToInt32(arrBuffer, iOffset);
                iOffset += 4;
                string strKeyName = Encoding.Unicode.GetString(arrBuffer, iOffset, iLength);
                iOffset += iLength;

                // A type code that matches none of the branches below is skipped after its content
                // has been read, so the position stays aligned for the next entry.
                var eParamType = (RecordParamType)BitConverter.ToChar(arrBuffer, iOffset);
                iOffset += 2;

                iLength = BitConverter.ToInt32(arrBuffer, iOffset);
                iOffset += 4;
                byte[] arrContent = new byte[iLength];
                Array.Copy(arrBuffer, iOffset, arrContent, 0, iLength);
                iOffset += iLength;

                if (eParamType == RecordParamType.eBool)
                {
                    bool bValue = BitConverter.ToBoolean(arrContent, 0);
                    this[strKeyName] = bValue;
                }
                else if (eParamType == RecordParamType.eInt)
                {
                    int iValue = BitConverter.ToInt32(arrContent, 0);
                    this[strKeyName] = iValue;
                }
                else if (eParamType == RecordParamType.eLong)
                {
                    long lValue = BitConverter.ToInt64(arrContent, 0);
                    this[strKeyName] = lValue;
                }
                else if (eParamType == RecordParamType.eFloat)
                {
                    float fValue = BitConverter.ToSingle(arrContent, 0);
                    this[strKeyName] = fValue;
                }
                else if (eParamType == RecordParamType.eDouble)
                {
                    double fValue = BitConverter.ToDouble(arrContent, 0);
                    this[strKeyName] = fValue;
                }
                else if (eParamType == RecordParamType.eDateTime)
                {
                    long lValue = BitConverter.ToInt64(arrContent, 0);
                    // Only ticks were stored, so the rebuilt DateTime has DateTimeKind.Unspecified
                    // whatever kind it had before.
                    this[strKeyName] = new DateTime(lValue);
                }
                else if (eParamType == RecordParamType.eTimeSpan)
                {
                    long lValue = BitConverter.ToInt64(arrContent, 0);
                    this[strKeyName] = TimeSpan.FromTicks(lValue);
                }
                else if (eParamType == RecordParamType.eString)
                {
                    string strValue = Encoding.Unicode.GetString(arrContent, 0, iLength);
                    this[strKeyName] = strValue;
                }
                else if (eParamType == RecordParamType.eObject)
                {
                    // CreateBuffer never writes eObject, so it is rejected here.
                    throw new Exception("Invalid case");
                }
            }
        }
    }
}
