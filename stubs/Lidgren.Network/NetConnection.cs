// Stand-in for the Lidgren.Network library: a small working replacement over System.Net.Sockets on loopback, written for this project from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Lidgren.Network
{
    /// <summary>
    /// One TCP link between a client and a server. Frames are [int32 length][byte kind][payload]:
    /// the client sends Connect (application identifier + hail), the server answers Approve or Deny,
    /// then both send Data until one sends Disconnect (reason) and shuts its side.
    /// </summary>
    public class NetConnection
    {
        enum Frame : byte { Connect, Approve, Deny, Data, Disconnect }

        readonly NetPeer peer;
        readonly object sendLock = new object();
        readonly Queue<KeyValuePair<DateTime, byte[]>> held = new Queue<KeyValuePair<DateTime, byte[]>>();
        readonly bool outgoing;
        TcpClient tcp;
        NetworkStream stream;

        public object Tag { get; set; }
        public IPEndPoint RemoteEndPoint { get; private set; }
        public NetConnectionStatus Status { get; private set; }
        /// <summary>The hail the client connected with (server side), or null when it sent none.</summary>
        public NetIncomingMessage RemoteHailMessage { get; private set; }

        // Server side: an accepted socket, waiting for the client's Connect frame.
        internal NetConnection(NetServer server, TcpClient accepted)
        {
            peer = server;
            tcp = accepted;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
            RemoteEndPoint = (IPEndPoint)tcp.Client.RemoteEndPoint;
            Status = NetConnectionStatus.ReceivedInitiation;
            peer.Track(this, true);
            NetPeer.Run(ReadLoop, "NetConnection read");
        }

        // Client side: connects in the background and sends the hail.
        internal NetConnection(NetClient client, IPEndPoint remote, byte[] hail)
        {
            peer = client;
            outgoing = true;
            RemoteEndPoint = remote;
            Status = NetConnectionStatus.InitiatedConnect;
            peer.Track(this, true);
            NetPeer.Run(() => {
                try
                {
                    TcpClient c = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
                    c.Connect(remote);
                    lock (sendLock)
                    {
                        tcp = c;
                        stream = c.GetStream();
                        if (Status == NetConnectionStatus.Disconnected) { c.Close(); return; }
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(ms);
                        w.Write(peer.Configuration.AppIdentifier);
                        w.Write(hail != null);
                        if (hail != null) { w.Write(hail); }
                        WriteFrame(Frame.Connect, ms.ToArray());
                    }
                }
                catch (Exception) { Lost("Failed to establish connection."); return; }
                ReadLoop();
            }, "NetConnection connect");
        }

        public void Approve()
        {
            lock (sendLock)
            {
                if (Status != NetConnectionStatus.RespondedAwaitingApproval) { return; }
                Status = NetConnectionStatus.Connected;
                try { WriteFrame(Frame.Approve, null); } catch (Exception) { }
            }
            peer.PostStatus(this, NetConnectionStatus.Connected, "");
        }

        public void Deny(string reason) { Close(Frame.Deny, reason); }

        public void Disconnect(string byeMessage) { Close(Frame.Disconnect, byeMessage); }

        // Held by the peer's simulated latency: each message waits its time behind the ones before it.
        internal void SendData(byte[] data)
        {
            float latency = Math.Max(0f, peer.Configuration.SimulatedMinimumLatency);
            DateTime due = DateTime.UtcNow.AddSeconds(latency);
            lock (held)
            {
                if (latency == 0f && held.Count == 0) { Write(data); return; }
                held.Enqueue(new KeyValuePair<DateTime, byte[]>(due, data));
            }
            Task.Delay(TimeSpan.FromSeconds(latency)).ContinueWith(t => SendHeld(due));
        }

        // Sends the held messages due by the given time (or now), stopping at the first one that is not.
        void SendHeld(DateTime due)
        {
            lock (held)
            {
                if (DateTime.UtcNow > due) { due = DateTime.UtcNow; }
                while (held.Count > 0 && held.Peek().Key <= due) { Write(held.Dequeue().Value); }
            }
        }

        void Write(byte[] data)
        {
            lock (sendLock)
            {
                if (Status != NetConnectionStatus.Connected) { return; }
                try { WriteFrame(Frame.Data, data); } catch (Exception) { } // the read loop reports the loss
            }
        }

        #region Internals

        void Close(Frame kind, string reason)
        {
            lock (sendLock)
            {
                if (Status == NetConnectionStatus.Disconnected) { return; }
                if (stream != null)
                {
                    try { WriteFrame(kind, Text(reason)); tcp.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
                }
            }
            Lost(reason);
        }

        // Marks the link closed; a link that was connected (or a client still connecting) reports it.
        void Lost(string reason)
        {
            bool report;
            lock (sendLock)
            {
                if (Status == NetConnectionStatus.Disconnected) { return; }
                report = outgoing || Status == NetConnectionStatus.Connected;
                Status = NetConnectionStatus.Disconnected;
            }
            peer.Track(this, false);
            if (report) { peer.PostStatus(this, NetConnectionStatus.Disconnected, reason); }
        }

        static byte[] Text(string s)
        {
            NetOutgoingMessage m = new NetOutgoingMessage();
            m.Write(s);
            return m.ToArray();
        }

        void WriteFrame(Frame kind, byte[] payload)
        {
            payload = payload ?? new byte[0];
            byte[] buffer = new byte[5 + payload.Length];
            BitConverter.GetBytes(payload.Length + 1).CopyTo(buffer, 0);
            buffer[4] = (byte)kind;
            payload.CopyTo(buffer, 5);
            stream.Write(buffer, 0, buffer.Length);
        }

        // Reads frames until the other side closes, then closes the socket.
        void ReadLoop()
        {
            try
            {
                BinaryReader r = new BinaryReader(stream);
                while (true)
                {
                    int length = r.ReadInt32();
                    byte[] body = r.ReadBytes(length);
                    if (length < 1 || body.Length < length) { break; }
                    byte[] payload = new byte[length - 1];
                    Array.Copy(body, 1, payload, 0, payload.Length);
                    OnFrame((Frame)body[0], payload);
                }
            }
            catch (Exception) { } // closed or reset
            Lost("Connection closed.");
            tcp.Close();
        }

        void OnFrame(Frame kind, byte[] payload)
        {
            switch (kind)
            {
                case Frame.Connect:
                {
                    if (Status != NetConnectionStatus.ReceivedInitiation) { return; }
                    BinaryReader r = new BinaryReader(new MemoryStream(payload));
                    if (r.ReadString() != peer.Configuration.AppIdentifier) { Deny("Wrong application identifier."); return; }
                    byte[] hail = r.ReadBoolean() ? r.ReadBytes(payload.Length) : null;
                    if (!peer.Configuration.AcceptIncomingConnections) { Deny("Not accepting incoming connections."); return; }
                    if (hail != null) { RemoteHailMessage = new NetIncomingMessage(NetIncomingMessageType.Data, hail, this, null); }
                    Status = NetConnectionStatus.RespondedAwaitingApproval;
                    if (peer.Configuration.IsMessageTypeEnabled(NetIncomingMessageType.ConnectionApproval)) { peer.Post(NetIncomingMessageType.ConnectionApproval, hail, this, null); }
                    else { Approve(); }
                    break;
                }
                case Frame.Approve:
                    lock (sendLock)
                    {
                        if (Status != NetConnectionStatus.InitiatedConnect) { return; }
                        Status = NetConnectionStatus.Connected;
                    }
                    peer.PostStatus(this, NetConnectionStatus.Connected, "");
                    break;
                case Frame.Data:
                    if (Status == NetConnectionStatus.Connected) { peer.Post(NetIncomingMessageType.Data, payload, this, null); }
                    break;
                default: // Deny or Disconnect, with the reason
                    Lost(new BinaryReader(new MemoryStream(payload)).ReadString());
                    break;
            }
        }

        #endregion
    }
}
