using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoundEvents.Events
{
    // while this runs, every bullet that is loaded goes off when it lands like
    // an explosive one would. it reuses the card's own explosion instead of
    // writing new ones, and takes it off when the round is over
    internal class ExplodingBullets : RoundEvent
    {
        public override string Id => "explodingbullets";
        public override string Title => "Exploding Bullets";
        public override string Rule => "Every bullet explodes where it lands!";
        public override Color Color => new Color(1f, 0.55f, 0.15f);

        /// <summary>
        /// each gun's array from before the round, kept so stopping hands that same array back
        /// rather than picking the added entry out again
        /// </summary>
        private readonly Dictionary<Gun, ObjectsToSpawn[]> saved = new Dictionary<Gun, ObjectsToSpawn[]>();

        // the thing that makes a bullet go off. we take it from the explosive
        // bullet card and if that is not there we take it off any card in play
        // that has one
        public static ObjectsToSpawn FindExplosion()
        {
            // with no CardChoice yet the search runs over an empty array and ends in null
            CardInfo[] cards = CardChoice.instance?.cards ?? new CardInfo[0];
            // the name match ignores case and outer spaces; the second search only runs when no
            // card has that name
            CardInfo pick = cards.FirstOrDefault(c => c != null && c.cardName != null &&
                                                      c.cardName.Trim().ToUpperInvariant() == "EXPLOSIVE BULLET")
                            ?? cards.FirstOrDefault(c => c != null &&
                                                         (c.GetComponent<Gun>()?.objectsToSpawn != null &&
                                                          c.GetComponent<Gun>().objectsToSpawn.Any(o =>
                                                              o?.effect != null &&
                                                              o.effect.GetComponentInChildren<Explosion>() != null)));
            if (pick == null) { return null; }
            Gun g = pick.GetComponent<Gun>();
            if (g == null || g.objectsToSpawn == null) { return null; }
            // only the first entry with an Explosion anywhere under its effect is used, the card's
            // other entries are left out
            return g.objectsToSpawn.FirstOrDefault(o =>
                o?.effect != null && o.effect.GetComponentInChildren<Explosion>() != null);
        }

        protected override void OnStart()
        {
            saved.Clear();
            ObjectsToSpawn ex = FindExplosion();
            // with nothing found no gun is touched, so OnStop has nothing to put back
            if (ex == null)
            {
                Plugin.Log.LogWarning("[events] Exploding Bullets: no explosion effect found");
                return;
            }
            // every gun gets the explosion added. the bullet carries it with
            // it so it goes off where the bullet lands rather than the gun
            foreach (Player p in Util.Players)
            {
                Gun g = p.data.weaponHandler?.gun;
                if (g == null) { continue; }
                saved[g] = g.objectsToSpawn;
                // a gun with no array gets one holding just the explosion; a gun with 2 entries
                // ends up with 3, the explosion last
                g.objectsToSpawn = (g.objectsToSpawn ?? new ObjectsToSpawn[0]).Concat(new[] { ex }).ToArray();
            }
            Note("guns", $"{saved.Count} guns got the explosion ({ex.effect.name})");
        }

        protected override void OnStop()
        {
            foreach (KeyValuePair<Gun, ObjectsToSpawn[]> s in saved)
            {
                // guns destroyed during the round compare equal to null in Unity and are skipped
                if (s.Key != null) { s.Key.objectsToSpawn = s.Value; }
            }
            saved.Clear();
        }
    }
}
