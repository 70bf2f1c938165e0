/*
 * Holds the mouse sensitivity, resolution and display mode. Initialize gathers the available
 * resolutions, builds defaults from the current display, adopts a valid stored JSON copy from
 * PlayerPrefs, and applies it. The UI edits Draft; Save commits, applies and persists it, and
 * Cancel copies Saved back over Draft.
 */
namespace Mirarix;

using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer.Unity;

[Serializable]
public struct GameSettings : IEquatable<GameSettings>
{
    public float MouseSensitivity;
    public int Width;
    public int Height;
    public bool Fullscreen;

    /// <summary>
    /// Approximate float comparison keeps tiny sensitivity differences from counting as an unsaved
    /// change.
    /// </summary>
    public bool Equals(GameSettings other) =>
        Mathf.Approximately(MouseSensitivity, other.MouseSensitivity)
        && Width == other.Width
        && Height == other.Height
        && Fullscreen == other.Fullscreen;
}

/// <summary>
/// マウス感度・解像度・表示モード。画面側は Draft を書き換え、Save で適用・保存する。
/// </summary>
public sealed class SettingsManager : IInitializable
{
    const string PrefKey = "MIRARIX.Settings";

    public readonly List<Vector2Int> Resolutions = new List<Vector2Int>();

    public GameSettings Saved { get; private set; }
    public GameSettings Draft;

    public bool HasChanges => !Draft.Equals(Saved);
    public float MouseSensitivity => Saved.MouseSensitivity;

    public void Initialize()
    {
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 90;
        foreach (var resolution in Screen.resolutions)
        {
            var size = new Vector2Int(resolution.width, resolution.height);
            // Sizes are deduplicated, so two modes of the same width and height (for example at
            // different refresh rates) give one entry.
            if (!Resolutions.Contains(size)) Resolutions.Add(size);
        }

        var current = Screen.currentResolution;
        Saved = new GameSettings
        {
            MouseSensitivity = 1f,
            Width = current.width > 0 ? current.width : Screen.width,
            Height = current.height > 0 ? current.height : Screen.height,
            Fullscreen = true,
        };

        if (PlayerPrefs.HasKey(PrefKey))
        {
            // Fields missing from the stored JSON stay at their zero defaults, so the check below
            // rejects them.
            var loaded = JsonUtility.FromJson<GameSettings>(PlayerPrefs.GetString(PrefKey));
            // 壊れた値は採用しない。
            if (loaded.Width > 0 && loaded.Height > 0 && loaded.MouseSensitivity > 0f) Saved = loaded;
        }

        // 保存済みの解像度が一覧に無ければ追加する
        var saved = new Vector2Int(Saved.Width, Saved.Height);
        // Keeps a saved size the display does not list selectable in the list.
        if (!Resolutions.Contains(saved)) Resolutions.Add(saved);

        // Draft starts equal to Saved, so HasChanges is false until the UI edits it.
        Draft = Saved;
        Apply();
    }

    public void Save()
    {
        // Applied before writing, and PlayerPrefs.Save flushes to disk right away.
        Saved = Draft;
        Apply();
        PlayerPrefs.SetString(PrefKey, JsonUtility.ToJson(Saved));
        PlayerPrefs.Save();
    }

    public void Cancel() => Draft = Saved;

    void Apply()
    {
        // Fullscreen maps to borderless FullScreenWindow, not exclusive mode.
        Screen.SetResolution(Saved.Width, Saved.Height,
            Saved.Fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
}
