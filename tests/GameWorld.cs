using Mirarix.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace Tests
{
    /// <summary>
    /// The game started the way host/ starts it: the scenes MainScene builds, Bootstrap first, the
    /// real AppLifetimeScope configuring the container, GameManager on the main menu.
    /// </summary>
    static class GameWorld
    {
        public const float PlanetRadius = MainScene.PlanetRadius;

        /// <summary>Starts a play session at Bootstrap and runs frames until the main menu shows.</summary>
        public static MainScene.World Load(System.Action<MainScene.World> configure = null)
        {
            Random.InitState(7);
            var world = MainScene.Register(configure);
            Host.Start(MainScene.BootstrapPath);
            for (int i = 0; i < 10 && (world.Menu == null || !world.Menu.MainMenu.activeInHierarchy); i++) Host.Frame();
            return world;
        }

        /// <summary>Loads the game and starts a run with a click on the main menu's Play button.</summary>
        public static MainScene.World Run(System.Action<MainScene.World> configure = null)
        {
            var world = Load(configure);
            Click(world.Menu.Play.gameObject);
            Host.Frame();
            return world;
        }

        /// <summary>A pointer click on the object, as the input module sends it.</summary>
        public static void Click(GameObject target) =>
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }
}
