/*
 * Holds one analytics record as a string-keyed dictionary and converts it to and from a compact
 * binary form. The copy constructor runs each incoming value through ConvertRecordValue, so text
 * such as "42" or "true" is stored as an int or a bool before any encoding happens. CreateBuffer
 * writes an entry count. For each entry it then writes a length-prefixed UTF-16 key, a two-byte
 * type tag and a length-prefixed value. InitializeFromBuffer reads that layout back in the same
 * order. A static scratch buffer, guarded by a lock, holds the bytes while they are assembled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxreLio
{
    public class AnalyticsRecord : Dictionary<string, object>
    {
        /// <summary>
        /// This scratch area is shared by every instance. An encoded record longer than 1000000
        /// bytes makes the Array.Copy calls in CreateBuffer throw.
        /// </summary>
        public static byte[] s_arrBuffer = new byte[1000000];
        /// <summary>
        /// Serializes use of s_arrBuffer across threads in CreateBuffer. InitializeFromBuffer does
        /// not touch the buffer.
        /// </summary>
        private static readonly object s_bufferLock = new object();

        public AnalyticsRecord() { }
        /// <summary>
        /// Copies every pair and converts each value on the way. refRecord itself is only read,
        /// never modified.
        /// </summary>
        public AnalyticsRecord(Dictionary<string, object> refRecord)
        {
            foreach (var item in refRecord)
            {
                this[item.Key] = ConvertRecordValue(item.Value); 
            }
        }
	
        /// <summary>
        /// The order of the tries decides the type. "true" becomes bool, "42" int, "3000000000"
        /// overflows int and becomes double 3000000000.0, "1.5" double. Only unparsed text stays a
        /// string. Null becomes an empty string; other non-string values are returned unchanged.
        /// </summary>
        protected object ConvertRecordValue(object value)
        {
            if (value == null)
                return string.Empty;

            if (value is string == false)
                return value;

            var str = (string)value;

            bool b;
            if (bool.TryParse(str, out b))
                return b;

            int i;
            // int.TryParse uses the current culture and the default integer style, so "1,000"
            // fails here. It falls through to the double parse, which accepts thousands separators
            // under NumberStyles.Any and yields 1000.0.
            if (int.TryParse(str, out i))
                return i;

            double d;
            if (double.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
                return d;

            DateTime dt;
            // Unlike the double parse above, the date parse uses the current culture, so the same
            // text can parse differently on different machines.
            if (DateTime.TryParse(str, out dt))
                return dt;
             
            return value;
        }

        public byte[] CreateBuffer()
        {
            // The whole method runs under the lock because s_arrBuffer is static. The result is
            // copied out at the end so the caller's array is unaffected by later calls.
            lock (s_bufferLock)
            {
            int nOffset = 0;
          
            // The count is written as four bytes in the machine's byte order, as are all
            // BitConverter values here. Example: {"id": 42} encodes as count 1 (4 bytes), key
            // length 4 (4), "id" in UTF-16 (4), tag (2), value length 4 (4) and 42 (4), 22 bytes
            // in all.
            byte[] arrCountBufer = BitConverter.GetBytes(this.Count);
            Array.Copy(arrCountBufer, 0, s_arrBuffer, nOffset, arrCountBufer.Length);
            nOffset += arrCountBufer.Length;
            
            foreach (var item in this)
            {
                byte[] arrKeyBuffer = Encoding.Unicode.GetBytes(item.Key);

                RecordParamType eType = RecordParamType.eObject;
                byte[] arrBuffer = null;

                var val = item.Value;

                if (val is bool)
                {
                    eType = RecordParamType.eBool;
                    // BitConverter gives one byte for a bool, so the value length written for it
                    // is 1.
                    arrBuffer = BitConverter.GetBytes((bool)val);
                }
                else if (val is int)
                {
                    eType = RecordParamType.eInt;
                    arrBuffer = BitConverter.GetBytes((int)val);
                }
                else if (val is long)
                {
                    eType = RecordParamType.eLong;
                    arrBuffer = BitConverter.GetBytes((long)val);
                }
                else if (val is float)
                {
                    eType = RecordParamType.eFloat;
                    arrBuffer = BitConverter.GetBytes((float)val);
                }
                else if (val is double)
                {
                    eType = RecordParamType.eDouble;
                    arrBuffer = BitConverter.GetBytes((double)val);
                }
                else if (val is DateTime)
                {
                    eType = RecordParamType.eDateTime;
                    // Only Ticks are written, so DateTimeKind is dropped and decoded values come
                    // back with Unspecified kind.
                    arrBuffer = BitConverter.GetBytes(((DateTime)val).Ticks);
                }
                else if (val is TimeSpan)
                {
                    eType = RecordParamType.eTimeSpan;
                    arrBuffer = BitConverter.GetBytes(((TimeSpan)val).Ticks);
                }
                else if (val is string)
                {
                    eType = RecordParamType.eString;
                    arrBuffer = Encoding.Unicode.GetBytes((string)val);
                }
                else
                {
                    // Any type not listed above (decimal, byte, nested objects) reaches here, and
                    // the whole record fails to encode.
                    throw new Exception("Invalid parameter type");
                }

                // Each entry is written as key length, key bytes, type tag, value length, value
                // bytes. InitializeFromBuffer reads the fields in exactly this order, so both
                // methods must change together. The key length is a byte count: "id" gives 4.
                int nKeyLength = arrKeyBuffer.Length;
                var arrOneInt = BitConverter.GetBytes(nKeyLength);
                Array.Copy(arrOneInt, 0, s_arrBuffer, nOffset, arrOneInt.Length);
                nOffset += arrOneInt.Length;
                Array.Copy(arrKeyBuffer, 0, s_arrBuffer, nOffset, arrKeyBuffer.Length);
                nOffset += arrKeyBuffer.Length;

                // The enum is narrowed to char so the tag takes two bytes, matching the nOffset +=
                // 2 in InitializeFromBuffer.
                byte[] arrType = BitConverter.GetBytes((char)eType);
                Array.Copy(arrType, 0, s_arrBuffer, nOffset, arrType.Length);
                nOffset += arrType.Length;

                int nValBufCount = arrBuffer.Length;
                arrOneInt = BitConverter.GetBytes(nValBufCount);
                Array.Copy(arrOneInt, 0, s_arrBuffer, nOffset, arrOneInt.Length);
                nOffset += arrOneInt.Length;
                Array.Copy(arrBuffer, 0, s_arrBuffer, nOffset, arrBuffer.Length);
                nOffset += arrBuffer.Length;                
            }

            // Only the nOffset bytes actually written are copied, so the returned array is exactly
            // the encoded size.
            byte[] arrFinalBuffer = new byte[nOffset];
            Array.Copy(s_arrBuffer, arrFinalBuffer, nOffset);

            return arrFinalBuffer;
            }
        }

        /// <summary>
        /// Reads the layout written by CreateBuffer, starting at offset 0. Existing entries are not
        /// cleared, so decoded keys are added or overwrite same-named ones. Lengths are used as
        /// read, so a truncated buffer makes BitConverter or Array.Copy throw.
        /// </summary>
        public void InitializeFromBuffer(byte[] arrBuffer)
        {
            int nOffset = 0;

            int nCount = BitConverter.ToInt32(arrBuffer, nOffset);
            nOffset += 4;

            // The loop runs exactly nCount times, and any bytes left after the last entry are
            // ignored.
            for(int idx = 0; idx != nCount; ++idx)
            {
                int nKeyLen = BitConverter.ToInt32(arrBuffer, nOffset);
                nOffset += 4;

                string strKey = Encoding.Unicode.GetString(arrBuffer, nOffset, nKeyLen);
                nOffset += nKeyLen;

                RecordParamType eVal = (RecordParamType)BitConverter.ToChar(arrBuffer, nOffset);
                nOffset += 2;

                int nValLen = BitConverter.ToInt32(arrBuffer, nOffset);
                nOffset += 4;

                byte[] arrValBuffer = new byte[nValLen];
                Array.Copy(arrBuffer, nOffset, arrValBuffer, 0, nValLen);
                nOffset += nValLen;

                // A tag that matches no case adds nothing for that key. Decoding then moves on,
                // since the value bytes were already skipped above.
                switch (eVal)
                {
                    case RecordParamType.eBool:
                        {
                            bool val = BitConverter.ToBoolean(arrValBuffer, 0);
                            this[strKey] = val;
                        }
                        break;
                    case RecordParamType.eInt:
                        {
                            int val = BitConverter.ToInt32(arrValBuffer, 0);
                            this[strKey] = val;
                        }
                        break;
                    case RecordParamType.eLong:
                        {
                            long val = BitConverter.ToInt64(arrValBuffer, 0);
                            this[strKey] = val;
                        }
                        break;
                    case RecordParamType.eFloat:
                        {
                            float val = BitConverter.ToSingle(arrValBuffer, 0);
                            this[strKey] = val;
                        }
                        break;
                    case RecordParamType.eDouble:
                        {
                            double val = BitConverter.ToDouble(arrValBuffer, 0);
                            this[strKey] = val;
                        }
                        break;
                    case RecordParamType.eDateTime:
                        {
                            long nTicks = BitConverter.ToInt64(arrValBuffer, 0);
                            this[strKey] = new DateTime(nTicks);
                        }
                        break;
                    case RecordParamType.eTimeSpan:
                        {
                            long nTicks = BitConverter.ToInt64(arrValBuffer, 0);
                            this[strKey] = TimeSpan.FromTicks(nTicks);
                        }
                        break;
                    case RecordParamType.eString:
                        {
                            // nValLen is a byte count, so a string of n characters was stored in
                            // 2n bytes.
                            string strVal = Encoding.Unicode.GetString(arrValBuffer, 0, nValLen);
                            this[strKey] = strVal;
                        }
                        break;
                    // eObject is only the starting value of eType in CreateBuffer and is never
                    // written, because unlisted types throw there first.
                    case RecordParamType.eObject:
                        {
                            throw new Exception("Invalid case");
                        }
                }
            }
        }
    }
}
