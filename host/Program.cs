/*
 * Runs the game from the Bootstrap scene under UnityHost and drives it from typed lines on
 * standard input. Main registers the scene world, starts Bootstrap, then steps frames until the
 * scope and main menu appear. After that it reads lines, looks up each command in Commands, checks
 * its argument count, runs it and prints a short status. Input goes through InputStandIn action
 * paths and UnityHost frame steps, while clicks and context-menu items are sent straight to
 * components. The static world is set once in Main and read by every command and printer, and bad
 * input becomes a CommandException that the loop reports without stopping.
 */
namespace Mirarix.Host;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BelraLix;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityHost = UnityEngine.StandIn.Host;

/// <summary>
/// The game's start, as the Unity player does it: registers the scenes, loads Bootstrap and runs the
/// player loop. Typed commands on standard input feed the input devices and advance frames; after each,
/// it prints what a player would see. It holds no game state of its own.
/// </summary>
public static class Program
{
    /// <summary>
    /// Sixty frames per second of game time; wait turns seconds into frames with it, e.g. wait 1.5
    /// gives RoundToInt(1.5 / (1/60)) = 90 frames.
    /// </summary>
    const float FrameTime = 1f / 60f;
    const string Help = "commands: help | frames N | wait S | do ACTION [x [y]] | release ACTION | key F2|F3|F4|Escape | "
                        + "click BUTTON | sensitivity V | fullscreen on|off | resolution I | context OBJECT ITEM | state   "
                        + "(actions: move look jump homing fire reload weapon1 weapon2 weapon3 pause tutorial)";

    /// <summary>The typed action names and the actions of the game's input asset they stand for.</summary>
    static readonly Dictionary<string, string> Actions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["move"] = "Gameplay/Move", ["look"] = "Gameplay/Look", ["jump"] = "Gameplay/Jump", ["homing"] = "Gameplay/Homing",
        ["fire"] = "Gameplay/Fire", ["reload"] = "Gameplay/Reload", ["weapon1"] = "Gameplay/Weapon1",
        ["weapon2"] = "Gameplay/Weapon2", ["weapon3"] = "Gameplay/Weapon3",
        ["pause"] = "Menu/Pause", ["tutorial"] = "Menu/ToggleTutorial",
    };

    /// <summary>Keys by name: the stand-in keyboard's control, or the action the game's input asset binds the key
    /// to. The stand-in keyboard has only F2-F4 and its actions carry no bindings, so Escape is fed as Menu/Pause.</summary>
    static readonly Dictionary<string, (string control, string action)> Keys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["F2"] = ("f2", null), ["F3"] = ("f3", null), ["F4"] = ("f4", null), ["Escape"] = (null, "Menu/Pause"),
    };

    /// <summary>
    /// Each command receives only the words after its name; Main has already checked their count
    /// against the table.
    /// </summary>
    delegate void Command(string[] args);

    /// <summary>
    /// Assigned once at the start of Main; every command and the status printer read it, so none of
    /// them may run before MainScene.Register.
    /// </summary>
    static MainScene.World world;

    /// <summary>
    /// Each entry gives the smallest and largest argument count and the handler, and handlers parse
    /// their own arguments. E.g. "context Main_Camera Reset Position" passes three arguments,
    /// within context's 2 to 8.
    /// </summary>
    static readonly Dictionary<string, (int min, int max, Command run)> Commands = new(StringComparer.OrdinalIgnoreCase)
    {
        ["help"] = (0, 0, _ => Console.WriteLine(Help)),
        ["frames"] = (1, 1, a => UnityHost.Frames(Count(a[0]), FrameTime)),
        ["wait"] = (1, 1, a => UnityHost.Frames(Mathf.RoundToInt(NonNegative(a[0]) / FrameTime), FrameTime)),
        ["do"] = (1, 3, Do),
        ["release"] = (1, 1, a => InputStandIn.Release(ActionPath(a[0]))),
        ["key"] = (1, 1, Key),
        ["click"] = (1, 1, a => Click(a[0])),
        ["sensitivity"] = (1, 1, a => Visible(world.Menu.Sensitivity, "the sensitivity slider").value = Number(a[0])),
        ["fullscreen"] = (1, 1, a => Visible(world.Menu.Fullscreen, "the fullscreen toggle").isOn = OnOff(a[0])),
        ["resolution"] = (1, 1, a => PickResolution(Count(a[0]))),
        ["context"] = (2, 8, Context),
        ["state"] = (0, 0, _ => PrintState()),
    };

    public static int Main()
    {
        // The returned world fills in as scenes load, which is why the wait loop keeps polling its
        // fields instead of reading them once.
        world = MainScene.Register();
        UnityHost.Start(MainScene.BootstrapPath);
        // Bootstrap loads the main scene; the scope wakes, and GameManager starts on the main menu.
        for (int i = 0; i < 60 && (world.Scope == null || world.Menu == null || !world.Menu.MainMenu.activeInHierarchy); i++)
            UnityHost.Frame(FrameTime);
        // At most 60 frames have run. Only a missing scope or container is fatal here; a main menu
        // still hidden after that wait is not checked.
        if (world.Scope == null || world.Scope.Container == null)
        {
            Console.Error.WriteLine("The main scene did not load.");
            return 1;
        }
        Console.WriteLine("Mirarix. Type 'help' for the commands.");
        Print(false);

        string line;
        // The loop ends either when the game asks to quit or when standard input closes and
        // ReadLine returns null.
        while (!UnityHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Null separators split on any whitespace, and RemoveEmptyEntries makes a blank or
            // all-space line yield zero words. The echo on the next line shows the words with
            // single spaces.
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + string.Join(" ", words));
            if (!Commands.TryGetValue(words[0], out var command))
            {
                Fail("unknown command '" + words[0] + "'");
                continue;
            }
            var args = words.Skip(1).ToArray();
            // This checks only the count. E.g. "do move 1" has two arguments, which is within 1 to
            // 3, but Do still rejects it because move is a value action and needs both x and y.
            if (args.Length < command.min || args.Length > command.max)
            {
                Fail(words[0] + " takes " + (command.min == command.max ? command.min.ToString() : command.min + " to " + command.max) + " argument(s)");
                continue;
            }
            // Only CommandException is caught and reported; any other exception leaves the loop
            // and Main.
            try { command.run(args); }
            catch (CommandException e)
            {
                Fail(e.Message);
                continue;
            }
            // help and state write their own output, so the short status is skipped for them. A
            // failed command also prints no status, because the catch continues first.
            if (!words[0].Equals("help", StringComparison.OrdinalIgnoreCase) && !words[0].Equals("state", StringComparison.OrdinalIgnoreCase))
                Print(false);
        }
        // When input runs out rather than the game quitting, Application.Quit is called before the
        // teardown below.
        if (UnityHost.QuitRequested) Console.WriteLine("The game quit.");
        else Application.Quit();

        // Closing the player: the scope goes first, so the container disposes its entry points while the
        // scene is whole, then the session ends.
        if (world.Scope) UnityEngine.Object.DestroyImmediate(world.Scope.gameObject);
        UnityHost.Reset();
        return 0;
    }

    /// <summary>
    /// Marks mistakes in the typed input. It is the only exception the command loop reports and
    /// continues past.
    /// </summary>
    sealed class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    /// <summary>
    /// Every error is followed by the whole help text.
    /// </summary>
    static void Fail(string message)
    {
        Console.WriteLine("error: " + message);
        Console.WriteLine(Help);
    }

    // ---------- arguments ----------

    static float Number(string text)
    {
        // The invariant culture makes "0.5" parse on any system locale. NaN and infinities are
        // rejected here because float.TryParse accepts them as text.
        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || float.IsNaN(value) || float.IsInfinity(value))
            throw new CommandException("'" + text + "' is not a number");
        return value;
    }

    static float NonNegative(string text)
    {
        var value = Number(text);
        // Caps wait at one hour of game time, which is 216000 frames.
        if (value < 0f || value > 3600f) throw new CommandException("'" + text + "' is not between 0 and 3600");
        return value;
    }

    static int Count(string text)
    {
        // NumberStyles.None accepts digits only, with no sign, spaces or separators, so "-1" and
        // "+5" fail without a separate check while "0" passes.
        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value) || value > 216000)
            throw new CommandException("'" + text + "' is not a whole number from 0 to 216000");
        return value;
    }

    /// <summary>
    /// Case-insensitive, so "ON" and "Off" work.
    /// </summary>
    static bool OnOff(string text) => text.ToLowerInvariant() switch
    {
        "on" => true,
        "off" => false,
        _ => throw new CommandException("'" + text + "' is not on or off"),
    };

    static string ActionPath(string name) =>
        Actions.TryGetValue(name, out var path) ? path : throw new CommandException("unknown action '" + name + "'");

    /// <summary>
    /// Unity's bool test on a Component is false for a destroyed object, so a missing, destroyed or
    /// inactive control all give the same "not on screen" error.
    /// </summary>
    static T Visible<T>(T control, string what) where T : Component =>
        control && control.gameObject.activeInHierarchy ? control : throw new CommandException(what + " is not on screen");

    // ---------- commands ----------

    /// <summary>A value action (Move, Look) takes x and y and stays until released. A button is pressed (at x,
    /// 1 by default) afresh, even when already held, and one frame runs; it stays down until released.</summary>
    static void Do(string[] args)
    {
        var path = ActionPath(args[0]);
        // With throwIfNotFound set to true, FindAction throws if the input asset lacks a path
        // listed in Actions.
        if (world.Actions.FindAction(path, true).type == InputActionType.Value)
        {
            if (args.Length != 3) throw new CommandException(args[0] + " takes x and y");
            InputStandIn.Perform(path, new Vector2(Number(args[1]), Number(args[2])));
            return;
        }
        if (args.Length > 2) throw new CommandException(args[0] + " takes at most one value");
        InputStandIn.Release(path);
        InputStandIn.Perform(path, args.Length > 1 ? Number(args[1]) : 1f);
        // One frame runs with the button down so the game reads the press now. Value actions run
        // no frame and wait for a later frames, wait or button command.
        UnityHost.Frame(FrameTime);
    }

    /// <summary>Presses the key for one frame, then lets it go at the start of the next.</summary>
    static void Key(string[] args)
    {
        if (!Keys.TryGetValue(args[0], out var key)) throw new CommandException("unknown key '" + args[0] + "'");
        // F2 to F4 are keyboard controls; Escape is fed as its bound action instead.
        if (key.control != null) InputStandIn.PressKey(key.control);
        else InputStandIn.Perform(key.action);
        UnityHost.Frame(FrameTime);
        // The release comes after the single frame, so the game sees the key down for exactly that
        // one frame.
        if (key.control != null) InputStandIn.ReleaseKey(key.control);
        else InputStandIn.Release(key.action);
    }

    /// <summary>A pointer click on a button of the canvas, found by its GameObject name, as the input module sends it.</summary>
    static void Click(string name)
    {
        // Inactive buttons are included so that a name that exists but is hidden reports "not on
        // screen" rather than "no button". When names repeat, the first active one in hierarchy
        // order is clicked.
        var buttons = world.Canvas.GetComponentsInChildren<Button>(true).Where(b => b.name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (buttons.Length == 0) throw new CommandException("there is no button '" + name + "'");
        var button = buttons.FirstOrDefault(b => b.gameObject.activeInHierarchy)
                     ?? throw new CommandException("the button '" + name + "' is not on screen");
        // Execute calls the click handler on the button's own object only. No frame runs here, so
        // only effects the handler applies at once appear in the status printed next.
        ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>Runs the [ContextMenu] item of a component on the named active object, as the editor's context menu
    /// does; the item's words follow the object's name (use _ for spaces in the object's name).</summary>
    static void Context(string[] args)
    {
        // E.g. "context Main_Camera Reset Position" looks for the object "Main Camera" and the
        // item "Reset Position"; every underscore in the name becomes a space.
        string objectName = args[0].Replace('_', ' '), item = string.Join(" ", args.Skip(1));
        // Only active objects count. FindObjectsSortMode.None gives no defined order, so when
        // names repeat, which one is picked is not fixed.
        var target = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Where(t => t.gameObject.activeInHierarchy && t.name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
            .Select(t => t.gameObject).FirstOrDefault() ?? throw new CommandException("there is no active object '" + objectName + "'");
        foreach (var component in target.GetComponents<MonoBehaviour>())
        foreach (var method in component.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
        {
            var menu = (ContextMenu)Attribute.GetCustomAttribute(method, typeof(ContextMenu));
            if (menu == null || !menu.menuItem.Equals(item, StringComparison.OrdinalIgnoreCase)) continue;
            // The method is invoked with no arguments. The first match across components and
            // methods wins, and one frame then runs so its effects show.
            method.Invoke(component, null);
            UnityHost.Frame(FrameTime);
            return;
        }
        throw new CommandException("'" + objectName + "' has no context menu item '" + item + "'");
    }

    /// <summary>Opens the resolution list and clicks item I, then lets the list fade out.</summary>
    static void PickResolution(int index)
    {
        var dropdown = Visible(world.Menu.Resolution, "the resolution dropdown");
        dropdown.Show();
        // After Show builds the list, an item must be named exactly "Item " followed by the index,
        // e.g. resolution 2 looks for "Item 2".
        var item = dropdown.GetComponentsInChildren<UniTextDropdownItem>().FirstOrDefault(i => i.name == "Item " + index);
        // A click outside the list lands on its blocker, which closes it.
        var target = item ? item.gameObject : world.Canvas.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name.StartsWith("Blocker"))?.gameObject;
        // If there is neither an item nor a blocker to click, the list is hidden directly.
        if (target) ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        else dropdown.Hide();
        // Waits up to 60 frames for the list to finish closing before the status is printed.
        for (int i = 0; i < 60 && dropdown.IsExpanded; i++) UnityHost.Frame(FrameTime);
        // A bad index is reported only after the list has closed, so the options screen is left as
        // it was.
        if (!item) throw new CommandException("the resolution list has no item " + index);
    }

    // ---------- what the player sees ----------

    static T Service<T>() => world.Resolve<T>();

    /// <summary>
    /// With full false it prints the shown panels, the visible texts and the timer, level and
    /// weapon line. Full also adds the player, planets, enemies, camera, lights, time scale and
    /// FMOD counts.
    /// </summary>
    static void Print(bool full)
    {
        var menu = world.Menu;
        var game = Service<GameManager>();
        var panels = new (GameObject panel, string name)[]
            { (menu.MainMenu, "main menu"), (menu.PauseMenu, "pause menu"), (menu.Options, "options"), (menu.DeathMenu, "death menu") };
        // Several panels can be active together and are joined, e.g. "pause menu + options".
        var shown = panels.Where(p => p.panel.activeInHierarchy).Select(p => p.name).ToList();
        if (menu.Popup.gameObject.activeInHierarchy) shown.Add("popup");
        Console.WriteLine("state " + game.State + ", menu: " + (shown.Count > 0 ? string.Join(" + ", shown) : "none"));

        // Every active, enabled UniText anywhere under the canvas with non-empty text is listed,
        // not only top-level ones.
        var texts = world.Canvas.GetComponentsInChildren<UniText>().Where(t => t.isActiveAndEnabled && t.Text.Length > 0);
        Console.WriteLine("  texts: " + string.Join(" | ", texts.Select(t => t.name + ": " + Quote(t.Text))));

        var progression = Service<PlayerProgression>();
        var weapon = world.Player.Weapons.ActiveWeapon;
        // At max level the xp figures are left out; with no active weapon the line ends with "no
        // weapon".
        Console.WriteLine("  timer " + world.Hud.Timer.Text
                          + ", level " + progression.Level + (progression.IsMaxLevel ? " (max)" : ", xp " + Format(progression.Experience) + "/" + Format(progression.NextThreshold))
                          + ", " + (weapon ? "weapon " + weapon.Slot + " ammo " + weapon.Ammo + "/" + weapon.MagazineSize + (weapon.IsReloading ? " reloading" : "") : "no weapon"));
        if (!full) return;

        var player = world.Player.Controller;
        var planets = world.Planets;
        var enemies = world.Enemies;
        Console.WriteLine("  player " + Format(player.transform.position) + (player.Grounding && player.Grounding.IsGrounded ? " grounded" : " airborne")
                          + (player.IsAlive ? "" : " dead") + ", movement " + player.MovementState);
        Console.WriteLine("  planets " + planets.Active.Count + " (" + string.Join(", ", planets.Active.Select(p => (p.IsTutorial ? "tutorial " : "") + Format(p.transform.position) + " r" + Format(p.Radius)))
                          + "), wave " + planets.WaveSize);
        // Null, destroyed or dead entries are left out of both counts.
        Console.WriteLine("  skulls " + enemies.Skulls.Count(s => s && s.IsAlive) + ", spawners " + enemies.Spawners.Values.Count(s => s && s.IsAlive)
                          + ", projectiles in flight " + world.Projectiles.GetComponentsInChildren<ProjectileActor>().Length);
        // An event counts as playing only if its state query returns OK and the state is not
        // STOPPED. A failed query still counts toward the live total.
        int playing = RuntimeManager.StandInLiveInstances.Count(e => e.getPlaybackState(out var s) == FMOD.RESULT.OK && s != PLAYBACK_STATE.STOPPED);
        var camera = world.Player.Camera.Cmain;
        var lens = camera.GetComponent<Blinky.URP.BlinkyCameraEffects>();
        // Reports "menu" whenever the menu camera's object is active in the hierarchy, whatever
        // the gameplay camera is doing.
        Console.WriteLine("  camera " + (world.Scene.MenuCamera.gameObject.activeInHierarchy ? "menu" : "gameplay") + ", fov " + Format(camera.fieldOfView)
                          + ", lens zoom " + (lens ? Format(lens.ZoomScale) : "none"));
        var lights = Service<LightManager>().TotalRegisteredLights;
        // Null or destroyed lights are left out of the lit count but still counted in the total.
        Console.WriteLine("  custom lights " + lights.Count(l => l && l.Eligible) + " lit of " + lights.Count);
        Console.WriteLine("  timeScale " + Format(Time.timeScale) + ", FMOD events playing " + playing + " of " + RuntimeManager.StandInLiveInstances.Count + " live");
    }

    static void PrintState() => Print(true);

    static string Quote(string text)
    {
        var quoted = new StringBuilder("\"");
        // Only newlines and double quotes are escaped, which keeps each text inside one quoted
        // field on one printed line.
        foreach (var c in text) quoted.Append(c == '\n' ? "\\n" : c == '"' ? "\\\"" : c.ToString());
        return quoted.Append('"').ToString();
    }

    /// <summary>
    /// At most two decimals, with trailing zeros dropped and a dot as separator: 3.14159 prints
    /// "3.14" and 2.0 prints "2".
    /// </summary>
    static string Format(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    static string Format(Vector3 value) => "(" + Format(value.x) + ", " + Format(value.y) + ", " + Format(value.z) + ")";
}
