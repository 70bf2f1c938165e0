using UnityEngine;

namespace BelraLix;

public sealed partial class UniTextMeshGenerator
{
    /// <summary>The render mode of the current pass, whose atlas drawn rules take their tile from.</summary>
    internal UniTextRenderMode RenderMode;

    /// <summary>The text's base colour in the current pass.</summary>
    internal Color32 BaseColor;

    private void BeginPass(UniTextRenderMode mode, Color32 baseColor)
    {
        RenderMode = mode;
        BaseColor = baseColor;
    }
}
