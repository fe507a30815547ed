// The host's part of the game and no more: builds the stand-in scene, loads the plug-in as the
// loader does, fires the game start, then runs the commands that it reads from standard input,
// one a line (# starts a comment). Frames of 1/60 s run only under wait.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Reads the private velocity field of PlayerVelocity by reflection, looked up once, for the
    /// status command only.
    /// </summary>
    static readonly FieldInfo velocity = typeof(PlayerVelocity).GetField("velocity", BindingFlags.Instance | BindingFlags.NonPublic);
    static GameObject menu;

    /// <summary>
    /// Finds a player by playerID, not by list position. A number that does not parse throws
    /// FormatException, and an id that matches no player makes First throw
    /// InvalidOperationException; Main reports both as a bad command.
    /// </summary>
    static Player P(string id) => PlayerManager.instance.players.First(p => p.playerID == int.Parse(id));
    /// <summary>
    /// Parses with the invariant culture, so 0.5 is read with a point whatever the machine's
    /// locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Main()
    {
        GameScene.Build();
        // Kept through scene loads, so an unload that removes the scene's root objects leaves the
        // plug-in in place.
        var loader = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(loader);
        loader.AddComponent<RoundEvents.Plugin>();
        // The plug-in's Start, which installs the Director and its hooks, runs on the first frame.
        Engine.Frame(1f / 60f);
        // Fired only after that first frame, so hooks registered in the plug-in's Start are in
        // place to receive it.
        GameModeManager.TriggerHook(GameModeHooks.HookGameStart);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A missing argument (IndexOutOfRangeException), an unparsable number or an unknown
            // player id is reported and the loop goes on; any other exception ends the program.
            try { Run(a, line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                Console.WriteLine($"  bad command: {e.Message}");
            }
        }
    }

    static void Run(string[] a, string line)
    {
        switch (a[0])
        {
            case "point":
                // Players respawn first; the point and battle starts then fire back to back, with
                // no frame between them.
                GameScene.Respawn();
                GameModeManager.TriggerHook(GameModeHooks.HookPointStart);
                GameModeManager.TriggerHook(GameModeHooks.HookBattleStart);
                break;
            case "end": GameModeManager.TriggerHook(GameModeHooks.HookPointEnd); break;
            case "gameover": GameModeManager.TriggerHook(GameModeHooks.HookGameEnd); break;
            case "wait":
                // Seconds become whole frames: wait 0.5 runs 30 frames, wait 0.01 rounds 0.6 up to
                // 1, and zero or a negative time runs none.
                for (int i = 0, n = Mathf.RoundToInt(F(a[1]) * 60f); i < n; i++)
                {
                    Engine.Frame(1f / 60f);
                    // A press lasts one frame.
                    foreach (var p in PlayerManager.instance.players) p.data.input.shootWasPressed = p.data.input.jumpWasPressed = false;
                }
                break;
            case "shoot":
                Player shooter = P(a[1]), target = P(a[2]);
                shooter.data.input.aimDirection = (target.transform.position - shooter.transform.position).normalized;
                shooter.data.input.shootWasPressed = true;
                bool fired = shooter.data.weaponHandler.gun.Attack(0f, false, 1f, 1f, true);
                Console.WriteLine(fired ? $"  p{shooter.playerID} fires at p{target.playerID}" : $"  p{shooter.playerID} can't fire");
                break;
            // Unlike the presses, direction is never reset here, so the player keeps moving until
            // the next move, such as move 0 0.
            case "move": P(a[1]).data.input.direction = new Vector3(F(a[2]), 0f, 0f); break;
            case "jump":
                P(a[1]).data.input.jumpWasPressed = true;
                // Calls Jump directly as well as setting the flag; the flag is cleared after the
                // first frame of the next wait.
                P(a[1]).GetComponent<PlayerJump>().Jump();
                break;
            case "place": P(a[1]).transform.position = new Vector3(F(a[2]), F(a[3]), 0f); break;
            case "status":
                foreach (var p in PlayerManager.instance.players)
                    Console.WriteLine($"  p{p.playerID} at {(Vector2)p.transform.position} hp {p.data.health:0.#}/{p.data.maxHealth:0.#} {(p.data.dead ? "dead" : "alive")} vel {velocity.GetValue(p.data.playerVel)}");
                break;
            case "menu":
                OpenMenu();
                // A fresh menu each time; items print in hierarchy order, parents before children,
                // and only text, sliders and toggles are shown.
                foreach (var item in menu.GetComponentsInChildren<MonoBehaviour>())
                {
                    if (item is TextMeshProUGUI t) Console.WriteLine($"  {t.text}");
                    else if (item is Slider s) Console.WriteLine($"  {s.label}: {s.value.ToString(CultureInfo.InvariantCulture)}");
                    else if (item is Toggle o) Console.WriteLine($"  {o.label}: {(o.isOn ? "on" : "off")}");
                }
                break;
            case "set":
                // The label is everything between the command and the value, so it may hold spaces.
                string label = string.Join(" ", a.Skip(1).Take(a.Length - 2)), value = a[a.Length - 1];
                if (menu == null) OpenMenu();
                var slider = menu.GetComponentsInChildren<Slider>().FirstOrDefault(s => s.label == label);
                var toggle = menu.GetComponentsInChildren<Toggle>().FirstOrDefault(o => o.label == label);
                // A slider wins over a toggle with the same label; a toggle turns on only for the
                // exact word on, and off for anything else.
                if (slider != null) slider.value = F(value);
                else if (toggle != null) toggle.isOn = value == "on";
                else Console.WriteLine($"  no menu item '{label}'");
                break;
            case "dev":
                // Appends the rest of the line to a file in the config folder, with FFT_ID in the
                // name when that variable is set: FFT_ID=2 gives roundevents-dev-2.txt. A bare dev
                // has no space, so IndexOf gives -1 and the word dev itself is written.
                string id = Environment.GetEnvironmentVariable("FFT_ID");
                File.AppendAllText(Path.Combine(BepInEx.Paths.ConfigPath, "roundevents-dev" + (string.IsNullOrEmpty(id) ? "" : "-" + id) + ".txt"),
                    line.Substring(line.IndexOf(' ') + 1) + Environment.NewLine);
                break;
            default: Console.WriteLine("  unknown command"); break;
        }
    }

    static void OpenMenu()
    {
        // Destroy only takes effect at the end of the next frame, so the old menu lingers until
        // then, but menu points at the new one at once.
        if (menu != null) UnityEngine.Object.Destroy(menu);
        menu = Unbound.OpenMenu("Round Events");
    }
}
