/*
 * Runs from the startup scene. It sets MenuFirst, loads the main scene additively if it is not
 * already loaded, makes it the active scene, and then unloads its own scene.
 */
namespace Mirarix;

using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;

public sealed class Bootstrap : MonoBehaviour
{
    public const string MainScenePath = "Assets/Scenes/MainScene.unity";

    public static bool MenuFirst { get; private set; }

    /// <summary>
    /// Runs before any scene loads, so the static flag starts at false in every play session.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetSession() => MenuFirst = false;

    IEnumerator Start()
    {
        MenuFirst = true;
        var scene = SceneManager.GetSceneByPath(MainScenePath);
        if (!scene.isLoaded)
        {
            yield return SceneManager.LoadSceneAsync(MainScenePath, LoadSceneMode.Additive);
        }

        // The scene is looked up again after loading so that SetActiveScene gets the loaded scene.
        scene = SceneManager.GetSceneByPath(MainScenePath);
        SceneManager.SetActiveScene(scene);
        yield return SceneManager.UnloadSceneAsync(gameObject.scene);
    }
}
