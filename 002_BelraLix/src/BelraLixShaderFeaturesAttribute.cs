using System;
using System.Diagnostics;

namespace BelraLix {
    /// <summary>
    /// Declares which optional shader features the attributed class's shaders
    /// compile with. Editor-only: the attribute is kept only in editor builds.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BelraLixShaderFeaturesAttribute : Attribute {
        /// <summary>
        /// Because of Conditional, uses of this attribute compile only where UNITY_EDITOR is
        /// defined, so player builds carry none to reflect on.
        /// </summary>
        public BelraLixShaderFeature Features { get; }

        public BelraLixShaderFeaturesAttribute(BelraLixShaderFeature features) => Features = features;
    }
}
