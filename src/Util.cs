using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace RoundEvents
{
    /// <summary>
    /// Helpers shared by all events. PlayerVelocity.velocity is non-public, so it goes
    /// through reflection.
    /// </summary>
    static class Util
    {
        /// <summary>
        /// Counts as host when offline, when master, or when not in a room at all, so solo and menu
        /// play run host-side logic.
        /// </summary>
        public static bool IsHost =>
            PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom;

        public static bool Mine(Player p) => p != null && p.data != null && p.data.view != null && p.data.view.IsMine;
        public static bool Alive(Player p) => p != null && p.data != null && !p.data.dead && p.data.isPlaying;

        /// <summary>
        /// Ordered by playerID so every client walks players in the same order. Null entries are
        /// dropped, and the result is empty before PlayerManager exists.
        /// </summary>
        public static IEnumerable<Player> Players => PlayerManager.instance == null
            ? Enumerable.Empty<Player>()
            : PlayerManager.instance.players.Where(p => p != null).OrderBy(p => p.playerID);

        public static List<Player> AlivePlayers() => Players.Where(Alive).ToList();
        public static Player ById(int id) => Players.FirstOrDefault(p => p.playerID == id);

        static readonly FieldInfo velField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        public static Vector2 GetVel(Player p) => (Vector2)velField.GetValue(p.data.playerVel);
        public static void SetVel(Player p, Vector2 v) => velField.SetValue(p.data.playerVel, v);

        /// <summary>Deal damage to the owning player through the game's own RPC, so network + sync are exactly like a normal hit.</summary>
        public static void SelfDamage(Player p, float amount, bool lethal = true)
        {
            // Only the owner sends the RPC, so a hit is applied once rather than once per client.
            // Zero or negative amounts send nothing.
            if (!Mine(p) || !Alive(p) || amount <= 0f) return;
            p.data.view.RPC("RPCA_SendTakeDamage", RpcTarget.All,
            Vector2.down * amount, (Vector2)p.transform.position, lethal, -1);
        }
        /// <summary>Move a player. The position is set on the transform's root and wall collision is skipped for a couple of frames.</summary>
        public static void Teleport(Player p, Vector3 pos)
        {
            if (!Mine(p) || !Alive(p)) return;
            // Keep the player's current z so depth sorting does not change.
            pos.z = p.transform.position.z;
            // Wall collision is switched off before the move, so the jump itself is not blocked by
            // walls in between.
            p.GetComponentInParent<PlayerCollision>()?.IgnoreWallForFrames(2);
            p.transform.root.position = pos;
            SetVel(p, Vector2.zero);
        }

        public static Rect View()
        {
            var cam = MainCam.instance != null ? MainCam.instance.cam : Camera.main;
            // With no camera, this falls back to a 70 by 40 rect centred on the origin.
            if (cam == null) return new Rect(-35f, -20f, 70f, 40f);
            // For example, orthographicSize 20 at aspect 16/9 gives h = 40 and w ≈ 71.1.
            float h = cam.orthographicSize * 2f, w = h * cam.aspect;
            var c = cam.transform.position;
            return new Rect(c.x - w / 2f, c.y - h / 2f, w, h);
        }

        /// <summary>True when nothing on the Default layer overlaps the point.</summary>
        public static bool Free(Vector2 pos) => Physics2D.OverlapCircle(pos, 0.6f, LayerMask.GetMask("Default")) == null;
    }
}
