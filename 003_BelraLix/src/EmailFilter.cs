using System;

namespace BelraLix
{
    /// <summary>
    /// Accepts the characters that can take part in an e-mail address, letters and digits, <c>@</c>, <c>.</c>,
    /// <c>-</c>, <c>_</c>, <c>+</c> and <c>%</c>, with at most one <c>@</c>, neither <c>@</c> nor <c>.</c> at the
    /// start and no <c>.</c> directly after the <c>@</c>. It restricts the characters and does not validate the
    /// address.
    /// </summary>
    [Serializable]
    [TypeGroup("Filtering", 0)]
    public sealed class EmailFilter : InputFilterBase
    {
        public override KeyboardType PreferredKeyboardType => KeyboardType.EmailAddress;

        public override bool Allows(in EditProposal proposal)
        {
            var document = proposal.Document;
            var inserted = proposal.Inserted;
            var hasAtSign = DocumentContains(proposal, '@');

            var replaced = proposal.ReplacedRange.start;
            for (var index = 0; index < inserted.Length; index++)
            {
                var character = inserted[index];
                // This is where the character will land in the document. For example, inserting
                // "ab" over a range starting at 3 puts 'b' at 4.
                var position = replaced + index;
                if ((character >= 'a' && character <= 'z') || (character >= 'A' && character <= 'Z') || (character >= '0' && character <= '9'))
                {
                    continue;
                }

                if (character == '@')
                {
                    // This refuses a second '@', whether it is already in the document or earlier
                    // in this insertion.
                    if (hasAtSign || position == 0)
                    {
                        return false;
                    }

                    hasAtSign = true;
                }
                else if (character == '.')
                {
                    if (position == 0)
                    {
                        return false;
                    }

                    // Inside the insertion this checks the previous inserted character, and
                    // otherwise the document character just before the replaced range.
                    if (index > 0 ? inserted[index - 1] == '@' : replaced > 0 && document.GetCodepointAt(replaced - 1) == '@')
                    {
                        return false;
                    }
                }
                else if (character != '-' && character != '_' && character != '+' && character != '%')
                {
                    return false;
                }
            }

            // An empty insertion, such as a deletion, always passes.
            return true;
        }
    }
}
