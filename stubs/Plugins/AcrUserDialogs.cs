// Stand-in for Acr.UserDialogs (6.x shape): native dialogs, toasts and the loading indicator, shown on the text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void ShowSuccess(string message, int timeoutMillis = 2000);
        void ShowError(string message, int timeoutMillis = 2000);
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ScreenDialogs();

        // The text screen needs no activity to show dialogs on.
        public static void Init(Android.App.Activity activity) { }
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public System.Drawing.Color? BackgroundColor { get; set; }
        public System.Drawing.Color? MessageTextColor { get; set; }
        public ToastConfig SetDuration(TimeSpan duration) { Duration = duration; return this; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, object icon = null) { Text = text; Action = action; }
        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetConfig SetTitle(string title) { Title = title; return this; }
        public ActionSheetConfig Add(string text, Action action) { Options.Add(new ActionSheetOption(text, action)); return this; }
        public ActionSheetConfig SetCancel(string text) { Cancel = new ActionSheetOption(text); return this; }
    }

    class ScreenDialogs : IUserDialogs
    {
        sealed class Nothing : IDisposable { public void Dispose() { } }

        static string Line(string kind, string title, string message) => title == null ? $"{kind}: {message}" : $"{kind}: {title} / {message}";

        public void ShowLoading(string title = null) => Screen.Loading(title ?? "");
        public void HideLoading() => Screen.Loading(null);

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
            // Disposing the result does nothing here, whereas Acr.UserDialogs closes the open
            // dialog when its returned handle is disposed.
            return new Nothing();
        }

        public Task AlertAsync(string message, string title = null, string okText = null) =>
            Screen.Ask(Line("Alert", title, message), okText ?? "OK");

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var ok = okText ?? "OK";
            return await Screen.Ask(Line("Confirm", title, message), ok, cancelText ?? "Cancel") == ok;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Pick(config);
            return new Nothing();
        }

        // Lists the options and Cancel; the tapped option's action runs on the main thread.
        static async void Pick(ActionSheetConfig config)
        {
            var all = config.Options.ToList();
            if (config.Cancel != null) all.Add(config.Cancel);
            var text = await Screen.Ask("ActionSheet: " + config.Title, all.Select(o => o.Text).ToArray());
            var action = all.FirstOrDefault(o => o.Text == text)?.Action;
            if (action != null) Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            // cancelToken is ignored here, while Acr.UserDialogs dismisses the sheet when that
            // token is cancelled.
            var all = buttons.ToList();
            if (destructive != null) all.Add(destructive);
            if (cancel != null) all.Add(cancel);
            return Screen.Ask("ActionSheet: " + title, all.ToArray());
        }

        /// <summary>
        /// timeoutMillis is ignored and the message is only printed, whereas Acr.UserDialogs hides
        /// its success or error indicator after that time.
        /// </summary>
        public void ShowSuccess(string message, int timeoutMillis = 2000) => Screen.Show("Success: " + message);
        public void ShowError(string message, int timeoutMillis = 2000) => Screen.Show("Error: " + message);

        public IDisposable Toast(ToastConfig cfg)
        {
            // Duration and both colours are ignored here, while Acr.UserDialogs hides the toast
            // once Duration has passed.
            Screen.Show("Toast: " + cfg.Message);
            return new Nothing();
        }
    }
}
