/*
 * Checks the plugin as loaded by the host: its load log line, the registered events in fixed
 * order, one Harmony patch per hooked method, the settings menu, and a single registration per
 * game-mode hook. The other tests check that menu changes persist to the config file, and that
 * debug commands written to a dev file run, are logged and clear the file.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RoundEvents;
using TMPro;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadsAsTheHostLoadsIt()
    {
        Assert.Contains("[Info   :Round Events] Round Events 1.1.3 loaded (16 events)", Game.LoadLog);
        Assert.Equal(new[] { "hotpotato", "musicalchairs", "oneshot", "payback", "vampire", "gravityflip", "closingring", "ghostbullets",
            "lightsout", "telefrag", "redlight", "explodingbullets", "trampoline", "bouncy", "speedrush", "knockback" }, Director.All.Select(e => e.Id));

        // Exactly one prefix or postfix per patched method means the patches are applied once, not
        // stacked.
        Patches patched(System.Type t, string m) => Harmony.GetPatchInfo(AccessTools.Method(t, m));
        Assert.Single(patched(typeof(HealthHandler), "DoDamage").Prefixes);
        Assert.Single(patched(typeof(HealthHandler), "DoDamage").Postfixes);
        Assert.Single(patched(typeof(ProjectileHit), "RPCA_DoHit").Postfixes);
        Assert.Single(patched(typeof(PlayerJump), "Jump").Prefixes);
        Assert.Single(patched(typeof(MoveTransform), "Start").Postfixes);

        var menu = Game.Menu();
        Assert.Single(menu.GetComponentsInChildren<TextMeshProUGUI>());
        var slider = menu.GetComponentsInChildren<Slider>().Single();
        // The frequency slider runs from 0 to 2.5 with a default of 1, and there is one toggle per
        // event, titled in registration order.
        Assert.Equal(("How often", 0f, 2.5f, 1f), (slider.label, slider.minValue, slider.maxValue, slider.value));
        Assert.Equal(Director.All.Select(e => e.Title), menu.GetComponentsInChildren<Toggle>().Select(t => t.label));

        Assert.Same(Game.Plugin.gameObject, Director.Instance.gameObject);
        // Each game-mode hook must be registered exactly once.
        foreach (var key in new[] { GameModeHooks.HookGameStart, GameModeHooks.HookPointStart, GameModeHooks.HookBattleStart, GameModeHooks.HookPointEnd, GameModeHooks.HookGameEnd })
            Assert.Equal(1, GameModeManager.HookCount(key));
    }

    [Fact]
    public void MenuWritesTheConfigThatTheFileKeeps()
    {
        try
        {
            var menu = Game.Menu();
            menu.GetComponentsInChildren<Slider>().Single().value = 2f;
            Game.Toggle("Gravity Flip", false);
            Assert.Equal(2f, Plugin.Frequency);
            // Director.All[5] is gravityflip in the registered order; turning it off must leave
            // its neighbour closingring at index 6 enabled.
            Assert.False(Plugin.Enabled(Director.All[5]));
            Assert.True(Plugin.Enabled(Director.All[6]));

            // A fresh ConfigFile read from disk proves the values were saved, not just held in
            // memory.
            var kept = new BepInEx.Configuration.ConfigFile(Game.ConfigFile);
            Assert.Equal(2f, kept.Bind("Round Events", "How often", 1f).Value);
            Assert.False(kept.Bind("Events", "Gravity Flip", true).Value);
            Assert.Contains("Gravity Flip = false", File.ReadAllText(Game.ConfigFile));
        }
        finally
        {
            // Runs even when an assert fails, restoring the defaults so other tests see an
            // unchanged config.
            Game.Menu().GetComponentsInChildren<Slider>().Single().value = 1f;
            Game.Toggle("Gravity Flip", true);
        }
    }

    [Fact]
    public void DebugCommandsRunFromTheFile()
    {
        Game.Fresh();
        File.WriteAllLines(Game.DevFile, new[] { "list", "odds", "now vampire", "check", "stop", "give 0 explosive bullet", "give 7 Explosive Bullet",
            "layers", "dance", "force" });
        var log = Game.Capture(() => Engine.Run(1.1f));

        Assert.Contains("[events] hotpotato, musicalchairs, oneshot, payback, vampire, gravityflip", log);
        Assert.Contains("[events] after 0 quiet: 8", log);
        Assert.Contains("[events] after 6 quiet: 85", log);
        Assert.Contains("[events] started Vampire", log);
        Assert.Contains("[events] check p2: aim=(0.00, 0.00, 0.00) bounces=0 knock=1 atkspd=0.3 move=10 ghost=False spawns=0 maxAmmo=3 reloadAdd=0 gravity=30 event=vampire", log);
        Assert.Contains("[events] stopped Vampire", log);
        // The lowercase card name matches "Explosive Bullet", while index 7 names no player and is
        // reported as a failure.
        Assert.Contains("[events] gave Explosive Bullet to p0", log);
        Assert.Equal("Explosive Bullet", Game.P(0).data.currentCards.Single().cardName);
        Assert.Contains("[events] give: no card 'Explosive Bullet' or no player 7", log);
        Assert.Contains("[events] layers: Default(0), Background(1), MapParticle(2), Front(3)", log);
        Assert.Contains("[events]   MapParticle/0 SpriteRenderer root=Map x1", log);
        // The failed command is logged as a warning, and the commands after it still run.
        Assert.Contains("[Warning:Round Events] [events] command: Index was outside the bounds of the array.", log);
        Assert.Contains("[events] unknown command", log);
        // The dev file is emptied once read, so each command runs only once.
        Assert.Equal("", File.ReadAllText(Game.DevFile));

        // After an error the file is still read.
        File.WriteAllLines(Game.DevFile, new[] { "force TELEFRAG" });
        Assert.Contains("[events] next fight forced: TELEFRAG", Game.Capture(() => Engine.Run(0.6f)));

        // The forced id matches whatever its case.
        Game.Point();
        // The id "TELEFRAG" is matched without regard to case and resolves to the telefrag event
        // at the next point.
        Assert.Equal("telefrag", Director.Current.Id);
    }
}
