/*
 * Switches between the gameplay hierarchy and a standalone menu camera, with gameplay hidden at
 * initialization.
 */
namespace Mirarix;

using VContainer.Unity;
using UnityEngine;

public sealed class GameplayScene : MonoBehaviour, IInitializable
{
    public Transform GameplayRoot;
    public Camera MenuCamera;

    public void Initialize() => SetGameplayActive(false);

    /// <summary>
    /// Initialize passes no camera, so at startup the menu camera keeps its own pose.
    /// </summary>
    public void SetGameplayActive(bool active, Camera gameplayCamera = null)
    {
        if (active)
        {
            MenuCamera.gameObject.SetActive(false);
            GameplayRoot.gameObject.SetActive(true);
        }
        else
        {
            // 引き継がないとメニュー切り替えで視点が飛ぶ。
            if (gameplayCamera && GameplayRoot.gameObject.activeSelf)
                MenuCamera.transform.SetPositionAndRotation(gameplayCamera.transform.position, gameplayCamera.transform.rotation);
            // Only after the pose hand-off is the gameplay root hidden and the menu camera shown.
            GameplayRoot.gameObject.SetActive(false);
            MenuCamera.gameObject.SetActive(true);
        }
    }
}
