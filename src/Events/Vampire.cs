using UnityEngine;

namespace RoundEvents.Events
{
    // damage you deal heals you. the attacker gets back what the hit took
    // off the victim, never more than the victim had, up to its own max
    internal class Vampire : RoundEvent
    {
        public override string Id => "vampire";
        public override string Title => "Vampire";
        public override string Rule => "Damage you deal heals you. Keep hitting to stay alive!";
        public override Color Color => new Color(0.85f, 0.1f, 0.25f);

        protected override void OnStart()
        {
            Hooks.AfterDamage = OnHit;
        }

        protected override void OnStop()
        {
            Hooks.Clear();
        }

        private void OnHit(Player victim, Player attacker, Vector2 dmg)
        {
            // hits with no attacker, on themselves or from a dead attacker heal nobody
            if (attacker == null || attacker == victim || !Util.Alive(attacker)) { return; }
            // only the client that owns the attacker heals, so the heal happens once
            if (!Util.Mine(attacker)) { return; }
            // a killing hit can leave health below 0; only what the victim had counts, so
            // 30 health hit for 100 gives 30
            float dealt = Hooks.HealthBefore - Mathf.Max(0f, victim.data.health);
            // Heal stops at the attacker's max health
            attacker.data.healthHandler.Heal(dealt);
            Note("heal", $"p{attacker.playerID} drank {dealt:0} from p{victim.playerID}");
            Visuals.Burst(attacker.transform.position, Color, 3f, 0.3f);
        }
    }
}
