using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

// BelraLix
// Core/Cat/Cat.cs -- owns: the Cat zone handle -- exports: CatZone -- depends: UnityEngine, CatZoneRegistry, Cat

namespace BelraLix {
	/// <summary>
	/// A handle for one named toggle-able debug zone; its switch lives in <see cref="CatZoneRegistry"/>.
	/// Hold it in a <c>private readonly CatZone</c> field; call <c>Meow()</c> etc.
	/// Each call checks the zone's switch and logs through <see cref="Debug"/>. The log and warning calls are
	/// ConditionalAttribute-gated on BELRALIX_DEBUG, so they compile out when that symbol is not defined.
	/// Errors are always logged, regardless of the zone's switch.
	/// </summary>
	public readonly struct CatZone {
		/// <summary>
		/// Index of this zone's switch in CatZoneRegistry. The internal constructor means zones can
		/// only be created inside this assembly.
		/// </summary>
		private readonly int index;
		
		
		internal CatZone(int index) { this.index = index; }

		/// <summary>Whether this zone's switch is on right now.</summary>
		public bool Enabled {
			// The registry is read on every access, so toggling a zone affects existing handles
			// immediately. This getter is not conditional.
			[MethodImpl(MethodImplOptions.AggressiveInlining)] get => CatZoneRegistry.IsEnabled(index);
		}
		/// <summary>
		/// When BELRALIX_DEBUG is undefined, the call and the evaluation of its arguments are both
		/// removed.
		/// </summary>
		[Conditional("BELRALIX_DEBUG")]
		public void Meow(object message)                               { if (CatZoneRegistry.IsEnabled(index)) Debug.Log(message); }
		[Conditional("BELRALIX_DEBUG")]
		public void Meow(object message, Object context)               { if (CatZoneRegistry.IsEnabled(index)) Debug.Log(message, context); }
		[Conditional("BELRALIX_DEBUG")]
		public void MeowFormat(string format, params object[] args)    { if (CatZoneRegistry.IsEnabled(index)) Debug.LogFormat(format, args); }
		[Conditional("BELRALIX_DEBUG")]
		public void MeowOnce(string key, string format, params object[] args) {
			// The switch is checked before string.Format, so a disabled zone pays no formatting
			// cost.
			if (!CatZoneRegistry.IsEnabled(index)) return;
			string text = string.Format(format, args);
			if (Cat.OnceShouldLog(key, text)) Debug.Log(text);
		}
		[Conditional("BELRALIX_DEBUG")]
		public void MeowWarn(object message)                           { if (CatZoneRegistry.IsEnabled(index)) Debug.LogWarning(message); }
		[Conditional("BELRALIX_DEBUG")]
		public void MeowWarnFormat(string format, params object[] args){ if (CatZoneRegistry.IsEnabled(index)) Debug.LogWarningFormat(format, args); }
		[Conditional("BELRALIX_DEBUG")]
		public void MeowWarnOnce(string key, string format, params object[] args) {
			if (!CatZoneRegistry.IsEnabled(index)) return;
			string text = string.Format(format, args);
			if (Cat.OnceShouldLog(key, text)) Debug.LogWarning(text);
		}
		/// <summary>
		/// Errors have no Conditional attribute and no switch check, so they log in every build.
		/// </summary>
		public void MeowError(object message)                          { Debug.LogError(message); }
		public void MeowErrorFormat(string format, params object[] args){ Debug.LogErrorFormat(format, args); }
	}
}
