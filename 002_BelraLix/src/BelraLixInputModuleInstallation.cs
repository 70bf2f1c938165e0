/*
 * While pointer routing is on, this keeps one BelraLix input module on every Unity event system
 * that has an enabled standard input module. It runs on a per-frame tick and after each scene
 * load. Each run copies settings from the chosen standard module onto the BelraLix module and
 * disables the standard ones it replaces. Turning the setting off disables every tracked BelraLix
 * module and asks each to restore what it replaced. One flag blocks re-entry from callbacks raised
 * by these enables and disables, and other code can read it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

namespace BelraLix
{
	/// <summary>
	/// Keeps one optional BelraLix input module attached to every Unity EventSystem while
	/// BelraLix pointer routing is enabled, reconciling after scene loads and every frame.
	/// </summary>
	internal static class BelraLixInputModuleInstallation
	{
		/// <summary>
		/// A reused buffer for GetComponents, so each pass over an event system does not allocate a
		/// new list.
		/// </summary>
		private static readonly List<BaseInputModule> modules = new List<BaseInputModule>();
		/// <summary>
		/// Only modules that have replaced at least one standard module are tracked here. Destroyed
		/// entries are pruned at the start of each reconcile.
		/// </summary>
		private static readonly List<BelraLixInputModule> installed = new List<BelraLixInputModule>();
		/// <summary>
		/// Bound by reflection on the first reconcile to the event system's private static list. It
		/// then follows systems as they enable and disable. Binding throws MissingFieldException if
		/// the field is absent.
		/// </summary>
		private static List<EventSystem> systems;
		private static readonly Action reconcile = Reconcile;
		/// <summary>
		/// While this is true, both ApplySettings and Reconcile return at once, so callbacks raised
		/// by enabling or disabling modules cannot recurse into them.
		/// </summary>
		private static bool reconciling;
		private static TickHandle update;

		internal static bool IsReplacingModules => reconciling;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Initialize()
		{
			// Removing before adding leaves exactly one subscription even if initialization runs
			// more than once.
			BelraLixSettings.PointerRoutingChanged -= ApplySettings;
			BelraLixSettings.PointerRoutingChanged += ApplySettings;
			ApplySettings();
		}

		private static void ApplySettings()
		{
			if (!Application.isPlaying || reconciling) return;
			// Both hooks are removed first, so applying the setting twice never registers them
			// twice.
			CoreLoop.Updating.Remove(ref update);
			SceneManager.sceneLoaded -= SceneLoaded;
			if (BelraLixSettings.UseBelraLixInputModule)
			{
				update = CoreLoop.Updating.Add(reconcile);
				SceneManager.sceneLoaded += SceneLoaded;
				Reconcile();
				return;
			}

			// Every module is disabled before any of them restores, so no restored standard module
			// runs while a BelraLix module is still enabled.
			reconciling = true;
			try
			{
				for (var i = installed.Count - 1; i >= 0; i--)
					if (installed[i] != null) installed[i].enabled = false;
				for (var i = installed.Count - 1; i >= 0; i--)
					if (installed[i] != null) installed[i].RestoreStandardModules();
				installed.Clear();
			}
			finally
			{
				reconciling = false;
			}

			// A callback during the restore may switch the setting back on while the flag made
			// ApplySettings ignore it. This applies it now.
			if (BelraLixSettings.UseBelraLixInputModule) ApplySettings();
		}

		private static void SceneLoaded(Scene scene, LoadSceneMode mode) => Reconcile();

		internal static void Register(BelraLixInputModule module)
		{
			// A module that replaced nothing has nothing to restore, so it is not tracked.
			if (module.replacedModules.Count == 0) return;
			if (!installed.Contains(module)) installed.Add(module);
			// If routing is already off, a module registering now is restored at once through the
			// off branch of ApplySettings.
			if (!BelraLixSettings.UseBelraLixInputModule) ApplySettings();
		}

		internal static void Reconcile()
		{
			if (!Application.isPlaying)
			{
				CoreLoop.Updating.Remove(ref update);
				return;
			}
			if (!BelraLixSettings.UseBelraLixInputModule || reconciling) return;
			reconciling = true;
			try
			{
				if (systems is null)
					systems = (List<EventSystem>)(typeof(EventSystem).GetField("m_EventSystems", BindingFlags.Static | BindingFlags.NonPublic) ?? throw new System.MissingFieldException(typeof(EventSystem).FullName, "m_EventSystems")).GetValue(null);
				for (var i = installed.Count - 1; i >= 0; i--)
					if (installed[i] == null) installed.RemoveAt(i);
				// The setting is re-checked on each iteration, so a switch-off during the pass
				// stops installing on the remaining systems.
				for (var i = 0; i < systems.Count && BelraLixSettings.UseBelraLixInputModule; i++)
					if (systems[i] != null) Reconcile(systems[i]);
			}
			finally
			{
				reconciling = false;
			}

			// If the setting went off during the pass, the switch-off was ignored while
			// reconciling. This performs it now.
			if (!BelraLixSettings.UseBelraLixInputModule) ApplySettings();
		}

		private static bool IsStandard(BaseInputModule module)
		{
			var type = module.GetType();
			// Exact type match: a subclass of either module is not treated as standard.
			return type == typeof(StandaloneInputModule) || type == typeof(InputSystemUIInputModule);
		}

		private static void Reconcile(EventSystem system)
		{
			system.GetComponents(modules);
			BelraLixInputModule adapter = null;
			BaseInputModule source = null;
			foreach (var module in modules)
			{
				// With several enabled standard modules, the event system's current module wins;
				// otherwise the first one found. For example, with A and B enabled and B current,
				// the source is B; with neither current, it is A.
				if (module is BelraLixInputModule belraLix) adapter = belraLix;
				else if (module.enabled && IsStandard(module) && (source == null || module == system.currentInputModule)) source = module;
			}
			// An existing module is re-registered even when no source remains, so it stays tracked
			// if it still replaced modules.
			if (adapter != null) Register(adapter);
			if (source == null) return;
			if (adapter == null)
			{
				adapter = system.gameObject.AddComponent<BelraLixInputModule>();
				// DontSave keeps the added component out of the saved scene.
				adapter.hideFlags = HideFlags.DontSave;
				adapter.createdBySettings = true;
			}

			adapter.ConfigureFrom(source);
			foreach (var module in modules)
			{
				// Every enabled standard module is recorded and disabled, not only the source.
				if (module == null || !module.enabled || !IsStandard(module)) continue;
				if (!adapter.replacedModules.Contains(module)) adapter.replacedModules.Add(module);
				DisableStandard(module);
			}

			BelraLixInputModule.RestoreLeasedActions();
			adapter.enabled = true;
			Register(adapter);
			// Lets the event system pick up the changed set of enabled modules.
			system.UpdateModules();
		}

		/// <summary>
		/// For an Input System module, the actions asset and its action references are captured.
		/// The asset is cleared before disabling, then everything is written back in finally, even
		/// if disabling throws. The disabled module keeps its configuration. Any other standard
		/// module is simply disabled.
		/// </summary>
		private static void DisableStandard(BaseInputModule module)
		{
			if (module is InputSystemUIInputModule input)
			{
				var asset = input.actionsAsset;
				var point = input.point;
				var left = input.leftClick;
				var right = input.rightClick;
				var middle = input.middleClick;
				var scroll = input.scrollWheel;
				var position = input.move;
				var submit = input.submit;
				var cancel = input.cancel;
				var trackedPosition = input.trackedDevicePosition;
				var trackedOrientation = input.trackedDeviceOrientation;
				try
				{
					input.actionsAsset = null;
					input.enabled = false;
				}
				finally
				{
					if (input != null)
					{
						input.actionsAsset = asset;
						input.point = point;
						input.leftClick = left;
						input.rightClick = right;
						input.middleClick = middle;
						input.scrollWheel = scroll;
						input.move = position;
						input.submit = submit;
						input.cancel = cancel;
						input.trackedDevicePosition = trackedPosition;
						input.trackedDeviceOrientation = trackedOrientation;
						BelraLixInputModule.UnhookSourceActions(input);
					}
				}
				return;
			}
			module.enabled = false;
		}
	}
}
