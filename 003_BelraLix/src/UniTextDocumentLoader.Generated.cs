using System;

namespace BelraLix
{
	// The generated half of UniTextDocumentLoader: the state properties of its two fields, each
	// setter running the field's change handler, and the state link that forwards the source's own
	// changes to OnSourceChanged while the links are retained.
	public sealed partial class UniTextDocumentLoader : IStateLinkGraph
	{
		[NonSerialized] private int __lsStateLinkRetainCount;
		[NonSerialized] private bool __lsStateLinkTraversalActive;
		[NonSerialized] private IStateChangeSource __lsStateLinkSource_source;
		[NonSerialized] private StateChangedHandler __lsStateLinkHandler_source;

		[System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public UniTextBase Text
		{
			get => text;
			set
			{
				if (ReferenceEquals(text, value)) return;
				var previous = text;
				text = value;
				ApplyTextChange(previous, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public DocumentSource Source
		{
			get => source;
			set
			{
				if (ReferenceEquals(source, value)) return;
				var previous = source;
				source = value;
				// The link follows the new source while the links are retained.
				if (__lsStateLinkRetainCount != 0) __LS_SetStateLink_source(true);
				ApplySourceChange(previous, value);
			}
		}

		private void __LS_SetStateLink_source(bool retained)
		{
			var newSource = retained ? source : null;
			if (ReferenceEquals(__lsStateLinkSource_source, newSource)) return;
			var previousSource = __lsStateLinkSource_source;
			if (previousSource != null)
			{
				previousSource.Changed -= __lsStateLinkHandler_source;
				if (previousSource is IStateLinkGraph previousGraph) previousGraph.ReleaseStateLinks();
			}
			__lsStateLinkSource_source = null;
			if (newSource == null) return;
			if (newSource is IStateLinkGraph nextGraph) nextGraph.RetainStateLinks();
			__lsStateLinkSource_source = newSource;
			__lsStateLinkHandler_source ??= OnSourceChanged;
			newSource.Changed += __lsStateLinkHandler_source;
		}

		void IStateLinkGraph.RetainStateLinks()
		{
			if (__lsStateLinkTraversalActive)
				throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
			__lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
			if (__lsStateLinkRetainCount != 1) return;
			__lsStateLinkTraversalActive = true;
			try { __LS_SetStateLink_source(true); }
			catch
			{
				__lsStateLinkRetainCount = 0;
				__LS_SetStateLink_source(false);
				throw;
			}
			finally { __lsStateLinkTraversalActive = false; }
		}

		void IStateLinkGraph.ReleaseStateLinks()
		{
			if (__lsStateLinkTraversalActive)
				throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
			if (__lsStateLinkRetainCount == 0)
				throw new InvalidOperationException("State links cannot be released without a matching retain.");
			if (--__lsStateLinkRetainCount != 0) return;
			__lsStateLinkTraversalActive = true;
			try { __LS_SetStateLink_source(false); }
			finally { __lsStateLinkTraversalActive = false; }
		}

		int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource changed, ref IStateMemberReplay target)
		{
			if (sourceRoot is UniTextDocumentLoader other && other.source is IStateLinkGraph sourceGraph && source is IStateLinkGraph ownGraph)
				return ownGraph.FindStateGraphTargets(sourceGraph, changed, ref target);
			return 0;
		}
	}
}
