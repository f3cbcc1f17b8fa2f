// Stand-in for the Lidgren.Network library: a small working replacement over System.Net.Sockets on loopback, written for this project from its callers.
using System.Collections.Generic;

namespace Lidgren.Network
{
    public enum NetIncomingMessageType { StatusChanged, ConnectionApproval, Data, DiscoveryRequest, DiscoveryResponse, VerboseDebugMessage, DebugMessage, WarningMessage, ErrorMessage }

    // Every method is carried over one ordered TCP stream, so all of them are honoured.
    public enum NetDeliveryMethod { UnreliableSequenced, ReliableOrdered }

    public enum NetConnectionStatus : byte { InitiatedConnect, ReceivedInitiation, RespondedAwaitingApproval, Connected, Disconnected }

    public class NetPeerConfiguration
    {
        readonly HashSet<NetIncomingMessageType> enabled = new HashSet<NetIncomingMessageType> { NetIncomingMessageType.StatusChanged, NetIncomingMessageType.Data };

        public NetPeerConfiguration(string appIdentifier) { AppIdentifier = appIdentifier; }

        public string AppIdentifier { get; private set; }
        /// <summary>Local port; 0 picks a free one. A server listens for connections (TCP) and discovery (UDP) on it.</summary>
        public int Port { get; set; }
        public bool AcceptIncomingConnections { get; set; }
        /// <summary>Seconds each outgoing data message is held before it is sent (in order); may change while the peer runs.</summary>
        public float SimulatedMinimumLatency { get; set; }

        // Types are enabled before the peer starts, so the set is only read while its threads run.
        public void EnableMessageType(NetIncomingMessageType type) { enabled.Add(type); }
        internal bool IsMessageTypeEnabled(NetIncomingMessageType type) { return enabled.Contains(type); }
    }
}
