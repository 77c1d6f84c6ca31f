// Stand-in for Android's views and widgets (Android.Views, Android.Widget, Android.Util, AndroidX
// Toolbar): a tree of views with ids, text, clicks and the window's status bar. Nothing is drawn;
// the AndroidHost prints what the views hold.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 8192
    }

    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        IOnClickListener clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public IViewParent Parent { get; internal set; }
        public int Height { get; internal set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Content.Res.Resources Resources => Context.Resources;

        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener listener)
        {
            clickListener = listener;
        }

        /// <summary>
        /// A touch on the view: disabled views take none.
        /// </summary>
        public bool PerformClick()
        {
            // Returns true for any enabled view, whether or not a listener is set, and does
            // nothing for a disabled one; Android's performClick does not check Enabled and
            // returns true only when an OnClickListener was called.
            if (!Enabled)
            {
                return false;
            }
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool Post(Action action)
        {
            StandIn.MainThread.Post(action);
            return true;
        }

        public View FindViewById(int id) => Find(this, id);

        public T FindViewById<T>(int id) where T : View => Find(this, id) as T;

        static View Find(View view, int id)
        {
            if (view.Id == id)
            {
                return view;
            }
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    var found = Find(child, id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal void DetachFromWindow() => OnDetachedFromWindow();
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index < Children.Count ? Children[index] : null;

        /// <summary>
        /// A child that already has a parent is taken out of that parent's children and moved here;
        /// Android instead throws IllegalStateException when the child already has a parent.
        /// </summary>
        public void AddView(View child)
        {
            (child.Parent as ViewGroup)?.Children.Remove(child);
            Children.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in Children)
            {
                child.Parent = null;
            }
            Children.Clear();
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        internal void Layout(int width, int height) => OnLayout(true, 0, 0, width, height);
    }

    /// <summary>
    /// Builds views from layouts, asking the activity's OnCreateView first for a named class.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = StandIn.ResourceTable.Inflate(resource, context);
            // This stub always returns the inflated view, even when it was added to root; Android
            // returns root in that case.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
            }
            return view;
        }

        internal View CreateView(View parent, string name, Func<View> fallback)
        {
            return (context as App.Activity)?.OnCreateView(parent, name, context, null) ?? fallback();
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new ViewGroup(context);
        }

        public View DecorView { get; }

        public Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>
    /// Named by the app's usings only; no animation runs here.
    /// </summary>
    public class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public enum BufferType
        {
            Normal,
            Spannable
        }

        public TextView(Context context) : base(context)
        {
            TextSize = 14 * StandIn.Phone.Density;
        }

        public string Text { get; set; } = "";
        public float TextSize { get; private set; }
        public Typeface Typeface { get; set; }
        public Content.Res.ColorStateList TextColors { get; private set; } = new Content.Res.ColorStateList(Color.Black);

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString() ?? "";
        }

        public void SetTextSize(Util.ComplexUnitType unit, float size)
        {
            TextSize = unit == Util.ComplexUnitType.Px ? size : size * StandIn.Phone.Density;
        }

        /// <summary>
        /// The style is ignored here, whereas Android applies it to the typeface, making a bold or
        /// italic variant when needed.
        /// </summary>
        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
            Typeface = typeface;
        }

        public void SetTextColor(Color color)
        {
            TextColors = new Content.Res.ColorStateList(color);
        }

        public void SetTextColor(Content.Res.ColorStateList colors)
        {
            TextColors = colors;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public Color? ColorFilter { get; private set; }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
        }

        public void SetColorFilter(Color color)
        {
            ColorFilter = color;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        public Color CacheColorHint { get; set; }

        /// <summary>
        /// Does nothing in this stub; Android sets the drawable with that resource id as the list's
        /// selector.
        /// </summary>
        public void SetSelector(int resource)
        {
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    using Android.Views;
    using Android.Widget;

    /// <summary>
    /// The toolbar: its navigation button, its title and its action items, in that order.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        Drawable navigationIcon;

        public Toolbar(Context context) : base(context)
        {
            Height = (int)(56 * StandIn.Phone.Density);
            NavigationButton = new ImageButton(context);
            TitleView = new TextView(context);
            TitleView.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
            Menu = new LinearLayout(context);
        }

        internal ImageButton NavigationButton { get; }
        internal TextView TitleView { get; }
        internal LinearLayout Menu { get; }

        public Drawable NavigationIcon
        {
            get { return navigationIcon; }
            set
            {
                navigationIcon = value;
                NavigationButton.SetImageDrawable(value);
            }
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    /// <summary>
    /// The view of one toolbar action item.
    /// </summary>
    public class ActionMenuItemView : Android.Widget.TextView
    {
        public ActionMenuItemView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }
    }
}
