using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix {
    /// <summary>
    /// One shader input: its asset name, whether the default profile keeps it
    /// in the build, and the folder its sources stage in when a profile leaves
    /// it out; a null folder keeps the root.
    /// </summary>
    public readonly struct BelraLixShaderRequest {
        public readonly string Name;
        public readonly bool Included;
        public readonly string StagingFolder;

        public BelraLixShaderRequest(string name, bool included = true, string stagingFolder = null) {
            Name = name;
            Included = included;
            StagingFolder = stagingFolder;
        }
    }

    /// <summary>
    /// Shared materials built on the bundled shaders, created once and reused
    /// everywhere.
    /// </summary>
    public static class BelraLixMaterials {
        /// <summary>
        /// Two bands of Tiers.Length: plain, then dithered. With 4 tiers, dithered tier 1 sits at
        /// index 5.
        /// </summary>
        private static readonly Material[] ui = new Material[2 * BelraLixShaderVariants.Tiers.Length];
        private static readonly Material[] uiPaint = new Material[2];
        /// <summary>
        /// Three bands: unlit, unlit dithered, lit. Under HDRP every lit slot holds the one
        /// material stored at index 2 × Tiers.Length.
        /// </summary>
        private static readonly Material[] world = new Material[3 * BelraLixShaderVariants.Tiers.Length];
        private static Material canvasImage;
        private static Mesh warmUpQuad;

        /// <summary>
        /// <paramref name="rampDither"/> dithers the tier's ramp sampling where
        /// the tier supports it.
        /// </summary>
        public static Material Ui(BelraLixSurfaceTier tier, bool rampDither = false) {
            // A dither request on a tier without support falls back to the plain material, so no
            // extra material is created.
            bool dither = Dithers(tier, rampDither);
            ref Material slot = ref ui[(dither ? BelraLixShaderVariants.Tiers.Length : 0) + (int)tier];
            if (slot == null) slot = Create(BelraLixCore.Shaders.Require("BelraLix/UI"), "BelraLix UI", tier, dither);
            return slot;
        }

        /// <summary>
        /// The paint variant of the UI material, optionally with ramp dithering.
        /// </summary>
        public static Material UiPaint(bool rampDither = false) {
            // Slot 0 is plain and slot 1 is dithered.
            ref Material slot = ref uiPaint[rampDither ? 1 : 0];
            if (slot != null) return slot;
            slot = Create(BelraLixCore.Shaders.Require("BelraLix/UI Paint"),
                rampDither ? "BelraLix UI Paint Dithered" : "BelraLix UI Paint");
            if (rampDither) slot.EnableKeyword("BELRALIX_RAMP_DITHER");
            return slot;
        }

        /// <summary>
        /// The canvas blit's material.
        /// </summary>
        public static Material CanvasImage => canvasImage != null ? canvasImage
            : canvasImage = Create(BelraLixCore.Shaders.Require("BelraLix/Canvas Image"), "Canvas image");

        /// <summary>
        /// <paramref name="rampDither"/> selects distinct material variants of
        /// the unlit shader, exactly as in <see cref="Ui"/>. Lit ignores it.
        /// </summary>
        public static Material World(bool lit, BelraLixSurfaceTier tier, bool rampDither = false) {
            int tiers = BelraLixShaderVariants.Tiers.Length;
            int hdrpSlot = 2 * tiers;
            // The lit path never dithers, so rampDither never picks a lit slot.
            bool dither = !lit && Dithers(tier, rampDither);
            ref Material slot = ref world[(lit ? hdrpSlot : dither ? tiers : 0) + (int)tier];
            if (slot != null) return slot;
            if (!lit) return slot = Create(BelraLixCore.Shaders.Require("BelraLix/World"), "BelraLix World", tier, dither);
            // Under HDRP one shared lit material serves every surface tier.
            if (!BelraLixRenderPipeline.IsHdrp)
                return slot = Create(BelraLixCore.Shaders.Require("BelraLix/World Lit"), "BelraLix World Lit", tier, false);
            // The shared material lives in the first lit slot and is validated once, when it is
            // created.
            ref Material shared = ref world[hdrpSlot];
            if (shared == null) {
                shared = Create(BelraLixCore.Shaders.Require("BelraLix/World Lit HDRP"), "BelraLix World Lit");
                BelraLixRenderPipeline.ValidateHdrpMaterial(shared);
            }
            // The tier's own slot aliases the shared material, so later calls return early.
            return slot = shared;
        }

        /// <summary>
        /// <para>
        /// <b><i>Side effects:</i></b> Draws that force shader compilation on a
        /// scratch render target. Call only from warm-up paths.
        /// </para>
        /// Warms the UI materials of the given tiers without ramp dithering.
        /// </summary>
        public static void WarmUpUi(params BelraLixSurfaceTier[] tiers) => WarmUpUi(false, tiers);

        /// <summary>
        /// Warms the UI materials of the given tiers; <paramref name="rampDither"/>
        /// selects the dithered variants. Throws when a tier needs a shader
        /// feature the current profile leaves out.
        /// </summary>
        public static void WarmUpUi(bool rampDither, params BelraLixSurfaceTier[] tiers) {
            BelraLixShaderFeature enabled = BelraLixSettings.ShaderFeatures;
            foreach (BelraLixSurfaceTier tier in tiers) {
                BelraLixShaderFeature required = BelraLixShaderVariants.Tiers[(int)tier].Features;
                // Zero means the tier needs no feature. With several required bits, one enabled
                // bit is enough to pass.
                if (required != 0 && (enabled & required) == 0)
                    throw new ArgumentException($"{tier} draws surfaces the shader profile {enabled} leaves out of the build.", nameof(tiers));
            }

            // The tiny target holds only the draws; just the shader compilation matters. The check
            // above runs first, so a throw allocates nothing.
            RenderTexture target = RenderTexture.GetTemporary(4, 4, 24, RenderTextureFormat.Default);
            var commands = new CommandBuffer { name = "BelraLix warm-up" };
            commands.SetRenderTarget(target);
            // Identity matrices let the quad's -1 to 1 coordinates fill the target directly as
            // clip space.
            commands.SetViewProjectionMatrices(Matrix4x4.identity, Matrix4x4.identity);
            // Ui creates any missing material, so warming also fills the cache.
            foreach (BelraLixSurfaceTier tier in tiers) commands.DrawMesh(WarmUpQuad, Matrix4x4.identity, Ui(tier, rampDither));
            // Runs at once, outside any camera, so compilation happens inside this call.
            Graphics.ExecuteCommandBuffer(commands);
            commands.Release();
            RenderTexture.ReleaseTemporary(target);
        }

        // Warm-up geometry: a full-target quad at z = 0.5 with tangents,
        // colors and four UV channels.
        private static Mesh WarmUpQuad {
            get {
                if (warmUpQuad != null) return warmUpQuad;
                var mesh = new Mesh { name = "BelraLix warm-up quad", hideFlags = HideFlags.HideAndDontSave };
                // z = 0.5 keeps the vertices inside the clip depth range, so they are not culled.
                mesh.SetVertices(new[] {
                    new Vector3(-1, -1, 0.5f), new Vector3(-1, 1, 0.5f),
                    new Vector3(1, 1, 0.5f), new Vector3(1, -1, 0.5f)
                });
                var tangent = new Vector4(1, 0, 0, -1);
                mesh.SetTangents(new[] { tangent, tangent, tangent, tangent });
                var white = new Color32(255, 255, 255, 255);
                mesh.SetColors(new[] { white, white, white, white });
                // Each channel is set as four-component zeros, so the layout matches shaders that
                // read all four UV channels.
                for (int channel = 0; channel < 4; channel++) mesh.SetUVs(channel, new Vector4[4]);
                mesh.SetTriangles(new[] { 0, 1, 2, 2, 3, 0 }, 0);
                mesh.UploadMeshData(true);
                return warmUpQuad = mesh;
            }
        }

        /// <summary>Whether dithering was asked for and the tier supports it.</summary>
        private static bool Dithers(BelraLixSurfaceTier tier, bool rampDither) => rampDither && BelraLixShaderVariants.Tiers[(int)tier].RequiresCapabilityAtlas;

        private static Material Create(Shader shader, string materialName, BelraLixSurfaceTier tier, bool dithered) {
            string keyword = BelraLixShaderVariants.Tiers[(int)tier].Keyword;
            // The tier suffix and keyword apply only when the tier names a keyword; otherwise the
            // base name is used as is.
            if (keyword != null) materialName = $"{materialName} {tier}";
            Material material = Create(shader, dithered ? materialName + " Dithered" : materialName);
            if (keyword != null) material.EnableKeyword(keyword);
            if (dithered) material.EnableKeyword("BELRALIX_RAMP_DITHER");
            return material;
        }

        private static Material Create(Shader shader, string materialName) {
            var material = new Material(shader);
            // HideAndDontSave keeps these shared materials out of saved scenes and alive across
            // scene loads; nothing here destroys them.
            material.hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
            material.name = materialName;
            return material;
        }
    }
}
