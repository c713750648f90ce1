// Stand-in for Xamarin.Forms' value types, styles, templates and services used by the SELDERIA pages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms
{
    public enum FontAttributes { None, Bold, Italic }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum SeparatorVisibility { Default, None }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public enum GridUnitType { Absolute, Star, Auto }

    public struct Color
    {
        /// <summary>
        /// Only the text given is kept, so colors here compare and print by that text, and FromHex
        /// does no parsing. The Xamarin.Forms Color holds red, green, blue and alpha components.
        /// </summary>
        private readonly string _value;
        private Color(string value) { _value = value; }
        public static Color White => new Color("White");
        public static Color Black => new Color("Black");
        public static Color Transparent => new Color("Transparent");
        public static Color Gray => new Color("Gray");
        public static Color FromHex(string hex) => new Color(hex);
        public override string ToString() => _value;

        internal static Color Parse(string value)
        {
            if (value.StartsWith("#") && value.Length is 4 or 5 or 7 or 9 && value.Skip(1).All(Uri.IsHexDigit)) return FromHex(value);
            var named = typeof(Color).GetProperty(value, BindingFlags.Public | BindingFlags.Static);
            if (named == null) throw new FormatException("color " + value);
            return (Color)named.GetValue(null);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        internal static Thickness Parse(string value)
        {
            var n = value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), 4 => new Thickness(n[0], n[1], n[2], n[3]), _ => throw new FormatException("thickness " + value) };
        }
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double value) => new GridLength(value);

        internal static GridLength Parse(string value)
        {
            if (value == "Auto") return new GridLength(1, GridUnitType.Auto);
            if (value.EndsWith("*")) return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
        }
    }

    public struct LayoutOptions
    {
        private readonly string _name;
        private LayoutOptions(string name) { _name = name; }
        public static readonly LayoutOptions Start = new LayoutOptions("Start");
        public static readonly LayoutOptions Center = new LayoutOptions("Center");
        public static readonly LayoutOptions End = new LayoutOptions("End");
        public static readonly LayoutOptions Fill = new LayoutOptions("Fill");
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions("CenterAndExpand");
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions("FillAndExpand");
    }

    public class Keyboard
    {
        private readonly string _name;
        private Keyboard(string name) { _name = name; }
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public override string ToString() => _name;
    }

    public class Easing
    {
        /// <summary>
        /// Easing here carries no curve function, while the Xamarin.Forms Easing wraps one that
        /// maps time to progress.
        /// </summary>
        public static readonly Easing Linear = new Easing();
    }

    public abstract class ImageSource
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
        /// <summary>
        /// A string always becomes a file source here, while Xamarin.Forms turns an absolute URI
        /// with a scheme other than file into a URI image source instead.
        /// </summary>
        public static implicit operator ImageSource(string file) => file == null ? null : new FileImageSource { File = file };
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }
        public override string ToString() => "(foto)";
    }

    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public sealed class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
        public override string ToString() => Url;
    }

    public class Setter
    {
        /// <summary>
        /// Property is a name that reflection resolves when the style is applied, where
        /// Xamarin.Forms takes a BindableProperty.
        /// </summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal void Apply(object target)
        {
            foreach (var s in Setters) Xaml.XamlLoader.SetProperty(target, s.Property, s.Value);
        }
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    // realised per item: the template's XAML loaded again with the item as binding context
    public class DataTemplate
    {
        internal Func<object, object> Factory;
        internal object Realize(object item) => Factory(item);
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        /// <summary>
        /// The platform comes from the XF_PLATFORM environment variable, and any value other than
        /// iOS gives Android, while Xamarin.Forms reports the device it runs on.
        /// </summary>
        public static string RuntimePlatform => Environment.GetEnvironmentVariable("XF_PLATFORM") == iOS ? iOS : Android;
        /// <summary>
        /// Nothing is opened here: the URI is only printed to the screen as an OPEN line.
        /// </summary>
        public static void OpenUri(Uri uri) => Screen.Print("OPEN " + uri);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementor) { Implementor = implementor; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        private static readonly List<Type> Types = new List<Type>();
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();
        public static T Get<T>() where T : class
        {
            lock (Types)
            {
                var type = Types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null) return null;
                if (!Instances.TryGetValue(type, out var instance)) Instances[type] = instance = Activator.CreateInstance(type);
                return (T)instance;
            }
        }
        internal static void RegisterAll(Assembly assembly)
        {
            lock (Types) foreach (var a in assembly.GetCustomAttributes<DependencyAttribute>()) if (!Types.Contains(a.Implementor)) Types.Add(a.Implementor);
        }
    }

    public static class MessagingCenter
    {
        private static readonly List<(object Subscriber, string Message, Type Sender, Action<object> Callback)> Subs = new List<(object, string, Type, Action<object>)>();
        /// <summary>
        /// Subscribers are held strongly and there is no Unsubscribe, so each call adds a callback
        /// that stays for the whole run. Xamarin.Forms holds subscribers weakly and can unsubscribe
        /// them.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class =>
            Subs.Add((subscriber, message, typeof(TSender), o => callback((TSender)o)));
        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            foreach (var s in Subs.Where(s => s.Message == message && s.Sender == typeof(TSender)).ToList()) s.Callback(sender);
        }
    }

    // what the platform head calls at start (MainActivity.OnCreate on a phone): registers its [assembly: Dependency] services
    public static class Forms
    {
        /// <summary>
        /// Init takes the assembly whose Dependency attributes it registers, where the
        /// Xamarin.Forms Android head passes its activity and saved state.
        /// </summary>
        public static void Init(Assembly platformAssembly) => DependencyService.RegisterAll(platformAssembly);
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip, Compile }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions options) { }
    }
}
