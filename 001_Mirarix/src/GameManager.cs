/*
 * Runs the game state machine (main menu, playing, paused, dead). Menu commands and the pause
 * input end up in one of two places. Reset advances RunGeneration, switches gameplay off, clears
 * each run-scoped service in a fixed order and raises Resetting. SetState pushes the state to the
 * clock, input, player, timer, cursor and menu, then raises StateChanged. Player death only moves
 * Playing to Dead. Dispose undoes the subscriptions made in Start.
 */
namespace Mirarix;

using System;
using UnityEngine;
using VContainer.Unity;

public readonly struct LeaseId : IEquatable<LeaseId>
{
    public readonly uint Generation;
    public readonly int Run;

    public LeaseId(uint generation, int run)
    {
        Generation = generation;
        Run = run;
    }

    /// <summary>
    /// Equality needs both fields to match, so ids with the same Generation but a different Run are
    /// never equal.
    /// </summary>
    public bool Equals(LeaseId other) => Generation == other.Generation && Run == other.Run;
}

/// <summary>All dependencies become ready before VContainer calls this single-thread orchestrator's Start().</summary>
public sealed class GameManager : IStartable, IDisposable
{
    public GameState State { get; private set; }
    public event Action<GameState> StateChanged;

    /// <summary>リセット毎に進む。</summary>
    public int RunGeneration { get; private set; }

    public event Action Resetting;

    readonly TimeManager clock;
    readonly InputManager input;
    readonly PlayerContext player;
    readonly MenuManager menu;
    readonly GameplayScene scene;
    readonly PlanetManager planets;
    readonly ProjectilePool projectiles;
    readonly EnemyManager enemies;
    readonly RunTimer timer;
    readonly GravityManager gravity;
    readonly AudioManager audio;

    public GameManager(
        TimeManager clock, InputManager input, PlayerContext player, RunTimer timer,
        GravityManager gravity, AudioManager audio, PlanetManager planets,
        ProjectilePool projectiles, EnemyManager enemies,
        MenuManager menu, GameplayScene scene)
    {
        this.clock = clock; this.input = input; this.player = player;
        this.menu = menu; this.scene = scene;
        this.timer = timer; this.gravity = gravity; this.audio = audio;
        this.planets = planets;
        this.projectiles = projectiles;
        this.enemies = enemies;
    }

    public void Start()
    {
        menu.Bind(this);
        input.PausePerformed += TogglePause;
        player.Controller.Died += OnDeath;
        Reset(GameState.MainMenu);
    }

    // ---------- コマンド ----------
    public void Play()
    {
        // MainMenu starts a fresh run and Paused resumes without a reset; in Playing or Dead the
        // call does nothing.
        if (State == GameState.MainMenu) Reset(GameState.Playing);
        else if (State == GameState.Paused) SetState(GameState.Playing);
    }

    public void Restart() => Reset(GameState.Playing);

    public void ReturnToMenu() => Reset(GameState.MainMenu);

    void Reset(GameState target)
    {
        // Gameplay is switched off first, so no input, player update or timer tick arrives while
        // run state is being cleared.
        input.SetGameplayEnabled(false);
        player.SetGameplayEnabled(false);
        timer.SetRunning(false);
        // RunGeneration advances before any reset call or the Resetting event, so handlers already
        // see the new run number.
        RunGeneration++;
        audio.SetGameplayEnabled(false);

        // Unity's implicit bool skips a missing or destroyed weapons component.
        if (player.Weapons) player.Weapons.ResetRun();
        projectiles.ResetRun();
        enemies.ResetRun();
        clock.ResetTimeState();
        // Resetting fires after projectiles, enemies and the clock are cleared, but before the
        // timer and gravity are reset.
        Resetting?.Invoke();
        timer.ResetRun();
        gravity.ResetRun();

        // When starting play, the scene and camera are activated, planets rebuilt and the player
        // placed before SetState re-enables input; scene emitters restart only after the state
        // change.
        if (target == GameState.Playing)
        {
            audio.SetGameplayEnabled(true);
            scene.SetGameplayActive(true, player.Camera.Cmain);
            planets.ResetRun();
            player.ResetToStart();
            SetState(target);
            audio.RestartSceneEmitters();
            return;
        }

        // ゲームプレイ要素は残さない
        planets.ClearRun();
        player.ResetToStart();
        scene.SetGameplayActive(false, player.Camera.Cmain);
        SetState(target);
    }

    // ---------- Escape ----------
    // Escape は「今いるメニューを閉じる」。閉じるものが無ければゲーム状態からポーズを切り替える。

    void TogglePause()
    {
        // 閉じられたならここは何もしない（戻った直後の目的地を同じ Escape で続けて閉じない）
        if (menu.HandleBack() || State == GameState.MainMenu) return;
        // Dead has no branch here, so Escape on the death screen changes nothing unless a menu
        // closed.
        if (State == GameState.Playing) SetState(GameState.Paused);
        else if (State == GameState.Paused) SetState(GameState.Playing);
    }

    void OnDeath()
    {
        if (State == GameState.Playing) SetState(GameState.Dead);
    }

    void SetState(GameState value)
    {
        State = value;
        bool play = value == GameState.Playing;
        planets.SetMenuSky(value == GameState.MainMenu);
        // Every state except Playing pauses the clock; only MainMenu also keeps the sky animating
        // on unscaled time.
        clock.SetPauseOverride(!play, value == GameState.MainMenu);
        input.SetGameplayEnabled(play);
        player.SetGameplayEnabled(play);
        timer.SetRunning(play);

        // The cursor is locked and hidden only while playing, and is freed for every menu or
        // overlay state.
        Cursor.lockState = play ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !play;
        menu.Show(value);
        StateChanged?.Invoke(value);
    }

    public void Dispose()
    {
        // Restores a free, visible cursor so it is not left locked after teardown.
        audio.SetGameplayEnabled(false);
        input.PausePerformed -= TogglePause;
        player.Controller.Died -= OnDeath;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
