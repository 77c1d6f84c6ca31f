// Part of the Android stand-in: the app's resources. Ids come from the app's Resource.designer.cs;
// values and layouts are read from the Resources folder copied beside the app's assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
    public static class ResourceTable
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
        static readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string AssetsFolder => Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// Reads the ids of the app's generated Resource class (Resource.Id, Resource.Layout, ...).
        /// </summary>
        public static void Load(Assembly app)
        {
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            foreach (var kind in resource.GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    names[id] = (kind.Name, field.Name);
                    ids[(kind.Name, field.Name)] = id;
                }
            }
        }

        public static int Id(string kind, string name) => ids.TryGetValue((kind, name), out var id) ? id : 0;

        public static (string Kind, string Name) Name(int id)
        {
            if (!names.TryGetValue(id, out var name))
            {
                throw new Android.Content.Res.Resources.NotFoundException();
            }
            return name;
        }

        /// <summary>
        /// A value from values/*.xml, or from values-sw600dp on a tablet.
        /// </summary>
        public static string Value(int id)
        {
            var name = Name(id).Name;
            // Only the sw600dp qualifier is tried, chosen by Phone.IsTablet. Android matches every
            // qualifier against the device configuration.
            var folders = Phone.IsTablet ? new[] { "values-sw600dp", "values" } : new[] { "values" };
            foreach (var folder in folders.Select(f => Path.Combine(Folder, f)).Where(Directory.Exists))
            {
                foreach (var file in Directory.GetFiles(folder, "*.xml"))
                {
                    var value = XDocument.Load(file).Root.Elements().FirstOrDefault(e => (string)e.Attribute("name") == name);
                    if (value != null)
                    {
                        return value.Value.Trim();
                    }
                }
            }
            throw new Android.Content.Res.Resources.NotFoundException();
        }

        /// <summary>
        /// Builds the views of a layout file; a view's id is the app's Resource.Id of its @+id name.
        /// </summary>
        public static Android.Views.View Inflate(int layoutId, Android.Content.Context context)
        {
            var name = Name(layoutId).Name;
            var file = Directory.GetFiles(Path.Combine(Folder, "layout")).First(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            return Build(XDocument.Load(file).Root, context);
        }

        /// <summary>
        /// Only seven view kinds are built, and only the id, text and visibility attributes are
        /// read. Any other tag throws, and layout parameters, styles and other attributes are
        /// ignored, unlike Android's LayoutInflater.
        /// </summary>
        static Android.Views.View Build(XElement element, Android.Content.Context context)
        {
            Android.Views.View view = element.Name.LocalName.Split('.').Last() switch
            {
                "LinearLayout" => new Android.Widget.LinearLayout(context),
                "FrameLayout" => new Android.Widget.FrameLayout(context),
                "TextView" => new Android.Widget.TextView(context),
                "Button" => new Android.Widget.Button(context),
                "ImageView" => new Android.Widget.ImageView(context),
                "WebView" => new Android.Webkit.WebView(context),
                "Toolbar" => new AndroidX.AppCompat.Widget.Toolbar(context),
                var other => throw new InvalidOperationException("no such view: " + other)
            };
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = Id("Id", id.Substring(id.IndexOf('/') + 1));
            }
            var text = (string)element.Attribute(AndroidNs + "text");
            if (view is Android.Widget.TextView textView && text != null)
            {
                textView.Text = text.StartsWith("@string/") ? Value(Id("String", text.Substring(8))) : text;
            }
            if ((string)element.Attribute(AndroidNs + "visibility") == "gone")
            {
                view.Visibility = Android.Views.ViewStates.Gone;
            }
            if (view is Android.Views.ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(child, context));
                }
            }
            return view;
        }
    }
}
