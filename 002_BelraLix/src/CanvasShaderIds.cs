/*
 * Looks up, once per session, the integer shader property ids that canvas element code uses to set
 * texture, clip rect, mask softness, stencil and color mask state on element materials, so no
 * per-draw lookup by string is needed.
 */
using UnityEngine;

namespace BelraLix {
    /// <summary>
    /// The property ids and keyword by which the canvas element shaders bind
    /// their clip, mask and stencil state.
    /// </summary>
    internal static class CanvasShaderIds {
        /// <summary>
        /// The keyword the element shaders test before their clip rect path.
        /// </summary>
        internal const string ClipRectKeyword = "UNITY_UI_CLIP_RECT";

        /// <summary>
        /// Each id is computed when the class is first touched; Shader.PropertyToID returns the
        /// same int for the same name for the rest of the session.
        /// </summary>
        internal static readonly int MainTexture = Shader.PropertyToID("_MainTex");
        internal static readonly int AlphaTexture = Shader.PropertyToID("_AlphaTex");
        internal static readonly int ExternalAlpha = Shader.PropertyToID("_EnableExternalAlpha");
        internal static readonly int TextureSampleAdd = Shader.PropertyToID("_TextureSampleAdd");
        internal static readonly int ClipRect = Shader.PropertyToID("_ClipRect");
        internal static readonly int MaskSoftnessX = Shader.PropertyToID("_UIMaskSoftnessX");
        internal static readonly int MaskSoftnessY = Shader.PropertyToID("_UIMaskSoftnessY");
        internal static readonly int ScreenParams = Shader.PropertyToID("_ScreenParams");
        internal static readonly int VertexColorAlwaysGammaSpace = Shader.PropertyToID("_UIVertexColorAlwaysGammaSpace");
        internal static readonly int GuiZTestMode = Shader.PropertyToID("unity_GUIZTestMode");
        /// <summary>
        /// The six stencil and color-mask ids from here on match the property names of Unity's
        /// standard UI masking convention.
        /// </summary>
        internal static readonly int Stencil = Shader.PropertyToID("_Stencil");
        internal static readonly int StencilComparison = Shader.PropertyToID("_StencilComp");
        internal static readonly int StencilOperation = Shader.PropertyToID("_StencilOp");
        internal static readonly int StencilReadMask = Shader.PropertyToID("_StencilReadMask");
        internal static readonly int StencilWriteMask = Shader.PropertyToID("_StencilWriteMask");
        internal static readonly int ColorMask = Shader.PropertyToID("_ColorMask");
    }
}
