/*
 * passes a bomb with a fuse between players. The host does every deciding step: it picks a random
 * holder, passes the bomb on a hit and sets it off at zero. Each decision goes out as an RPC that
 * sets the same state on every client. Every client runs the fuse down on its own, and the host
 * resends holder and fuse every two seconds to pull them back in line. A holder of -1 means nobody
 * has it. That case starts the 1.5 second wait before the next random pick.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RoundEvents.Events
{
    // one player is holding a bomb with a fuse. shooting someone passes it to
    // them. if the fuse runs out on the holder they blow up and it goes to a
    // random other player. the round is still about fighting, the bomb just
    // keeps the fight moving
    internal class HotPotato : RoundEvent
    {
        public override string Id => "hotpotato";
        public override string Title => "Hot Potato";
        public override string Rule => "One player has the bomb. Shoot someone to pass it. Don't hold it at zero!";
        public override Color Color => new Color(1f, 0.45f, 0.1f);

        private int holder = -1;
        private float fuseLeft;
        private float newHolderIn;
        private float sincePass;
        private float resendIn;
        private TextMeshPro label;
        private SpriteRenderer glow;
        private const float Fuse = 15f;
        /// <summary>
        /// the running instance, used by the static RPC handlers, which drop the call when it is
        /// null or stopped.
        /// </summary>
        private static HotPotato self;

        protected override void OnStart()
        {
            self = this;
            holder = -1;
            newHolderIn = 1.5f;
            // starts well over the 0.3 s lockout, so the first hit can pass the bomb.
            sincePass = 10f;
            label = Visuals.WorldText("", 14f, Color);
            glow = Visuals.WorldSprite(Visuals.Soft, new Color(1f, 0.35f, 0.05f, 0.9f), 30000);
            label.gameObject.SetActive(false);
            glow.gameObject.SetActive(false);
            // OnHit runs after damage is dealt, and OnStop undoes it with Hooks.Clear.
            Hooks.AfterDamage = OnHit;
        }

        protected override void OnStop()
        {
            Hooks.Clear();
            if (label != null) { UnityEngine.Object.Destroy(label.gameObject); }
            if (glow != null) { UnityEngine.Object.Destroy(glow.gameObject); }
            if (self == this) { self = null; }
        }

        public override int Holder => holder;
        public override string Phase => holder < 0 ? "no bomb yet" : "bomb held";
        public override float PhaseLeft => holder < 0 ? Mathf.Max(0f, newHolderIn) : Mathf.Max(0f, fuseLeft);
        public override string Detail => holder < 0 ? null :
            $"holder {holder}; the holder passes it by shooting someone; it explodes on the holder at 0";

        protected override void OnUpdate(float dt)
        {
            sincePass += dt;
            Player h = Util.ById(holder);
            // a holder that is missing or dead counts as no holder.
            if (h == null || !Util.Alive(h))
            {
                label.gameObject.SetActive(false);
                glow.gameObject.SetActive(false);
                if (Util.IsHost)
                {
                    newHolderIn -= dt;
                    List<Player> alive = Util.AlivePlayers();
                    // needs two living players so the bomb can change hands.
                    if (newHolderIn <= 0f && alive.Count >= 2)
                    {
                        newHolderIn = 1.5f;
                        Player pick = alive[Random.Range(0, alive.Count)];
                        // a new holder gets the full 15 second fuse and fresh = true.
                        NetworkingManager.RPC(typeof(HotPotato), nameof(RPCA_Holder), pick.playerID, Fuse, true);
                    }
                }
                return;
            }

            // every client counts down between syncs, so the number moves smoothly.
            fuseLeft -= dt;

            // the host sends the clock and the holder once in a while so
            // anyone who missed a message catches up
            if (Util.IsHost)
            {
                resendIn -= dt;
                if (resendIn <= 0f)
                {
                    resendIn = 2f;
                    NetworkingManager.RPC(typeof(HotPotato), nameof(RPCA_Sync), holder, fuseLeft);
                }
            }

            // the beat speeds up from 6 to 30 as the fuse runs out. At 7.5 s left it is 18, and
            // the glow's size moves between 3.375 and 5.625.
            float pulse = 1f + 0.25f * Mathf.Sin(Time.time * Mathf.Lerp(6f, 30f, 1f - fuseLeft / Fuse));
            Vector3 at = h.transform.position + Vector3.up * 2.4f;
            label.gameObject.SetActive(true);
            glow.gameObject.SetActive(true);
            label.transform.position = at + Vector3.up * 0.1f;
            label.text = Mathf.CeilToInt(Mathf.Max(0f, fuseLeft)).ToString();
            label.color = Color.Lerp(Color.white, new Color(1f, 0.15f, 0.1f), 1f - fuseLeft / Fuse);
            glow.transform.position = at;
            glow.transform.localScale = Vector3.one * 4.5f * pulse;

            // only the host sets it off. Clients can show 0 or less until RPCA_Boom arrives.
            if (fuseLeft <= 0f && Util.IsHost)
            {
                NetworkingManager.RPC(typeof(HotPotato), nameof(RPCA_Boom), holder);
                // cleared on the host at once, so the next frame does not send another boom.
                holder = -1;
            }
        }

        // the holder shooting someone gives them the bomb. the attacker has
        // to be the one with it
        private void OnHit(Player victim, Player attacker, Vector2 dmg)
        {
            if (!Util.IsHost) { return; }
            if (attacker == null || attacker.playerID != holder) { return; }
            if (victim == attacker) { return; }
            if (sincePass < 0.3f) { return; }   // one gun firing a lot of bullets
            sincePass = 0f;
            // the victim gets the fuse that is left, not a new one, so passing does not reset the
            // clock.
            NetworkingManager.RPC(typeof(HotPotato), nameof(RPCA_Holder), victim.playerID, fuseLeft, false);
        }

        [UnboundRPC]
        public static void RPCA_Holder(int playerId, float fuse, bool fresh)
        {
            if (self == null || !self.Running) { return; }
            self.holder = playerId;
            self.fuseLeft = fuse;
            // also restarts the lockout on every client, so a spray of bullets cannot pass it
            // straight back.
            self.sincePass = 0f;
            self.Note("holder", $"bomb {(fresh ? "given to" : "passed to")} p{playerId}, {fuse:0.0} s left");
            Player p = Util.ById(playerId);
            if (p != null) { Visuals.Burst(p.transform.position, self.Color, 5f, 0.35f); }
        }

        [UnboundRPC]
        public static void RPCA_Sync(int playerId, float fuse)
        {
            // the host keeps its own clock, so its resend is ignored there.
            if (self == null || !self.Running || Util.IsHost) { return; }
            self.holder = playerId;
            self.fuseLeft = fuse;
        }

        [UnboundRPC]
        public static void RPCA_Boom(int playerId)
        {
            if (self == null || !self.Running) { return; }
            self.holder = -1;
            // starts the wait before the host picks a new holder.
            self.newHolderIn = 1.5f;
            Player p = Util.ById(playerId);
            if (p == null) { return; }
            self.Note("boom", $"bomb exploded on p{playerId}");
            Visuals.Burst(p.transform.position, new Color(1f, 0.5f, 0.1f), 16f, 0.6f);
            Visuals.Burst(p.transform.position, Color.white, 7f, 0.25f);
            // with 100 max health that is 2000, far more than the player has.
            Util.SelfDamage(p, p.data.maxHealth * 10f + 1000f, true);
            // each client pushes only its own players.
            foreach (Player o in Util.AlivePlayers().Where(o => o != p && Util.Mine(o)))
            {
                Vector2 push = o.transform.position - p.transform.position;
                // full strength at the centre, falling to nothing at 7 units. At 3.5 units the
                // impulse is 12500.
                if (push.magnitude < 7f)
                {
                    o.data.healthHandler.TakeForce(push.normalized * 25000f * (1f - push.magnitude / 7f),
                        ForceMode2D.Impulse, true, true);
                }
            }
        }
    }
}
