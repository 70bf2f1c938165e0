using System;

namespace BelraLix
{
    /// <summary>
    /// Accepts letters of any script, apostrophes and hyphens and ordinary spaces. It exists to reject the
    /// characters that a name field should never receive, digits, punctuation and symbols, while remaining
    /// usable for names from any language, including ones that are not written with the Latin alphabet. Tabs
    /// and line separators are rejected, leaving ordinary spaces as the only gap character.
    /// </summary>
    [Serializable]
    [TypeGroup("Filtering", 0)]
    public sealed class NameFilter : InputFilterBase
    {
        public override bool Allows(in EditProposal proposal)
        {
            var inserted = proposal.Inserted;
            var index = 0;
            while (index < inserted.Length)
            {
                // This decodes whole codepoints and advances by their width, so a letter made of
                // several code units is judged as one.
                var codepoint = (int)UnicodeData.DecodeAt(inserted, index, out var width);
                index += width;
                // 0x2019 is the typographic apostrophe, accepted alongside the plain one.
                if (!UnicodeData.IsLetter(codepoint) && codepoint != ' ' && codepoint != '-' && codepoint != '\'' && codepoint != 0x2019)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
