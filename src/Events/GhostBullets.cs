using System.Collections.Generic;
using UnityEngine;

namespace RoundEvents.Events
{
    // bullets go through walls. cover is still there to stand behind, it
    // just does not stop the shot any more. puts the flag back when it is over
    internal class GhostBullets : RoundEvent
    {
        public override string Id => "ghostbullets";
        public override string Title => "Ghost Bullets";
        public override string Rule => "Bullets fly through walls. Cover won't save you.";
        public override Color Color => new Color(0.55f, 0.95f, 1f);

        /// <summary>
        /// the flag each gun had before, so a gun that already went through walls keeps doing so
        /// afterwards
        /// </summary>
        private readonly Dictionary<Gun, bool> saved = new Dictionary<Gun, bool>();

        protected override void OnStart()
        {
            // only guns there at the start change, a gun that turns up later in the round keeps
            // its own flag
            saved.Clear();
            foreach (Player p in Util.Players)
            {
                Gun g = p.data.weaponHandler?.gun;
                if (g == null) { continue; }
                saved[g] = g.ignoreWalls;
                g.ignoreWalls = true;
            }
            Note("guns", $"{saved.Count} guns shoot through walls");
        }

        protected override void OnStop()
        {
            foreach (KeyValuePair<Gun, bool> s in saved)
            {
                // a destroyed gun compares equal to null and is skipped
                if (s.Key != null) { s.Key.ignoreWalls = s.Value; }
            }
            saved.Clear();
        }
    }
}
