// Stand-in for UnityEngine.UIElements.Painter2D and LineCap (UI Toolkit, Unity engine core module); written from
// Unity's documentation and this project's callers, not Unity's code. The painter keeps its stroke and fill settings;
// the paths it is given are drawn nowhere.
namespace UnityEngine.UIElements
{
    public enum LineCap { Butt = 0, Round = 1 }

    public class Painter2D
    {
        public Color strokeColor { get; set; } = new Color(0f, 0f, 0f, 1f);
        public Color fillColor { get; set; } = new Color(0f, 0f, 0f, 1f);
        public float lineWidth { get; set; } = 1f;
        public LineCap lineCap { get; set; } = LineCap.Butt;

        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void ClosePath() { }
        public void Stroke() { }
        public void Fill() { }
    }
}
