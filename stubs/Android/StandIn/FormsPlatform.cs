// Part of the Android stand-in: the Forms platform. It shows Application.MainPage and its modal
// pages in the activity and, after each turn of the main loop, gives each shown element that has a
// registered renderer one (and tells it when the element leaves), builds the toolbars and lays out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using AView = Android.Views.View;

namespace StandIn
{
    public static class FormsPlatform
    {
        static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();
        static readonly Dictionary<Element, object> renderers = new Dictionary<Element, object>();
        static readonly Dictionary<ListView, Android.Widget.ListView> lists = new Dictionary<ListView, Android.Widget.ListView>();
        static ModalNavigation modals = new ModalNavigation();
        static Android.App.Activity activity;
        static Android.Widget.FrameLayout root;
        static Page visible;
        static readonly System.Reflection.PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        public static Application Application { get; private set; }

        public static IReadOnlyList<Page> ModalStack => modals.ModalStack;

        /// <summary>
        /// The action sheet waiting for a choice, if any.
        /// </summary>
        public static ActionSheetArguments ActionSheet { get; set; }

        internal static void RegisterRenderers()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (ExportRendererAttribute export in assembly.GetCustomAttributes(typeof(ExportRendererAttribute), false))
                {
                    registered[export.Element] = export.Renderer;
                }
            }
        }

        internal static void Load(Android.App.Activity formsActivity, Application application)
        {
            if (Application != null)
            {
                Application.PropertyChanged -= MainPageChanged;
                foreach (var renderer in renderers.Values.OfType<IStandInRenderer>())
                {
                    renderer.Leave();
                }
                renderers.Clear();
            }
            activity = formsActivity;
            Application = application;
            modals = new ModalNavigation();
            visible = null;
            root = new Android.Widget.FrameLayout(activity);
            activity.SetContentView(root);
            application.NavigationProxy.Inner = modals;
            application.PropertyChanged += MainPageChanged;
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, arguments) => ActionSheet = arguments);
            MainThread.TurnEnded -= Sync;
            MainThread.TurnEnded += Sync;
        }

        static void MainPageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MainPage")
            {
                modals.Clear();
            }
        }

        /// <summary>
        /// The pages shown, bottom first: the main page, then each modal page.
        /// </summary>
        public static IEnumerable<Page> Pages => new[] { Application?.MainPage }.Where(p => p != null).Concat(modals.ModalStack);

        public static T RendererOf<T>(Element element) where T : class => renderers.TryGetValue(element, out var renderer) ? renderer as T : null;

        /// <summary>
        /// Renderers are made and dropped here in one pass after each turn of the main loop, by
        /// comparing what is shown now with the last pass. Forms on Android makes them when an
        /// element is added and drops them when it is removed, so here a change reaches the
        /// renderers only once the turn ends.
        /// </summary>
        static void Sync()
        {
            if (Application == null || activity.IsFinishing)
            {
                return;
            }
            var shown = new List<Element>();
            foreach (var page in Pages)
            {
                Collect(page, shown);
            }
            var set = new HashSet<Element>(shown);
            foreach (var page in shown.OfType<Page>().Where(p => !p.IsPlatformEnabled))
            {
                PlatformEnabled.SetValue(page, true);
            }
            foreach (var gone in renderers.Keys.Where(e => !set.Contains(e)).ToList())
            {
                var renderer = renderers[gone];
                renderers.Remove(gone);
                (renderer as IStandInRenderer)?.Leave();
            }
            foreach (var element in shown.Where(e => !renderers.ContainsKey(e)))
            {
                var renderer = Create(element);
                if (renderer != null)
                {
                    renderers[element] = renderer;
                    (renderer as IStandInRenderer)?.Arrive((VisualElement)element);
                    if (renderer is ViewCellRenderer cellRenderer)
                    {
                        cellRenderer.GetCell((Cell)element, null, NativeList((ListView)element.Parent), activity);
                    }
                }
            }
            Layout();
            var leaf = Leaf(Pages.Last());
            if (leaf != visible)
            {
                visible?.SendDisappearing();
                visible = leaf;
                visible.SendAppearing();
            }
        }

        static object Create(Element element)
        {
            if (element is NavigationPage navigationPage)
            {
                return new NavigationPageRenderer(navigationPage);
            }
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                if (registered.TryGetValue(type, out var rendererType))
                {
                    return Activator.CreateInstance(rendererType);
                }
            }
            return null;
        }

        static Android.Widget.ListView NativeList(ListView list)
        {
            if (!lists.TryGetValue(list, out var native))
            {
                lists[list] = native = new Android.Widget.ListView(activity);
            }
            return native;
        }

        public static Page Leaf(Page page) => page switch
        {
            MasterDetailPage master => Leaf(master.Detail),
            NavigationPage navigation => Leaf(navigation.CurrentPage),
            _ => page
        };

        /// <summary>
        /// The elements of a page as the platform shows them: every page of a navigation stack, and
        /// the cells of each list.
        /// </summary>
        public static void Collect(Element element, List<Element> shown)
        {
            if (element == null)
            {
                return;
            }
            shown.Add(element);
            switch (element)
            {
                case MasterDetailPage master:
                    Collect(master.Master, shown);
                    Collect(master.Detail, shown);
                    break;
                case NavigationPage navigation:
                    foreach (var page in navigation.Navigation.NavigationStack)
                    {
                        Collect(page, shown);
                    }
                    break;
                case ContentPage content:
                    Collect(content.Content, shown);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                    {
                        Collect(child, shown);
                    }
                    break;
                case ListView list:
                    Collect(list.HeaderElement, shown);
                    foreach (var cell in Cells(list))
                    {
                        Collect(cell, shown);
                    }
                    break;
                case ViewCell cell:
                    Collect(cell.View, shown);
                    break;
            }
        }

        /// <summary>
        /// A list's cells in order: with grouping, each group's header cell before its items.
        /// </summary>
        public static IEnumerable<(Cell Cell, int Group, int Index)> Rows(ListView list)
        {
            ITemplatedItemsList<Cell> items = list.TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    yield return (items[i], -1, i);
                }
                yield break;
            }
            for (var g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                yield return (group.HeaderContent, g, -1);
                for (var i = 0; i < group.Count; i++)
                {
                    yield return (group[i], g, i);
                }
            }
        }

        static IEnumerable<Cell> Cells(ListView list) => Rows(list).Select(row => row.Cell).Where(c => c != null);

        static void Layout()
        {
            root.RemoveAllViews();
            foreach (var page in Pages)
            {
                if (RendererOf<AView>(page) is AView view)
                {
                    root.AddView(view);
                }
            }
            foreach (var pair in renderers.ToList())
            {
                if (pair.Value is NavigationPageRenderer navigationRenderer)
                {
                    UpdateToolbar(navigationRenderer);
                }
            }
            foreach (var pair in renderers.ToList())
            {
                if (pair.Value is MasterDetailPageRenderer masterRenderer)
                {
                    masterRenderer.RemoveAllViews();
                    if (RendererOf<AView>(((MasterDetailPage)pair.Key).Detail) is AView detail)
                    {
                        masterRenderer.AddView(detail);
                    }
                    // The master-detail renderer is always laid out at a fixed 1080 by 2340
                    // pixels. On Android it takes the activity's size.
                    masterRenderer.Layout(1080, 2340);
                }
            }
        }

        static void UpdateToolbar(NavigationPageRenderer renderer)
        {
            var toolbar = renderer.Toolbar;
            var page = renderer.Element.CurrentPage;
            var deep = renderer.Element.Navigation.NavigationStack.Count > 1;
            var inMaster = renderer.Element.Parent is MasterDetailPage;
            if (deep && !(toolbar.NavigationIcon is BackArrow))
            {
                toolbar.NavigationIcon = new BackArrow();
            }
            else if (!deep && (toolbar.NavigationIcon is BackArrow || toolbar.NavigationIcon == null))
            {
                toolbar.NavigationIcon = inMaster ? new BackArrow("\u2630") : null;
            }
            toolbar.TitleView.Text = page?.Title ?? "";
            toolbar.RemoveAllViews();
            if (toolbar.NavigationIcon != null)
            {
                toolbar.AddView(toolbar.NavigationButton);
            }
            toolbar.AddView(toolbar.TitleView);
            toolbar.AddView(toolbar.Menu);

            var items = page?.ToolbarItems.ToList() ?? new List<ToolbarItem>();
            var built = toolbar.Menu.Children.Select(v => v.Tag).ToList();
            if (!built.SequenceEqual(items))
            {
                toolbar.Menu.RemoveAllViews();
                foreach (var item in items)
                {
                    // Every toolbar item becomes a text-only button in the bar, and its icon and
                    // order are ignored. Forms on Android shows the icons of primary items and
                    // puts secondary items in the overflow menu.
                    var view = (Android.Widget.TextView)Android.Views.LayoutInflater.From(activity).CreateView(toolbar.Menu, "androidx.appcompat.view.menu.ActionMenuItemView",
                        () => new AndroidX.AppCompat.View.Menu.ActionMenuItemView(activity, null));
                    view.Text = item.Text;
                    view.Tag = item;
                    view.Click += (sender, e) => ((IMenuItemController)item).Activate();
                    toolbar.Menu.AddView(view);
                }
            }
        }

        /// <summary>
        /// The toolbar's navigation button on the page in front: at the root of a master-detail
        /// page it opens the menu, below the root it goes back.
        /// </summary>
        public static void TapMenuButton()
        {
            var page = Pages.Last();
            var navigation = (page as MasterDetailPage)?.Detail as NavigationPage ?? page as NavigationPage;
            if (navigation == null)
            {
                return;
            }
            if (navigation.Navigation.NavigationStack.Count > 1)
            {
                navigation.PopAsync();
            }
            else if (navigation.Parent is MasterDetailPage master)
            {
                master.IsPresented = !master.IsPresented;
            }
        }

        /// <summary>
        /// The navigation icon is a text glyph drawn at the origin, and alpha and colour filters
        /// are ignored. Forms on Android uses a drawer-arrow drawable instead.
        /// </summary>
        class BackArrow : Android.Graphics.Drawables.Drawable
        {
            readonly string glyph;

            public BackArrow(string glyph = "\u2190")
            {
                this.glyph = glyph;
            }

            public override void Draw(Android.Graphics.Canvas canvas) => canvas.DrawText(glyph, 0, 0, new Android.Graphics.Paint());

            public override void SetAlpha(int alpha)
            {
            }

            public override void SetColorFilter(Android.Graphics.ColorFilter colorFilter)
            {
            }

            public override int Opacity => 255;
        }

        /// <summary>
        /// The modal stack over the main page.
        /// </summary>
        class ModalNavigation : INavigation
        {
            readonly List<Page> stack = new List<Page>();

            public IReadOnlyList<Page> ModalStack => stack.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public void Clear() => stack.Clear();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// Modal pushes and pops finish at once, with no animation and no appearing or
            /// disappearing events of their own. Sync sends those events to the page in front after
            /// the turn.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                stack.Add(page);
                page.NavigationProxy.Inner = Application.NavigationProxy;
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = stack.Last();
                stack.RemoveAt(stack.Count - 1);
                return Task.FromResult(page);
            }

            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException();

            public Task<Page> PopAsync() => throw new InvalidOperationException();

            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException();

            public Task PopToRootAsync() => throw new InvalidOperationException();

            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException();

            public Task PushAsync(Page page) => throw new InvalidOperationException();

            public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException();

            public void RemovePage(Page page) => throw new InvalidOperationException();
        }
    }
}
