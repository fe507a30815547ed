/*
 * Drives the Director through game hooks, network messages and frames, and checks what it logs and
 * which event is current. A forced or rolled event is announced at point start, runs from battle
 * start, and stops at point end, at game end, after an error or when the players are gone; rolls
 * keep to the enabled events and to the menu's chance slider. The Director, its event list, the
 * menu and Hooks are shared static state, so most tests begin with Game.Fresh and put back what
 * they change in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoundEvents;
using TMPro;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DirectorTests
{
    /// <summary>Throws where it is told to, and counts its stops.</summary>
    class Faulty : RoundEvent
    {
        public bool OnStartThrows;
        public int Stops;
        public override string Id => "faulty";
        public override string Title => "Faulty";
        public override string Rule => "";
        public override Color Color => Color.white;
        protected override void OnStart() { if (OnStartThrows) throw new InvalidOperationException("start"); }
        protected override void OnStop() => Stops++;
        /// <summary>
        /// Always throws, so a started Faulty fails on its first update.
        /// </summary>
        protected override void OnUpdate(float dt) => throw new InvalidOperationException("tick");
    }

    [Fact]
    public void ForcedEventStartsAtBattleAndStopsAtPointEnd()
    {
        Game.Fresh();
        // Forced in capitals here and in lower case below; both pick the event with id vampire.
        Director.Force("VAMPIRE");
        var log = Game.Capture(() => GameModeManager.TriggerHook(GameModeHooks.HookPointStart));
        Assert.Contains("[events] this fight: Vampire", log);
        // Point start only announces the event: the banner shows, but nothing runs before battle
        // start.
        Assert.Null(Director.Current);
        Assert.True(Banner.Showing);

        GameModeManager.TriggerHook(GameModeHooks.HookBattleStart);
        Assert.Equal("vampire", Director.Current.Id);
        Assert.True(Director.Current.Running);

        var ev = Director.Current;
        Game.End();
        // A frame runs before the checks, as in the banner test, where Showing turns false only
        // after a frame follows Hide.
        Engine.Frame(1f / 60f);
        Assert.Null(Director.Current);
        Assert.False(ev.Running);
        Assert.False(Banner.Showing);

        // The end of the game stops it too.
        Director.Force("vampire");
        Game.Point();
        GameModeManager.TriggerHook(GameModeHooks.HookGameEnd);
        Assert.Null(Director.Current);
        Assert.False(ev.Running);
    }

    [Fact]
    public void RollKeepsToTheEnabledAndNeverRepeats()
    {
        // The menu must hold exactly one slider, or Single fails. At 0 it gives three quiet fights
        // below.
        var slider = Game.Menu().GetComponentsInChildren<Slider>().Single();
        try
        {
            // Records only points that have an event, so quiet points leave no entry.
            List<string> Roll(int points)
            {
                var picks = new List<string>();
                for (int i = 0; i < points; i++)
                {
                    Game.Point();
                    if (Director.Current != null) picks.Add(Director.Current.Id);
                    Game.End();
                }
                return picks;
            }

            Game.Fresh();
            slider.value = 0f;
            var quiet = Game.Capture(() => Roll(3));
            // After Fresh the first quiet fight prints streak 4, so three give 4, 5 and 6; the
            // checks take the first and last.
            Assert.Contains("no event this fight (quiet streak 4)", quiet);
            Assert.Contains("no event this fight (quiet streak 6)", quiet);

            slider.value = 2.5f;
            Game.OnlyEnabled("One Shot", "Payback");
            var picks = Roll(40);
            Assert.True(picks.Count >= 10);
            Assert.All(picks, id => Assert.Contains(id, new[] { "oneshot", "payback" }));
            // Adjacent picks are compared, and quiet points leave no entry, so an event never
            // follows itself even with quiet fights between.
            Assert.All(picks.Zip(picks.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));

            Game.OnlyEnabled("Payback");
            picks = Roll(20);
            Assert.NotEmpty(picks);
            // With one event enabled it is picked again and again, so the no-repeat rule gives
            // way.
            Assert.All(picks, id => Assert.Equal("payback", id));
        }
        finally
        {
            // Puts the slider back to 1 and every event on, for the tests that follow.
            slider.value = 1f;
            foreach (var e in Director.All) Game.Toggle(e.Title, true);
        }
    }

    [Fact]
    public void ChanceGrowsWithTheQuietStreakAndScales()
    {
        // The last two cases fix the ends: a large scale gives exactly 1 and a zero scale gives 0.
        Assert.Equal(0.08f, Director.ChanceNow(-2, 1f), 4);
        Assert.Equal(0.60f, Director.ChanceNow(3, 1.5f), 4);
        Assert.Equal(0.85f, Director.ChanceNow(9, 1f), 4);
        Assert.Equal(1f, Director.ChanceNow(5, 2.5f), 4);
        Assert.Equal(0f, Director.ChanceNow(5, 0f), 4);
    }

    [Fact]
    public void MessageAfterBattleStartStartsAtOnce()
    {
        Game.Fresh();
        Director.Force("nothing-by-this-name");
        // An unknown forced name leaves the point quiet.
        Assert.Contains("no event this fight (quiet streak 4)", Game.Capture(Game.Point));
        Assert.Null(Director.Current);
        // Arrives after battle start and, with index 2 naming oneshot in Director.All, starts that
        // event at once.
        NetworkingManager.RPC(typeof(Director), nameof(Director.RPCA_Event), 2, 7);
        Assert.Equal("oneshot", Director.Current.Id);
    }

    [Fact]
    public void AnIdOutsideTheListDropsThePendingEvent()
    {
        Game.Fresh();
        Director.Force("vampire");
        GameModeManager.TriggerHook(GameModeHooks.HookPointStart);
        Assert.True(Banner.Showing);
        // Director.All.Count is one past the last index, so the message names no event and the
        // pending vampire is dropped along with its banner.
        NetworkingManager.RPC(typeof(Director), nameof(Director.RPCA_Event), Director.All.Count, 7);
        GameModeManager.TriggerHook(GameModeHooks.HookBattleStart);
        Engine.Frame(1f / 60f);
        Assert.Null(Director.Current);
        Assert.False(Banner.Showing);
    }

    [Fact]
    public void FaultyEventIsStoppedAndTheFightGoesOn()
    {
        var faulty = new Faulty { OnStartThrows = true };
        Director.All.Add(faulty);
        try
        {
            Game.Fresh();
            Game.Point();
            // The last index is the Faulty just added; its OnStart throws, so it is stopped once
            // and Current is cleared.
            var log = Game.Capture(() => NetworkingManager.RPC(typeof(Director), nameof(Director.RPCA_Event), Director.All.Count - 1, 7));
            Assert.Contains("[events] Faulty failed to start, fight goes on without it", log);
            Assert.Null(Director.Current);
            Assert.Equal(1, faulty.Stops);

            faulty.OnStartThrows = false;
            NetworkingManager.RPC(typeof(Director), nameof(Director.RPCA_Event), Director.All.Count - 1, 7);
            Assert.Same(faulty, Director.Current);
            // Half a second is 30 frames; the first update throws, and the Director stops the
            // event a second time.
            log = Game.Capture(() => Engine.Run(0.5f));
            Assert.Contains("[events] Faulty stopped after an error", log);
            Assert.Null(Director.Current);
            Assert.Equal(2, faulty.Stops);
            // A second End does not stop it again.
            faulty.End();
            Assert.Equal(2, faulty.Stops);
        }
        finally { Director.All.Remove(faulty); }
    }

    [Fact]
    public void DamageHooksRewriteTheHitAndSeeOnlyThoseThatLand()
    {
        Game.Fresh();
        var landed = new List<(Player, float)>();
        try
        {
            // The damage is a vector: (0, 40) halved to (0, 20) takes health from 100 to 80.
            Hooks.BeforeDamage = (victim, attacker, dmg) => dmg * 0.5f;
            // Records the victim with its health before the hit that landed.
            Hooks.AfterDamage = (victim, attacker, dmg) => landed.Add((victim, Hooks.HealthBefore));
            var target = Game.P(1).data.healthHandler;
            target.DoDamage(new Vector2(0f, 40f), Vector2.zero, Game.P(0));
            Assert.Equal(80f, Game.P(1).data.health);
            // A zero hit changes nothing and AfterDamage is not called, so landed holds only the
            // first hit, taken at 100 health.
            Hooks.BeforeDamage = (victim, attacker, dmg) => Vector2.zero;
            target.DoDamage(new Vector2(0f, 40f), Vector2.zero, Game.P(0));
            Assert.Equal(80f, Game.P(1).data.health);
            Assert.Equal(new[] { (Game.P(1), 100f) }, landed);
        }
        finally { Hooks.Clear(); }
    }

    [Fact]
    public void LeavingTheGameStopsTheEvent()
    {
        Game.Start("trampoline");
        // With the player list emptied, 0.6 s (36 frames) is enough for the Director to log that
        // it left the game.
        PlayerManager.instance.players.Clear();
        var log = Game.Capture(() => Engine.Run(0.6f));
        Assert.Contains("[events] left the game: event stopped", log);
        Assert.Null(Director.Current);
    }

    [Fact]
    public void BannerPopsInThenSettlesAndIsReplaced()
    {
        Game.Fresh();
        Banner.Show("Vampire", "Damage heals.", Color.white);
        var banner = UnityEngine.Object.FindObjectsOfType<Banner>().Single();
        // Three texts: a fixed heading, the title in capitals, then the rule.
        Assert.Equal(new[] { "ROUND EVENT", "VAMPIRE", "Damage heals." }, banner.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        Engine.Run(1f);
        Assert.Equal(1f, banner.transform.localScale.x, 3);
        Engine.Run(2.7f);
        // After 3.7 s in all (222 frames), it has shrunk to 0.38 and moved down to -470.
        Assert.Equal(0.38f, banner.transform.localScale.x, 3);
        Assert.Equal(-470f, ((RectTransform)banner.transform).anchoredPosition.y, 1);

        // A second Show replaces the first: after a frame there is still a single banner, now with
        // the new title.
        Banner.Show("Telefrag", "Bullets move you.", Color.white);
        Engine.Frame(1f / 60f);
        Assert.Equal("TELEFRAG", UnityEngine.Object.FindObjectsOfType<Banner>().Single().GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        Banner.Hide();
        Engine.Frame(1f / 60f);
        Assert.False(Banner.Showing);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Banner>());
    }
}
