// Stand-in for UnityEngine.Scripting.PreserveAttribute and the UnityEngine.Scripting.APIUpdating namespace (Unity engine
// core module); written from Unity's documentation and this project's callers, not Unity's code.
using System;

namespace UnityEngine.Scripting
{
    /// <summary>Keeps code from being stripped from a build; it only marks code here.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
        | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
        | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Scripting.APIUpdating
{
    /// <summary>Marks a type that moved from another namespace, class or assembly; UniText's generated files import the namespace.</summary>
    public sealed class MovedFromAttribute : Attribute { }
}
