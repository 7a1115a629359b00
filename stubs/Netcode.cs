// Stand-in for Unity's networking (Unity.Netcode), which is not on these machines: a network
// behaviour knows whether it runs on the server and the id of its network object.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer { get; set; }
        public ulong NetworkObjectId { get; set; }
    }
}
