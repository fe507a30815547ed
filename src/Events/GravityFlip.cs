/*
 * gravity turns over on a fixed six second cycle. While it is flipped, each player's Gravity force
 * is saved and set to zero, and the update loop pushes local players upward itself. It pushes
 * harder the longer they are off the ceiling. Bullets already flying get their pull turned over,
 * and new ones are turned by BulletSpawned. A Harmony prefix on PlayerJump.Jump makes jumps leave
 * the ceiling downward. The static self field is how the patch and BulletSpawned find the running
 * event, and OnStop restores gravity before it clears self.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace RoundEvents.Events
{
    // every few seconds gravity turns the other way up. players stand on the
    // ceiling, bullets drop towards the top instead of the bottom and jumping
    // pushes you away from the ceiling, the pull grows the longer you are in the air
    internal class GravityFlip : RoundEvent
    {
        public override string Id => "gravityflip";
        public override string Title => "Gravity Flip";
        public override string Rule => "Every 6 seconds, gravity flips upside down!";
        public override Color Color => new Color(0.4f, 0.8f, 1f);

        /// <summary>
        /// length of one half of the cycle: six seconds down, then six up, and so on.
        /// </summary>
        private const float Every = 6f;

        /// <summary>
        /// gravity force of each player from before the flip. It is filled when gravity goes up and
        /// also used as the base of the pull in OnUpdate.
        /// </summary>
        private readonly Dictionary<Gravity, float> saved = new Dictionary<Gravity, float>();
        /// <summary>
        /// seconds each player has been away from the ceiling, keyed by playerID and reset when
        /// they touch it or jump.
        /// </summary>
        private readonly Dictionary<int, float> air = new Dictionary<int, float>();
        private static GravityFlip self;

        public static void Install(Harmony h)
        {
            // the static flag stops the prefix being added twice when Install is called again.
            if (patched) { return; }
            patched = true;
            h.Patch(AccessTools.Method(typeof(PlayerJump), "Jump"),
                prefix: new HarmonyMethod(typeof(GravityFlip), nameof(JumpPrefix)));
        }

        private bool flipped;
        private TextMeshProUGUI warn;
        private TextMeshProUGUI sign;
        private static bool patched;

        protected override void OnStart()
        {
            self = this;
            flipped = false;
            saved.Clear();
            air.Clear();
            warn = Visuals.Text(Visuals.Canvas.transform, "", 90f, Color, new Vector2(0.5f, 0.5f), Vector2.zero);
            warn.outlineWidth = 0.15f;
            warn.outlineColor = new Color32(0, 0, 0, 200);
            sign = Visuals.Text(Visuals.Canvas.transform, "", 44f, Color, new Vector2(0.5f, 1f), new Vector2(0f, -60f));
            sign.outlineWidth = 0.15f;
            sign.outlineColor = new Color32(0, 0, 0, 200);
        }

        protected override void OnStop()
        {
            // puts gravity and bullets back first, so ending mid flip leaves nothing upside down.
            SetFlipped(false);
            if (warn != null) { UnityEngine.Object.Destroy(warn.gameObject); }
            if (sign != null) { UnityEngine.Object.Destroy(sign.gameObject); }
            // only clears self if no newer run has taken it over.
            if (self == this) { self = null; }
        }

        public override string Phase => flipped ? "gravity up" : "gravity down";

        /// <summary>
        /// same countdown as in OnUpdate. At Elapsed 10.4 it gives 6 - 4.4 = 1.6.
        /// </summary>
        public override float PhaseLeft => Every - (Elapsed % Every);

        protected override void OnUpdate(float dt)
        {
            // odd halves are flipped. Elapsed 7.5 gives floor(1.25) = 1, so it is up; 13 gives 2,
            // so it is down.
            bool want = Mathf.FloorToInt(Elapsed / Every) % 2 == 1;
            if (want != flipped) { SetFlipped(want); }

            float left = Every - (Elapsed % Every);
            // only shows in the last two seconds of a half, rounded up, so 1.6 left reads "DOWN IN
            // 2".
            warn.text = left <= 2f ? (flipped ? "DOWN IN " : "UP IN ") + Mathf.CeilToInt(left) : "";
            sign.text = flipped ? "GRAVITY: UP" : "GRAVITY: DOWN";
            sign.color = flipped ? new Color(1f, 0.45f, 0.9f) : Color;

            // the longer you have been in the air the harder gravity pulls,
            // so nobody floats around up there
            if (!flipped) { return; }
            foreach (Player p in Util.AlivePlayers())
            {
                // only the machine that owns a player moves them.
                if (!Util.Mine(p)) { continue; }
                // with gravity up, the ray up 1.3 units finds the ceiling, which counts as
                // standing.
                bool grounded = Physics2D.Raycast(p.transform.position, Vector2.up, 1.3f,
                    LayerMask.GetMask("Default")).collider != null;
                float t; air.TryGetValue(p.playerID, out t);
                t = grounded ? 0f : t + dt;
                air[p.playerID] = t;

                Gravity gr = p.GetComponent<Gravity>();
                // uses 30 when there is no saved force.
                float baseF; if (!saved.TryGetValue(gr, out baseF)) { baseF = 30f; }
                // air time is clamped to between 0.3 and 1.2. With base 30 and 0.5 s in the air,
                // the push is 15 per second, scaled by dt and the time scale.
                float extra = baseF * Mathf.Clamp(t, 0.3f, 1.2f);
                Vector2 v = Util.GetVel(p);
                v += Vector2.up * extra * dt * TimeHandler.timeScale;
                Util.SetVel(p, v);
            }
        }

        private void SetFlipped(bool on)
        {
            // calling it twice with the same value would save the zeroed force over the real one.
            if (on == flipped) { return; }
            flipped = on;
            Note("flip", on ? "gravity now UP" : "gravity back DOWN");
            foreach (Player p in Util.Players)
            {
                Gravity gr = p.GetComponent<Gravity>();
                if (gr == null) { continue; }
                if (on) { saved[gr] = gr.gravityForce; gr.gravityForce = 0f; }
                else if (saved.TryGetValue(gr, out float f)) { gr.gravityForce = f; }
                Visuals.Burst(p.transform.position, Color, 4f, 0.35f);
            }
            // saved is only emptied once every force has been given back.
            if (!on) { saved.Clear(); }
            // bullets belong to nobody, their pull would still point down
            foreach (MoveTransform mt in UnityEngine.Object.FindObjectsOfType<MoveTransform>())
            {
                mt.gravity = -mt.gravity;
            }
        }

        // while flipped the space above the player is checked instead of the
        // ground, and jumping pushes you down instead of up
        private static bool JumpPrefix(PlayerJump __instance, bool forceJump)
        {
            GravityFlip ev = self;
            if (ev == null || !ev.flipped) { return true; }
            Player p = __instance.GetComponent<Player>();
            if (p == null || !Util.Mine(p)) { return true; }

            bool ceiling = Physics2D.Raycast(p.transform.position, Vector2.up, 1.3f,
                LayerMask.GetMask("Default")).collider != null;
            if (!ceiling && !forceJump) { return false; }
            Vector2 v = Util.GetVel(p);
            Util.SetVel(p, new Vector2(v.x, Mathf.Min(v.y, 0f) - 25f * p.data.stats.jump));
            ev.Note("jump", $"p{p.playerID} jumped off the ceiling");
            ev.air[p.playerID] = 0f;
            return false;
        }

        public static void BulletSpawned(MoveTransform m)
        {
            if (self == null || !self.flipped || m == null) { return; }
            // forced negative whatever its sign, so a bullet made while flipped pulls the same way
            // as the ones SetFlipped turned over.
            m.gravity = -Mathf.Abs(m.gravity);
        }
    }
}
