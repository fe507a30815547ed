/*
 * Sets up the mod when the game loads: it fills Director.All with sixteen events, binds a shared
 * frequency setting and one on/off toggle per event, installs the Harmony patches, and registers
 * an options menu. Start then attaches the Director component and its game-mode hooks, after Awake
 * has filled the event list they read. Each frame also gives the nested Dev class a chance to run
 * debug commands from a text file; it does nothing unless the RE_DEV environment variable is "1".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Utils;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.Events;
using Logging = BepInEx.Logging;
using RoundEvents.Events;

namespace RoundEvents
{
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin(Guid, "Round Events", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "zalletor.rounds.roundevents";
        public const string Version = "1.1.3";
        internal static Logging.ManualLogSource Log;

        static readonly Dictionary<string, ConfigEntry<bool>> eventOn = new Dictionary<string, ConfigEntry<bool>>();
        static ConfigEntry<float> frequency;
        /// <summary>
        /// The clamp uses the slider's range, so a hand-edited config value cannot go past it.
        /// Director.ChanceNow multiplies this by its table entry and clamps the result to 0..1; for
        /// example, at 2 with three quiet fights the chance is 0.40 × 2 = 0.80.
        /// </summary>
        internal static float Frequency => Mathf.Clamp(frequency.Value, 0f, 2.5f);
        /// <summary>
        /// An event with no config entry counts as enabled, because a failed TryGetValue
        /// short-circuits to true.
        /// </summary>
        internal static bool Enabled(RoundEvent e) => !eventOn.TryGetValue(e.Id, out var c) || c.Value;

        void Awake()
        {
            Log = Logger;
            var harmony = new Harmony(Guid);

            // The host sends an index into this list, not an Id. Every client must therefore build
            // the same list in the same order, or they would run different events.
            Director.All.AddRange(new RoundEvent[]
            {
                new HotPotato(),
                new MusicalChairs(),
                new OneShot(),
                new Payback(),
                new Vampire(),
                new GravityFlip(),
                new ClosingRing(),
                new GhostBullets(),
                new LightsOut(),
                new Telefrag(),
                new RedLight(),
                new ExplodingBullets(),
                new Trampoline(),
                new BouncyBullets(),
                new SpeedRush(),
                new Knockback(),
            });

            frequency = Config.Bind("Round Events", "How often", 1f,
                "1 = about one fight in four. 0 = never, higher = more often (2 = about one in three). The host's setting counts.");
            // The dictionary is keyed by Id, but the config key is the Title. Two events with the
            // same Id would leave only the last entry here.
            foreach (var e in Director.All)
                eventOn[e.Id] = Config.Bind("Events", e.Title, true, e.Rule + " (The host's setting counts.)");
            Hooks.Install(harmony);
            // The extra patch below runs after each MoveTransform's Start and passes the instance
            // to GravityFlip.BulletSpawned.
            GravityFlip.Install(harmony);

            // Lets GravityFlip see each bullet as it spawns.
            harmony.Patch(AccessTools.Method(typeof(MoveTransform), "Start"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(BulletStart)));

            // The open callback is empty. BuildMenu fills the menu page with the controls for the
            // settings bound above.
            Unbound.RegisterMenu("Round Events", () => { }, BuildMenu, null, false);

            Log.LogInfo($"Round Events {Version} loaded ({Director.All.Count} events)");
        }

        static void BulletStart(MoveTransform __instance) => GravityFlip.BulletSpawned(__instance);

        void Start()
        {
            // The Director lives on the plugin's GameObject, so its Update ticks the running event
            // every frame.
            Director.Instance = gameObject.AddComponent<Director>();
            Director.Install();
        }

        /// <summary>
        /// Dev.Poll is called every frame, but it checks the file at most every half second.
        /// </summary>
        void Update() => Dev.Poll(); // debug commands, dormant unless RE_DEV=1

        // ------------------------------------------------------------------- options menu

        static void BuildMenu(GameObject menu)
        {
            MenuHandler.CreateText("Events every few fights (host's settings count)", menu, out _, 30);
            // The slider writes straight into the config entry, so the next point start reads the
            // new value through Frequency.
            MenuHandler.CreateSlider("How often", menu, 40, 0f, 2.5f, frequency.Value,
                (float v) => frequency.Value = v, out _);
            foreach (var e in Director.All)
            {
                var entry = eventOn[e.Id];
                // The entry is captured fresh in each loop pass, so each toggle writes only to its
                // own event's setting.
                MenuHandler.CreateToggle(entry.Value, e.Title, menu, v => entry.Value = v, 35);
            }
        }

        /// <summary>
        /// Debug commands read from a plain text file in the BepInEx config folder, active only when
        /// RE_DEV=1. The commands are: force, now, stop, give, check, layers, list, odds; anything
        /// else is logged as unknown.
        /// </summary>
        static class Dev
        {
            static readonly bool active = System.Environment.GetEnvironmentVariable("RE_DEV") == "1";
            /// <summary>
            /// When FFT_ID is set and not empty, its value is added to the file name, so instances
            /// with different values read separate files.
            /// </summary>
            static readonly string file = Path.Combine(BepInEx.Paths.ConfigPath,
                "roundevents-dev" + (System.Environment.GetEnvironmentVariable("FFT_ID") is string id && id.Length > 0 ? "-" + id : "") + ".txt");
            static float next;

            // Give a card by name to a player, e.g. "give 0 Shoot Hat".
            static void Give(string[] a)
            {
                // Every word after the player index forms the card name, so names with spaces
                // work. A non-numeric index makes int.Parse throw, and Poll's catch logs it.
                string name = string.Join(" ", a.Skip(2));
                var card = CardManager.cards.Values.Select(c => c.cardInfo).FirstOrDefault(c => c != null && string.Equals(c.cardName, name, System.StringComparison.OrdinalIgnoreCase));
                var player = Util.Players.ElementAtOrDefault(int.Parse(a[1]));
                if (card == null || player == null) { Plugin.Log.LogInfo($"[events] give: no card '{name}' or no player {a[1]}"); return; }
                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, card, false, "", 0, 0, true);
                Plugin.Log.LogInfo($"[events] gave {card.cardName} to p{player.playerID}");
            }

            public static void Poll()
            {
                if (!active || Time.unscaledTime < next) return;
                next = Time.unscaledTime + 0.5f;
                try
                {
                    // The first poll only creates an empty file and returns; later polls read
                    // whatever has been written into it.
                    if (!File.Exists(file)) { File.WriteAllText(file, ""); return; }
                    var lines = File.ReadAllLines(file);
                    if (lines.Length == 0) return;
                    // The file is emptied after reading, so each command line runs once.
                    File.WriteAllText(file, "");
                    foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0))
                    {
                        Plugin.Log.LogInfo($"[events] command: {line}");
                        var a = line.Split(' ');
                        switch (a[0])
                        {
                            // The Id is matched without regard to case at the next point start,
                            // while "now" below needs an exact match.
                            case "force": Director.Force(a[1]); break;
                            case "now":
                                // If no Id matches, FindIndex gives -1, which RPCA_Event treats as
                                // no event. ForceBattle then marks the battle as started and runs
                                // whatever is pending on this machine straight away.
                                NetworkingManager.RPC(typeof(Director), nameof(Director.RPCA_Event),
                                    Director.All.FindIndex(e => e.Id == a[1]), Random.Range(1, int.MaxValue));
                                Director.ForceBattle();
                                break;
                            case "stop": Director.StopCurrent(); break;
                            case "give": Give(a); break;
                            case "check":
                                // The field is read by reflection, and its value is printed only
                                // when the gun exists.
                                var shootDir = AccessTools.Field(typeof(Gun), "forceShootDir");
                                foreach (var p in Util.Players)
                                {
                                    var gun = p.data.weaponHandler?.gun;
                                    var ammo = gun?.GetComponentInChildren<GunAmmo>();
                                    Plugin.Log.LogInfo($"[events] check p{p.playerID}: aim={((bool)gun ? shootDir.GetValue(gun) : null)} bounces={gun?.reflects} knock={gun?.knockback} atkspd={gun?.attackSpeed} move={p.data.stats?.movementSpeed} ghost={gun?.ignoreWalls} spawns={gun?.objectsToSpawn?.Length} maxAmmo={ammo?.maxAmmo} reloadAdd={ammo?.reloadTimeAdd} gravity={p.GetComponent<Gravity>()?.gravityForce} event={(Director.Current?.Id ?? "none")}");
                                }
                                break;
                            // Which sorting layer each common kind of renderer is on.
                            case "layers":
                                Plugin.Log.LogInfo("[events] layers: " + string.Join(", ", SortingLayer.layers.Select(l => $"{l.name}({l.value})")));
                                // Enabled, active renderers are grouped by sorting layer, order,
                                // type and root object. The groups are sorted by order and only
                                // the first 60 are logged.
                                foreach (var g in Object.FindObjectsOfType<Renderer>()
                                    .Where(r => r.enabled && r.gameObject.activeInHierarchy)
                                    .GroupBy(r => (layer: SortingLayer.IDToName(r.sortingLayerID), order: r.sortingOrder, type: r.GetType().Name, root: r.transform.root.name))
                                    .OrderBy(g => g.Key.order).Take(60))
                                    Plugin.Log.LogInfo($"[events]   {g.Key.layer}/{g.Key.order} {g.Key.type} root={g.Key.root} x{g.Count()} z={g.Average(r => r.transform.position.z):0.##} mat={g.First().sharedMaterial?.shader?.name}");
                                break;
                            case "list": Plugin.Log.LogInfo("[events] " + string.Join(", ", Director.All.Select(e => e.Id))); break;
                            case "odds":
                                // Table entries run from 0 to 5 quiet fights, so 6 reuses the last
                                // entry; at frequency 1 this prints 8% up to 85%.
                                for (int q = 0; q <= 6; q++) Plugin.Log.LogInfo($"[events] after {q} quiet: {Director.ChanceNow(q, Plugin.Frequency):P0}");
                                break;
                            default: Plugin.Log.LogInfo("[events] unknown command"); break;
                        }
                    }
                }
                catch (System.Exception e) { Plugin.Log.LogWarning($"[events] command: {e.Message}"); }
            }
        }
    }
}
