using System;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Drives a <see cref="UniTextBase"/> from a <see cref="DocumentSource"/>: loads on enable, reloads
	/// whenever the source or target changes, and cancels an in-flight load when the component is disabled.
	/// </summary>
	/// <remarks>
	/// The component owns the loading lifecycle and hands each finished document to the text.
	/// <c>[ExecuteAlways]</c> drives the loading in the editor as well as at runtime.
	/// </remarks>
	[ExecuteAlways]
	[DisallowMultipleComponent]
	[AddComponentMenu("BelraLix/UniText/UniTextDocumentLoader")]
	public sealed partial class UniTextDocumentLoader : MonoBehaviour
	{
		[SerializeField]
		[StateProperty(nameof(ApplyTextChange))]
		[Tooltip("The text that renders the document; found on this object or below it when empty.")]
		private UniTextBase text;

		[SerializeReference]
		[TypeSelector]
		[StateProperty(nameof(ApplySourceChange), Owned = true)]
		[StateLink(nameof(OnSourceChanged))]
		[Tooltip("Where the document comes from.")]
		private DocumentSource source;

		[NonSerialized]
		private IDisposable pending;

		/// <summary>True while a load is in flight.</summary>
		public bool IsLoading => pending != null;

		/// <summary>Raised once a load completes and the text's document has been replaced.</summary>
		public event Action<Rope> Loaded;

		private void OnEnable()
		{
			((IStateLinkGraph)this).RetainStateLinks();
			// A missing target is looked up on this object or below it; assigning it triggers the reload.
			var recovered = text == null ? FindText() : null;
			if (recovered != null)
			{
				// Return here so the reload below does not start a second load on top of the one
				// the assignment causes.
				Text = recovered;
				return;
			}
			ReloadIfLive();
		}

		private void OnDisable()
		{
			// Loads are cancelled while disabled, and ReloadIfLive ignores changes until OnEnable
			// starts a fresh load.
			Cancel();
			((IStateLinkGraph)this).ReleaseStateLinks();
		}

		/// <summary>Starts loading <see cref="Source"/>, cancelling whatever load was already in flight.</summary>
		/// <remarks>
		/// With no source, or an empty one, it only cancels. Throws when there is no text to accept the
		/// document — the property handlers log through <c>Debug.LogException</c>, so a miswiring surfaces
		/// on the offending component instead of killing the frame.
		/// </remarks>
		public void Reload()
		{
			Cancel();
			// With no usable source, the earlier load is still cancelled and the text keeps its
			// current document.
			if (source == null || source.IsEmpty)
				return;
			if (text == null)
				throw new InvalidOperationException(
					$"{nameof(UniTextDocumentLoader)} on '{name}' has no text to load into.");
			// Cancel runs first, so pending only ever holds the handle of the latest load.
			pending = source.Load(text.ScanProfile, Deliver);
		}

		/// <summary>Cancels an in-flight load, leaving the text's current document untouched.</summary>
		public void Cancel()
		{
			pending?.Dispose();
			pending = null;
		}

		private void Deliver(Rope rope)
		{
			// Cleared before the hand-off so IsLoading already reads false inside Loaded handlers.
			pending = null;

			// The text takes ownership of the delivered rope.
			text.SetDocument(rope, takeOwnership: true);
			Loaded?.Invoke(rope);
		}

		// --- feedback loops -------------------------------------------------------------------

		private void ApplyTextChange(UniTextBase previous, UniTextBase current)
		{
			ReloadIfLive();
		}

		// Owned: the source instance belongs to this loader.
		private void ApplySourceChange(DocumentSource previous, DocumentSource current)
		{
			ReloadIfLive();
		}

		// Reconfiguring the source in place reloads as well.
		private void OnSourceChanged(IStateChangeSource _, in StateChange __)
		{
			ReloadIfLive();
		}

		/// <summary>Reloads while enabled; a change recorded while disabled waits for OnEnable.</summary>
		private void ReloadIfLive()
		{
			// The change handlers can fire while the component is disabled or inactive, so nothing
			// loads then.
			if (!isActiveAndEnabled)
				return;
			try
			{
				Reload();
			}
			catch (Exception exception)
			{
				Debug.LogException(exception, this);
			}
		}

		private UniTextBase FindText()
		{
			var self = GetComponent<UniTextBase>();
			// This object is checked first; true also searches inactive children.
			return self != null ? self : GetComponentInChildren<UniTextBase>(true);
		}
	}
}
