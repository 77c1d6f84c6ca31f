// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity and the renderer
// base classes that the app's custom renderers derive from. The platform (StandIn.FormsPlatform)
// shows Application.MainPage and its modal pages and gives each shown element its registered
// renderer.
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        /// <summary>
        /// Sets Device.PlatformServices (Android, the idiom from the isTablet resource, the main
        /// thread) and Device.Info (the screen), and registers the renderers named by ExportRenderer
        /// attributes.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new StandIn.PlatformServices();
            Device.SetIdiom(activity.Resources.GetBoolean(StandIn.ResourceTable.Id("Boolean", "isTablet")) ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.Info = new StandIn.ScreenInfo(activity.Resources.DisplayMetrics);
            DependencyService.Register<Internals.ISystemResourcesProvider, StandIn.PlatformServices>();
            DependencyService.Register<Internals.IDeserializer, StandIn.PlatformServices>();
            StandIn.FormsPlatform.RegisterRenderers();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Element = handler;
            Renderer = target;
        }

        public Type Element { get; }
        public Type Renderer { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;
        bool paused;

        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            StandIn.FormsPlatform.Load(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            paused = true;
            application?.SendSleep();
            base.OnPause();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
    }

    /// <summary>
    /// What the platform calls on a renderer: the element arrives, and later leaves.
    /// </summary>
    internal interface IStandInRenderer
    {
        void Arrive(VisualElement element);
        void Leave();
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IStandInRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void Changed(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        void IStandInRenderer.Arrive(VisualElement element)
        {
            Element = (TElement)element;
            Element.PropertyChanged += Changed;
            OnElementChanged(new ElementChangedEventArgs<TElement>(null, Element));
        }

        void IStandInRenderer.Leave()
        {
            Element.PropertyChanged -= Changed;
            Left();
        }

        private protected virtual void Left()
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
    }

    /// <summary>
    /// A view's renderer with its native control; when the element leaves, OnElementChanged gets
    /// it as the old element and the control is detached from the window.
    /// </summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        private protected override void Left()
        {
            OnElementChanged(new ElementChangedEventArgs<TView>(Element, null));
            DetachFromWindow();
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new global::Android.Widget.TextView(Context));
                }
                UpdateText();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                UpdateText();
            }
        }

        void UpdateText()
        {
            Control.Text = Element.FormattedText?.ToString() ?? Element.Text ?? "";
        }

        /// <summary>
        /// A label's renderer hears only of its label's arrival: it keeps no view of its own.
        /// </summary>
        private protected override void Left()
        {
        }
    }

    public class ViewCellRenderer
    {
        internal AView GetCell(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);

        protected virtual AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) =>
            convertView ?? new global::Android.Widget.LinearLayout(context);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class MasterDetailPageRenderer : global::Android.Views.ViewGroup, IStandInRenderer
    {
        public MasterDetailPageRenderer() : base(Forms.Context)
        {
        }

        public VisualElement Element { get; private set; }

        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
        }

        void IStandInRenderer.Arrive(VisualElement element)
        {
            Element = element;
            OnElementChanged(null, element);
        }

        /// <summary>
        /// The page is gone: its renderer is disposed, as the platform does.
        /// </summary>
        void IStandInRenderer.Leave()
        {
            Dispose();
        }
    }

    /// <summary>
    /// Shows a navigation page's toolbar: the title and toolbar items of its current page, the
    /// back arrow below the root.
    /// </summary>
    public class NavigationPageRenderer : global::Android.Views.ViewGroup
    {
        internal NavigationPageRenderer(NavigationPage element) : base(Forms.Context)
        {
            Element = element;
            Toolbar = (AndroidX.AppCompat.Widget.Toolbar)LayoutInflater.From(Context).Inflate(FormsAppCompatActivity.ToolbarResource, null, false);
            AddView(Toolbar);
        }

        public NavigationPage Element { get; }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }
    }
}
