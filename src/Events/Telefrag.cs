using UnityEngine;

namespace RoundEvents.Events
{
    // your bullets take you where they land. the shooter is put by the hit,
    // stepped out from the surface it hit, when there is room there
    internal class Telefrag : RoundEvent
    {
        public override string Id => "telefrag";
        public override string Title => "Telefrag";
        public override string Rule => "Your bullets teleport you to wherever they land!";
        public override Color Color => new Color(0.35f, 0.5f, 1f);

        /// <summary>
        /// about a body's width, so the shooter lands clear of the surface the bullet hit
        /// </summary>
        private const float Out = 1.5f;

        protected override void OnStart()
        {
            Hooks.BulletHit = OnBulletHit;
        }

        protected override void OnStop()
        {
            Hooks.Clear();
        }

        private void OnBulletHit(ProjectileHit hit, Vector2 point, Vector2 normal)
        {
            Player owner = hit.ownPlayer;
            if (owner == null || !Util.Alive(owner)) { return; }
            Vector2 to = point + normal * Out;
            // a spot inside a wall or the floor is left alone and the shooter stays put
            if (!Util.Free(to)) { return; }
            Visuals.Burst(owner.transform.position, Color, 3f, 0.3f);
            // Teleport moves only players this client owns
            Util.Teleport(owner, to);
            Visuals.Burst(to, Color.white, 4f, 0.35f);
            Note("port", $"p{owner.playerID} teleported to [{to.x:0.0}, {to.y:0.0}]");
        }
    }
}
