// Stand-in for the modding library (UnboundLib): RPCs to [UnboundRPC] methods (called once, here,
// as one process plays every player), the game-mode hooks that the host fires, the options menus,
// and the game's cards by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }
}

namespace UnboundLib
{
    public static class NetworkingManager
    {
        /// <summary>Calls the [UnboundRPC] static method of that name on the type.</summary>
        public static void RPC(Type targetType, string methodName, params object[] data)
        {
            var m = targetType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == methodName && x.GetCustomAttribute<UnboundRPC>() != null)
                ?? throw new MissingMethodException(targetType.Name, methodName);
            m.Invoke(null, data);
        }
    }

    public static class Unbound
    {
        static readonly Dictionary<string, Action<GameObject>> menus = new Dictionary<string, Action<GameObject>>();

        /// <summary>
        /// Only the build action is kept here, and the cancel action, parent and pause-menu flag
        /// are ignored, unlike UnboundLib, which adds the menu to its mod options.
        /// </summary>
        public static void RegisterMenu(string name, UnityAction cancelAction, Action<GameObject> buildMenuAction, GameObject parentForMenu = null, bool showInPauseMenu = false)
            => menus[name] = buildMenuAction;

        /// <summary>For the host: builds the registered menu into a new object.</summary>
        public static GameObject OpenMenu(string name)
        {
            var menu = new GameObject(name + " Menu");
            menus[name](menu);
            return menu;
        }
    }
}

namespace UnboundLib.GameModes
{
    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookGameEnd = "GameEnd";
        public const string HookPointStart = "PointStart";
        public const string HookPointEnd = "PointEnd";
        public const string HookBattleStart = "BattleStart";
    }

    public static class GameModeManager
    {
        static readonly Dictionary<string, List<Func<object, IEnumerator>>> hooks = new Dictionary<string, List<Func<object, IEnumerator>>>();

        public static void AddHook(string key, Func<object, IEnumerator> action)
        {
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<object, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>For the host: runs each hook of the key to its end, in the order they were added.</summary>
        public static void TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) return;
            // Each hook gets null instead of a game-mode handler, and its routine is stepped
            // straight to its end, ignoring what it yields, unlike UnboundLib, which runs hooks as
            // coroutines that can wait.
            foreach (var hook in list.ToArray())
                for (var routine = hook(null); routine.MoveNext();) { }
        }

        /// <summary>How many hooks the key has.</summary>
        public static int HookCount(string key) => hooks.TryGetValue(key, out var list) ? list.Count : 0;
    }
}

namespace UnboundLib.Utils
{
    public class Card
    {
        public CardInfo cardInfo;
    }

    public static class CardManager
    {
        public static readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
    }
}

namespace UnboundLib.Utils.UI
{
    /// <summary>Makes the menu's items as children of the menu object.</summary>
    public static class MenuHandler
    {
        static GameObject Item(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uiText, int fontSize = 60)
        {
            var go = Item(text, parent);
            uiText = go.AddComponent<TextMeshProUGUI>();
            uiText.text = text;
            uiText.fontSize = fontSize;
            return go;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue, UnityAction<float> onValueChangedAction, out Slider slider)
        {
            var go = Item(text, parent);
            slider = go.AddComponent<Slider>();
            slider.label = text;
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.Init(defaultValue);
            slider.onValueChanged = onValueChangedAction;
            return go;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, UnityAction<bool> onValueChangedAction, int fontSize = 60)
        {
            var go = Item(text, parent);
            var toggle = go.AddComponent<Toggle>();
            toggle.label = text;
            toggle.Init(value);
            toggle.onValueChanged = onValueChangedAction;
            return go;
        }
    }
}
