/*
 * runs on every hit through the AfterDamage hook. A hit from another living player records that
 * the victim owes the attacker a return shot for 1.5 seconds, and the client that owns the victim
 * fires it by setting the gun's non-public forced direction, attacking once and clearing the
 * direction half a second later. When the return shot lands, the matching entry is taken out and
 * the hit isn't paid back. aiming counts pending shots per gun so a later shot's direction isn't
 * cleared early.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RoundEvents.Events
{
    // a hit makes the victim's gun fire once straight at the attacker. the
    // return shot itself is not paid back again.
    internal class Payback : RoundEvent
    {
        static readonly FieldInfo shootDir = AccessTools.Field(typeof(Gun), "forceShootDir");
        /// <summary>
        /// per victim, when it last fired back; repeats within 0.35 seconds are ignored.
        /// </summary>
        readonly Dictionary<int, float> lastFired = new Dictionary<int, float>();
        /// <summary>
        /// an entry (shooter, target) means shooter's return shot at target is expected until the
        /// stored time.
        /// </summary>
        readonly Dictionary<(int shooter, int target), float> paybackDue = new Dictionary<(int shooter, int target), float>();
        /// <summary>
        /// number of Fire coroutines per gun still waiting to clear the forced direction.
        /// </summary>
        readonly Dictionary<Gun, int> aiming = new Dictionary<Gun, int>();

        public override string Id { get { return "payback"; } }
        public override string Title { get { return "Payback"; } }
        public override string Rule { get { return "Get hit and your gun fires straight back at whoever shot you."; } }
        public override Color Color { get { return new Color(0.2f, 1f, 0.55f); } }

        protected override void OnStart()
        {
            lastFired.Clear();
            paybackDue.Clear();
            aiming.Clear();
            Hooks.AfterDamage = OnHit;
        }

        protected override void OnStop()
        {
            Hooks.Clear();
            // guns still aimed when the event stops get their direction cleared at once.
            foreach (Gun gun in aiming.Keys)
                if (gun != null) shootDir.SetValue(gun, Vector3.zero);
            aiming.Clear();
        }

        void OnHit(Player victim, Player attacker, Vector2 dmg)
        {
            if (attacker == null || attacker == victim) return;

            // this hit is itself a payback shot
            (int, int) key = (attacker.playerID, victim.playerID);
            float due;
            // B hit by A at t=10 stores (B, A) until 11.5; when B's shot hits A at 10.3, this call
            // has attacker B and victim A, finds (B, A), removes it and returns.
            if (paybackDue.TryGetValue(key, out due) && Time.time <= due)
            {
                paybackDue.Remove(key);
                return;
            }
            if (!Util.Alive(victim) || !Util.Alive(attacker)) return;
            // recorded before the ownership check, so clients not owning the victim still hold the
            // entry and recognise the return hit.
            paybackDue[(victim.playerID, attacker.playerID)] = Time.time + 1.5f;
            // only the owning client fires, so each hit causes one shot.
            if (!Util.Mine(victim)) return;

            float last;
            if (lastFired.TryGetValue(victim.playerID, out last) && Time.time - last < 0.35f) return;
            lastFired[victim.playerID] = Time.time;

            Gun gun = victim.data.weaponHandler?.gun;
            if (gun == null) return;
            Vector3 dir = (attacker.transform.position - victim.transform.position).normalized;
            Visuals.Burst(victim.transform.position, Color, 3.5f, 0.25f);
            Note("fire", string.Format("p{0} fired back at p{1}", victim.playerID, attacker.playerID));
            Director.Instance.StartCoroutine(Fire(gun, dir));
        }

        IEnumerator Fire(Gun gun, Vector3 dir)
        {
            int count;
            // count stays 0 when the gun isn't in aiming.
            aiming.TryGetValue(gun, out count);
            aiming[gun] = count + 1;
            shootDir.SetValue(gun, dir);
            // exceptions from Attack are swallowed; the direction is still cleared after the wait.
            try { gun.Attack(0f, true, 1f, 1f, false); } catch { }

            yield return new WaitForSeconds(0.5f);
            // nothing to undo if the gun is gone or OnStop already cleared aiming.
            if (gun == null || !aiming.TryGetValue(gun, out count)) yield break;
            // only the last pending shot clears the direction: two shots 0.3 seconds apart raise
            // count to 2, the first finishing drops it to 1, the second clears.
            if (count <= 1)
            {
                aiming.Remove(gun);
                shootDir.SetValue(gun, Vector3.zero);
            }
            else aiming[gun] = count - 1;
        }
    }
}
