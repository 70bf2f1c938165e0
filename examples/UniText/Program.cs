using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Examples
{
    /// <summary>
    /// UniText on the Unity stand-in: a text showing markup, an input field with an integer filter (typed into,
    /// copied from and pasted into) and a dropdown whose option is picked. Prints what UniText did.
    /// </summary>
    public static class Program
    {
        const string Fonts = "/usr/share/fonts/truetype/dejavu/";

        public static void Main()
        {
            Host.Start();
            var events = new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var fonts = new FontStack
            {
                families = new[] { new FontFamily { name = "DejaVu Sans", fonts = new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" }
                    .Select(file => UniTextFont.CreateFontAsset(File.ReadAllBytes(Fonts + file), 0, out _)).ToArray() } },
            };

            // Markup: the styles pair a rule with the modifiers its ranges turn on.
            UniText label = Text(canvas.transform, "Label", new Vector2(240f, 200f), fonts);
            label.StyleList.Add(new UniTextStyle(new TagRule("b"), new BoldModifier()));
            label.StyleList.Add(new UniTextStyle(new TagRule("color"), new ColorModifier()));
            label.RefreshStyles();
            label.Text = "Plain, <b>bold</b> and <color=#ff0000>red</color> words wrap into the lines of the box";
            Host.Frame();
            for (int l = 0; l < label.Buffers.lines.count; l++)
            {
                var range = label.Buffers.lines[l].range;
                string line = string.Concat(Enumerable.Range(range.start, range.length).Select(i => char.ConvertFromUtf32(label.Buffers.codepoints[i])));
                Console.WriteLine($"line {l}: \"{line}\" at y {label.Buffers.lines[l].top:0.#}");
            }

            // An input field that takes digits only: typed through the keyboard, then copied from and pasted into.
            UniText fieldText = Text(canvas.transform, "Field", new Vector2(300f, 40f), fonts);
            fieldText.gameObject.AddComponent<UniTextSelectable>();
            var field = fieldText.gameObject.AddComponent<UniTextEditable>();
            field.AddBehavior(new IntegerFilter());
            field.ValueChanged += value => Console.WriteLine("field value: " + value);
            field.Focus();
            InputStandIn.TypeText("12a3");
            Host.Frame();
            field.Selectable.Select(0, 2);
            new CopyCommand().Execute(new TextCommandContext(field.Selectable));
            Console.WriteLine("copied: " + UniTextClipboard.GetText());
            field.Selectable.Select(field.Selectable.CodepointCount, field.Selectable.CodepointCount);
            new PasteCommand().Execute(new TextCommandContext(field.Selectable));
            Console.WriteLine("field text: " + field.Text);

            // A dropdown: its list is made from the template when shown, and a click on an item picks its option.
            UniTextDropdown dropdown = Dropdown(canvas.transform, fonts);
            dropdown.OnValueChanged.AddListener(value => Console.WriteLine("dropdown value: " + value + " (" + dropdown.CaptionText.Text + ")"));
            dropdown.Show();
            Host.Frame();
            UniTextDropdownItem third = dropdown.GetComponentsInChildren<UniTextDropdownItem>().Where(item => item.name.StartsWith("Item ")).ElementAt(2);
            ExecuteEvents.Execute(third.gameObject, new PointerEventData(events), ExecuteEvents.pointerClickHandler);
        }

        static UniText Text(Transform parent, string name, Vector2 size, FontStack fonts)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = size;
            var text = go.AddComponent<UniText>();
            text.FontStack = fonts;
            text.FontSize = 20f;
            return text;
        }

        static GameObject Ui(string name, Transform parent, Vector2 size, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = size;
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        // The dropdown as a scene holds it: a caption, an inactive list template (a canvas with a group and a raycaster
        // around one item with a toggle and a label) and an inactive blocker.
        static UniTextDropdown Dropdown(Transform canvas, FontStack fonts)
        {
            GameObject root = Ui("Dropdown", canvas, new Vector2(160f, 30f));
            root.SetActive(false);
            UniText caption = Text(root.transform, "Caption", new Vector2(160f, 30f), fonts);
            GameObject template = Ui("Template", root.transform, new Vector2(160f, 150f), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster));
            template.SetActive(false);
            GameObject item = Ui("Item", Ui("Content", template.transform, new Vector2(160f, 150f)).transform, new Vector2(160f, 20f), typeof(Toggle), typeof(UniTextDropdownItem));
            // The item's label is a serialized field, set as the Inspector sets it.
            typeof(UniTextDropdownItem).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(item.GetComponent<UniTextDropdownItem>(), Text(item.transform, "Item Label", new Vector2(160f, 20f), fonts));
            GameObject blocker = Ui("Blocker", canvas, new Vector2(800f, 600f), typeof(Canvas), typeof(GraphicRaycaster), typeof(Image), typeof(Button));
            blocker.GetComponent<Button>().targetGraphic = blocker.GetComponent<Image>();
            blocker.SetActive(false);

            var dropdown = root.AddComponent<UniTextDropdown>();
            dropdown.Template = (RectTransform)template.transform;
            dropdown.BlockerTemplate = blocker.GetComponent<Button>();
            dropdown.CaptionText = caption;
            root.SetActive(true);
            dropdown.AddOptions(new[] { "640 x 480", "1280 x 720", "1920 x 1080" });
            return dropdown;
        }
    }
}
