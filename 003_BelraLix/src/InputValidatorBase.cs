using System;

namespace BelraLix
{
    /// <summary>A behavior that judges a field's whole value; <see cref="AutoValidateBehavior"/> runs the validators.</summary>
    [Serializable]
    public abstract class InputValidatorBase : InputBehavior
    {
        public abstract ValidationState Validate(UniTextEditable editable);
    }
}
