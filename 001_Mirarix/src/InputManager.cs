/*
 * Connects Input System actions to the shared PlayerInputBlackboard and raises events for the
 * menu-level pause and tutorial actions. It works on a private copy of the action asset. The Menu
 * map stays enabled for its whole lifetime, while the Gameplay map is enabled and disabled by
 * SetGameplayEnabled. Dispose unsubscribes everything and destroys the copy.
 */
namespace Mirarix;

using System;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer.Unity;

// 入力は Input Actions と名前（"Gameplay/…"）で結び、PlayerInput 部品には頼らない。
public sealed class InputManager : IInitializable, IDisposable
{
    readonly PlayerInputBlackboard input;
    readonly InputActionAsset actions;
    readonly InputActionMap gameplay;

    public event Action PausePerformed;
    public event Action TutorialTogglePerformed;

    public InputManager(PlayerInputBlackboard input, InputActionAsset asset)
    {
        this.input = input;

        // Working on a clone keeps enable states and handlers off the asset registered in the
        // container; Dispose destroys the clone.
        actions = UnityEngine.Object.Instantiate(asset);
        // Passing true makes a missing map or action throw immediately instead of returning null.
        gameplay = actions.FindActionMap("Gameplay", true);
    }

    public void Initialize()
    {
        input.ResetRuntimeState();

        // actionTriggered fires for every phase of every action in the map, so the handler checks
        // performed or canceled itself.
        gameplay.actionTriggered += OnAction;
        actions.FindAction("Menu/Pause", true).performed += OnPause;
        actions.FindAction("Menu/ToggleTutorial", true).performed += OnTutorialToggle;
        // The Menu map stays enabled while gameplay input is off, so Escape still reaches pause
        // and menus.
        actions.FindActionMap("Menu", true).Enable();
    }

    void OnPause(InputAction.CallbackContext context) => PausePerformed?.Invoke();

    void OnTutorialToggle(InputAction.CallbackContext context) => TutorialTogglePerformed?.Invoke();

    void OnAction(InputAction.CallbackContext context)
    {
        // Dispatch is by action name, and names not listed here are ignored. Move and Look copy
        // the value on every phase they receive.
        switch (context.action.name)
        {
            case "Move": input.Move = context.ReadValue<Vector2>(); break;
            case "Look": input.Look = context.ReadValue<Vector2>(); break;
            case "Jump": if (context.performed) input.PressJump(); break;
            case "Homing": if (context.performed) input.PressHoming(); break;
            case "Fire":
                // Fire records both a held state for automatic fire and a one-shot press; cancel
                // clears only the held state.
                if (context.performed) { input.FireHeld = true; input.PressFire(); }
                else if (context.canceled) input.FireHeld = false;
                break;
            case "Reload": if (context.performed) input.PressReload(); break;
            case "Weapon1": if (context.performed) input.SelectWeapon(1); break;
            case "Weapon2": if (context.performed) input.SelectWeapon(2); break;
            case "Weapon3": if (context.performed) input.SelectWeapon(3); break;
        }
    }

    // ゲームプレイ用の入力の有効/無効を切り替える
    public void SetGameplayEnabled(bool value)
    {
        if (value) gameplay.Enable(); else gameplay.Disable();
        // Each toggle clears the blackboard, so a held fire or a pending press does not carry
        // across pause or reset.
        input.ResetRuntimeState();
    }

    public void Dispose()
    {
        gameplay.actionTriggered -= OnAction;
        actions.FindAction("Menu/Pause", true).performed -= OnPause;
        actions.FindAction("Menu/ToggleTutorial", true).performed -= OnTutorialToggle;
        // Handlers are removed before the actions are disabled and the clone destroyed.
        actions.Disable();
        input.ResetRuntimeState();
        UnityEngine.Object.Destroy(actions);
    }
}
