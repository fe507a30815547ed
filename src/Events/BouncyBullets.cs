using System.Collections.Generic;
using UnityEngine;

namespace RoundEvents.Events
{
    /// <summary>
    /// Bullets get five extra bounces while the event runs; the original bounce counts
    /// are restored when it stops.
    /// </summary>
    class BouncyBullets : RoundEvent
    {
        const int Extra = 5;

        public override string Id => "bouncy";
        public override string Title => "Bouncy Bullets";
        public override string Rule => "Every bullet bounces 5 extra times. Watch your angles!";
        public override Color Color => new Color(1f, .85f, .2f);

        /// <summary>
        /// Holds the amount actually added per gun, which may be 0, so OnStop subtracts exactly
        /// that.
        /// </summary>
        readonly Dictionary<Gun, int> saved = new Dictionary<Gun, int>();

        protected override void OnStart()
        {
            // Clearing here keeps a gun from an earlier run from being restored twice.
            saved.Clear();
            foreach (var p in Util.Players)
            {
                var g = p.data.weaponHandler?.gun;
                if (g == null) continue;
                int extra = g.reflects > int.MaxValue - Extra ? 0 : Extra;   // "infinite bounces" guns would overflow; leave those alone
                saved[g] = extra;
                g.reflects += extra;
            }
            Note("guns", $"{saved.Count} guns bounce {Extra} more times");
        }

        protected override void OnStop()
        {
            foreach (var kv in saved)
                if (kv.Key != null) kv.Key.reflects -= kv.Value;
            saved.Clear();
        }
    }
}
