// Stand-in for the Lidgren.Network library: a small working replacement over System.Net.Sockets on loopback, written for this project from its callers.
using System.Collections.Generic;

namespace Lidgren.Network
{
    public enum NetIncomingMessageType { Error, StatusChanged, UnconnectedData, ConnectionApproval, Data, Receipt, DiscoveryRequest, DiscoveryResponse, VerboseDebugMessage, DebugMessage, WarningMessage, ErrorMessage }

    // Every method is carried over one ordered TCP stream, so all of them are honoured.
    public enum NetDeliveryMethod { Unknown, Unreliable, UnreliableSequenced, ReliableUnordered, ReliableSequenced, ReliableOrdered }

    public enum NetConnectionStatus : byte { None, InitiatedConnect, ReceivedInitiation, RespondedAwaitingApproval, RespondedConnect, Connected, Disconnecting, Disconnected }

    public enum NetPeerStatus { NotRunning, Starting, Running, ShutdownRequested }

    public class NetPeerConfiguration
    {
        readonly HashSet<NetIncomingMessageType> enabled = new HashSet<NetIncomingMessageType> {
            NetIncomingMessageType.Error, NetIncomingMessageType.StatusChanged, NetIncomingMessageType.Data,
            NetIncomingMessageType.WarningMessage, NetIncomingMessageType.ErrorMessage };

        public NetPeerConfiguration(string appIdentifier) { AppIdentifier = appIdentifier; }

        public string AppIdentifier { get; private set; }
        /// <summary>Local port; 0 picks a free one. A server listens for connections (TCP) and discovery (UDP) on it.</summary>
        public int Port { get; set; }
        public bool AcceptIncomingConnections { get; set; }

        public void EnableMessageType(NetIncomingMessageType type) { lock (enabled) enabled.Add(type); }
        public void DisableMessageType(NetIncomingMessageType type) { lock (enabled) enabled.Remove(type); }
        public bool IsMessageTypeEnabled(NetIncomingMessageType type) { lock (enabled) return enabled.Contains(type); }
    }
}
