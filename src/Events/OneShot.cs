/*
 * sets each player's gun to hold one bullet with 1.5 seconds extra reload, saving the old values,
 * and installs a damage hook that turns any hit from another player into a killing blow. OnStop
 * removes the hooks, restores the saved values and refills each gun.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RoundEvents.Events
{
    // every gun holds a single bullet with a slower reload, and any hit from
    // another player deals far more than the victim's max health.
    internal class OneShot : RoundEvent
    {
        /// <summary>
        /// currentAmmo isn't public, so it is set through reflection.
        /// </summary>
        static readonly FieldInfo currentAmmo = AccessTools.Field(typeof(GunAmmo), "currentAmmo");
        readonly Dictionary<GunAmmo, (int maxAmmo, float reloadTimeAdd)> saved = new Dictionary<GunAmmo, (int maxAmmo, float reloadTimeAdd)>();

        public override string Id { get { return "oneshot"; } }
        public override string Title { get { return "One Shot"; } }
        public override string Rule { get { return "One bullet. One hit kills. Slow reload. Make it count."; } }
        public override Color Color { get { return new Color(1f, 0.85f, 0.2f); } }

        static void Refill(GunAmmo ammo)
        {
            // sets current ammo to max and redraws the bullet count, so a gun holding several
            // bullets drops to one at start and refills to its old size at stop.
            currentAmmo.SetValue(ammo, ammo.maxAmmo);
            ammo.ReDrawTotalBullets();
        }

        protected override void OnStart()
        {
            saved.Clear();
            foreach (Player p in Util.Players)
            {
                GunAmmo ammo = p.data.weaponHandler?.gun?.GetComponentInChildren<GunAmmo>();
                if (ammo == null) continue;
                // saved per GunAmmo so OnStop restores exactly the guns changed here.
                saved[ammo] = (ammo.maxAmmo, ammo.reloadTimeAdd);
                ammo.maxAmmo = 1;
                ammo.reloadTimeAdd += 1.5f;
                Refill(ammo);
            }
            Hooks.BeforeDamage = (victim, attacker, dmg) =>
            {
                // hits with no attacker, self-hits and zero damage pass through unchanged.
                if (attacker == null || attacker == victim || dmg == Vector2.zero) return dmg;
                Note("hit", string.Format("p{0} one-shot p{1}", attacker.playerID, victim.playerID));
                // keeps the hit's direction but sets its length to twice max health plus 100: for
                // max health 100 the hit deals 300.
                return dmg.normalized * (victim.data.maxHealth * 2f + 100f);
            };
            Note("ammo", string.Format("{0} guns set to 1 bullet", saved.Count));
        }

        protected override void OnStop()
        {
            // hooks go first, so no damage is altered while values are restored.
            Hooks.Clear();
            foreach (KeyValuePair<GunAmmo, (int maxAmmo, float reloadTimeAdd)> kv in saved)
            {
                if (kv.Key == null) continue;
                kv.Key.maxAmmo = kv.Value.maxAmmo;
                kv.Key.reloadTimeAdd = kv.Value.reloadTimeAdd;
                Refill(kv.Key);
            }
            saved.Clear();
        }
    }
}
