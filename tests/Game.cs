// Loads the plug-in once, as the host does, and gives each test a fresh fight in a new scene.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using RoundEvents;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    public static Plugin Plugin { get; private set; }
    public static readonly string LoadLog;
    public static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");
    public static readonly string DevFile = Path.Combine(Paths.ConfigPath, "roundevents-dev.txt");

    static Game()
    {
        // As the user starts it for debug commands; a config from an earlier run is not read.
        Environment.SetEnvironmentVariable("RE_DEV", "1");
        File.Delete(ConfigFile);
        GameScene.Build();
        var loader = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(loader);
        LoadLog = Capture(() =>
        {
            Plugin = loader.AddComponent<Plugin>();
            Engine.Frame(1f / 60f);
        });
    }

    /// <summary>A new scene and a new game, with nothing running.</summary>
    public static void Fresh()
    {
        Director.StopCurrent();
        GameScene.Build();
        Engine.Frame(1f / 60f);
        GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
    }

    /// <summary>Forces the event and fights a point, as the debug command and the game do.</summary>
    public static RoundEvent Start(string id)
    {
        Fresh();
        Director.Force(id);
        Point();
        return Director.Current;
    }

    public static void Point()
    {
        GameScene.Respawn();
        GameModeManager.TriggerHook(GameModeHooks.HookPointStart);
        GameModeManager.TriggerHook(GameModeHooks.HookBattleStart);
    }

    public static void End() => GameModeManager.TriggerHook(GameModeHooks.HookPointEnd);

    public static Player P(int id) => PlayerManager.instance.players[id];

    /// <summary>Player a fires once along dir, as a press of shoot does.</summary>
    public static void Shoot(int a, Vector2 dir)
    {
        P(a).data.input.aimDirection = dir;
        Assert.True(P(a).data.weaponHandler.gun.Attack(0f, true, 1f, 1f, false));
    }

    public static Vector2 Aim(int a, int b) => ((Vector2)(P(b).transform.position - P(a).transform.position)).normalized;

    /// <summary>The options menu as the host opens it; set changes an item through its callback.</summary>
    public static GameObject Menu() => Unbound.OpenMenu("Round Events");

    public static void Toggle(string title, bool on) => Menu().GetComponentsInChildren<Toggle>().Single(t => t.label == title).isOn = on;

    public static void OnlyEnabled(params string[] titles)
    {
        foreach (var e in Director.All) Toggle(e.Title, titles.Contains(e.Title));
    }

    public static string Capture(Action a)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { a(); }
        finally { Console.SetOut(old); }
        return log.ToString();
    }
}
