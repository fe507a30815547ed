using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoundEvents
{
    /// <summary>
    /// One modifier. Subclasses change the rules of a fight between OnStart and OnStop;
    /// the seed they get is the same for everyone, so their random choices agree.
    /// </summary>
    internal abstract class RoundEvent
    {
        /// <summary>
        /// Id is the key for enabled flags in config and for the force and now commands. Title is
        /// what logs and the banner show.
        /// </summary>
        public abstract string Id { get; }
        public abstract string Title { get; }
        public abstract string Rule { get; }
        public abstract Color Color { get; }

        /// <summary>What to show under the title while the event runs, normally a score.</summary>
        public virtual string Phase => null;
        /// <summary>Seconds left in the current phase, for the line above.</summary>
        public virtual float PhaseLeft => 0f;
        /// <summary>Extra line of detail about the event.</summary>
        public virtual string Detail => null;

        /// <summary>Player the event singles out; -1 for none.</summary>
        public virtual int Holder => -1;
        /// <summary>Centre of the zone, if the event has one.</summary>
        public virtual Vector2 Center => Vector2.zero;
        /// <summary>Radius of that zone, 0 for no zone.</summary>
        public virtual float Radius => 0f;

        protected System.Random Rng;
        protected float Elapsed;
        public bool Running { get; private set; }

        /// <summary>
        /// Count of Note calls per kind. Begin clears it, so each run logs up to three messages of
        /// each kind.
        /// </summary>
        readonly Dictionary<string, int> notes = new Dictionary<string, int>();

        /// <summary>Log something now and then, not every frame it happens.</summary>
        protected void Note(string kind, string msg)
        {
            notes.TryGetValue(kind, out var n);
            notes[kind] = n + 1;
            if (n < 3) Plugin.Log.LogInfo($"[events] {Title}: {msg}");
        }

        /// <summary>
        /// Everything is reset before OnStart, so one instance can be reused fight after fight. The
        /// same seed gives every player the same Rng sequence.
        /// </summary>
        public void Begin(int seed)
        {
            notes.Clear();
            Rng = new System.Random(seed);
            Elapsed = 0;
            Running = true;
            OnStart();
        }

        public void End()
        {
            // A second End does nothing, so OnStop runs at most once per Begin. Running is cleared
            // first, so an OnStop that throws is not retried.
            if (!Running) return;
            Running = false;
            OnStop();
        }

        public void Tick(float dt)
        {
            // Elapsed only grows while the event runs.
            if (!Running) return;
            Elapsed += dt;
            OnUpdate(dt);
        }

        protected abstract void OnStart();
        protected abstract void OnStop();
        protected virtual void OnUpdate(float dt) { }
    }
}
