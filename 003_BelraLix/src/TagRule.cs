using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace BelraLix
{
	/// <summary>
	/// Recognizes and emits a restricted XML-like tag such as <c>&lt;name&gt;</c>.
	/// </summary>
	[Serializable]
	[TypeGroup("Tags", 0)]
	[TypeDescription("Activates the modifier using an XML-like tag with a configurable name.")]
	public partial class TagRule : TagParseRule
	{
		/// <summary>
		/// Fallback values for slots the tag's value leaves empty; the tag wins. Empty keeps the modifier defaults.
		/// </summary>
		[Tooltip("Fallback values for slots the tag's value leaves empty; the tag wins. Empty keeps the modifier defaults.")]
		[StateProperty("NotifyChanged")]
		[SerializeField, DefaultParameter] private string defaultParameter;

		/// <summary>
		/// Tag name matched without angle brackets.
		/// </summary>
		[Tooltip("Tag name matched without angle brackets.")]
		[FormerlySerializedAs("tagName")]
		[StateProperty("NotifyChanged")]
		[SerializeField] private string tag = "tag";

		/// <summary>
		/// Creates the default tag rule.
		/// </summary>
		public TagRule()
		{
		}

		/// <summary>
		/// Creates a tag rule with a custom tag name.
		/// </summary>
		/// <param name="tagName">Tag name matched without angle brackets.</param>
		public TagRule(string tagName)
		{
			// Stored as given, without checking for null or empty.
			tag = tagName;
		}

		/// <summary>
		/// Gets the stable definition name.
		/// </summary>
		public string Name => tag;

		/// <summary>
		/// Gets the tag name used by the rule.
		/// </summary>
		public override string TagName => tag;

		/// <inheritdoc />
		public override string ToString()
		{
			// A null or empty tag shows as "Tag" rather than "Tag []".
			return string.IsNullOrEmpty(tag) ? "Tag" : $"Tag [{tag}]";
		}

		/// <inheritdoc />
		public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			// Record the count before matching so only ranges this call appends get the fallback
			// values; ranges from earlier matches stay as they are.
			int start = results.Count;
			int elementEnd = base.TryMatch(text, index, results);
			ApplyDefaults(results, start);
			return elementEnd;
		}

		/// <inheritdoc />
		public override void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
		{
			// As in TryMatch, only ranges appended by the base finalization get defaults, counted
			// from here.
			int start = results.Count;
			base.Finalize(text, results);
			ApplyDefaults(results, start);
		}

		/// <summary>
		/// Covers ranges from fromIndex to the end; if fromIndex equals Count, nothing changes.
		/// </summary>
		private void ApplyDefaults(PooledList<ParsedRange> results, int fromIndex)
		{
			for (int i = fromIndex; i < results.Count; i++)
			{
				results[i].SetDefaultParameter(defaultParameter);
			}
		}
	}
}
