// Stand-in for the Lidgren.Network library: a small working replacement over System.Net.Sockets on loopback, written for this project from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    /// <summary>
    /// One endpoint. Connections run over TCP; discovery runs over UDP on the same port number.
    /// Background threads queue what arrives, and the game drains the queue with ReadMessage.
    /// </summary>
    public class NetPeer
    {
        readonly Queue<NetIncomingMessage> incoming = new Queue<NetIncomingMessage>();
        readonly List<NetConnection> all = new List<NetConnection>();
        Socket udp;
        volatile bool running;

        public NetPeer(NetPeerConfiguration config) { Configuration = config; }

        public NetPeerConfiguration Configuration { get; private set; }

        /// <summary>A snapshot of the connected connections: callers may filter it freely.</summary>
        public List<NetConnection> Connections { get { lock (all) return all.Where(c => c.Status == NetConnectionStatus.Connected).ToList(); } }

        public void Start()
        {
            // Unlike Lidgren, which runs connections and discovery over one UDP socket, here a
            // server takes connections over TCP and only discovery uses this UDP socket on the
            // same port number; a server's Listen returns the port its listener actually took, so
            // asking for port 0 puts the UDP socket on that same free port.
            int port = Listen(Configuration.Port);
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(new IPEndPoint(IPAddress.Any, port));
            running = true;
            Run(UdpLoop, "NetPeer discovery");
        }

        public void Shutdown(string reason)
        {
            running = false;
            NetConnection[] conns;
            lock (all) conns = all.ToArray();
            foreach (NetConnection c in conns) { c.Disconnect(reason); }
            udp.Close();
            StopListening();
        }

        public NetOutgoingMessage CreateMessage() { return new NetOutgoingMessage(); }

        /// <summary>The next queued message, or null when nothing is pending.</summary>
        public NetIncomingMessage ReadMessage() { lock (incoming) return incoming.Count > 0 ? incoming.Dequeue() : null; }

        /// <summary>
        /// Unlike Lidgren, which honours each delivery method and sequence channel over UDP, this
        /// stub ignores method and sequenceChannel: every message goes in order over the
        /// recipient's TCP stream, after any simulated latency.
        /// </summary>
        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
        {
            if (recipient != null) { recipient.SendData(msg.ToArray()); }
        }

        public void SendMessage(NetOutgoingMessage msg, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
        {
            byte[] data = msg.ToArray();
            foreach (NetConnection c in recipients) { if (c != null) c.SendData(data); }
        }

        #region Internals

        protected virtual int Listen(int port) { return port; }
        protected virtual void StopListening() { }

        /// <summary>
        /// Each connection, the accept loop and discovery get their own background thread here,
        /// where Lidgren drives a peer from one network thread.
        /// </summary>
        internal static void Run(ThreadStart work, string name) { new Thread(work) { IsBackground = true, Name = name }.Start(); }

        internal void Post(NetIncomingMessageType type, byte[] data, NetConnection sender, IPEndPoint endPoint)
        {
            if (!Configuration.IsMessageTypeEnabled(type)) { return; }
            lock (incoming) incoming.Enqueue(new NetIncomingMessage(type, data, sender, endPoint));
        }

        // A status change carries the status byte, then the reason string.
        internal void PostStatus(NetConnection connection, NetConnectionStatus status, string reason)
        {
            NetOutgoingMessage m = new NetOutgoingMessage();
            m.Write((byte)status);
            m.Write(reason);
            Post(NetIncomingMessageType.StatusChanged, m.ToArray(), connection, null);
        }

        internal void Track(NetConnection c, bool add) { lock (all) { if (add) all.Add(c); else all.Remove(c); } }

        // Datagram: application identifier, kind (0 = discovery request, 1 = response), payload.
        internal void SendUnconnected(byte kind, byte[] payload, IPEndPoint to)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Configuration.AppIdentifier);
            w.Write(kind);
            if (payload != null) { w.Write(payload); }
            udp.SendTo(ms.ToArray(), to);
        }

        void UdpLoop()
        {
            Socket s = udp;
            byte[] buffer = new byte[65536];
            while (running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = s.ReceiveFrom(buffer, ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { break; }
                try
                {
                    BinaryReader r = new BinaryReader(new MemoryStream(buffer, 0, n));
                    if (r.ReadString() != Configuration.AppIdentifier) { continue; }
                    NetIncomingMessageType type = r.ReadByte() == 0 ? NetIncomingMessageType.DiscoveryRequest : NetIncomingMessageType.DiscoveryResponse;
                    Post(type, r.ReadBytes(n - (int)r.BaseStream.Position), null, (IPEndPoint)from);
                }
                catch (Exception) { } // not one of ours
            }
        }

        #endregion
    }

    public class NetServer : NetPeer
    {
        TcpListener listener;

        public NetServer(NetPeerConfiguration config) : base(config) { }

        public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
        {
            SendUnconnected(1, msg != null ? msg.ToArray() : null, recipient);
        }

        protected override int Listen(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            TcpListener l = listener;
            Run(() => {
                while (true)
                {
                    TcpClient tcp;
                    try { tcp = l.AcceptTcpClient(); }
                    catch (Exception) { return; } // stopped
                    new NetConnection(this, tcp);
                }
            }, "NetServer accept");
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        protected override void StopListening() { listener.Stop(); }
    }

    public class NetClient : NetPeer
    {
        NetConnection server;

        public NetClient(NetPeerConfiguration config) : base(config) { }

        /// <summary>The connection to the server while it is connected, else null.</summary>
        public NetConnection ServerConnection { get { NetConnection s = server; return s != null && s.Status == NetConnectionStatus.Connected ? s : null; } }

        public void DiscoverKnownPeer(string host, int port)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address)) { address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork); }
            SendUnconnected(0, null, new IPEndPoint(address, port));
        }

        /// <summary>Starts connecting in the background; the outcome arrives as a StatusChanged message. One server at a time.</summary>
        public NetConnection Connect(IPEndPoint remoteEndPoint, NetOutgoingMessage hailMessage)
        {
            if (server != null && server.Status != NetConnectionStatus.Disconnected) { return server; }
            server = new NetConnection(this, remoteEndPoint, hailMessage != null ? hailMessage.ToArray() : null);
            return server;
        }

        public void Disconnect(string byeMessage) { if (server != null) server.Disconnect(byeMessage); }

        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel) { SendMessage(msg, server, method, sequenceChannel); }
    }
}
