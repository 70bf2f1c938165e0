using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    /// <summary>
    /// Which render pipeline draws the frame: the built-in one when no pipeline asset is active,
    /// otherwise URP or HDRP by the type of the active asset. The pipeline packages are not
    /// referenced, so the asset is recognised by its type's name, subclasses included; any other
    /// scriptable pipeline is none of the three.
    /// </summary>
    public static class BelraLixRenderPipeline
    {
        private const string UrpAsset = "UniversalRenderPipelineAsset";
        private const string HdrpAsset = "HDRenderPipelineAsset";
        private const string HdrpMaterial = "UnityEngine.Rendering.HighDefinition.HDMaterial";

        public static bool IsBuiltin => GraphicsSettings.currentRenderPipeline == null;

        public static bool IsUrp => Is(UrpAsset);

        public static bool IsHdrp => Is(HdrpAsset);

        /// <summary>
        /// Sets up the keywords and passes HDRP derives from a material's properties, which a
        /// material made at run time does not get by itself; HDRP's HDMaterial.ValidateMaterial
        /// does it. Throws when HDRP is not the active pipeline or its validation cannot be found.
        /// </summary>
        public static void ValidateHdrpMaterial(Material material)
        {
            if (material == null)
                throw new ArgumentNullException(nameof(material));
            if (!IsHdrp)
                throw new InvalidOperationException($"'{material.name}' can only be validated while HDRP is the active pipeline.");

            MethodInfo validate = FindValidate();
            if (validate == null)
                throw new NotSupportedException($"HDRP is active but {HdrpMaterial}.ValidateMaterial(Material) was not found to validate '{material.name}'.");
            validate.Invoke(null, new object[] { material });
        }

        private static bool Is(string assetTypeName)
        {
            RenderPipelineAsset asset = GraphicsSettings.currentRenderPipeline;
            if (asset == null)
                return false;
            // A project's own subclass of the pipeline asset still counts as that pipeline.
            for (Type type = asset.GetType(); type != null; type = type.BaseType)
                if (type.Name == assetTypeName)
                    return true;
            return false;
        }

        private static MethodInfo FindValidate()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(HdrpMaterial, false);
                MethodInfo method = type?.GetMethod("ValidateMaterial", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Material) }, null);
                if (method != null)
                    return method;
            }
            return null;
        }
    }
}
