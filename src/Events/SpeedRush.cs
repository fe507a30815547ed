/*
 * multiplies each player's movement speed by 1.6 and gun attack speed by 0.6, keeping each changed
 * object in a dictionary. OnStop doesn't read the stored values back: it divides by the same
 * factors, so a change made to these stats during the round is scaled back rather than
 * overwritten.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RoundEvents.Events
{
    // everyone moves faster and fires faster for the round.
    internal class SpeedRush : RoundEvent
    {
        readonly Dictionary<CharacterStatModifiers, float> move = new Dictionary<CharacterStatModifiers, float>();
        readonly Dictionary<Gun, float> fire = new Dictionary<Gun, float>();

        public override string Id { get { return "speedrush"; } }
        public override string Title { get { return "Speed Rush"; } }
        public override string Rule { get { return "Everyone runs and shoots way faster. Go go go!"; } }
        public override Color Color { get { return new Color(0.3f, 1f, 0.4f); } }

        protected override void OnStart()
        {
            move.Clear();
            fire.Clear();
            foreach (Player p in Util.Players)
            {
                CharacterStatModifiers stats = p.data.stats;
                if (stats != null)
                {
                    move[stats] = stats.movementSpeed;
                    // 1.6 times: a speed of 10 becomes 16, and dividing by 1.6 in OnStop gives 10
                    // again.
                    stats.movementSpeed *= 1.6f;
                }
                Gun gun = p.data.weaponHandler?.gun;
                if (gun != null)
                {
                    fire[gun] = gun.attackSpeed;
                    // scaled to 60%; OnStop divides by 0.6 to undo it.
                    gun.attackSpeed *= 0.6f;
                }
            }
            // counts players whose stats were found, not guns.
            Note("players", string.Format("{0} players sped up", move.Count));
        }

        protected override void OnStop()
        {
            foreach (KeyValuePair<CharacterStatModifiers, float> kv in move)
                if (kv.Key != null) kv.Key.movementSpeed /= 1.6f;
            foreach (KeyValuePair<Gun, float> kv in fire)
                if (kv.Key != null) kv.Key.attackSpeed /= 0.6f;
            move.Clear();
            fire.Clear();
        }
    }
}
