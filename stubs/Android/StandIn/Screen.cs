// Part of the Android stand-in: the phone's screen as text. It reads what is shown (the activity in
// front, the Forms pages with their toolbars, lists and web views, dialogs and action sheets) and
// numbers what can be tapped or typed into.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using AView = Android.Views.View;

namespace StandIn
{
    public class Screen
    {
        static int appsShown;
        readonly StringBuilder text = new StringBuilder();
        readonly List<(string Label, Action Tap, Action<string> Type)> items = new List<(string, Action, Action<string>)>();
        readonly List<(int At, Android.Webkit.WebView View)> webViews = new List<(int, Android.Webkit.WebView)>();
        bool covered;
        bool pageCovered;

        Screen()
        {
        }

        public string Text => text.ToString();

        public int Count => items.Count;

        /// <summary>
        /// Reads the screen: the Forms side on the main thread, then the web pages.
        /// </summary>
        public static Screen Read()
        {
            var screen = new Screen();
            MainThread.Run(screen.ReadNative);
            var parts = screen.Text;
            screen.text.Clear();
            var at = 0;
            screen.covered = screen.pageCovered;
            foreach (var (position, view) in screen.webViews)
            {
                screen.text.Append(parts, at, position - at);
                screen.ReadWeb(view);
                at = position;
            }
            screen.text.Append(parts, at, parts.Length - at);
            return screen;
        }

        /// <summary>
        /// The number of the first item whose label holds the text.
        /// </summary>
        public int Find(string label)
        {
            var index = items.FindIndex(i => i.Label.Contains(label, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new InvalidOperationException($"nothing to tap labelled '{label}' on the screen:\n{Text}");
            }
            return index;
        }

        public void Tap(int item) => items[item].Tap();

        public void Type(int item, string value) => items[item].Type(value);

        public void Tap(string label) => Tap(Find(label));

        public void Type(string label, string value) => Type(Find(label), value);

        /// <summary>
        /// Numbers a tappable item, unless a dialog or an action sheet covers it.
        /// </summary>
        string Item(string label, Action tap, Action<string> type = null)
        {
            if (covered)
            {
                return "";
            }
            items.Add((label, tap, type ?? (_ => tap())));
            return $"[{items.Count - 1}] ";
        }

        void Line(string line) => text.AppendLine(line);

        void ReadNative()
        {
            var activity = Phone.Foreground;
            var sheet = FormsPlatform.ActionSheet;
            covered = pageCovered = sheet != null || Phone.Dialogs.Any(d => !(d is ProgressDialog));
            if (activity == null)
            {
                Line("(the app is closed)");
            }
            else
            {
                var flags = (int)activity.Window.DecorView.SystemUiVisibility;
                Line($"[{activity.GetType().Name}] status bar {activity.Window.StatusBarColor}, {((flags & 8192) != 0 ? "dark" : "light")} icons");
                if (activity is FormsAppCompatActivity && FormsPlatform.Application != null)
                {
                    ReadPage(FormsPlatform.Pages.Last());
                }
                else
                {
                    ReadView(((Android.Views.ViewGroup)activity.Window.DecorView).GetChildAt(0));
                }
            }
            var dialogs = Phone.Dialogs.ToList();
            for (var i = 0; i < dialogs.Count; i++)
            {
                covered = sheet != null || dialogs.Skip(i + 1).Any(d => !(d is ProgressDialog));
                ReadDialog(dialogs[i]);
            }
            covered = false;
            if (sheet != null)
            {
                Line("[action sheet] " + sheet.Title);
                foreach (var choice in new[] { sheet.Destruction, sheet.Cancel }.Concat(sheet.Buttons).Where(b => b != null))
                {
                    Line($"  {Item(choice, () => MainThread.Run(() => { FormsPlatform.ActionSheet = null; sheet.SetResult(choice); }))}{choice}");
                }
            }
            for (appsShown = Math.Min(appsShown, Phone.OtherApps.Count); appsShown < Phone.OtherApps.Count; appsShown++)
            {
                Line("[another app opened] " + Phone.OtherApps[appsShown]);
            }
        }

        void ReadDialog(Dialog dialog)
        {
            switch (dialog)
            {
                case ProgressDialog progress:
                    Line("[progress] " + progress.Message);
                    break;
                case AlertDialog alert:
                    Line($"[alert] {alert.Title}: {alert.Message}");
                    Line($"  {Item(alert.PositiveButton, () => MainThread.Run(alert.ClickPositive))}{alert.PositiveButton}");
                    break;
                default:
                    Line("[dialog] " + dialog.Title);
                    ReadView(dialog.ContentView);
                    break;
            }
        }

        void ReadView(AView view)
        {
            if (view == null || view.Visibility != Android.Views.ViewStates.Visible)
            {
                return;
            }
            switch (view)
            {
                case Android.Widget.Button button:
                    Line($"  {Item(button.Text, () => MainThread.Run(() => button.PerformClick()))}{button.Text}");
                    break;
                case Android.Widget.TextView textView when textView.Text != "":
                    Line("  " + textView.Text);
                    break;
                case Android.Widget.ImageView image when image.ColorFilter != null:
                    Line($"  (icon tinted {image.ColorFilter})");
                    break;
                case Android.Views.ViewGroup group:
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        ReadView(group.GetChildAt(i));
                    }
                    break;
            }
        }

        void ReadPage(Page page)
        {
            switch (page)
            {
                case MasterDetailPage master when master.IsPresented:
                    Line("== menu ==");
                    ReadPage(master.Master);
                    break;
                case MasterDetailPage master:
                    ReadPage(master.Detail);
                    break;
                case NavigationPage navigation:
                    ReadToolbar(FormsPlatform.RendererOf<NavigationPageRenderer>(navigation));
                    ReadPage(navigation.CurrentPage);
                    break;
                case ContentPage content:
                    if (!(page.Parent is NavigationPage) && !string.IsNullOrEmpty(page.Title))
                    {
                        Line($"== {page.Title} ==");
                    }
                    Read(content.Content, "");
                    break;
            }
        }

        void ReadToolbar(NavigationPageRenderer renderer)
        {
            var toolbar = renderer?.Toolbar;
            if (toolbar == null)
            {
                return;
            }
            var line = new StringBuilder("== ");
            if (toolbar.NavigationIcon != null)
            {
                var canvas = new Android.Graphics.Canvas();
                toolbar.NavigationIcon.Draw(canvas);
                line.Append("(menu button: ").Append(string.Concat(canvas.Drawn.Select(d => Glyphs(d.Text, d.Paint.Typeface)))).Append(") ");
            }
            line.Append(toolbar.TitleView.Text).Append(" ==");
            foreach (var itemView in toolbar.Menu.Children.OfType<Android.Widget.TextView>())
            {
                var label = Glyphs(itemView.Text, itemView.Typeface) + (itemView.Enabled ? "" : " (disabled)");
                line.Append($"  {Item(label, () => MainThread.Run(() => itemView.PerformClick()))}{label}");
            }
            Line(line.ToString());
        }

        /// <summary>
        /// Text in an icon font shows as {font:glyph}, private-use glyphs by their code.
        /// </summary>
        static string Glyphs(string value, Android.Graphics.Typeface typeface)
        {
            if (typeface == null && !value.Any(c => c >= '\uE000' && c <= '\uF8FF'))
            {
                return value;
            }
            var font = typeface == null ? "" : typeface.Asset.Replace(".ttf", "") + ":";
            return "{" + font + string.Concat(value.Select(c => c >= '\uE000' && c <= '\uF8FF' ? ((int)c).ToString("x4") : c.ToString())) + "}";
        }

        string LabelText(Label label)
        {
            var control = FormsPlatform.RendererOf<LabelRenderer>(label)?.Control;
            var value = control?.Text ?? label.FormattedText?.ToString() ?? label.Text ?? "";
            return Glyphs(value, control?.Typeface);
        }

        void Read(Element element, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case View view when view.GetType().Name == "CustomWebView":
                    var renderer = FormsPlatform.RendererOf<AView>(view) as Android.Views.ViewGroup;
                    if (renderer?.GetChildAt(0) is Android.Webkit.WebView webView && !webView.IsDestroyed)
                    {
                        webViews.Add((text.Length, webView));
                    }
                    break;
                case ListView list:
                    Read(list.HeaderElement, indent);
                    foreach (var (cell, group, index) in FormsPlatform.Rows(list))
                    {
                        if (index < 0)
                        {
                            Line($"{indent}-- {Flat(cell)} --");
                        }
                        else
                        {
                            var tap = group < 0 ? (Action)(() => list.NotifyRowTapped(index, cell)) : () => list.NotifyRowTapped(group, index, cell);
                            var row = Item("", () => MainThread.Run(tap));
                            var line = Flat(cell);
                            if (row != "")
                            {
                                var number = int.Parse(row.Trim(' ', '[', ']'));
                                items[number] = (line, items[number].Tap, items[number].Type);
                            }
                            Line($"{indent}{row}{line}");
                        }
                    }
                    break;
                case Layout<View> layout when (layout is StackLayout stack && stack.Orientation == StackOrientation.Horizontal || layout is Grid) && !layout.Children.Any(c => c is ListView):
                    var flat = Flat(layout);
                    if (flat.Trim() != "")
                    {
                        Line(indent + flat);
                    }
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                    {
                        Read(child, indent);
                    }
                    break;
                default:
                    var single = Flat(element);
                    if (single.Trim() != "")
                    {
                        Line(indent + single);
                    }
                    break;
            }
        }

        /// <summary>
        /// One element on one line; tappable parts get their numbers.
        /// </summary>
        string Flat(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return "";
            }
            string result;
            switch (element)
            {
                case null:
                    return "";
                case TextCell textCell:
                    return textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " - " + textCell.Detail);
                case ViewCell viewCell:
                    return Flat(viewCell.View);
                case Label label:
                    result = LabelText(label);
                    break;
                case Button button:
                    return $"{Item(button.Text, () => MainThread.Run(button.SendClicked))}{button.Text}" + (button.BackgroundColor == Color.Default ? "" : $" (bg {button.BackgroundColor.ToHex()})");
                case SearchBar search:
                    return $"{Item("search", null, t => MainThread.Run(() => search.Text = t))}(search: {search.Text ?? search.Placeholder})";
                case BoxView box:
                    return box.HeightRequest >= 0 && box.HeightRequest < 1 ? "" : "|";
                case Layout<View> layout:
                    result = string.Join("  ", layout.Children.Select(Flat).Where(s => s != ""));
                    if (layout.BackgroundColor != Color.Default && layout.BackgroundColor != Color.WhiteSmoke && layout.Parent is ViewCell)
                    {
                        result += $"  (bg {layout.BackgroundColor.ToHex()})";
                    }
                    break;
                default:
                    return "";
            }
            var tapGesture = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tapGesture != null && result != "")
            {
                var view = (View)element;
                result = $"{Item(result, () => MainThread.Run(() => tapGesture.SendTapped(view)))}{result}";
            }
            return result;
        }

        void ReadWeb(Android.Webkit.WebView view)
        {
            var page = view.Snapshot();
            Line("web: " + page.GetProperty("url").GetString());
            foreach (var line in page.GetProperty("text").GetString().Split('\n').Select(l => l.Trim()).Where(l => l != ""))
            {
                Line("  " + line);
            }
            var index = 0;
            foreach (var item in page.GetProperty("items").EnumerateArray())
            {
                var web = index++;
                string Get(string name) => item.GetProperty(name).ToString();
                var label = Get("type") switch
                {
                    "checkbox" => $"{Get("text")} [{(item.GetProperty("checked").GetBoolean() ? "x" : " ")}]",
                    "text" or "password" or "" when Get("tag") == "input" => $"{Get("text")}: {(Get("type") == "password" ? new string('*', Get("value").Length) : Get("value"))}",
                    _ => Get("tag") == "a" ? $"{Get("text")} -> {Get("href")}" : Get("text")
                };
                Line($"  {Item(label, () => view.Tap(web), t => view.Type(web, t))}{label}");
            }
        }
    }
}
