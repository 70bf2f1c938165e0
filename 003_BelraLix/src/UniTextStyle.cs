using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A markup rule paired with the modifiers its ranges turn on, such as a &lt;b&gt; tag with a
    /// bold modifier. A style without a rule applies its modifiers to the whole text, with its parameter.
    /// </summary>
    [Serializable]
    public sealed class UniTextStyle
    {
        [SerializeReference] public ParseRule rule;
        [SerializeReference] public List<BaseModifier> modifiers = new List<BaseModifier>();
        /// <summary>The parameter a style without a rule hands its modifiers over the whole text.</summary>
        [NonSerialized] internal string parameter;

        public UniTextStyle()
        {
        }

        public UniTextStyle(ParseRule rule, params BaseModifier[] modifiers)
        {
            this.rule = rule;
            this.modifiers = new List<BaseModifier>(modifiers);
        }
    }
}
