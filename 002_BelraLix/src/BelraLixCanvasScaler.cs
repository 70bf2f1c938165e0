using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    // Controls how a Canvas is scaled.
    //
    // ConstantPixelSize keeps every UI element a fixed number of pixels, so it
    // gets smaller as the screen gets bigger.  Reference fits a reference
    // resolution to the screen, matching its width, its height or a
    // logarithmic blend of the two, or expanding or shrinking to it.  Physical
    // keeps its displayed size constant in real units.

    public enum CanvasScaleMode : byte
    {
        ConstantPixelSize,
        Reference,
        AdaptToArea,
        Physical
    }

    public enum ReferenceFit : byte
    {
        MatchWidthOrHeight,
        Expand,
        Shrink
    }

    public enum PhysicalUnit : byte
    {
        Platform,
        Point,
        Millimeter,
        Centimeter,
        Inch,
        Pica
    }

    // Sizes the canvas from the device instead of from a single scale number.

    [AddComponentMenu("BelraLix/Core/BelraLixCanvasScaler")]
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public sealed partial class BelraLixCanvasScaler : MonoBehaviour, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
    {
        [StateProperty(nameof(Reapply))]
        [SerializeField, Tooltip("Fixed pixels per unit, a reference resolution fitted to the screen, or a physical length per unit.")]
        CanvasScaleMode mode = CanvasScaleMode.Reference;
        [NumberStateProperty(nameof(Reapply), Min = 0.01)]
        [SerializeField, Tooltip("Pixels per canvas unit. On a world canvas, the pixel density of content rasterized from the canvas scale.")]
        float scale = 1f;
        [StateProperty(nameof(ApplyReferenceResolution))]
        [SerializeField, Tooltip("The resolution the UI is designed for, in pixels.")]
        Vector2 referenceResolution = new Vector2(1920, 1080);
        [NumberStateProperty(nameof(Reapply), Clamp01 = true)]
        [SerializeField, Tooltip("0 matches the width, 1 the height; values between blend the two.")] float match = 0.5f;
        [StateProperty(nameof(Reapply))]
        [SerializeField, Tooltip("Read the reference with its sides swapped, and the match mirrored, on a screen in the other orientation.")]
        bool followOrientation = true;
        [NumberStateProperty(nameof(Reapply), Min = 1)]
        [SerializeField, Tooltip("Dots per inch assumed where the display reports no usable density, as some browsers and devices do.")]
        float fallbackDpi = 96f;

        [StateProperty(nameof(Reapply))]
        [SerializeField,
         Tooltip("Match the width, the height or a blend; Expand to show the whole reference; Shrink to cover the screen with it.")]
        ReferenceFit fit = ReferenceFit.MatchWidthOrHeight;

        [StateProperty(nameof(Reapply))]
        [SerializeField, Tooltip("The physical length one canvas unit stands for.")]
        PhysicalUnit unit = PhysicalUnit.Platform;

        [NumberStateProperty(nameof(Reapply), Min = 0)]
        [SerializeField, Tooltip("Granularity of the scale; 0 keeps it continuous. A step of 1 keeps pixel art on whole pixels.")]
        float step;
        [NumberStateProperty(nameof(Reapply), Min = 0)]
        [SerializeField, Tooltip("Smallest scale the screen may give.")]
        float minScale;
        [NumberStateProperty(nameof(Reapply), Min = 0)]
        [SerializeField, Tooltip("Largest scale the screen may give; 0 sets no limit.")]
        float maxScale;
        [NumberStateProperty(nameof(Reapply), Min = 0.01)]
        [SerializeField, Tooltip("A sprite with this many pixels per unit draws one sprite pixel per canvas unit.")]
        float referencePixelsPerUnit = 100f;
        [NumberStateProperty(nameof(Reapply), Min = 1)]
        [SerializeField, Tooltip("Under a physical length unit, one sprite pixel covers 1/this inch.")]
        float spriteDpi = 96f;

        const float SnapTolerance = 0.0001f;

        [System.NonSerialized] Canvas canvas;
        [System.NonSerialized] TickHandle tick;
        [System.NonSerialized] System.Action settle;
        [System.NonSerialized] System.Action reapply;
        [System.NonSerialized] Vector2 measured;
        [System.NonSerialized] bool stale;

        void OnEnable()
        {
            canvas = GetComponent<Canvas>();
            // The delegate is cached, so the instance removed in OnDisable is the one added, and
            // enabling allocates once.
            Accessibility.InterfaceScaleChanged += reapply ??= Reapply;
            Reapply();
        }

        void OnDisable()
        {
            Accessibility.InterfaceScaleChanged -= reapply;

            // Left on, a canvas off the change list still settles every tick,
            // and a canvas OnDisable never reverted keeps the scale it ended
            // with although it draws nothing.

            CoreLoop.CanvasScaling.Remove(ref tick);

            // A disabled canvas returns to scale 1 and 100 pixels per unit.
            canvas.scaleFactor = 1f;
            canvas.referencePixelsPerUnit = 100f;
        }

        void ApplyReferenceResolution(Vector2 previous, ref Vector2 current)
        {
            // At least 1 on each side keeps the divisions in FitReference finite.
            current = Vector2.Max(current, Vector2.one);
            Reapply();
        }

        void Reapply()
        {
            if(!isActiveAndEnabled)
                return;

            stale = true;
            Settle();
        }

        // Only a root canvas is sized to the screen, and re-derived only when
        // something it measures has changed.

        void Settle()
        {
            var root = canvas.isRootCanvas;

            // A root ConstantPixelSize canvas measures nothing, so it drops off the tick and
            // changes only through Reapply.
            CoreLoop.CanvasScaling.Toggle(ref tick, settle ??= Settle,
                !root || mode != CanvasScaleMode.ConstantPixelSize);

            if(!root)
            {
                // A nested canvas stays stale, so it re-derives at once on becoming a root.
                stale = true;
                return;
            }

            var input = Measure();

            // An unchanged measurement skips the work, so the canvas is not rewritten every tick.
            if(!stale && input == measured)
                return;

            stale = false;
            measured = input;

            var decided = Decide(input);

            // A zero result from an empty surface keeps the current scale.
            if(decided > 0f && decided != canvas.scaleFactor)
                canvas.scaleFactor = decided;

            // A physical unit rescales the sprite density. Millimeters with 100 and 96 dpi give
            // 100 * 25.4 / 96, about 26.46.
            var units = mode == CanvasScaleMode.Physical && unit != PhysicalUnit.Platform &&
                canvas.renderMode != RenderMode.WorldSpace
                    ? referencePixelsPerUnit * UnitsPerInch(unit) / spriteDpi
                    : referencePixelsPerUnit;

            if(canvas.referencePixelsPerUnit != units)
                canvas.referencePixelsPerUnit = units;
        }

        // What a mode computes from: the surface in pixels, or, for Physical,
        // the display density.  ConstantPixelSize and a world canvas report a
        // negative input and keep the plain scale.

        Vector2 Measure()
        {
            if(mode == CanvasScaleMode.ConstantPixelSize || canvas.renderMode == RenderMode.WorldSpace)
                return new Vector2(-1, -1);

            // Physical carries the density in x and 0 in y, so the surface check does not apply to
            // it.
            return mode == CanvasScaleMode.Physical ? new Vector2(Screen.dpi, 0) : canvas.pixelRect.size;
        }

        float Decide(Vector2 input)
        {
            // A world canvas takes nothing from the screen.

            if(canvas.renderMode == RenderMode.WorldSpace)
                return scale;

            var interface_ = Accessibility.InterfaceScale;

            // Negative input gets the accessibility scale with no snapping or limits.
            if(input.x < 0f)
                return scale * interface_;

            float decided;

            if(mode == CanvasScaleMode.Physical)
            {
                var perInch = UnitsPerInch(unit);
                // A reported density of 0 falls back to fallbackDpi.
                decided = GestureMetrics.DpiScale((input.x > 0f ? input.x : fallbackDpi) / perInch, perInch);
            }
            else
            {
                if(input.x <= 0f || input.y <= 0f)
                    return 0f;

                decided = FitReference(input);
            }

            decided = Snap(decided * interface_);
            decided = Mathf.Max(decided, minScale * interface_);

            if(maxScale > 0f)
                decided = Mathf.Min(decided, maxScale * interface_);

            // The limits are multiplied by the accessibility scale and may fall off the step grid,
            // so a scale other than 1 snaps again after clamping.
            return interface_ == 1f ? decided : Snap(decided);
        }

        // Rounds down to a multiple of step, or below step to step divided by
        // a whole number.

        float Snap(float raw)
        {
            if(step <= 0f)
                return raw;

            // Below step the scale becomes step over a whole number, so with step 1 a raw 0.4
            // gives 1/3; at or above step it floors, so 2.7 gives 2. The tolerance keeps a raw
            // 2.99999 from dropping to 2.
            return raw >= step ? Mathf.Floor(raw / step + SnapTolerance) * step :
                step / Mathf.Ceil(step / raw - SnapTolerance);
        }

        float FitReference(Vector2 surface)
        {
            var reference = referenceResolution;
            var match = this.match;

            // The product is negative only when the screen and the reference differ in
            // orientation. A square side on either gives 0 and never swaps.
            if(followOrientation && (surface.x - surface.y) * (reference.x - reference.y) < 0f)
            {
                reference = new Vector2(reference.y, reference.x);
                match = 1f - match;
            }

            var x = surface.x / reference.x;
            var y = surface.y / reference.y;

            switch(fit)
            {
                case ReferenceFit.Expand:
                    // The smaller ratio shows the whole reference.
                    return Mathf.Min(x, y);
                case ReferenceFit.Shrink:
                    // The larger ratio makes the reference cover the screen.
                    return Mathf.Max(x, y);
                default:
                    // This is a geometric blend. A 2560x1080 surface against 1920x1080 gives x
                    // 1.333 and y 1, so match 0.5 yields about 1.155.
                    return Mathf.Pow(x, 1f - match) * Mathf.Pow(y, match);
            }
        }

        static float UnitsPerInch(PhysicalUnit unit) => unit switch
        {
            PhysicalUnit.Point => 72f,
            PhysicalUnit.Millimeter => 25.4f,
            PhysicalUnit.Centimeter => 2.54f,
            PhysicalUnit.Inch => 1f,
            PhysicalUnit.Pica => 6f,
            _ => CanvasUtil.IsMobilePlatform() ? 160f : 96f
        };
    }
}
