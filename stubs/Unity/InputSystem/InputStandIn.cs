// Part of the stand-in for the Unity Input System package (not Unity's code, and no Unity API): the host's
// interface to the input devices. The host feeds control values for actions and presses keys; the input is
// queued and published at the start of the next frame (StandIn.Host.EarlyUpdate, before the fixed steps and
// Update), where the action callbacks run, as the Input System processes its events before the frame's updates.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public static class InputStandIn
    {
        /// <summary>One fed change: an action control (map may be null) or a key.</summary>
        struct Fed
        {
            internal string map, action;
            internal object value;
            internal KeyControl key;
            internal bool pressed;
            internal string text;
        }

        static readonly List<Fed> s_Queue = new List<Fed>();
        /// <summary>The controls the host holds away from their default value, last change last.</summary>
        static readonly List<Fed> s_Held = new List<Fed>();

        static InputStandIn()
        {
            Host.EarlyUpdate += Publish;
            Host.Resetting += Clear;
        }

        /// <summary>Moves the control behind the action at "Map/Action" (or every action of that name, with a plain
        /// name) to value, for every enabled such action in every live asset, at the start of the next frame.
        /// A button presses at 0.5 and up (1 by default) and releases at 0; a value of 0 releases.
        /// Returns whether any live asset has such an action, enabled or not.</summary>
        public static bool Perform(string actionPath, float value = 1f) => Queue(actionPath, value);

        /// <summary>As Perform with a float, for Vector2 actions (Move, Look); Vector2.zero cancels.</summary>
        public static bool Perform(string actionPath, Vector2 value) => Queue(actionPath, value);

        /// <summary>Moves the control behind the action back to its default value: a button is released, a value
        /// action canceled. A plain name releases the action in every map.</summary>
        public static bool Release(string actionPath) => Queue(actionPath, null);

        /// <summary>Presses a key of Keyboard.current by control name ("f2"): wasPressedThisFrame is true in the next frame only.</summary>
        public static void PressKey(string key) => s_Queue.Add(new Fed { key = Key(key), pressed = true });

        /// <summary>Releases a key of Keyboard.current by control name ("f2"): wasReleasedThisFrame is true in the next frame only.</summary>
        public static void ReleaseKey(string key) => s_Queue.Add(new Fed { key = Key(key), pressed = false });

        /// <summary>Types text on Keyboard.current: its onTextInput hears each character at the start of the next frame.</summary>
        public static void TypeText(string text) => s_Queue.Add(new Fed { text = text ?? throw new ArgumentNullException(nameof(text)) });

        static KeyControl Key(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            var names = new List<string>();
            foreach (var key in Keyboard.current.allKeys)
            {
                if (string.Equals(key.m_Name, name, StringComparison.OrdinalIgnoreCase)) return key;
                names.Add(key.m_Name);
            }
            throw new ArgumentException("The stand-in keyboard has no key '" + name + "'; it has " + string.Join(", ", names) + ".", nameof(name));
        }

        static bool Queue(string actionPath, object value)
        {
            if (string.IsNullOrEmpty(actionPath)) throw new ArgumentNullException(nameof(actionPath));
            int slash = actionPath.IndexOf('/');
            var input = slash >= 0
                ? new Fed { map = actionPath.Substring(0, slash), action = actionPath.Substring(slash + 1), value = value }
                : new Fed { action = actionPath, value = value };
            s_Queue.Add(input);
            foreach (var asset in InputActionAsset.s_Live)
                foreach (var map in asset.m_Maps)
                    foreach (var action in map.m_Actions)
                        if (Matches(input, action)) return true;
            return false;
        }

        static bool Matches(Fed input, InputAction action)
            => string.Equals(input.action, action.name, StringComparison.OrdinalIgnoreCase)
               && (input.map == null || string.Equals(input.map, action.actionMap.name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The frame's input update: initial state checks of newly enabled Value actions, then the fed input in order.</summary>
        static void Publish()
        {
            foreach (var action in EnabledActions())
            {
                if (!action.m_NeedsInitialStateCheck) continue;
                action.m_NeedsInitialStateCheck = false;
                for (int i = s_Held.Count - 1; i >= 0; i--)
                    if (Matches(s_Held[i], action)) { action.Drive(s_Held[i].value); break; }
            }

            var batch = s_Queue.ToArray();
            s_Queue.Clear();
            foreach (var input in batch)
            {
                if (input.key != null) { input.key.SetPressed(input.pressed); continue; }
                if (input.text != null) { foreach (char c in input.text) Keyboard.current.SendText(c); continue; }
                // The latest change wins for every action it reaches: "Move" also replaces a held "Gameplay/Move".
                s_Held.RemoveAll(h => string.Equals(h.action, input.action, StringComparison.OrdinalIgnoreCase)
                                      && (h.map == null || input.map == null || string.Equals(h.map, input.map, StringComparison.OrdinalIgnoreCase)));
                if (input.value != null) s_Held.Add(input);
                foreach (var action in EnabledActions())
                    if (Matches(input, action)) action.Drive(input.value);
            }
        }

        /// <summary>The enabled actions of the live assets, taken before any of their callbacks run.</summary>
        static List<InputAction> EnabledActions()
        {
            var actions = new List<InputAction>();
            foreach (var asset in InputActionAsset.s_Live)
                foreach (var map in asset.m_Maps)
                    foreach (var action in map.m_Actions)
                        if (action.enabled) actions.Add(action);
            return actions;
        }

        static void Clear()
        {
            s_Queue.Clear();
            s_Held.Clear();
            InputActionAsset.s_Live.Clear();
            foreach (var key in Keyboard.current.allKeys) key.ResetState();
        }
    }
}
