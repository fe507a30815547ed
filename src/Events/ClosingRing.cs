/*
 * Shrinks a circular safe zone, centred on the camera view, after a short delay and burns players
 * who stay outside it. OnStart fixes the centre and starting radius from Util.View and builds two
 * looped LineRenderers: a thin ring drawn over a wider translucent haze. OnUpdate recomputes the
 * radius from Elapsed and redraws both lines. Every quarter second it also damages each living
 * player this client owns who stands outside the ring. OnStop destroys the renderers, while
 * Center, Radius, Phase, PhaseLeft and Detail report the current circle.
 */
using UnityEngine;

namespace RoundEvents.Events
{
    /// <summary>
    /// A ring of the arena closes in and burns you outside it, a flat share of max hp per second.
    /// </summary>
    class ClosingRing : RoundEvent
    {
        const float CloseTime = 20f;
        const float StartDelay = 3f;
        const float MinFraction = .22f;
        const float BurnPerSecond = .15f;   // flat, at any distance outside
        const float TickEvery = .25f;
        const int Segments = 96;

        Vector2 center;
        float startRadius, radius;
        float nextTick;
        LineRenderer line, haze;

        public override string Id => "closingring";
        public override string Title => "Closing Ring";
        public override string Rule => "The ring is closing in. Stay inside or burn!";
        public override Color Color => new Color(1f, .3f, .85f);

        protected override void OnStart()
        {
            var v = Util.View();
            center = v.center;
            // Start at half the width of a 16:9 view, so it visibly comes in.
            startRadius = v.height * 16f / 9f * .5f;
            radius = startRadius;
            nextTick = TickEvery;
            // The haze is drawn just under the line (29998 vs 29999), at alpha .25.
            haze = MakeLine(new Color(Color.r, Color.g, Color.b, .25f), 3.5f, 29998);
            line = MakeLine(Color, .55f, 29999);
            Draw();
        }

        static LineRenderer MakeLine(Color c, float width, int order)
        {
            var lr = new GameObject("RoundEventsRing").AddComponent<LineRenderer>();
            lr.material = Visuals.SpriteMat;
            lr.loop = true;
            lr.positionCount = Segments;
            lr.useWorldSpace = true;
            lr.startColor = lr.endColor = c;
            lr.startWidth = lr.endWidth = width;
            lr.sortingLayerID = Visuals.TopLayer;
            lr.sortingOrder = order;
            return lr;
        }

        protected override void OnStop()
        {
            if (line != null) Object.Destroy(line.gameObject);
            if (haze != null) Object.Destroy(haze.gameObject);
        }

        public override Vector2 Center => center;
        public override float Radius => radius;

        public override string Phase => Elapsed < StartDelay
            ? "about to close"
            : (Elapsed < StartDelay + CloseTime ? "closing" : "closed");
        /// <summary>
        /// Counts down to the end of the 3 s delay first, then to StartDelay + CloseTime (23 s),
        /// and after that stays at 0.
        /// </summary>
        public override float PhaseLeft => Mathf.Max(0f, (Elapsed < StartDelay ? StartDelay : StartDelay + CloseTime) - Elapsed);
        public override string Detail => $"safe circle center [{center.x:0.0}, {center.y:0.0}] radius {radius:0.0}; outside it you burn {BurnPerSecond:P0} of max hp per second";

        protected override void OnUpdate(float dt)
        {
            // This is smoothstep easing of the normalised close time. At Elapsed 13, t is .5 and
            // eases to .5, so the radius is halfway between startRadius and 22% of it, which is
            // .61 of the start. Before 3 s the radius stays at startRadius, and after 23 s it
            // holds at the minimum.
            float t = Mathf.Clamp01((Elapsed - StartDelay) / CloseTime);
            radius = Mathf.Lerp(startRadius, startRadius * MinFraction, t * t * (3f - 2f * t));
            Draw();

            nextTick -= dt;
            if (nextTick > 0) return;
            // Adding rather than resetting keeps the cadence. A frame longer than a tick still
            // fires only one tick, which leaves nextTick negative so the next frame fires again.
            nextTick += TickEvery;

            foreach (var p in Util.AlivePlayers())
            {
                // Only players owned by this client are burned here, and SelfDamage checks the
                // same ownership again.
                if (!Util.Mine(p)) continue;
                if (Vector2.Distance(p.transform.position, center) <= radius) continue;   // inside
                // Each tick costs 15% * .25 = 3.75% of max health, and four ticks a second give
                // the 15% per second stated in the rule.
                Util.SelfDamage(p, p.data.maxHealth * BurnPerSecond * TickEvery);
                Note("burn", $"p{p.playerID} burning outside the ring");
                Visuals.Burst(p.transform.position, Color, 2.5f, .2f);
            }
        }

        void Draw()
        {
            // A gentle shimmer so it reads as a living boundary rather than a UI ring.
            float wobble = 1f + .08f * Mathf.Sin(Time.time * 6f);
            // Places 96 points at 3.75 degree steps; loop on the renderers joins the last point
            // back to the first.
            for (int i = 0; i < Segments; i++)
            {
                float a = i * Mathf.PI * 2f / Segments;
                var pos = new Vector3(center.x + Mathf.Cos(a) * radius, center.y + Mathf.Sin(a) * radius, 0f);
                line.SetPosition(i, pos);
                haze.SetPosition(i, pos);
            }
            // wobble swings between .92 and 1.08, so the haze width breathes between about 3.22
            // and 3.78.
            haze.startWidth = haze.endWidth = 3.5f * wobble;
        }
    }
}
