/*
 * counts down 8 seconds on every client, showing "SWAP IN n" for the last three, then restarts the
 * count. Only the host then acts: it shuffles the living players into a ring and sends each one's
 * ID with the position of the next player in the ring. RPCA_Swap is static and reaches the running
 * instance through the static self field, set in OnStart and cleared in OnStop.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RoundEvents.Events
{
    // on a timer every living player is moved to the spot of the next one in
    // a shuffled ring. the host picks the ring and sends the targets.
    internal class MusicalChairs : RoundEvent
    {
        const float Every = 8f;
        /// <summary>
        /// static so the static RPC handler can find the running event; OnStop clears it only if it
        /// still points to this instance.
        /// </summary>
        static MusicalChairs self;
        float next;
        TextMeshProUGUI warn;

        public override string Id { get { return "musicalchairs"; } }
        public override string Title { get { return "Musical Chairs"; } }
        public override string Rule { get { return "Every 8 seconds, everyone swaps places!"; } }
        public override Color Color { get { return new Color(0.75f, 0.35f, 1f); } }

        protected override void OnStart()
        {
            self = this;
            next = Every;
            warn = Visuals.Text(Visuals.Canvas.transform, "", 90f, Color, new Vector2(0.5f, 0.5f), new Vector2(0f, 0f));
            warn.outlineWidth = 0.15f;
            warn.outlineColor = new Color32(0, 0, 0, 200);
        }

        protected override void OnStop()
        {
            if (warn != null) Object.Destroy(warn.gameObject);
            if (self == this) self = null;
        }

        public override string Phase { get { return "waiting"; } }
        public override float PhaseLeft { get { return Mathf.Max(0f, next); } }
        public override string Detail { get { return "when it reaches 0 everyone is moved to another player's spot"; } }

        protected override void OnUpdate(float dt)
        {
            next -= dt;
            // text only while 0 < next <= 3, so the count shows 3, 2 and 1.
            warn.text = next <= 3f && next > 0f ? "SWAP IN " + Mathf.CeilToInt(next) : "";
            // grows with 1 minus the fraction of next: at next 2.25 the scale is 1 + 0.3 * 0.75 =
            // 1.225, rising toward 1.3 before each whole second and dropping back to 1 after it.
            warn.transform.localScale = Vector3.one * (1f + 0.3f * (1f - (next - Mathf.Floor(next))));
            if (next > 0f) return;
            // adding rather than resetting keeps the overshoot, so swaps stay 8 seconds apart on
            // average.
            next += Every;
            // other clients only keep the timer; they move players when the RPC arrives.
            if (!Util.IsHost) return;

            List<Player> alive = Util.AlivePlayers();
            if (alive.Count < 2) return;
            // random sort key shuffles the ring order.
            List<Player> ring = alive.OrderBy(_ => Random.value).ToList();
            int[] ids = new int[ring.Count];
            float[] xs = new float[ring.Count];
            float[] ys = new float[ring.Count];
            for (int i = 0; i < ring.Count; i++)
            {
                // the modulo wraps the last player to the first: for ring A, B, C, A gets B's
                // spot, B gets C's, C gets A's. All positions are read before anyone moves.
                Vector3 to = ring[(i + 1) % ring.Count].transform.position;
                ids[i] = ring[i].playerID;
                xs[i] = to.x;
                ys[i] = to.y;
            }
            NetworkingManager.RPC(typeof(MusicalChairs), nameof(RPCA_Swap), ids, xs, ys);
        }

        [UnboundRPC]
        public static void RPCA_Swap(int[] ids, float[] xs, float[] ys)
        {
            // an RPC reaching a client where the event isn't running is dropped.
            if (self == null || !self.Running) return;
            self.Note("swap", string.Format("swapped {0} players", ids.Length));
            for (int i = 0; i < ids.Length; i++)
            {
                Player p = Util.ById(ids[i]);
                // players missing or dead on this client are skipped; the others still move.
                if (p == null || !Util.Alive(p)) continue;
                Visuals.Burst(p.transform.position, self.Color, 4f, 0.35f);
                Vector3 to = new Vector3(xs[i], ys[i], 0f);
                // one burst where the player leaves and one where they land.
                Visuals.Burst(to, Color.white, 4f, 0.35f);
                Util.Teleport(p, to);
            }
        }
    }
}
