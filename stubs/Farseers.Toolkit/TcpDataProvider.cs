// Stands in for the Farseers toolkit's TCP message data (the body bytes of a received message).
using System;

namespace Farseers.Toolkit.Networking.Tcp
{
    /// <summary>
    /// Called for a received message whose header matches a binding: the header, the groups the
    /// binding's pattern captured, and the message data (a TcpDataProvider).
    /// </summary>
    public delegate void TcpMessageHandler(string strMessage, string[] arrParameters, object refData);

    /// <summary>
    /// The body of a received message. RawDataBuffer may be longer than the body: only its first
    /// DataLength bytes belong to it, and it is reused for the next message of the client.
    /// </summary>
    public class TcpDataProvider
    {
        public TcpDataProvider(byte[] arrRawDataBuffer, int nDataLength)
        {
            RawDataBuffer = arrRawDataBuffer;
            DataLength = nDataLength;
        }

        public byte[] RawDataBuffer { get; private set; }

        public int DataLength { get; private set; }

        /// <summary>
        /// A copy of the body, which stays valid after the next message arrives.
        /// </summary>
        public byte[] GetSafeBuffer()
        {
            byte[] arrCopy = new byte[DataLength];
            Array.Copy(RawDataBuffer, arrCopy, DataLength);
            return arrCopy;
        }
    }
}
