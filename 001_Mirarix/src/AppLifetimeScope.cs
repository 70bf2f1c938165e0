/*
 * Builds the VContainer graph for the gameplay scene. Inspector-assigned assets and scene
 * components go in as instances, plain state classes go in as singletons, and the services with a
 * lifecycle go in as entry points that VContainer starts, ticks and disposes. GameManager is
 * registered last among the entry points and takes most of the others through its constructor.
 */
namespace Mirarix;

using UnityEngine;
using UnityEngine.InputSystem;
using VContainer;
using VContainer.Unity;

public sealed class AppLifetimeScope : LifetimeScope
{
    public WorldSettings WorldSettings;
    public LightingSettings LightingSettings;
    public PlanetManager Planets;
    public ProjectilePool Projectiles;
    public EnemyManager Enemies;
    public PlayerSettings PlayerSettings;
    public AudioSettings AudioSettings;
    public InputActionAsset Actions;

    public PlayerContext Player;
    public GameHud Hud;

    protected override void Configure(IContainerBuilder builder)
    {
        // 静的データなのでコンポーネントから探しに行かず、
        // Inspector で割り当てたアセットをコードから入れる。
        builder.RegisterInstance(WorldSettings);
        builder.RegisterInstance(LightingSettings);
        builder.RegisterInstance(PlayerSettings);
        builder.RegisterInstance(AudioSettings);
        builder.RegisterInstance(Actions);
        // Player.Camera must already be assigned here, because the listener binding is built from
        // its Cmain transform while the container is still being configured.
        builder.RegisterInstance(new AudioListenerBinding(Player.Camera.Cmain.transform));
        // AsImplementedInterfaces exposes GameplayScene as IInitializable, so VContainer calls its
        // Initialize, which hides gameplay at startup.
        builder.RegisterComponent(GetComponent<GameplayScene>()).AsSelf().AsImplementedInterfaces();

        // 純粋な状態・ロジック。
        builder.Register<PlayerInputBlackboard>(Lifetime.Singleton);
        builder.Register<GravityManager>(Lifetime.Singleton);
        builder.Register<PlayerProgression>(Lifetime.Singleton);

        // シーン上のコンポーネント。
        builder.RegisterComponent(Player.Controller);
        builder.RegisterComponent(Player.Camera);
        builder.RegisterComponent(Planets).AsSelf().AsImplementedInterfaces();
        builder.RegisterComponent(Player).AsSelf().AsImplementedInterfaces();
        builder.RegisterComponent(Player.Weapons).AsSelf().AsImplementedInterfaces();
        builder.RegisterComponent(Projectiles).AsSelf().AsImplementedInterfaces();
        builder.RegisterComponent(Enemies).AsSelf().AsImplementedInterfaces();
        builder.RegisterComponent(Hud).AsSelf().AsImplementedInterfaces();
        // MenuManager is fetched with GetComponent from the HUD object, so it must sit on the same
        // GameObject as the HUD.
        builder.RegisterComponent(Hud.GetComponent<MenuManager>()).AsSelf().AsImplementedInterfaces();

        // AsSelf lets classes such as GameManager and RunTimer inject these services by concrete
        // type. The entry-point registration makes VContainer drive the lifecycle interfaces they
        // implement.
        builder.RegisterEntryPoint<TimeManager>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<SettingsManager>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<InputManager>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<RunTimer>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<AudioManager>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<LightManager>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<ShakeManager>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<CameraFovEngine>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<GameManager>(Lifetime.Singleton).AsSelf();
    }
}
