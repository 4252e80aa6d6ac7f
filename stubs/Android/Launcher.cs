// Stand-in for Android's launcher and the user's finger (not an Android API): runs the activity lifecycle, prints the
// text screen and carries out the screen commands (tap, type, back, swipe, push, open-push, open, pause, resume, quit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Android.App;
using Xamarin.Forms;

namespace StandIn
{
    public static class Launcher
    {
        static Activity activity;
        static MainLoop loop;
        static readonly TimeSpan Cap = TimeSpan.FromSeconds(20);

        /// <summary>True after `quit`.</summary>
        public static bool Quit { get; private set; }

        /// <summary>Starts the app as Android does (create, OnCreate(null), OnStart, OnResume), tearing down any previous run.</summary>
        public static void Start(Func<Activity> create)
        {
            if (activity != null) { try { loop.Invoke(() => { activity.Pause(); activity.Stop(); }); } catch { } }
            Screen.Reset();
            HeadlessPlatform.Reset();
            Quit = false;
            loop = MainLoop.Restart();
            loop.Invoke(() => { activity = create(); activity.Create(null); activity.Start(); activity.Resume(); });
            loop.WaitIdle(Cap);
        }

        /// <summary>Runs one screen command, waits until the app is idle and returns the screen.</summary>
        public static string Do(string command)
        {
            command = command.Trim();
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command[..space];
            var rest = space < 0 ? "" : command[(space + 1)..].Trim();
            // open-push calls only OnNewIntent, whereas Android pauses the activity before a new
            // intent and resumes it afterwards, so here no pause or resume callbacks run around
            // it; open calls the app's navigation service directly and delivers no intent at all.
            Action act = verb.ToLowerInvariant() switch
            {
                "tap" => () => Tap(rest),
                "type" => () => TypeInto(rest),
                "back" => Back,
                "swipe" => () => Swipe(rest),
                "open-push" => () => activity.NewIntent(new Android.Content.Intent { Extras = Extras(rest) }),
                "open" => () => Open(rest),
                "pause" => () => { activity.Pause(); activity.Stop(); },
                "resume" => () => { activity.Restart(); activity.Start(); activity.Resume(); },
                "quit" => () => { activity.Pause(); activity.Stop(); Quit = true; },
                "" => () => { },
                _ => Screen.Commands.TryGetValue(verb, out var handler) ? () => handler(rest) : throw new ArgumentException("unknown command: " + verb),
            };
            loop.Invoke(act);
            return Settle();
        }

        /// <summary>The screen now (waits for idle first).</summary>
        public static string Text => Settle();

        /// <summary>Waits (at most seconds) until the screen contains text; returns the screen.</summary>
        public static string WaitFor(string text, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            while (!(screen = Peek()).Contains(text) && DateTime.UtcNow < end) System.Threading.Thread.Sleep(100);
            return Settle();
        }

        /// <summary>The interactive loop: prints the screen after start and after each command (an empty line prints it again); ends on quit or end of input.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Text);
            string line;
            while (!Quit && (line = input.ReadLine()) != null)
            {
                try { output.WriteLine(Do(line)); }
                catch (Exception e) { output.WriteLine("! " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
                output.Flush();
            }
        }

        static string Settle()
        {
            for (int i = 0; i < 3; i++)
            {
                loop.WaitIdle(Cap);
                bool laidOut = false;
                loop.Invoke(() => laidOut = HeadlessPlatform.Refresh());
                if (!laidOut) break;
            }
            return Render(consume: true);
        }

        static string Peek() => Render(consume: false);

        static string Render(bool consume)
        {
            string text = null;
            loop.Invoke(() =>
            {
                var sb = new StringBuilder();
                var page = HeadlessPlatform.CurrentPage;
                if (page != null) sb.Append("== ").Append(page.GetType().Name).Append(" \"").Append(page.Title).Append("\"\n");
                foreach (var item in Items(page)) sb.Append(item.Line).Append('\n');
                foreach (var l in Screen.NativeLines(consume)) sb.Append(l).Append('\n');
                text = sb.ToString();
            });
            return text;
        }

        // ---- what is on screen ----

        sealed class Item
        {
            public string Line;          // printed line
            public string[] Keys;        // texts `tap`/`type` match
            public object Target;        // Element, ToolbarItem, or (ListView, index)
            public ListView List; public int Row = -1; public Cell Cell;
        }

        static List<Item> Items(Page page)
        {
            var items = new List<Item>();
            if (page == null) return items;
            Walk(page, items, "", null);
            for (Element e = page; e != null; e = e.Parent)
            {
                if (e is FlyoutPage f) // the action bar's drawer toggle
                    items.Add(new Item { Line = "Toolbar: Drawer", Keys = new[] { "Drawer" }, Target = f });
                if (e is Page p)
                    foreach (var t in p.ToolbarItems)
                    {
                        var name = string.IsNullOrEmpty(t.Text) ? ImageName(t.IconImageSource) : t.Text;
                        if (!string.IsNullOrEmpty(t.Text) && t.IconImageSource != null) name += " [" + ImageName(t.IconImageSource) + "]"; // Android shows the icon
                        items.Add(new Item { Line = "Toolbar: " + name, Keys = new[] { t.Text, ImageName(t.IconImageSource) }, Target = t });
                    }
            }
            return items;
        }

        static void Walk(Element e, List<Item> items, string indent, Item row)
        {
            // An element with zero opacity is left off the screen and cannot be found or tapped,
            // although on Android a fully transparent view still takes touches.
            if (e is VisualElement v && (!v.IsVisible || v.Opacity <= 0)) return;
            void Add(string line, params string[] keys) =>
                items.Add(new Item { Line = indent + line, Keys = keys, Target = e, List = row?.List, Row = row?.Row ?? -1, Cell = row?.Cell });
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText?.ToString() ?? l.Text;
                    if (!string.IsNullOrEmpty(text)) Add("Label: " + text, text);
                    return;
                case Entry en:
                    Add($"Entry[{en.Placeholder}]: {Secret(en.Text, en.IsPassword)}", en.Placeholder, en.IsPassword ? null : en.Text);
                    return;
                case Editor ed:
                    Add($"Editor[{ed.Placeholder}]: {ed.Text}", ed.Placeholder, ed.Text);
                    return;
                case Button b:
                    var bt = string.IsNullOrEmpty(b.Text) ? ImageName(b.ImageSource) : b.Text.Trim();
                    Add("Button: " + bt, bt);
                    return;
                case ImageButton ib:
                    Add("Button: " + ImageName(ib.Source), ImageName(ib.Source));
                    return;
                case Image im:
                    var src = ImageName(im.Source);
                    if (src != null) Add("Image: " + src, src);
                    return;
                case WebView w:
                    var url = HeadlessPlatform.WebAddress(w);
                    if (url != null) Add("Web: " + url, url);
                    return;
                case ListView list:
                    Rows(list, items, indent);
                    return;
                case ICarousel c:
                    if (c.CurrentView != null) Walk(c.CurrentView, items, indent, row);
                    return;
            }
            foreach (var child in e.LogicalChildren) Walk(child, items, indent, row);
        }

        static void Rows(ListView list, List<Item> items, string indent)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < templated.Count; i++) Row(list, templated[i], i, items, indent);
        }

        static void Row(ListView list, Cell cell, int index, List<Item> items, string indent)
        {
            var row = new Item { List = list, Row = index, Cell = cell };
            int first = items.Count;
            switch (cell)
            {
                case ViewCell vc when vc.View != null: Walk(vc.View, items, indent + "  ", row); break;
                case TextCell tc:
                    items.Add(new Item { Line = indent + "  Label: " + tc.Text, Keys = new[] { tc.Text }, Target = cell, List = list, Row = index, Cell = cell });
                    if (!string.IsNullOrEmpty(tc.Detail)) items.Add(new Item { Line = indent + "  Label: " + tc.Detail, Keys = new[] { tc.Detail }, Target = cell, List = list, Row = index, Cell = cell });
                    if (cell is ImageCell ic) items.Add(new Item { Line = indent + "  Image: " + ImageName(ic.ImageSource), Keys = new[] { ImageName(ic.ImageSource) }, Target = cell, List = list, Row = index, Cell = cell });
                    break;
            }
            if (items.Count > first) items[first].Line = indent + "- " + items[first].Line.Substring(indent.Length + 2);
        }

        static string Secret(string text, bool password) => password && !string.IsNullOrEmpty(text) ? new string('*', text.Length) : text;

        static string ImageName(ImageSource s) => s switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            FontImageSource f => f.Glyph,
            StreamImageSource st => st.GetType().Name + JpegSize(st),
            null => null,
            _ => s.GetType().Name,
        };

        // A JPEG stream shows its size (" 640x480"), read from its frame header, so the screen tells the images apart.
        static string JpegSize(StreamImageSource st)
        {
            try
            {
                using var ms = new MemoryStream();
                using (var stream = st.Stream(default).Result) stream.CopyTo(ms);
                var b = ms.ToArray();
                for (int i = 2; i + 8 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
                    if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3) return $" {b[i + 7] << 8 | b[i + 8]}x{b[i + 5] << 8 | b[i + 6]}";
            }
            catch (Exception) { }
            return "";
        }

        // ---- commands ----

        static Item Find(string text, int n, Func<Item, bool> filter)
        {
            var items = Items(HeadlessPlatform.CurrentPage).Where(filter).ToList();
            var exact = items.Where(i => i.Keys.Any(k => k != null && string.Equals(k.Trim(), text, StringComparison.OrdinalIgnoreCase))).ToList();
            var hits = exact.Count > 0 ? exact : items.Where(i => i.Keys.Any(k => k != null && k.Contains(text, StringComparison.OrdinalIgnoreCase))).ToList();
            return n <= hits.Count ? hits[n - 1] : null;
        }

        static void Tap(string args)
        {
            var (text, n) = SplitCount(args);
            if (Screen.Answer(text)) return;
            var item = Find(text, n, i => true) ?? throw new ArgumentException("nothing to tap: " + text);
            if (item.Target is ToolbarItem t) { if (t.IsEnabled) ((IMenuItemController)t).Activate(); return; }
            if (item.Target is FlyoutPage f) { f.IsPresented = !f.IsPresented; return; }
            // Only IsEnabled on the element or a parent blocks a tap; InputTransparent is never
            // checked, unlike Android, where such an element lets the touch through to what lies
            // beneath it.
            if (item.Target is VisualElement ve && !Enabled(ve)) return;
            switch (item.Target)
            {
                case Button b: b.SendClicked(); return;
                case ImageButton ib: ib.SendClicked(); return;
            }
            // a tap gesture on the element or one of its parents (within the row, if in a list)
            for (var e = item.Target as Element; e != null && e != item.List; e = e.Parent)
                if (e is View view)
                    foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    { g.SendTapped(view); return; }
            if (item.List != null && item.Row >= 0) item.List.NotifyRowTapped(item.Row, item.Cell);
            else if (item.Target is Entry || item.Target is Editor) ((VisualElement)item.Target).Focus();
        }

        static bool Enabled(VisualElement v)
        {
            for (Element e = v; e != null; e = e.Parent) if (e is VisualElement x && !x.IsEnabled) return false;
            return true;
        }

        static void TypeInto(string args)
        {
            var words = args.Split(' ');
            string text = null, value = null;
            Item item = null;
            if (args.StartsWith("\""))
            {
                var end = args.IndexOf('"', 1);
                text = args[1..end]; value = args[(end + 1)..].TrimStart();
                item = Find(text, 1, IsTextInput);
            }
            else
                for (int k = words.Length - 1; k >= 1 && item == null; k--)
                {
                    text = string.Join(" ", words.Take(k)); value = string.Join(" ", words.Skip(k));
                    item = Find(text, 1, IsTextInput);
                }
            // The value is written to Text in one step, without focusing the field and whatever
            // IsEnabled or IsReadOnly say, so Focused and Unfocused never fire; on a device the
            // field must be focused first, and a disabled field takes no input.
            if (item == null) throw new ArgumentException("no entry for: " + args);
            ((InputView)item.Target).Text = value;
        }

        static bool IsTextInput(Item i) => i.Target is Entry || i.Target is Editor;

        static void Back()
        {
            var top = HeadlessPlatform.TopPage;
            if (top == null || top.SendBackButtonPressed()) return;
            if (HeadlessPlatform.ModalCount > 0) HeadlessPlatform.App.MainPage.Navigation.PopModalAsync();
        }

        static void Swipe(string direction)
        {
            var carousel = Items(HeadlessPlatform.CurrentPage).Select(i => FindCarousel(i.Target as Element)).FirstOrDefault(c => c != null)
                ?? throw new ArgumentException("no carousel on screen");
            carousel.Swipe(direction.Trim().ToLowerInvariant() == "right" ? -1 : 1);
        }

        static ICarousel FindCarousel(Element e)
        {
            for (; e != null; e = e.Parent) if (e is ICarousel c) return c;
            return null;
        }

        static Android.OS.Bundle Extras(string json)
        {
            var b = new Android.OS.Bundle();
            using var doc = JsonDocument.Parse(json);
            foreach (var p in doc.RootElement.EnumerateObject())
                b.PutString(p.Name, p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
            return b;
        }

        static void Open(string uri)
        {
            var app = Application.Current;
            var nav = app.GetType().GetProperty("NavigationService", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(app)
                ?? throw new InvalidOperationException("the app has no NavigationService");
            var method = nav.GetType().GetMethods().Concat(nav.GetType().GetInterfaces().SelectMany(i => i.GetMethods()))
                .Where(m => m.Name == "NavigateAsync" && m.GetParameters().FirstOrDefault()?.ParameterType == typeof(string))
                .OrderBy(m => m.GetParameters().Length).First();
            var args = method.GetParameters().Select((p, i) => i == 0 ? uri : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            method.Invoke(nav, args);
        }

        static string Unquote(string s) => s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s[1..^1] : s;

        static (string, int) SplitCount(string s)
        {
            var i = s.LastIndexOf(' ');
            if (i > 0 && int.TryParse(s[(i + 1)..], out var n) && n > 0) return (Unquote(s[..i].Trim()), n);
            return (Unquote(s), 1);
        }
    }
}
