// Stand-in for the phone's screen (not an Android API): the native UI (dialogs, toasts, loading) that the library
// stand-ins show, and the commands the text screen understands. Launcher prints it and answers it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace StandIn
{
    public static partial class Screen
    {
        internal sealed class Dialog { public string Line; public string[] Buttons; public TaskCompletionSource<string> Answer; }

        static readonly object gate = new object();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Passing = new List<string>();
        internal static string LoadingTitle;
        internal static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A passing native line ("Toast: ...", "Browser: ...", "Share: ...", "Playing: ..."), printed once with the next screen.</summary>
        public static void Show(string line) { lock (gate) Passing.Add(line); }

        /// <summary>A native dialog that stays until the user taps one of its buttons; completes with that button's text.</summary>
        public static Task<string> Ask(string line, params string[] buttons)
        {
            var d = new Dialog { Line = line, Buttons = buttons, Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously) };
            lock (gate) Dialogs.Add(d);
            return d.Answer.Task;
        }

        /// <summary>The loading indicator: a title shows "Loading: title", null hides it.</summary>
        public static void Loading(string title) { lock (gate) LoadingTitle = title; }

        /// <summary>Adds a screen command ("name ARGS"); the handler gets the rest of the line and runs on the main loop.</summary>
        public static void AddCommand(string name, Action<string> handler) { lock (gate) Commands[name] = handler; }

        /// <summary>Answers an open dialog (topmost first) with the button named text (exact, then contained); false when none has it.</summary>
        internal static bool Answer(string text)
        {
            Dialog hit = null; string button = null;
            lock (gate)
                foreach (var exact in new[] { true, false })
                    for (int i = Dialogs.Count - 1; i >= 0 && hit == null; i--)
                        foreach (var b in Dialogs[i].Buttons)
                            if (exact ? string.Equals(b, text, StringComparison.OrdinalIgnoreCase) : b.Contains(text, StringComparison.OrdinalIgnoreCase))
                            { hit = Dialogs[i]; button = b; Dialogs.RemoveAt(i); goto done; }
            done:
            hit?.Answer.TrySetResult(button);
            return hit != null;
        }

        /// <summary>The native lines now on screen; passing lines are consumed unless peeking.</summary>
        internal static List<string> NativeLines(bool consume)
        {
            var lines = new List<string>();
            lock (gate)
            {
                foreach (var d in Dialogs) lines.Add(d.Line + " [" + string.Join("] [", d.Buttons) + "]");
                lines.AddRange(Passing);
                if (consume) Passing.Clear();
                if (LoadingTitle != null) lines.Add("Loading: " + LoadingTitle);
            }
            return lines;
        }

        internal static void Reset()
        {
            lock (gate) { Dialogs.Clear(); Passing.Clear(); LoadingTitle = null; }
        }
    }
}

namespace StandIn
{
    /// <summary>A carousel on screen (the CarouselView stand-in implements it): its current item's view, and a swipe.</summary>
    public interface ICarousel
    {
        Xamarin.Forms.View CurrentView { get; }
        bool Swipe(int delta);
    }
}
