using System;
using UnityEngine;

namespace BelraLix
{
    // The document viewport: which part of a text taller (or, unwrapped, wider) than its window is shown. The
    // position is kept as asked, and read clamped to what the current layout can scroll, so a request made before
    // the first layout, or the end asked for as infinity, holds as the document grows.
    public abstract partial class UniTextBase
    {
        [NonSerialized] private double requestedTop, requestedLeft;
        [NonSerialized] private bool hasViewPosition;
        [NonSerialized] private Rect? declaredWindow;
        [NonSerialized] private Vector2 documentExtent;

        /// <summary>Raised when the part of the document shown moves.</summary>
        public event Action DocumentPositionChanged;

        /// <summary>Raised when a layout changes the document's size.</summary>
        public event Action DocumentGeometryChanged;

        /// <summary>Raised when the visible window is declared again or released.</summary>
        public event Action ViewportChanged;

        /// <summary>Takes the text's own scroll requests (<see cref="ScrollDocumentBy"/>) in place of moving the
        /// viewport directly; a document view sets it.</summary>
        public Action<double, double> ViewportScroll { get; set; }

        /// <summary>Whether a scroll position was set since the document was.</summary>
        public bool HasViewPosition => hasViewPosition;

        /// <summary>The window the text is seen through, in its local units: the declared one, else its rect.</summary>
        public Vector2 ViewportSize => declaredWindow?.size ?? (rectTransform != null ? rectTransform.rect.size : Vector2.zero);

        /// <summary>Document top shown at the window's top, from 0 to <see cref="MaxDocumentTop"/>.</summary>
        public double DocumentTop => Math.Clamp(requestedTop, 0.0, MaxDocumentTop);

        /// <summary>Document left shown at the window's left, from 0 to <see cref="MaxDocumentLeft"/>.</summary>
        public double DocumentLeft => Math.Clamp(requestedLeft, 0.0, MaxDocumentLeft);

        /// <summary>How far the document scrolls down: its laid-out height past the window's content height.</summary>
        public double MaxDocumentTop => Math.Max(0.0, documentExtent.y - (ViewportSize.y - padding.y - padding.w));

        /// <summary>How far unwrapped text scrolls sideways; wrapped text never does.</summary>
        public double MaxDocumentLeft => wordWrap ? 0.0 : Math.Max(0.0, documentExtent.x - (ViewportSize.x - padding.x - padding.z));

        /// <summary>Declares the part of the text's rect that is visible, in its local units.</summary>
        public void DeclareVisibleWindow(Rect window)
        {
            if (declaredWindow == window) return;
            declaredWindow = window;
            ViewportChanged?.Invoke();
        }

        /// <summary>Forgets the declared window; the rect is the window again.</summary>
        public void ReleaseDeclaredWindow()
        {
            if (declaredWindow == null) return;
            declaredWindow = null;
            ViewportChanged?.Invoke();
        }

        /// <summary>Shows the document from the top given; infinity stands for the end.</summary>
        public void ScrollDocumentTo(double top) => SetViewPosition(requestedLeft, top);

        /// <summary>Scrolls by the amounts given, through <see cref="ViewportScroll"/> when one is set.</summary>
        public void ScrollDocumentBy(double dx, double dy)
        {
            if (ViewportScroll != null) ViewportScroll(dx, dy);
            else MoveDocumentViewport(dx, dy);
        }

        /// <summary>Moves the shown part by the amounts given, within what the document can show.</summary>
        public void MoveDocumentViewport(double dx, double dy) =>
            SetViewPosition(Math.Clamp(DocumentLeft + dx, 0.0, MaxDocumentLeft), Math.Clamp(DocumentTop + dy, 0.0, MaxDocumentTop));

        /// <summary>The rect given in <paramref name="from"/>'s local units, as the bounds of its corners in
        /// <paramref name="to"/>'s.</summary>
        public static Rect TransformRectBetween(RectTransform from, Rect rect, RectTransform to)
        {
            if (from == to) return rect;
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity), max = -min;
            for (int i = 0; i < 4; i++)
            {
                var corner = new Vector3(i % 2 == 0 ? rect.xMin : rect.xMax, i < 2 ? rect.yMin : rect.yMax, 0f);
                Vector3 local = to.InverseTransformPoint(from.TransformPoint(corner));
                min = Vector2.Min(min, local);
                max = Vector2.Max(max, local);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private void SetViewPosition(double left, double top)
        {
            hasViewPosition = true;
            double shownTop = DocumentTop, shownLeft = DocumentLeft;
            requestedLeft = left;
            requestedTop = top;
            if (shownTop == DocumentTop && shownLeft == DocumentLeft) return;
            SetDirty(UniTextDirty.Positions);
            DocumentPositionChanged?.Invoke();
        }

        // A new document is shown from no position of its own.
        private void ResetViewPosition()
        {
            requestedTop = requestedLeft = 0.0;
            hasViewPosition = false;
        }

        // After a layout: the document's new size, and the offset the shown position draws the text at (the
        // scroll displacement moves the quads after that).
        private Vector2 CommitDocumentGeometry(Rect bounds)
        {
            double shownTop = DocumentTop, shownLeft = DocumentLeft;
            if (documentExtent != bounds.size)
            {
                documentExtent = bounds.size;
                DocumentGeometryChanged?.Invoke();
                if (shownTop != DocumentTop || shownLeft != DocumentLeft) DocumentPositionChanged?.Invoke();
            }
            return new Vector2((float)-DocumentLeft, (float)DocumentTop);
        }
    }
}
