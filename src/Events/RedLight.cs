/*
 * OnStart builds a timeline of lights keyed by elapsed time, out past 600 seconds, and draws a
 * three-lamp traffic light with a word under it. Now walks that timeline to find the current light
 * and its index, used by OnUpdate and by the Phase and PhaseLeft properties. On entering a red
 * entry OnUpdate records its start and clears zap state; after a 0.15-second grace each living
 * player owned by this client who moves, jumps or shoots takes a first zap, then more every tick.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoundEvents.Events
{
    // a traffic light cycles green, yellow, red. moving, jumping or shooting
    // on red costs health: a chunk at first, then a bit every tick.
    internal class RedLight : RoundEvent
    {
        /// <summary>
        /// first zap is 10% of max health.
        /// </summary>
        const float FirstZap = 0.1f;
        /// <summary>
        /// per-tick damage is this times ZapTick, 4% of max health; at 100 max health that is 10,
        /// then 4 every 0.1 seconds, 40 per second.
        /// </summary>
        const float ZapPerSecond = 0.4f;
        const float ZapTick = 0.1f;
        /// <summary>
        /// seconds after red starts before any input is punished.
        /// </summary>
        const float Grace = 0.15f;

        static readonly Color G = new Color(0.2f, 1f, 0.3f);
        static readonly Color Y = new Color(1f, 0.85f, 0.1f);
        static readonly Color R = new Color(1f, 0.12f, 0.12f);

        enum Light
        {
            Green = 0,
            Yellow = 1,
            Red = 2,
        }

        GameObject ui;
        Image[] lamps;
        TextMeshProUGUI word;
        float redStart;
        /// <summary>
        /// each entry's light holds until elapsed time reaches its until; times only increase.
        /// </summary>
        readonly List<(float until, Light light)> plan = new List<(float until, Light light)>();
        /// <summary>
        /// per playerID: whether the first zap was taken this red, and when the next tick is due.
        /// </summary>
        readonly Dictionary<int, (bool zapped, float next)> zap = new Dictionary<int, (bool zapped, float next)>();
        /// <summary>
        /// -1 so the first update counts as a phase change.
        /// </summary>
        int lastPhase = -1;

        public override string Id { get { return "redlight"; } }
        public override string Title { get { return "Red Light, Green Light"; } }
        public override string Rule { get { return "On RED, don't move, jump or shoot... or get zapped!"; } }
        public override Color Color { get { return new Color(0.25f, 1f, 0.3f); } }

        protected override void OnStart()
        {
            plan.Clear();
            zap.Clear();
            lastPhase = -1;
            // first green lasts 2 to 4 seconds; each cycle adds yellow for 0.5, red for 2 to 3 and
            // green for 3 to 6. From t=3: yellow until 3.5, red until about 6, green until about
            // 10.
            float t = 2f + (float)Rng.NextDouble() * 2f;
            plan.Add((t, Light.Green));
            while (t < 600f)
            {
                t += 0.5f;
                plan.Add((t, Light.Yellow));
                t += 2f + (float)Rng.NextDouble();
                plan.Add((t, Light.Red));
                t += 3f + (float)Rng.NextDouble() * 3f;
                plan.Add((t, Light.Green));
            }
            BuildUi();
        }

        protected override void OnStop()
        {
            if (ui != null) Object.Destroy(ui);
        }

        public override string Phase
        {
            get
            {
                Light now = Now(out _);
                if (now == Light.Red) return "red";
                if (now == Light.Yellow) return "yellow";
                return "green";
            }
        }

        public override float PhaseLeft
        {
            get
            {
                int phase;
                Now(out phase);
                // past the timeline's end phase is the last index, so the difference is negative
                // and clamps to 0.
                return Mathf.Max(0f, plan.Count > 0 ? plan[phase].until - Elapsed : 0f);
            }
        }

        public override string Detail
        {
            get
            {
                return string.Format("on red (after {0:0.00} s) any move, jump or shot zaps you: {1:P0} of max hp, then {2:P0} per second",
                    Grace, FirstZap, ZapPerSecond);
            }
        }

        Light Now(out int phase)
        {
            // returns the first entry whose until is still ahead of elapsed time.
            for (phase = 0; phase < plan.Count; phase++)
                if (Elapsed < plan[phase].until) return plan[phase].light;
            // after the last entry the light stays green.
            phase = plan.Count - 1;
            return Light.Green;
        }

        protected override void OnUpdate(float dt)
        {
            int phase;
            Light light = Now(out phase);
            // compares indices, so each red entry resets zap state once when it begins.
            if (phase != lastPhase)
            {
                lastPhase = phase;
                if (light == Light.Red)
                {
                    redStart = Elapsed;
                    zap.Clear();
                }
            }
            UpdateUi(light);
            // nothing to punish off red or inside the grace period.
            if (light != Light.Red || Elapsed - redStart < Grace) return;

            foreach (Player p in Util.AlivePlayers())
            {
                // only the owning client damages a player, so each zap is applied once.
                if (!Util.Mine(p) || !Moving(p)) continue;
                (bool zapped, float next) state;
                // a player without an entry gets (false, 0) and takes the first zap.
                zap.TryGetValue(p.playerID, out state);
                if (!state.zapped)
                {
                    // 10% of max health at once, with the first tick 0.1 seconds later.
                    Util.SelfDamage(p, p.data.maxHealth * FirstZap, true);
                    zap[p.playerID] = (true, Time.time + ZapTick);
                    Zapped(p);
                    Plugin.Log.LogInfo(string.Format("[events] red light: p{0} moved on red (hp {1:0}/{2:0})", p.playerID, p.data.health, p.data.maxHealth));
                }
                else if (Time.time >= state.next)
                {
                    Util.SelfDamage(p, p.data.maxHealth * ZapPerSecond * ZapTick, true);
                    zap[p.playerID] = (true, Time.time + ZapTick);
                    Zapped(p);
                }
            }
        }

        static bool Moving(Player p)
        {
            GeneralInput input = p.data.input;
            // horizontal input past 0.2, or jump or shoot pressed or held, counts as moving;
            // vertical input alone doesn't.
            return input != null && (Mathf.Abs(input.direction.x) > 0.2f || input.jumpWasPressed || input.jumpIsPressed
                || input.shootWasPressed || input.shootIsPressed);
        }

        static void Zapped(Player p)
        {
            Visuals.Burst(p.transform.position, R, 3.5f, 0.2f);
        }

        void BuildUi()
        {
            // panel anchored at top centre, 170 units down.
            ui = new GameObject("RedLightUi", typeof(RectTransform));
            ui.transform.SetParent(Visuals.Canvas.transform, false);
            RectTransform rt = (RectTransform)ui.transform;
            Vector2 anchor = new Vector2(0.5f, 1f);
            rt.anchorMax = anchor;
            rt.anchorMin = anchor;
            rt.anchoredPosition = new Vector2(0f, -170f);
            rt.sizeDelta = new Vector2(300f, 100f);

            Image back = Visuals.Dot(ui.transform, 1f, new Color(0.05f, 0.05f, 0.07f, 0.85f), new Vector2(0.5f, 0.5f), Vector2.zero);
            back.sprite = Visuals.Square;
            ((RectTransform)back.transform).sizeDelta = new Vector2(270f, 90f);

            // order red, yellow, green matches the indices UpdateUi uses.
            lamps = new Image[]
            {
                Visuals.Dot(ui.transform, 70f, R, new Vector2(0.5f, 0.5f), new Vector2(-85f, 0f)),
                Visuals.Dot(ui.transform, 70f, Y, new Vector2(0.5f, 0.5f), new Vector2(0f, 0f)),
                Visuals.Dot(ui.transform, 70f, G, new Vector2(0.5f, 0.5f), new Vector2(85f, 0f)),
            };

            word = Visuals.Text(ui.transform, "", 60f, G, new Vector2(0.5f, 0.5f), new Vector2(0f, -85f));
            word.outlineWidth = 0.15f;
            word.outlineColor = new Color32(0, 0, 0, 220);
        }

        void UpdateUi(Light light)
        {
            if (lamps == null) return;
            // pulse swings between 0.7 and 1.0 and only scales red and yellow; green is passed 1.
            float pulse = 0.85f + 0.15f * Mathf.Sin(Time.time * 10f);
            Set(lamps[0], R, light == Light.Red, pulse);
            Set(lamps[1], Y, light == Light.Yellow, pulse);
            Set(lamps[2], G, light == Light.Green, 1f);
            word.text = light == Light.Red ? "STOP!" : light == Light.Yellow ? "..." : "GO";
            word.color = light == Light.Red ? R : light == Light.Yellow ? Y : G;
            word.transform.localScale = Vector3.one * (light == Light.Red ? 1.1f + 0.1f * Mathf.Sin(Time.time * 14f) : 1f);
        }

        static void Set(Image img, Color c, bool on, float pulse)
        {
            // lit lamps are fully opaque; unlit ones keep 18% of their colour at 0.9 alpha.
            img.color = on ? new Color(c.r, c.g, c.b, 1f) : new Color(c.r * 0.18f, c.g * 0.18f, c.b * 0.18f, 0.9f);
            img.transform.localScale = Vector3.one * (on ? 1.15f * pulse : 0.9f);
        }
    }
}
