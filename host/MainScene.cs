namespace Mirarix.Host;

using System;
using System.IO;
using System.Linq;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VContainer;
using UnityHost = UnityEngine.StandIn.Host;

/// <summary>
/// The game's two scenes, built in code as the Inspector filled them: Bootstrap, which holds the
/// Bootstrap component, and the main scene with the settings assets, the lifetime scope, the
/// gameplay objects, the HUD and menus on a 1920x1080 canvas, and an EventSystem. Art is blank
/// placeholder art: Images without sprites, plain meshes. Register adds both scenes to the stand-in's
/// build list; each load of the main scene builds it anew and fills the returned World.
/// </summary>
public static class MainScene
{
    public const string BootstrapPath = "Assets/Scenes/Bootstrap.unity";
    public const string Path = Bootstrap.MainScenePath;
    public const float PlanetRadius = 20f;
    public static readonly Vector3 PlanetCentre = new(0f, 0f, 30f);
    const string FontFolder = "/usr/share/fonts/truetype/dejavu/";
    static readonly Vector2 ButtonSize = new(480f, 72f);

    /// <summary>The pieces of the main scene as last built, as the Inspector shows them.</summary>
    public sealed class World
    {
        public PlayerSettings PlayerSettings;
        public WorldSettings WorldSettings;
        public Mirarix.LightingSettings LightingSettings;
        public Mirarix.AudioSettings AudioSettings;
        public InputActionAsset Actions;
        public UniTextSettings TextSettings;

        public AppLifetimeScope Scope;
        public GameplayScene Scene;
        public PlayerContext Player;
        public PlanetManager Planets;
        public EnemyManager Enemies;
        public ProjectilePool Projectiles;
        public ProjectileActor Bullet;

        public Canvas Canvas;
        public GameHud Hud;
        public MenuManager Menu;
        public TutorialHud Tutorial;
        public ProgressionHud Progression;
        public ExperienceHud Experience;
        public EventSystem Events;

        /// <summary>A service of the scope's container, once the scope has woken.</summary>
        public T Resolve<T>() => Scope.Container.Resolve<T>();
    }

    /// <summary>
    /// Adds Bootstrap and the main scene to the build list; the World fills in when the main scene loads.
    /// configure, when given, edits the built scene before it wakes, as a change in the Inspector would.
    /// </summary>
    public static World Register(Action<World> configure = null)
    {
        var world = new World();
        UnityHost.RegisterScene(BootstrapPath, () => new GameObject("Bootstrap").AddComponent<Bootstrap>());
        UnityHost.RegisterScene(Path, () =>
        {
            Build(world);
            configure?.Invoke(world);
        });
        return world;
    }

    static void Build(World world)
    {
        BuildAssets(world);

        // The scope comes first: VContainer's LifetimeScope wakes before the scene's other scripts.
        var scopeObject = new GameObject("Scope");
        var root = new GameObject("Gameplay").transform;
        world.Scene = scopeObject.AddComponent<GameplayScene>();
        world.Scene.GameplayRoot = root;
        world.Scene.MenuCamera = new GameObject("Menu Camera", typeof(Camera)).GetComponent<Camera>();
        world.Scene.MenuCamera.transform.SetPositionAndRotation(PlanetCentre + new Vector3(0f, 30f, -70f), Quaternion.Euler(20f, 0f, 0f));
        BuildGameplay(world, root);
        BuildUi(world);
        world.Events = new GameObject("EventSystem").AddComponent<EventSystem>();

        var scope = scopeObject.AddComponent<AppLifetimeScope>();
        scope.WorldSettings = world.WorldSettings;
        scope.LightingSettings = world.LightingSettings;
        scope.Planets = world.Planets;
        scope.Projectiles = world.Projectiles;
        scope.Enemies = world.Enemies;
        scope.PlayerSettings = world.PlayerSettings;
        scope.AudioSettings = world.AudioSettings;
        scope.Actions = world.Actions;
        scope.Player = world.Player;
        scope.Hud = world.Hud;
        // The HUDs that take [Inject] without being registered.
        scope.autoInjectGameObjects.Add(world.Tutorial.gameObject);
        scope.autoInjectGameObjects.Add(world.Experience.gameObject);
        scope.autoInjectGameObjects.Add(world.Progression.gameObject);
        foreach (var weapon in world.Player.Weapons.Weapons) scope.autoInjectGameObjects.Add(weapon.WeaponLight.gameObject);
        world.Scope = scope;
    }

    static void BuildAssets(World world)
    {
        world.PlayerSettings = ScriptableObject.CreateInstance<PlayerSettings>();
        world.WorldSettings = ScriptableObject.CreateInstance<WorldSettings>();
        world.AudioSettings = ScriptableObject.CreateInstance<Mirarix.AudioSettings>();
        world.LightingSettings = ScriptableObject.CreateInstance<Mirarix.LightingSettings>();
        var player = world.PlayerSettings;
        player.LevelUpSfx = Sound(1f);
        player.LandingSfx = Sound(0.3f);
        player.JumpSfx = Sound(0.3f);
        player.HomingSfx = Sound(0f, "HomingStop");
        player.GravitatingSfx = Sound(0f, "GravitatingStop");
        player.DeathSfx = Sound(1f);
        player.EnemyTooCloseSfx = Sound(0.5f);
        var planetSounds = world.WorldSettings;
        planetSounds.SpawnSound = Sound(1f);
        planetSounds.DestructionSound = Sound(2f);
        planetSounds.AliveSound = Sound(0f);
        planetSounds.CollisionSound = Sound(0.5f);
        world.LightingSettings.CookieCopyShader = Shader.Find("Hidden/MIRARIX/Cookie Copy");

        var actions = world.Actions = ScriptableObject.CreateInstance<InputActionAsset>();
        actions.name = "Mirarix Input";
        var gameplay = actions.AddActionMap("Gameplay");
        gameplay.AddAction("Move");
        gameplay.AddAction("Look");
        foreach (var button in new[] { "Jump", "Homing", "Fire", "Reload", "Weapon1", "Weapon2", "Weapon3" })
            gameplay.AddAction(button, InputActionType.Button);
        var menu = actions.AddActionMap("Menu");
        menu.AddAction("Pause", InputActionType.Button);
        menu.AddAction("ToggleTutorial", InputActionType.Button);

        // Resources/UniTextSettings.asset: the default fonts of every text. Font assets are made per
        // session, since the host's Reset destroys the objects of the one before.
        var fonts = new FontStack
        {
            families = new[]
            {
                new FontFamily
                {
                    name = "DejaVu Sans",
                    fonts = new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" }
                        .Select(file => UniTextFont.CreateFontAsset(File.ReadAllBytes(FontFolder + file), 0, out _)).ToArray(),
                },
            },
        };
        world.TextSettings = ScriptableObject.CreateInstance<UniTextSettings>();
        Inspector.Set(world.TextSettings, "defaultFontStack", fonts);
        UniTextSettings.SetInstance(world.TextSettings);
    }

    static void BuildGameplay(World world, Transform root)
    {
        var body = Child("Player", root);
        body.layer = 8;
        var controller = body.AddComponent<PlayerController>();
        var rig = Child("Camera Rig", root).AddComponent<CamController>();
        rig.Holder = rig.transform;
        rig.Cmain = Child("Main Camera", rig.transform).AddComponent<Camera>();
        rig.Cmain.gameObject.AddComponent<Blinky.URP.BlinkyCameraEffects>();
        rig.Character = controller;

        var weapons = Child("Weapons", rig.Cmain.transform).AddComponent<PlayerWeapons>();
        weapons.WeaponBobTarget = weapons.transform;
        world.Bullet = UnityHost.MakeAsset(new GameObject("Bullet")).AddComponent<ProjectileActor>();
        weapons.Weapons = new Weapon[3];
        for (int slot = 1; slot <= 3; slot++)
        {
            var weapon = Child("Weapon " + slot, weapons.transform).AddComponent<Weapon>();
            weapon.Slot = slot;
            weapon.Projectile = world.Bullet;
            weapon.Muzzle = Child("Muzzle", weapon.transform).transform;
            weapon.Muzzle.localPosition = new Vector3(0.2f, -0.15f, 0.6f);
            // The muzzle light, one of the scene's custom lights, dims with the ammo.
            weapon.WeaponLight = Child("Weapon Light", weapon.Muzzle).AddComponent<Light>();
            weapon.WeaponLight.type = LightType.Point;
            weapon.WeaponLight.gameObject.AddComponent<CustomLight>();
            weapon.ShotSound = Sound(0.5f);
            weapon.DryFireSound = Sound(0.2f);
            weapon.ReloadSound = Sound(1f);
            weapons.Weapons[slot - 1] = weapon;
        }

        var player = world.Player = Child("Player Context", root).AddComponent<PlayerContext>();
        player.Controller = controller;
        player.Camera = rig;
        player.Weapons = weapons;
        player.Spawn = Child("Spawn", root).transform;
        player.Spawn.position = PlanetCentre + Vector3.up * PlanetRadius;

        var planets = world.Planets = Child("Planets", root).AddComponent<PlanetManager>();
        planets.Settings = world.WorldSettings;
        planets.Prefab = Planet(UnityHost.MakeAsset(new GameObject("Planet")));
        var tutorial = Planet(Child("Tutorial Planet", root));
        tutorial.transform.SetPositionAndRotation(PlanetCentre, Quaternion.identity);
        tutorial.transform.localScale = Vector3.one * (PlanetRadius * 2f);
        planets.ScenePlanets = new[] { tutorial };

        var enemies = world.Enemies = Child("Enemies", root).AddComponent<EnemyManager>();
        var spawner = UnityHost.MakeAsset(new GameObject("Spawner"));
        var spawnerShape = spawner.AddComponent<SphereCollider>();
        spawnerShape.radius = 1f;
        spawnerShape.center = Vector3.up;
        spawner.AddComponent<DamageHitbox>().Receiver = enemies.SpawnerPrefab = spawner.AddComponent<Spawner>();
        enemies.SpawnerPrefab.EmissionPoint = Child("Emission Point", spawner.transform).transform;
        enemies.SpawnerPrefab.EmissionPoint.localPosition = Vector3.up * 2f;
        var skull = UnityHost.MakeAsset(new GameObject("Skull"));
        skull.layer = 30;
        skull.AddComponent<DamageHitbox>().Receiver = enemies.SkullPrefab = skull.AddComponent<Skull>();
        enemies.SkullPrefab.AliveSound = Sound(0f);
        enemies.SkullPrefab.DeathSound = Sound(1f);

        world.Projectiles = Child("Projectiles", root).AddComponent<ProjectilePool>();
    }

    static PlanetActor Planet(GameObject planet)
    {
        planet.layer = 9;
        planet.AddComponent<MeshFilter>();
        planet.AddComponent<MeshRenderer>();
        var actor = planet.AddComponent<PlanetActor>();
        // The flash of a destroyed planet, one of the scene's custom lights; the settings drive its
        // intensity, its range is a placeholder.
        actor.ExplosionLight = Child("Explosion Light", planet.transform).AddComponent<Light>();
        actor.ExplosionLight.type = LightType.Point;
        actor.ExplosionLight.range = 60f;
        actor.ExplosionLight.gameObject.AddComponent<CustomLight>();
        return actor;
    }

    static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    // ---------- UI ----------
    // The wording of titles, button labels and the tutorial hint is the scene's, which the
    // repository does not hold; these are placeholders in the language of the game's own strings.

    static void BuildUi(World world)
    {
        var canvasRect = Ui("Canvas", null, new Vector2(1920f, 1080f), Vector2.zero, typeof(Canvas), typeof(GraphicRaycaster));
        world.Canvas = canvasRect.GetComponent<Canvas>();
        world.Canvas.renderMode = RenderMode.ScreenSpaceOverlay;

        var hudObject = Stretch(Ui("HUD", canvasRect, Vector2.zero, Vector2.zero)).gameObject;
        var hud = world.Hud = hudObject.AddComponent<GameHud>();
        var menu = world.Menu = hudObject.AddComponent<MenuManager>();
        menu.OpenSound = Sound(0.3f);
        menu.CloseSound = Sound(0.3f);
        menu.ClickSound = Sound(0.1f);

        // Gameplay HUD: shown while playing.
        var gameplay = Stretch(Ui("Gameplay Panel", hudObject.transform, Vector2.zero, Vector2.zero));
        hud.GameplayPanel = gameplay.gameObject;
        hud.Timer = Label(Top(Ui("Timer", gameplay, new Vector2(400f, 80f), new Vector2(0f, -30f))), "00:00", 56f);
        var magazine = Ui("Magazine", gameplay, new Vector2(212f, 132f), new Vector2(-60f, 60f));
        magazine.anchorMin = magazine.anchorMax = magazine.pivot = new Vector2(1f, 0f);
        hud.MagazineRoot = magazine;
        hud.BulletReady = Placeholder("Bullet Ready");
        hud.BulletWasted = Placeholder("Bullet Wasted");

        var experienceHud = Stretch(Ui("Experience HUD", gameplay, Vector2.zero, Vector2.zero));
        var experience = world.Experience = experienceHud.gameObject.AddComponent<ExperienceHud>();
        var bar = Top(Ui("Experience", experienceHud, new Vector2(640f, 20f), new Vector2(0f, -120f), typeof(Image), typeof(Slider)));
        experience.Experience = bar.GetComponent<Slider>();
        experience.Experience.targetGraphic = bar.GetComponent<Image>();
        experience.Experience.interactable = false;
        experience.LevelUpFlash = Stretch(Ui("Level Up Flash", experienceHud, Vector2.zero, Vector2.zero, typeof(Image))).GetComponent<Image>();
        experience.LevelUpFlash.raycastTarget = false;

        var tutorialHud = Stretch(Ui("Tutorial HUD", gameplay, Vector2.zero, Vector2.zero));
        var tutorial = world.Tutorial = tutorialHud.gameObject.AddComponent<TutorialHud>();
        tutorial.Message = Label(Bottom(Ui("Tutorial Message", tutorialHud, new Vector2(1400f, 100f), new Vector2(0f, 150f))),
            "Ходьба, прыжок между планетами, выстрел по спавнерам черепов", 36f);
        tutorial.DismissHint = Label(Bottom(Ui("Tutorial Dismiss Hint", tutorialHud, new Vector2(1400f, 50f), new Vector2(0f, 90f))),
            "Подсказку можно скрыть", 24f);

        var progressionHud = Stretch(Ui("Progression HUD", gameplay, Vector2.zero, Vector2.zero));
        var progression = world.Progression = progressionHud.gameObject.AddComponent<ProgressionHud>();
        progression.PerkList = Label(Left(Ui("Perk List", progressionHud, new Vector2(500f, 300f), new Vector2(40f, -200f))), "", 24f, HorizontalAlignment.Left);
        progression.WeaponLabels = new UniText[3];
        for (int slot = 0; slot < 3; slot++)
            progression.WeaponLabels[slot] = Label(Left(Ui("Weapon Label " + (slot + 1), progressionHud, new Vector2(300f, 36f), new Vector2(40f, 200f - 40f * slot))), "", 28f, HorizontalAlignment.Left);

        // Menus: shown in every state but Playing.
        var screens = Stretch(Ui("Screens", hudObject.transform, Vector2.zero, Vector2.zero, typeof(Image)));
        menu.ScreenRoot = screens.gameObject;

        var main = Panel("Main Menu", screens, "MIRARIX", "Main Title");
        menu.MainMenu = main.gameObject;
        menu.Play = Button("Play", main, "Играть", 0);
        menu.MainOptions = Button("MainOptions", main, "Настройки", 1);
        menu.MainQuit = Button("MainQuit", main, "Выход", 2);

        var pause = Panel("Pause Menu", screens, "Пауза", "Pause Title");
        menu.PauseMenu = pause.gameObject;
        menu.Resume = Button("Resume", pause, "Продолжить", 0);
        menu.PauseRestart = Button("PauseRestart", pause, "Заново", 1);
        menu.PauseOptions = Button("PauseOptions", pause, "Настройки", 2);
        menu.PauseMainMenu = Button("PauseMainMenu", pause, "Главное меню", 3);
        menu.PauseQuit = Button("PauseQuit", pause, "Выход", 4);

        var death = Panel("Death Menu", screens, "Вы погибли", "Death Title");
        menu.DeathMenu = death.gameObject;
        menu.FinalTime = Label(Ui("FinalTime", death, new Vector2(800f, 60f), new Vector2(0f, 180f)), "", 40f);
        menu.Restart = Button("Restart", death, "Заново", 0);
        menu.DeathMainMenu = Button("DeathMainMenu", death, "Главное меню", 1);
        menu.DeathQuit = Button("DeathQuit", death, "Выход", 2);

        var options = Panel("Options", screens, "Настройки", "Options Title");
        menu.Options = options.gameObject;
        Label(Ui("Sensitivity Label", options, new Vector2(500f, 60f), new Vector2(-450f, 200f)), "Чувствительность мыши", 32f, HorizontalAlignment.Start);
        var sensitivity = Ui("Sensitivity", options, new Vector2(500f, 30f), new Vector2(100f, 200f), typeof(Image), typeof(Slider));
        menu.Sensitivity = sensitivity.GetComponent<Slider>();
        menu.Sensitivity.targetGraphic = sensitivity.GetComponent<Image>();
        // SettingsManager drops saved values at or below zero; CamController scales the look by it
        // and PlayerController's air control reads 1 to 4.5, so the slider spans a little more.
        menu.Sensitivity.minValue = 0.1f;
        menu.Sensitivity.maxValue = 5f;
        menu.Sensitivity.value = 1f;
        menu.SensitivityValue = Label(Ui("SensitivityValue", options, new Vector2(160f, 60f), new Vector2(450f, 200f)), "1,00", 32f);

        Label(Ui("Fullscreen Label", options, new Vector2(500f, 60f), new Vector2(-450f, 100f)), "Полный экран", 32f, HorizontalAlignment.Start);
        var fullscreen = Ui("Fullscreen", options, new Vector2(48f, 48f), new Vector2(-125f, 100f), typeof(Image), typeof(Toggle));
        menu.Fullscreen = fullscreen.GetComponent<Toggle>();
        menu.Fullscreen.targetGraphic = fullscreen.GetComponent<Image>();
        Stretch(Ui("Checkmark", fullscreen, Vector2.zero, Vector2.zero, typeof(Image)));

        Label(Ui("Resolution Label", options, new Vector2(500f, 60f), new Vector2(-450f, 0f)), "Разрешение", 32f, HorizontalAlignment.Start);
        menu.Resolution = Dropdown(options, new Vector2(500f, 60f), new Vector2(100f, 0f));

        menu.Back = Button("Back", options, "Назад", 4);
        menu.Cancel = Button("Cancel", options, "Отмена", 5, -260f);
        menu.Save = Button("Save", options, "Сохранить", 5, 260f);

        // The yes/no prompt sits last, over the panels.
        var popup = Ui("Popup", screens, new Vector2(900f, 320f), Vector2.zero, typeof(Image));
        menu.Popup = popup.gameObject.AddComponent<MessagePopup>();
        menu.Popup.Label = Label(Top(Ui("Popup Label", popup, new Vector2(820f, 120f), new Vector2(0f, -30f))), "", 36f);
        menu.Popup.Yes = Button("Yes", popup, "Да", 0, -200f, -100f, new Vector2(300f, 72f));
        menu.Popup.No = Button("No", popup, "Нет", 0, 200f, -100f, new Vector2(300f, 72f));
    }

    /// <summary>A full-screen menu panel with its title at the top.</summary>
    static RectTransform Panel(string name, Transform parent, string title, string titleName)
    {
        var panel = Stretch(Ui(name, parent, Vector2.zero, Vector2.zero));
        Label(Top(Ui(titleName, panel, new Vector2(1200f, 140f), new Vector2(0f, -80f))), title, 96f);
        return panel;
    }

    /// <summary>A button with blank art and a text label, named after its MenuManager field; row 0 sits
    /// just above the panel's centre and each row is a step lower.</summary>
    static Button Button(string name, Transform parent, string text, int row, float x = 0f, float? y = null, Vector2? size = null)
    {
        var rect = Ui(name, parent, size ?? ButtonSize, new Vector2(x, y ?? 100f - row * (ButtonSize.y + 24f)), typeof(Image), typeof(Button));
        var button = rect.GetComponent<Button>();
        button.targetGraphic = rect.GetComponent<Image>();
        Label(Stretch(Ui(name + " Label", rect, Vector2.zero, Vector2.zero)), text, 36f);
        return button;
    }

    /// <summary>The resolution dropdown as the scene holds it: a caption, an inactive list template (canvas,
    /// group and raycaster around a content rect with one item) and an inactive blocker template.</summary>
    static UniTextDropdown Dropdown(Transform parent, Vector2 size, Vector2 position)
    {
        var root = Ui("Resolution", parent, size, position, typeof(Image));
        var caption = Label(Stretch(Ui("Resolution Caption", root, Vector2.zero, Vector2.zero)), "", 32f);

        var template = Ui("Template", root, new Vector2(size.x, size.y * 3f), new Vector2(0f, -(size.y * 2f + 4f)),
            typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(Image));
        template.gameObject.SetActive(false);
        var content = Ui("Content", template, new Vector2(size.x, size.y * 3f), Vector2.zero);
        var item = Ui("Item", content, size, Vector2.zero, typeof(Image), typeof(Toggle), typeof(UniTextDropdownItem));
        item.GetComponent<Toggle>().targetGraphic = item.GetComponent<Image>();
        var itemLabel = Label(Stretch(Ui("Item Label", item, Vector2.zero, Vector2.zero)), "", 32f);
        Inspector.Set(item.GetComponent<UniTextDropdownItem>(), "text", itemLabel);

        // Cloned under the root canvas while the list is open; its stretched rect then covers the screen.
        var blocker = Stretch(Ui("Blocker", root, Vector2.zero, Vector2.zero, typeof(Canvas), typeof(GraphicRaycaster), typeof(Image), typeof(Button)));
        blocker.GetComponent<Button>().targetGraphic = blocker.GetComponent<Image>();
        blocker.gameObject.SetActive(false);

        var dropdown = root.gameObject.AddComponent<UniTextDropdown>();
        dropdown.targetGraphic = root.GetComponent<Image>();
        Inspector.Set(dropdown, "template", template);
        Inspector.Set(dropdown, "blockerTemplate", blocker.GetComponent<Button>());
        Inspector.Set(dropdown, "captionText", caption);
        return dropdown;
    }

    /// <summary>A UniText on the rect, its serialized text, size and alignment filled as the Inspector does.</summary>
    static UniText Label(RectTransform rect, string text, float fontSize, HorizontalAlignment alignment = HorizontalAlignment.Center)
    {
        var label = rect.gameObject.AddComponent<UniText>();
        Inspector.Set(label, "text", text);
        Inspector.Set(label, "fontSize", fontSize);
        Inspector.Set(label, "alignment", alignment);
        Inspector.Set(label, "verticalAlignment", VerticalAlignment.Middle);
        label.raycastTarget = false;
        return label;
    }

    static RectTransform Ui(string name, Transform parent, Vector2 size, Vector2 position, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = 5;
        var rect = (RectTransform)go.transform;
        if (parent != null) rect.SetParent(parent, false);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        foreach (var type in components) go.AddComponent(type);
        return rect;
    }

    static RectTransform Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
        return rect;
    }

    /// <summary>Anchored at the top centre of its parent, its position measured down from there.</summary>
    static RectTransform Top(RectTransform rect)
    {
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1f);
        return rect;
    }

    static RectTransform Bottom(RectTransform rect)
    {
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0f);
        return rect;
    }

    /// <summary>Anchored at the middle of its parent's left edge.</summary>
    static RectTransform Left(RectTransform rect)
    {
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 0.5f);
        return rect;
    }

    static int soundCount;

    /// <summary>
    /// Placeholder audio: a new event of the FMOD bank that plays for length seconds (0: until stopped) and
    /// has the named parameters, referenced as the Inspector references a bank's event.
    /// </summary>
    static FMODUnity.EventReference Sound(float length, params string[] parameters)
    {
        var guid = new FMOD.GUID(new Guid(++soundCount, 0, 0, new byte[8]));
        FMODUnity.RuntimeManager.StandInDeclareEvent(guid, length, parameters
            .Select((name, i) => (name, new FMOD.Studio.PARAMETER_ID { data1 = (uint)i + 1 }, 0f, default(FMOD.Studio.PARAMETER_FLAGS))).ToArray());
        return new FMODUnity.EventReference { Guid = guid };
    }

    /// <summary>Blank placeholder art: a sprite over a small empty texture.</summary>
    static Sprite Placeholder(string name)
    {
        var sprite = Sprite.Create(new Texture2D(32, 64, TextureFormat.RGBA32, false, false), new UnityEngine.Rect(0f, 0f, 32f, 64f), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }
}
