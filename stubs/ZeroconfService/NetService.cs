// Stands in for ZeroconfService.NetService of the Bonjour .NET wrapper: a service to publish or
// one found while browsing, with its TXT record. No Bonjour daemon is reachable here, so Publish
// and ResolveWithTimeout throw DNSServiceException; the TXT record encoding (DNS-SD key=value
// strings, each prefixed by its length) is real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ZeroconfService
{
    public delegate void NetServiceEventHandler(NetService service);
    public delegate void NetServiceErrorEventHandler(NetService service, DNSServiceException exception);

    public class NetService : DNSService
    {
        public NetService(string domain, string type, string name, int port)
        {
            Domain = domain;
            Type = type;
            Name = name;
            Port = port;
            Addresses = new List<EndPoint>();
        }

        public event NetServiceEventHandler DidPublishService;
        public event NetServiceErrorEventHandler DidNotPublishService;
        public event NetServiceEventHandler DidResolveService;
        public event NetServiceEventHandler DidUpdateTXT;

        public string Domain { get; private set; }
        public string Type { get; private set; }
        public string Name { get; private set; }
        public int Port { get; private set; }
        public string HostName { get; private set; }
        public IList<EndPoint> Addresses { get; private set; }
        public byte[] TXTRecordData { get; set; }

        public void Publish()
        {
            throw NotAvailable();
        }

        public void ResolveWithTimeout(int seconds)
        {
            throw NotAvailable();
        }

        /// <summary>
        /// Encodes the pairs as a TXT record: for each, one length byte then "key=value" in UTF-8
        /// (the value may be a string or bytes).
        /// </summary>
        public static byte[] DataFromTXTRecordDictionary(IDictionary dictionary)
        {
            var record = new List<byte>();
            foreach (DictionaryEntry entry in dictionary)
            {
                var bytes = new List<byte>(Encoding.UTF8.GetBytes((string)entry.Key + "="));
                byte[] value = entry.Value as byte[];
                if (value == null && entry.Value != null)
                {
                    value = Encoding.UTF8.GetBytes(entry.Value.ToString());
                }
                if (value != null)
                {
                    bytes.AddRange(value);
                }
                if (bytes.Count > 255)
                {
                    throw new ArgumentException("TXT record entry '" + entry.Key + "' is longer than 255 bytes.");
                }
                record.Add((byte)bytes.Count);
                record.AddRange(bytes);
            }
            return record.ToArray();
        }

        /// <summary>
        /// Decodes a TXT record into its keys and their values as bytes; null for no record.
        /// </summary>
        public static IDictionary DictionaryFromTXTRecordData(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            var result = new Hashtable();
            int index = 0;
            while (index < data.Length)
            {
                int length = data[index++];
                if (index + length > data.Length)
                {
                    break;
                }
                string entry = Encoding.UTF8.GetString(data, index, length);
                int separator = entry.IndexOf('=');
                string key = separator >= 0 ? entry.Substring(0, separator) : entry;
                int keyByteCount = Encoding.UTF8.GetByteCount(key);
                byte[] value = new byte[separator >= 0 ? length - keyByteCount - 1 : 0];
                Array.Copy(data, index + length - value.Length, value, 0, value.Length);
                if (key.Length > 0 && !result.ContainsKey(key))
                {
                    result[key] = value;
                }
                index += length;
            }
            return result;
        }
    }
}
