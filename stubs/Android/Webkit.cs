// Stand-in for Android.Webkit (WebView, WebViewClient, CookieManager, the JavaScript interface),
// handing on to Debian's Chromium through PuppeteerSharp. Each WebView is a browser tab; its loads
// and scripts run in order, the WebViewClient hears of main-frame navigations, and the objects
// given to AddJavascriptInterface are callable from every document by their [Export] names.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using PuppeteerSharp;
using StandIn;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// The cookies the browser would send to the url, as "name=value; name=value".
        /// </summary>
        public string GetCookie(string url)
        {
            var cookies = WebView.Browse(async page => await page.GetCookiesAsync(url));
            return cookies.Length == 0 ? null : string.Join("; ", cookies.Select(c => c.Name + "=" + c.Value));
        }

        public void SetCookie(string url, string value)
        {
            var pair = value.Trim().Split('=', 2);
            WebView.Browse(async page =>
            {
                await page.SetCookieAsync(new CookieParam { Url = url, Name = pair[0], Value = pair.Length > 1 ? pair[1] : "" });
                return true;
            });
        }

        public void RemoveAllCookies(IValueCallback callback)
        {
            WebView.Browse(async page =>
            {
                await page.Client.SendAsync("Network.clearBrowserCookies");
                return true;
            });
            callback?.OnReceiveValue(new Java.Lang.String("true"));
        }

        public void Flush()
        {
        }
    }

    public class WebView : Views.ViewGroup
    {
        static readonly SemaphoreSlim launch = new SemaphoreSlim(1);
        static readonly Lazy<Task<IBrowser>> browser = new Lazy<Task<IBrowser>>(Launch);
        static IPage cookiePage;
        static int busy;

        readonly ConcurrentDictionary<string, Java.Lang.Object> interfaces = new ConcurrentDictionary<string, Java.Lang.Object>();
        Task queue = Task.CompletedTask;
        IPage page;
        WebViewClient client = new WebViewClient();
        string loading;
        bool navigating;

        public WebView(Context context) : base(context)
        {
        }

        /// <summary>
        /// True while any web view has a load, a script or a navigation under way.
        /// </summary>
        public static bool Busy => Volatile.Read(ref busy) > 0;

        /// <summary>
        /// When a web view last finished a load, a script or a navigation step: a tap's click may
        /// start a navigation a moment after it returns.
        /// </summary>
        public static DateTime LastStep { get; private set; } = DateTime.Now;

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public bool IsDestroyed { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient webViewClient)
        {
            client = webViewClient;
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string name)
        {
            interfaces[name] = obj;
            var methods = obj.GetType().GetMethods().Select(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name).Where(n => n != null);
            var script = $"window[{JsonSerializer.Serialize(name)}] = {{" + string.Join(",", methods.Select(m =>
                $"{JsonSerializer.Serialize(m)}: function (a) {{ __standInBridge(JSON.stringify({{ type: 'standIn', name: '', seq: 0, isTrivial: true, args: [{JsonSerializer.Serialize(name)}, {JsonSerializer.Serialize(m)}, a == null ? null : String(a)] }})); }}")) + "};";
            Enqueue(async p =>
            {
                await p.EvaluateExpressionOnNewDocumentAsync(script);
                await Evaluate(p, script);
            });
        }

        public void RemoveJavascriptInterface(string name)
        {
            interfaces.TryRemove(name, out _);
        }

        /// <summary>
        /// Navigates to the url; a javascript: url runs its script in the current document.
        /// </summary>
        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                Enqueue(p => Evaluate(p, url.Substring("javascript:".Length)));
                return;
            }
            Enqueue(async p =>
            {
                loading = url;
                try
                {
                    await p.GoToAsync(url, new NavigationOptions { Timeout = 30000, WaitUntil = new[] { WaitUntilNavigation.Load } });
                }
                catch (PuppeteerException)
                {
                }
            });
        }

        /// <summary>
        /// Runs the script and hands the callback its result as JSON text, on the main thread.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Enqueue(async p =>
            {
                var result = await Evaluate(p, script);
                if (resultCallback != null)
                {
                    MainThread.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String(result)));
                }
            });
        }

        public void Destroy()
        {
            IsDestroyed = true;
            Enqueue(async p => await p.CloseAsync());
        }

        /// <summary>
        /// What the page shows: its url, its text, and its inputs, buttons and links, numbered.
        /// </summary>
        public JsonElement Snapshot() => JsonDocument.Parse(Run(p => Evaluate(p, @"(() => {
            const items = [];
            document.querySelectorAll('input, button, a[href], select, textarea').forEach(e => {
                if (e.type === 'hidden' || !(e.offsetWidth || e.offsetHeight || e.getClientRects().length)) { return; }
                e.setAttribute('data-standin', items.length);
                const label = e.closest('label');
                items.push({ tag: e.tagName.toLowerCase(), type: e.type || '', id: e.id, value: e.value || '', checked: !!e.checked,
                    text: (e.tagName === 'INPUT' ? (label ? label.innerText : e.name) : e.innerText).trim(), href: e.getAttribute('href') || '' });
            });
            return { url: location.href, text: document.body ? document.body.innerText : '', items: items };
        })()"))).RootElement;

        /// <summary>
        /// A touch on the numbered element of the last snapshot.
        /// </summary>
        public void Tap(int item) => Run(p => Evaluate(p, $"document.querySelector(`[data-standin='{item}']`).click()"));

        /// <summary>
        /// Types the text into the numbered input of the last snapshot.
        /// </summary>
        public void Type(int item, string text) => Run(p => Evaluate(p, $@"(() => {{
            const e = document.querySelector(`[data-standin='{item}']`);
            e.focus(); e.value = {JsonSerializer.Serialize(text)};
            e.dispatchEvent(new Event('input', {{ bubbles: true }})); e.dispatchEvent(new Event('change', {{ bubbles: true }}));
        }})()"));

        T Run<T>(Func<IPage, Task<T>> action)
        {
            var result = default(T);
            Enqueue(async p => result = await action(p)).GetAwaiter().GetResult();
            return result;
        }

        /// <summary>
        /// Evaluates in the document the tab shows now, even while a navigation waits, as a
        /// device's web view does; the result is JSON text, "null" for nothing or a failure.
        /// </summary>
        static async Task<string> Evaluate(IPage page, string script)
        {
            var expression = $"(() => {{ const r = (0, eval)({JsonSerializer.Serialize(script)}); return r === undefined ? 'null' : JSON.stringify(r); }})()";
            var response = await page.Client.SendAsync<JsonElement>("Runtime.evaluate", new { expression, returnByValue = true });
            return response.GetProperty("result").TryGetProperty("value", out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : "null";
        }

        /// <summary>
        /// Runs the step after every step queued before it, on a tab opened on first use.
        /// </summary>
        Task Enqueue(Func<IPage, Task> step)
        {
            Interlocked.Increment(ref busy);
            Task next;
            lock (interfaces)
            {
                next = queue = queue.ContinueWith(async _ =>
                {
                    try
                    {
                        await step(page ??= await Open());
                    }
                    catch (Exception e) when (e is PuppeteerException || e is ObjectDisposedException)
                    {
                    }
                    finally
                    {
                        LastStep = DateTime.Now;
                        Interlocked.Decrement(ref busy);
                    }
                }, TaskScheduler.Default).Unwrap();
            }
            return next;
        }

        async Task<IPage> Open()
        {
            var tab = await (await Browser()).NewPageAsync();
            await tab.SetViewportAsync(new ViewPortOptions { Width = 392, Height = 794 });
            await tab.Client.SendAsync("Runtime.addBinding", new { name = "__standInBridge" });
            await tab.Client.SendAsync("Runtime.addBinding", new { name = "__standInNavigate" });
            tab.Client.MessageReceived += (sender, e) =>
            {
                if (e.MessageID == "Runtime.bindingCalled")
                {
                    var payload = JsonDocument.Parse(e.MessageData.GetProperty("payload").GetString()).RootElement;
                    Called(e.MessageData.GetProperty("name").GetString(), payload.GetProperty("args").EnumerateArray().Select(a => a.ValueKind == JsonValueKind.Null ? null : a.GetString()).ToArray());
                }
            };
            await tab.EvaluateExpressionOnNewDocumentAsync(@"document.addEventListener('click', e => {
                const a = e.target.closest && e.target.closest('a[href]');
                if (a && !/^(https?|javascript):/i.test(a.href)) { e.preventDefault(); __standInNavigate(JSON.stringify({ type: 'standIn', name: '', seq: 0, isTrivial: true, args: [a.href] })); } }, true);");
            await tab.SetRequestInterceptionAsync(true);
            // Off the browser connection's thread: the app may ask ShouldOverrideUrlLoading while
            // the main thread waits on the browser for cookies.
            tab.Request += (sender, e) => _ = Task.Run(() => Intercept(tab, e.Request));
            tab.FrameNavigated += (sender, e) =>
            {
                if (e.Frame == tab.MainFrame)
                {
                    Url = e.Frame.Url;
                    MainThread.Post(() => client.OnPageStarted(this, e.Frame.Url, null));
                }
            };
            tab.Load += (sender, e) =>
            {
                var url = tab.Url;
                MainThread.Post(() => client.OnPageFinished(this, url));
                Navigated();
            };
            tab.RequestFailed += (sender, e) =>
            {
                if (e.Request.IsNavigationRequest && e.Request.Frame == tab.MainFrame)
                {
                    Navigated();
                }
            };
            return tab;
        }

        /// <summary>
        /// The page called a JavaScript interface's method, or tapped a link to another app; both
        /// run on the main thread, in the order the page made them.
        /// </summary>
        void Called(string binding, string[] call)
        {
            if (binding == "__standInNavigate")
            {
                MainThread.Post(() =>
                {
                    if (!client.ShouldOverrideUrlLoading(this, call[0]))
                    {
                        LoadUrl(call[0]);
                    }
                });
                return;
            }
            if (interfaces.TryGetValue(call[0], out var target))
            {
                var method = target.GetType().GetMethods().First(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == call[1]);
                MainThread.Post(() => method.Invoke(target, new object[] { call[2] }));
            }
        }

        void Navigated()
        {
            if (navigating)
            {
                navigating = false;
                Interlocked.Decrement(ref busy);
            }
        }

        /// <summary>
        /// A main-frame navigation that the page starts asks ShouldOverrideUrlLoading first.
        /// </summary>
        async Task Intercept(IPage tab, IRequest request)
        {
            try
            {
                if (!request.IsNavigationRequest || request.Frame != tab.MainFrame)
                {
                    await request.ContinueAsync();
                    return;
                }
                Navigated();
                var fromLoadUrl = request.Url == loading;
                loading = null;
                if (!fromLoadUrl && request.Method == System.Net.Http.HttpMethod.Get && MainThread.Run(() => client.ShouldOverrideUrlLoading(this, request.Url)))
                {
                    await request.AbortAsync();
                    return;
                }
                if (!navigating)
                {
                    navigating = true;
                    Interlocked.Increment(ref busy);
                }
                await request.ContinueAsync();
            }
            catch (PuppeteerException)
            {
            }
        }

        internal static T Browse<T>(Func<IPage, Task<T>> action) => Task.Run(async () =>
        {
            await launch.WaitAsync();
            try
            {
                cookiePage ??= await (await Browser()).NewPageAsync();
            }
            finally
            {
                launch.Release();
            }
            return await action(cookiePage);
        }).GetAwaiter().GetResult();

        static Task<IBrowser> Browser() => browser.Value;

        static async Task<IBrowser> Launch()
        {
            var userData = Path.Combine(Path.GetTempPath(), "standin-chromium-" + Guid.NewGuid().ToString("N"));
            var launched = await Puppeteer.LaunchAsync(new LaunchOptions
            {
                ExecutablePath = "/usr/bin/chromium",
                Headless = true,
                UserDataDir = userData,
                Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking", "--disable-component-update", "--disable-sync" }
            });
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => launched.CloseAsync().Wait(5000);
            return launched;
        }
    }
}
