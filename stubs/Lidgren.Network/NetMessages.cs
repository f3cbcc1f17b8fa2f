// Stand-in for the Lidgren.Network library: a small working replacement over System.Net.Sockets on loopback, written for this project from its callers.
using System.IO;
using System.Net;

namespace Lidgren.Network
{
    /// <summary>A message being built: values are appended little-endian; strings as UTF-8 with a 7-bit encoded length.</summary>
    public class NetOutgoingMessage
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        internal NetOutgoingMessage() { writer = new BinaryWriter(stream); }

        internal byte[] ToArray() { writer.Flush(); return stream.ToArray(); }

        public void Write(bool value) { writer.Write(value); }
        public void Write(byte value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(uint value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(string value) { writer.Write(value ?? ""); }
    }

    /// <summary>A received message (data, status change, approval request, discovery...), read back in the order it was written.</summary>
    public class NetIncomingMessage
    {
        readonly BinaryReader reader;

        internal NetIncomingMessage(NetIncomingMessageType type, byte[] data, NetConnection sender, IPEndPoint endPoint)
        {
            MessageType = type;
            reader = new BinaryReader(new MemoryStream(data ?? new byte[0], false));
            SenderConnection = sender;
            SenderEndPoint = endPoint ?? (sender != null ? sender.RemoteEndPoint : null);
        }

        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }
        public IPEndPoint SenderEndPoint { get; private set; }

        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public byte ReadByte() { return reader.ReadByte(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public uint ReadUInt32() { return reader.ReadUInt32(); }
        public float ReadFloat() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }
    }
}
