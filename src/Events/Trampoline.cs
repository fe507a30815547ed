using UnityEngine;

namespace RoundEvents.Events
{
    // the floor throws you back up. whoever stands on something and is not
    // already rising gets launched, so nobody stays on the ground for long
    internal class Trampoline : RoundEvent
    {
        public override string Id => "trampoline";
        public override string Title => "Trampoline";
        public override string Rule => "The floor is a trampoline. Every landing throws you up high!";
        public override Color Color => new Color(0.3f, 0.95f, 0.8f);

        /// <summary>
        /// upward speed of a throw, well above a normal jump
        /// </summary>
        private const float Throw = 32f;

        // nothing is changed on the players or guns, so nothing needs setting up or putting back
        protected override void OnStart() { }

        protected override void OnStop() { }

        protected override void OnUpdate(float dt)
        {
            foreach (Player p in Util.AlivePlayers())
            {
                // only players Util.Mine holds are thrown
                if (!Util.Mine(p)) { continue; }
                // standing means something on the Default layer within 1.3 below the player
                bool standing = Physics2D.Raycast(p.transform.position, Vector2.down, 1.3f,
                    LayerMask.GetMask("Default")).collider != null;
                Vector2 v = Util.GetVel(p);
                // a player already going up is left alone, so one landing throws once
                if (!standing || v.y > 0f) { continue; }
                Util.SetVel(p, new Vector2(v.x, Throw));
                Note("bounce", $"p{p.playerID} thrown up");
                Visuals.Burst(p.transform.position + Vector3.down, Color, 3f, 0.25f);
            }
        }
    }
}
