using System;
using HarmonyLib;
using UnityEngine;

namespace RoundEvents
{
    /// <summary>
    /// Two patches and three ways for events to take part:
    /// BeforeDamage can rewrite a hit as it starts, AfterDamage runs when one lands, BulletHit sees
    /// every bullet meeting anything.
    /// </summary>
    internal static class Hooks
    {
        /// <summary>Rewrite a hit as it starts. Args: target, damager, damage. Return the damage to use.</summary>
        public static Func<Player, Player, Vector2, Vector2> BeforeDamage;
        /// <summary>A hit that landed. Args: target, damager, damage.</summary>
        public static Action<Player, Player, Vector2> AfterDamage;
        /// <summary>A bullet meeting something. Args: hit, point, normal.</summary>
        public static Action<ProjectileHit, Vector2, Vector2> BulletHit;

        /// <summary>Health before the last hit that landed.</summary>
        public static float HealthBefore;

        public static void Install(Harmony h)
        {
            // The prefix and postfix share __state, which holds the health before the hit.
            h.Patch(AccessTools.Method(typeof(HealthHandler), nameof(HealthHandler.DoDamage)),
                prefix: new HarmonyMethod(typeof(Hooks), nameof(DoDamagePrefix)),
                postfix: new HarmonyMethod(typeof(Hooks), nameof(DoDamagePostfix)));
            h.Patch(AccessTools.Method(typeof(ProjectileHit), "RPCA_DoHit"),
                postfix: new HarmonyMethod(typeof(Hooks), nameof(DoHitPostfix)));
        }

        /// <summary>
        /// This drops every handler, including those other events added.
        /// </summary>
        public static void Clear()
        {
            BeforeDamage = null;
            AfterDamage = null;
            BulletHit = null;
        }

        /// <summary>
        /// NaN means the target was not a live player, or health was never read. In either case the
        /// postfix skips the hit.
        /// </summary>
        static void DoDamagePrefix(HealthHandler __instance, ref Vector2 damage, Player damagingPlayer, out float __state)
        {
            __state = float.NaN;
            try
            {
                var player = __instance.GetComponent<Player>();
                if (player == null || !Util.Alive(player)) return;
                __state = player.data.health;
                // With several handlers on BeforeDamage, a multicast Func returns only the last
                // handler's result.
                if (BeforeDamage != null) damage = BeforeDamage(player, damagingPlayer, damage);
            }
            catch (Exception e) { Plugin.Log.LogWarning($"[events] damage hook: {e.Message}"); }
        }

        static void DoDamagePostfix(HealthHandler __instance, Vector2 damage, Player damagingPlayer, float __state)
        {
            try
            {
                // AfterDamage fires only for hits whose health the prefix recorded.
                if (float.IsNaN(__state) || AfterDamage == null) return;
                var player = __instance.GetComponent<Player>();
                if (player == null) return;
                // A hit counts as landed when health fell by more than 0.001 or the player died.
                // For example, 100 to 99.9995 does not count.
                if (player.data.health >= __state - 1e-3f && !player.data.dead) return;
                // Set just before the call, so handlers can read it while they run.
                HealthBefore = __state;
                AfterDamage(player, damagingPlayer, damage);
            }
            catch (Exception e) { Plugin.Log.LogWarning($"[events] damage hook: {e.Message}"); }
        }

        static void DoHitPostfix(ProjectileHit __instance, Vector2 hitPoint, Vector2 hitNormal)
        {
            try { BulletHit?.Invoke(__instance, hitPoint, hitNormal); }
            catch (Exception e) { Plugin.Log.LogWarning($"[events] hit hook: {e.Message}"); }
        }
    }
}
