using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace RoundEvents
{
    /// <summary>
    /// Decides which fights are special and runs the active event. The roll happens on the host and
    /// is sent to everyone, so everyone gets the same rules; each fight is chosen afresh.
    /// </summary>
    internal class Director : MonoBehaviour
    {
        public static Director Instance;
        public static readonly List<RoundEvent> All = new List<RoundEvent>();
        public static RoundEvent Current;

        static string forced;
        static bool battle;
        static RoundEvent pending;
        static int pendingSeed;
        static RoundEvent lastHosted;
        float nextOutCheck;

        // Fights since the last one with an event, and the chance for each. The longer the quiet
        // streak, the likelier an event, but never a certainty; the same event does not come twice
        // running unless it is the only one enabled.
        static int quiet = 3;
        /// <summary>
        /// Indexed by quiet fights; counts below 0 use the first entry and counts past the end use
        /// the last. For example, 3 quiet fights at scale 1.5 gives 0.40 * 1.5 = 0.60.
        /// </summary>
        static readonly float[] chanceAfterQuiet = { 0.08f, 0.12f, 0.22f, 0.40f, 0.60f, 0.85f };
        public static float ChanceNow(int quietFights, float scale)
            => Mathf.Clamp01(chanceAfterQuiet[Mathf.Clamp(quietFights, 0, chanceAfterQuiet.Length - 1)] * scale);

        public static void Install()
        {
            GameModeManager.AddHook(GameModeHooks.HookGameStart, _ => Reset());
            GameModeManager.AddHook(GameModeHooks.HookPointStart, _ => OnPointStart());
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, _ => OnBattleStart());
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, _ => OnPointEnd());
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, _ => Reset());
        }

        /// <summary>
        /// Out of a match: no players, or online but not in a room.
        /// </summary>
        static bool OutOfGame()
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null || PlayerManager.instance.players.Count == 0) return true;
            return !PhotonNetwork.OfflineMode && !PhotonNetwork.InRoom;
        }

        /// <summary>Play event <paramref name="id"/> on the next fight, overriding how often fights get one.</summary>
        public static void Force(string id)
        {
            forced = id;
            Plugin.Log.LogInfo($"[events] next fight forced: {id}");
        }

        static IEnumerator Reset()
        {
            StopCurrent();
            // A new game starts as if three fights were quiet, so its first fight uses 0.40 at
            // scale 1.
            quiet = 3;
            yield break;
        }

        static IEnumerator OnPointStart()
        {
            // Only the running event stops here; an event already received for this fight stays
            // pending, with its banner.
            StopCurrent(keepPending: true);
            battle = false;
            // Only the host rolls. Everyone else learns the result from RPCA_Event.
            if (Util.IsHost)
            {
                int id = -1;
                var enabled = All.Where(Plugin.Enabled).ToList();
                if (forced != null)
                {
                    // A forced id ignores the enabled flags and the frequency. An id that matches
                    // nothing gives -1, so the fight has no event and counts as quiet.
                    id = All.FindIndex(e => e.Id.Equals(forced, StringComparison.OrdinalIgnoreCase));
                    forced = null;
                }
                else if (enabled.Count > 0 && UnityEngine.Random.value < ChanceNow(quiet, Plugin.Frequency))
                {
                    // Not twice running unless it is the only one.
                    var pool = enabled.Where(e => e != lastHosted || enabled.Count == 1).ToList();
                    // The pool is never empty: with two or more enabled, leaving out one still
                    // leaves at least one.
                    id = All.IndexOf(pool[UnityEngine.Random.Range(0, pool.Count)]);
                }
                if (id >= 0) { quiet = 0; lastHosted = All[id]; }
                else quiet++;
                Plugin.Log.LogInfo(id >= 0 ? $"[events] this fight: {All[id].Title}" : $"[events] no event this fight (quiet streak {quiet})");
                // Sent even when id is -1, so everyone drops any pending event and banner. The
                // seed lies in 1..int.MaxValue-1 and is shared by all.
                NetworkingManager.RPC(typeof(Director), nameof(RPCA_Event), id, UnityEngine.Random.Range(1, int.MaxValue));
            }
            yield break;
        }

        [UnboundRPC]
        public static void RPCA_Event(int id, int seed)
        {
            // Whatever was running or pending is replaced. An id outside All means no event this
            // fight.
            StopCurrent();
            if (id < 0 || id >= All.Count)
            {
                pending = null;
                return;
            }
            pending = All[id];
            pendingSeed = seed;
            // A banner that fails is logged, but the event still runs.
            try { Banner.Show(pending.Title, pending.Rule, pending.Color); }
            catch (Exception e) { Plugin.Log.LogWarning($"[events] banner: {e.Message}"); }

            // If the message arrives after the battle began, start now; otherwise OnBattleStart
            // starts it.
            if (battle) StartPending();
        }

        static IEnumerator OnBattleStart()
        {
            battle = true;
            StartPending();
            yield break;
        }

        /// <summary>
        /// Starts a pending event without waiting for the battle hook. The dev command now uses it.
        /// </summary>
        public static void ForceBattle()
        {
            battle = true;
            StartPending();
        }

        static void StartPending()
        {
            // Pending is used up, so one message starts at most one run.
            if (pending == null) return;
            Current = pending;
            pending = null;
            try
            {
                Current.Begin(pendingSeed);
                Plugin.Log.LogInfo($"[events] started {Current.Title}");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[events] {Current.Title} failed to start, fight goes on without it: {e}");
                // Begin sets Running before OnStart, so this still calls OnStop after an OnStart
                // that threw.
                StopCurrent();
            }
        }

        static IEnumerator OnPointEnd()
        {
            battle = false;
            StopCurrent();
            yield break;
        }

        public static void StopCurrent(bool keepPending = false)
        {
            // Hiding the banner goes with dropping the pending event.
            if (!keepPending) { pending = null; Banner.Hide(); }
            // Current is cleared before End, so a throwing End cannot leave the event current or
            // end it twice.
            var ev = Current;
            Current = null;
            if (ev == null) return;
            try
            {
                ev.End();
                Plugin.Log.LogInfo($"[events] stopped {ev.Title}");
            }
            catch (Exception e) { Plugin.Log.LogWarning($"[events] {ev.Title} cleanup: {e}"); }
        }

        void Update()
        {
            // If it stops being a game mid-event the event should not carry on.
            if ((Current != null || Banner.Showing) && Time.unscaledTime >= nextOutCheck)
            {
                // Checked every half second of unscaled time, so it still runs when the time scale
                // is 0.
                nextOutCheck = Time.unscaledTime + 0.5f;
                if (OutOfGame()) { Plugin.Log.LogInfo("[events] left the game: event stopped"); StopCurrent(); return; }
            }
            var ev = Current;
            if (ev == null) return;
            // An error in Tick stops the event instead of being logged every frame.
            try { ev.Tick(Time.deltaTime); }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[events] {ev.Title} stopped after an error: {e}");
                StopCurrent();
            }
        }
    }
}
