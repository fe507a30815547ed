using System.Collections.Generic;
using UnityEngine;

namespace RoundEvents.Events
{
    // every hit shoves the player a long way backwards. the knockback on the
    // guns gets multiplied and put back when the round is over
    internal class Knockback : RoundEvent
    {
        public override string Id => "knockback";
        public override string Title => "Knockback Party";
        public override string Rule => "Bullets knock players flying. Stay away from the edges!";
        public override Color Color => new Color(1f, 0.4f, 0.75f);

        /// <summary>
        /// the keys tell OnStop which guns were multiplied
        /// </summary>
        private readonly Dictionary<Gun, float> saved = new Dictionary<Gun, float>();

        protected override void OnStart()
        {
            saved.Clear();
            foreach (Player p in Util.Players)
            {
                Gun g = p.data.weaponHandler?.gun;
                if (g == null) { continue; }
                saved[g] = g.knockback;
                // 4x per gun, knockback 1 becomes 4
                g.knockback *= 4f;
            }
            Note("guns", $"{saved.Count} guns hit 4x harder");
        }

        protected override void OnStop()
        {
            foreach (KeyValuePair<Gun, float> s in saved)
            {
                // undone by dividing by the same 4, so 4 goes back to 1; destroyed guns are
                // skipped
                if (s.Key != null) { s.Key.knockback /= 4f; }
            }
            saved.Clear();
        }
    }
}
