using System;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Constants and helpers shared by Core and later packages.
	/// </summary>
	public static class BelraLixCore
	{
		/// <summary>
		/// Smallest packed rounded-corner code and the step corner codes round to.
		/// </summary>
		public const float RoundGlyphCorners = 0.25f;

		/// <summary>
		/// Returns the pointer modality for uGUI data from either input system.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="eventData"/> is null.</exception>
		public static PointerKind GetPointerKind(
			UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Null is rejected before any type test, so every later branch can read eventData.
			if (eventData == null)
			{
				throw new ArgumentNullException(nameof(eventData));
			}

			// BelraLix event data carries its own kind, so it wins over the Input System type tests
			// below.
			if (eventData is BelraLixPointerEventData typed)
			{
				return typed.Kind;
			}

			if (eventData is UnityEngine.InputSystem.UI.ExtendedPointerEventData extended)
			{
				switch (extended.pointerType)
				{
					case UnityEngine.InputSystem.UI.UIPointerType.MouseOrPen:
						// MouseOrPen covers both devices; only the device type tells a pen from a
						// mouse.
						return extended.device is UnityEngine.InputSystem.Pen
							? PointerKind.Pen
							: PointerKind.Mouse;

					case UnityEngine.InputSystem.UI.UIPointerType.Touch:
						return PointerKind.Touch;
				}

				// Any other pointer type, such as tracked, reads as Mouse.
				return PointerKind.Mouse;
			}

			// Without Input System data this relies on uGUI giving mouse buttons negative pointer
			// ids and touches their non-negative finger ids.
			return eventData.pointerId >= 0 ? PointerKind.Touch : PointerKind.Mouse;
		}

		/// <summary>
		/// Extends a Canvas beyond its default UV-only shader streams without removing channels
		/// already enabled by another package or project component. A null canvas is ignored.
		/// </summary>
		public static void EnsureCanvasChannels(
			Canvas canvas,
			AdditionalCanvasShaderChannels required)
		{
			if (canvas == null)
			{
				return;
			}

			AdditionalCanvasShaderChannels existing = canvas.additionalShaderChannels;
			// Only the bits not yet set are added, and they are OR-ed in, so channels enabled
			// elsewhere stay on; when nothing is missing the canvas is not written.
			AdditionalCanvasShaderChannels missing = required & ~existing;
			if (missing != 0)
			{
				canvas.additionalShaderChannels = existing | missing;
			}
		}

		/// <summary>
		/// Packs a coverage mode with a rounded-corner code: codes up to a quarter pack as a
		/// quarter, larger ones are clamped to 1-8 and rounded to quarter steps. A non-positive
		/// code returns the mode unchanged.
		/// </summary>
		public static float PackGlyphCoverage(
			float mode,
			float cornerCode)
		{
			if (cornerCode <= 0f)
			{
				return mode;
			}

			// Codes up to a quarter become 0.25. Larger codes clamp to 1-8 and round to quarters,
			// e.g. 2.6 -> 10.4 -> 10 -> 2.5. A code of 0.5 becomes 1 and 20 becomes 8.
			float corner = cornerCode <= RoundGlyphCorners
				? RoundGlyphCorners
				: Mathf.Round(Mathf.Clamp(cornerCode, 1f, 8f) *
					4f) * RoundGlyphCorners;

			// 16 * corner is 4 or a multiple of 4 from 16 to 128, e.g. mode 1 with corner 2.5
			// packs to 41.
			return mode + 16f * corner;
		}

		/// <summary>
		/// Packs a surface kind with a fraction; a fraction below two leaves the kind
		/// <see cref="SurfaceKindOf"/> reads back unchanged.
		/// </summary>
		public static float PackSurface(
			BelraLixSurfaceKind kind,
			float fraction = 0f)
		{
			// Kind 3 with fraction 0.5 packs to 6.5. A fraction in [0, 2) keeps the kind
			// SurfaceKindOf reads; 2 would read as kind 4.
			return fraction + 2f * (int)kind;
		}

		public static BelraLixSurfaceKind SurfaceKindOf(float packed)
		{
			// Halving and truncating drops the fraction, e.g. 6.5 -> 3.25 -> 3.
			return (BelraLixSurfaceKind)(int)(packed * 0.5f);
		}


		/// <summary>
		/// The fixed BelraLix shader families.
		/// </summary>
		public static class Shaders
		{
			/// <summary>
			/// Shipped UGUI presentation family.
			/// </summary>
			public const string Ui = "BelraLix/UI";

			/// <summary>
			/// Shipped UGUI paint family.
			/// </summary>
			public const string UiPaint = "BelraLix/UI Paint";

			/// <summary>
			/// Hidden family that captures Canvas pixels.
			/// </summary>
			public const string CanvasCapture = "Hidden/BelraLix/Canvas Capture";

			/// <summary>
			/// Shipped hidden family for the suppressed Canvas pass.
			/// </summary>
			public const string CanvasSuppressed = "Hidden/BelraLix/Canvas Suppressed";

			/// <summary>
			/// UGUI graphic shader for Canvas images.
			/// </summary>
			public const string CanvasImage = "BelraLix/Canvas Image";

			/// <summary>
			/// Shipped world family.
			/// </summary>
			public const string World = "BelraLix/World";

			/// <summary>
			/// Shipped world family lit by URP main lights.
			/// </summary>
			public const string WorldLit = "BelraLix/World Lit";

			/// <summary>
			/// Shipped world family lit by the HDRP main directional light.
			/// </summary>
			public const string WorldLitHdrp = "BelraLix/World Lit HDRP";

			public static Shader Find(string shaderName)
			{
				// The settings reference is tried first because Shader.Find only sees shaders
				// included in the build. The result is null when neither lookup finds the shader.
				Shader shader = BelraLixSettings.FindShader(shaderName);
				return shader != null ? shader : Shader.Find(shaderName);
			}

			/// <summary>
			/// Same lookup as Find, but a missing shader throws instead of returning null.
			/// </summary>
			public static Shader Require(string shaderName)
			{
				Shader shader = Find(shaderName);
				if (shader == null)
				{
					throw new InvalidOperationException(
						$"Shader '{shaderName}' is unavailable. BelraLixSettings holds " +
						"the reference that ships it with builds; an empty entry means " +
						"the project excluded it — see Project Settings > BelraLix > Core.");
				}

				return shader;
			}
		}

		#pragma warning disable CA1034
		public static class Menu
		{
			/// <summary>The Unity menubar.</summary>
			public const string Root = "BelraLix";
			/// <summary>
			/// Product segment shared by the Add Component and Tools paths.
			/// </summary>
			internal const string Product = "Core";
			public const string ToolsRoot = "Tools/BelraLix/";
			public const string ProjectSettingsRoot = "Project/BelraLix";
			public const string Settings = ProjectSettingsRoot + "/Core";

			#region Add Component

			internal static class AddComponent
			{
				// Shared prefix of every [AddComponentMenu] path.
				const string P = Root + "/" + Product + "/";

				/// <summary>
				/// nameof keeps each path equal to its constant's name, e.g.
				/// "BelraLix/Core/EventSystemBootstrap".
				/// </summary>
				public const string EventSystemBootstrap =
					P + nameof(EventSystemBootstrap);

				public const string FocusGuard = P + nameof(FocusGuard);
				public const string DraggableRect = P + nameof(DraggableRect);
				public const string WorldPointerRaycaster =
					P + nameof(WorldPointerRaycaster);

				public const string BelraLixRaycaster = P + nameof(BelraLixRaycaster);
				public const string BelraLixCanvasScaler = P + nameof(BelraLixCanvasScaler);
				public const string BelraLixRectMask = P + nameof(BelraLixRectMask);
				public const string PointerRouting = P + nameof(PointerRouting);

				public const string BelraLixInputModule =
					P + nameof(BelraLixInputModule);

				public const string BelraLixEventSystem =
					P + nameof(BelraLixEventSystem);

				public const string BelraLixEventTrigger =
					P + nameof(BelraLixEventTrigger);

				public const string BelraLixPhysicsRaycaster =
					P + nameof(BelraLixPhysicsRaycaster);

				public const string Interactable = P + nameof(Interactable);

				public const string InteractionStateHost =
					P + nameof(InteractionStateHost);

				public const string RightToLeftMirror = P + nameof(RightToLeftMirror);
				public const string AccessibleElement = P + nameof(AccessibleElement);
				public const string Billboard = P + nameof(Billboard);
			}

			#endregion

			#region Palette and Tools

			/// <summary>
			/// The shortcut id the command palette entries register under.
			/// </summary>
			internal static class Palette
			{
				/// <summary>
				/// Root here is Menu.Root, so the id is "BelraLix/Commands".
				/// </summary>
				public const string ShortcutId = Root + "/Commands";
			}

			/// <summary>
			/// Editor tool menu paths under the shared 'Tools/BelraLix/' root.
			/// </summary>
			internal static class Tools
			{
				/// <summary>
				/// Inside Tools, Root names this constant and not Menu.Root: "Tools/BelraLix/Core/".
				/// </summary>
				public const string Root = ToolsRoot + Menu.Product + "/";
				/// <summary>
				/// Entry names are relative to Tools.Root.
				/// </summary>
				public const string LogZones = "Log Zones";
				public const string NoiseGenerator = "Noise Generator";
				public const string PackagePatcher = "Package Patcher";
				public const string AssetsViewer = "Assets Viewer";
			}

			#endregion
		}
		#pragma warning restore CA1034
	}
}
