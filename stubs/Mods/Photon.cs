// Stand-in for the networking library (Photon.Pun): one process plays every player, offline, so
// every view is this client's own and an RPC is a call on the view's own components.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    public static class PhotonNetwork
    {
        public static bool OfflineMode = true;
        public static bool IsMasterClient = true;
        public static bool InRoom = false;
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine => true;

        /// <summary>Calls the method of that name on the components of this view's object.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var c in gameObject.components.ToArray())
            {
                var m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                m?.Invoke(c, parameters);
            }
        }
    }
}
