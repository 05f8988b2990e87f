// Stands in for the Farseers toolkit's TCP server service. Frames: a header line in ASCII ended by
// '\n', then the body length as a 4-byte little-endian integer, then the body. A client first sends
// the frame "HELLO <client id>"; the server then reports it connected under that id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Farseers.Toolkit.Networking.Tcp.Server
{
    public class ClientConnectedEventArgs : EventArgs
    {
        public ClientConnectedEventArgs(string strClientID) { ClientID = strClientID; }

        public string ClientID { get; private set; }
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        public ClientDisconnectedEventArgs(string strClientID) { ClientID = strClientID; }

        public string ClientID { get; private set; }
    }

    /// <summary>
    /// Accepts clients on a port, hands each received message to the bindings registered for its
    /// client whose pattern matches the header, and sends messages and data to a client. What is
    /// sent to a client before SetInitializationCompleted is held back until then.
    /// </summary>
    public class TcpServerService
    {
        protected class Binding
        {
            public long ID;
            public Regex Pattern;
            public TcpMessageHandler Handler;
        }

        protected class Client
        {
            public string ID;
            public TcpClient Connection;
            public NetworkStream Stream;
            public bool IsInitialized;
            public List<byte[]> PendingFrames = new List<byte[]>();
            public byte[] Buffer = new byte[0];
        }

        protected readonly object m_objLock = new object();
        protected readonly Dictionary<string, Client> m_mapClients = new Dictionary<string, Client>();
        protected readonly Dictionary<string, List<Binding>> m_mapBindings = new Dictionary<string, List<Binding>>();
        protected TcpListener m_refListener;
        protected long m_nNextBindingID = 1;
        protected bool m_bAcceptsOneClientPerID;

        public event EventHandler<ClientConnectedEventArgs> ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

        /// <summary>
        /// Listens on the host's address and the port. With bAcceptsOneClientPerID, a client that
        /// says hello under an id already connected replaces the older connection.
        /// </summary>
        public void Start(string strHost, int nPort, bool bAcceptsOneClientPerID)
        {
            IPAddress refAddress;
            if (!IPAddress.TryParse(strHost, out refAddress))
            {
                refAddress = Dns.GetHostAddresses(strHost)[0];
            }
            m_bAcceptsOneClientPerID = bAcceptsOneClientPerID;
            m_refListener = new TcpListener(refAddress, nPort);
            m_refListener.Start();
            m_refListener.BeginAcceptTcpClient(OnAccept, m_refListener);
        }

        public void Stop()
        {
            TcpListener refListener = m_refListener;
            m_refListener = null;
            if (refListener != null)
            {
                refListener.Stop();
            }
            List<Client> lstClients;
            lock (m_objLock)
            {
                lstClients = new List<Client>(m_mapClients.Values);
            }
            foreach (Client refClient in lstClients)
            {
                refClient.Connection.Close();
            }
        }

        public long RegisterBinding(string strClientID, string strMessagePattern, TcpMessageHandler refHandler)
        {
            lock (m_objLock)
            {
                List<Binding> lstBindings;
                if (!m_mapBindings.TryGetValue(strClientID, out lstBindings))
                {
                    lstBindings = new List<Binding>();
                    m_mapBindings[strClientID] = lstBindings;
                }
                Binding refBinding = new Binding { ID = m_nNextBindingID++, Pattern = new Regex("^" + strMessagePattern + "$"), Handler = refHandler };
                lstBindings.Add(refBinding);
                return refBinding.ID;
            }
        }

        public void UnregisterBinding(string strClientID, long nBindingID)
        {
            lock (m_objLock)
            {
                List<Binding> lstBindings;
                if (m_mapBindings.TryGetValue(strClientID, out lstBindings))
                {
                    lstBindings.RemoveAll(item => item.ID == nBindingID);
                }
            }
        }

        public void SetInitializationCompleted(string strClientID)
        {
            Client refClient;
            List<byte[]> lstPending;
            lock (m_objLock)
            {
                if (!m_mapClients.TryGetValue(strClientID, out refClient))
                {
                    return;
                }
                refClient.IsInitialized = true;
                lstPending = refClient.PendingFrames;
                refClient.PendingFrames = new List<byte[]>();
            }
            foreach (byte[] arrFrame in lstPending)
            {
                Write(refClient, arrFrame);
            }
        }

        public void SendMessage(string strClientID, string strMessage)
        {
            SendData(strClientID, strMessage, new byte[0]);
        }

        public void SendData(string strClientID, string strMessage, byte[] arrData)
        {
            byte[] arrHeader = Encoding.ASCII.GetBytes(strMessage + "\n");
            byte[] arrFrame = new byte[arrHeader.Length + 4 + arrData.Length];
            Array.Copy(arrHeader, arrFrame, arrHeader.Length);
            Array.Copy(BitConverter.GetBytes(arrData.Length), 0, arrFrame, arrHeader.Length, 4);
            Array.Copy(arrData, 0, arrFrame, arrHeader.Length + 4, arrData.Length);

            Client refClient;
            lock (m_objLock)
            {
                if (!m_mapClients.TryGetValue(strClientID, out refClient))
                {
                    return;
                }
                if (!refClient.IsInitialized)
                {
                    refClient.PendingFrames.Add(arrFrame);
                    return;
                }
            }
            Write(refClient, arrFrame);
        }

        protected void Write(Client refClient, byte[] arrFrame)
        {
            try
            {
                lock (refClient)
                {
                    refClient.Stream.Write(arrFrame, 0, arrFrame.Length);
                }
            }
            catch (IOException)
            {
                refClient.Connection.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        protected void OnAccept(IAsyncResult refResult)
        {
            TcpListener refListener = (TcpListener)refResult.AsyncState;
            TcpClient refConnection;
            try
            {
                refConnection = refListener.EndAcceptTcpClient(refResult);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                return;
            }
            if (m_refListener == refListener)
            {
                refListener.BeginAcceptTcpClient(OnAccept, refListener);
            }
            Thread refThread = new Thread(() => ReadClient(refConnection)) { IsBackground = true };
            refThread.Start();
        }

        protected void ReadClient(TcpClient refConnection)
        {
            Client refClient = new Client { Connection = refConnection, Stream = refConnection.GetStream() };
            try
            {
                string strHeader;
                byte[] arrData;
                int nLength;
                if (!ReadFrame(refClient, out strHeader, out arrData, out nLength) || !strHeader.StartsWith("HELLO "))
                {
                    return;
                }
                refClient.ID = strHeader.Substring("HELLO ".Length).Trim();
                Client refPrevious = null;
                lock (m_objLock)
                {
                    if (m_mapClients.TryGetValue(refClient.ID, out refPrevious) && !m_bAcceptsOneClientPerID)
                    {
                        return;
                    }
                    m_mapClients[refClient.ID] = refClient;
                }
                if (refPrevious != null)
                {
                    refPrevious.Connection.Close();
                }
                EventHandler<ClientConnectedEventArgs> refConnected = ClientConnected;
                if (refConnected != null)
                {
                    refConnected(this, new ClientConnectedEventArgs(refClient.ID));
                }

                while (ReadFrame(refClient, out strHeader, out arrData, out nLength))
                {
                    Dispatch(refClient.ID, strHeader, new TcpDataProvider(arrData, nLength));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                refConnection.Close();
                bool bWasRegistered = false;
                lock (m_objLock)
                {
                    Client refRegistered;
                    if (refClient.ID != null && m_mapClients.TryGetValue(refClient.ID, out refRegistered) && refRegistered == refClient)
                    {
                        m_mapClients.Remove(refClient.ID);
                        bWasRegistered = true;
                    }
                }
                EventHandler<ClientDisconnectedEventArgs> refDisconnected = ClientDisconnected;
                if (bWasRegistered && refDisconnected != null)
                {
                    refDisconnected(this, new ClientDisconnectedEventArgs(refClient.ID));
                }
            }
        }

        protected void Dispatch(string strClientID, string strHeader, TcpDataProvider refData)
        {
            List<Binding> lstMatching = new List<Binding>();
            lock (m_objLock)
            {
                List<Binding> lstBindings;
                if (m_mapBindings.TryGetValue(strClientID, out lstBindings))
                {
                    lstMatching.AddRange(lstBindings);
                }
            }
            foreach (Binding refBinding in lstMatching)
            {
                Match refMatch = refBinding.Pattern.Match(strHeader);
                if (refMatch.Success)
                {
                    string[] arrParameters = new string[refMatch.Groups.Count - 1];
                    for (int i = 1; i < refMatch.Groups.Count; i++)
                    {
                        arrParameters[i - 1] = refMatch.Groups[i].Value;
                    }
                    refBinding.Handler(strHeader, arrParameters, refData);
                }
            }
        }

        /// <summary>
        /// Reads one frame; the body goes into the client's buffer, which grows when too small and
        /// is reused otherwise. False at the end of the stream.
        /// </summary>
        protected bool ReadFrame(Client refClient, out string strHeader, out byte[] arrData, out int nLength)
        {
            strHeader = null;
            arrData = null;
            nLength = 0;
            StringBuilder refHeader = new StringBuilder();
            int nByte;
            while ((nByte = refClient.Stream.ReadByte()) != '\n')
            {
                if (nByte < 0)
                {
                    return false;
                }
                refHeader.Append((char)nByte);
            }
            strHeader = refHeader.ToString().TrimEnd('\r');
            byte[] arrLength = new byte[4];
            if (!ReadExactly(refClient.Stream, arrLength, 4))
            {
                return false;
            }
            nLength = BitConverter.ToInt32(arrLength, 0);
            if (refClient.Buffer.Length < nLength)
            {
                refClient.Buffer = new byte[nLength];
            }
            arrData = refClient.Buffer;
            return ReadExactly(refClient.Stream, arrData, nLength);
        }

        protected static bool ReadExactly(Stream refStream, byte[] arrBuffer, int nCount)
        {
            int nRead = 0;
            while (nRead < nCount)
            {
                int n = refStream.Read(arrBuffer, nRead, nCount - nRead);
                if (n <= 0)
                {
                    return false;
                }
                nRead += n;
            }
            return true;
        }
    }
}
