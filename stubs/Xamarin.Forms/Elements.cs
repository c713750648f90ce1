// Stand-in for Xamarin.Forms' element tree: the members the SELDERIA pages call or their XAML sets.
// Layout and looks are plain stored properties; each element writes its own line on the text screen
// (Describe) and takes the screen's commands meant for it (Act).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class BindableObject
    {
        internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();
        /// <summary>
        /// BindingContext is only stored here and is not passed down to child elements, unlike
        /// Xamarin.Forms, where children inherit their parent's context.
        /// </summary>
        public object BindingContext { get; set; }
    }

    public class Element : BindableObject
    {
        internal Element Owner { get; set; }
        internal virtual IEnumerable<Element> VisualChildren() => Enumerable.Empty<Element>();
        internal virtual string Describe(string name) => null;
        internal virtual string Act(string verb, string arg) => null;
        internal static string Line(string kind, string name, string text) => name == null ? kind + ": " + text : kind + " " + name + ": " + text;
    }

    public class VisualElement : Element
    {
        private Style _style;
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public Color BackgroundColor { get; set; }
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public double Opacity { get; set; } = 1;
        public Style Style { get => _style; set { _style = value; value?.Apply(this); } }
        internal string Off => IsEnabled ? "" : " (desactivado)";

        // a tap on a button or an image button: only while it is enabled
        internal string Tap(string verb, EventHandler clicked)
        {
            if (verb != "tap") return null;
            if (!IsEnabled) return "desactivado";
            clicked?.Invoke(this, EventArgs.Empty);
            return "";
        }
    }

    public class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
    }

    [ContentProperty("Children")]
    public class Layout<T> : View where T : View
    {
        public Thickness Padding { get; set; }
        public IList<T> Children { get; } = new List<T>();
        internal override IEnumerable<Element> VisualChildren() => Children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; }
    }

    public class AbsoluteLayout : Layout<View> { }

    public class RelativeLayout : Layout<View> { }

    public class ConstraintExpression
    {
        public string Type { get; set; }
        public string Property { get; set; }
        public string ElementName { get; set; }
        public double Factor { get; set; }
        public double Constant { get; set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class Grid : Layout<View>
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        public static void SetRow(BindableObject view, int value) => view.Attached["Grid.Row"] = value;
        public static void SetRowSpan(BindableObject view, int value) => view.Attached["Grid.RowSpan"] = value;
        public static void SetColumn(BindableObject view, int value) => view.Attached["Grid.Column"] = value;
        public static void SetColumnSpan(BindableObject view, int value) => view.Attached["Grid.ColumnSpan"] = value;

        // a row of height 0 hides what stands in it
        internal override IEnumerable<Element> VisualChildren() => Children.Where(c =>
        {
            int row = c.Attached.TryGetValue("Grid.Row", out var r) ? (int)r : 0;
            return row >= RowDefinitions.Count || !(RowDefinitions[row].Height.IsAbsolute && RowDefinitions[row].Height.Value == 0);
        });
    }

    [ContentProperty("Content")]
    public class ContentView : View
    {
        public Thickness Padding { get; set; }
        public View Content { get; set; }
        internal override IEnumerable<Element> VisualChildren() => new Element[] { Content };
    }

    [ContentProperty("Content")]
    public class ScrollView : View
    {
        public View Content { get; set; }
        internal override IEnumerable<Element> VisualChildren() => new Element[] { Content };
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
        public double CornerRadius { get; set; }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        internal bool Bound;
        public string Text { get; set; }
        public FormattedString FormattedText { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color TextColor { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public TextDecorations TextDecorations { get; set; }
        public Thickness Padding { get; set; }
        internal override IEnumerable<Element> VisualChildren() => FormattedText?.Spans ?? Enumerable.Empty<Element>();
        internal override string Describe(string name) => Text == null && FormattedText != null ? null : Line("Label", name, Text);
    }

    [ContentProperty("Spans")]
    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();
    }

    public class Span : Element
    {
        public string Text { get; set; }
        public IList<TapGestureRecognizer> GestureRecognizers { get; } = new List<TapGestureRecognizer>();
        internal override string Describe(string name) => Line("Span", name, Text);
        internal override string Act(string verb, string arg)
        {
            if (verb != "tap" || GestureRecognizers.Count == 0) return null;
            foreach (var g in GestureRecognizers) g.Tap(this);
            return "";
        }
    }

    public class TapGestureRecognizer : Element
    {
        public event EventHandler Tapped;
        internal void Tap(object sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        private string _text;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                var old = _text;
                _text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }
        public Keyboard Keyboard { get; set; }
        /// <summary>
        /// MaxLength and Keyboard are stored but never applied to typed text here, unlike
        /// Xamarin.Forms, whose entries stop accepting input once MaxLength characters are reached.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;
        public bool IsSpellCheckEnabled { get; set; } = true;
        public bool IsTextPredictionEnabled { get; set; } = true;
        public string Placeholder { get; set; }
        public Color TextColor { get; set; }
        public FontAttributes FontAttributes { get; set; }

        // typing: the text is cleared, then written a character at a time
        internal override string Act(string verb, string arg)
        {
            if (verb != "type") return null;
            Text = "";
            foreach (char c in arg) Text = (Text ?? "") + c;
            return "";
        }
        internal string Shown => string.IsNullOrEmpty(_text) ? "\"\"" + (Placeholder == null ? "" : " (" + Placeholder + ")") : "\"" + _text + "\"";
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
        public ClearButtonVisibility ClearButtonVisibility { get; set; }
        public ReturnType ReturnType { get; set; }
        internal override string Describe(string name) =>
            Line("Entry", name, IsPassword && !string.IsNullOrEmpty(Text) ? new string('*', Text.Length) : Shown) + Off;
    }

    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get; set; }
        internal override string Describe(string name) => Line("Editor", name, Shown) + Off;
    }

    public class Button : View
    {
        public string Text { get; set; }
        public event EventHandler Clicked;
        internal override string Describe(string name) => Line("Button", name, Text) + Off;
        internal override string Act(string verb, string arg) => Tap(verb, Clicked);
    }

    public class ImageButton : View
    {
        public ImageSource Source { get; set; }
        public event EventHandler Clicked;
        internal override string Describe(string name) => Line("ImageButton", name, Source?.ToString()) + Off;
        internal override string Act(string verb, string arg) => Tap(verb, Clicked);
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
        internal override string Describe(string name) => Source == null ? null : Line("Image", name, Source.ToString());
    }

    public class Picker : View
    {
        private IList _items;
        private int _index = -1;
        public event EventHandler SelectedIndexChanged;
        public IList ItemsSource { get => _items; set { _items = value; SelectedIndex = -1; } }
        public int SelectedIndex
        {
            get => _index;
            set
            {
                if (_index == value) return;
                _index = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public object SelectedItem
        {
            get => _items != null && _index >= 0 && _index < _items.Count ? _items[_index] : null;
            set => SelectedIndex = _items == null || value == null ? -1 : _items.IndexOf(value);
        }
        internal override string Describe(string name) =>
            Line("Picker", name, "[" + string.Join(" | ", (_items ?? new object[0]).Cast<object>()) + "] = " + (SelectedItem ?? "(nada)")) + Off;
        internal override string Act(string verb, string arg)
        {
            if (verb != "pick" && verb != "select") return null;
            if (!IsEnabled) return "desactivado";
            int index = verb == "pick" ? (_items?.IndexOf(arg) ?? -1) : int.TryParse(arg, out var i) ? i : -1;
            if (index < 0 || index >= (_items?.Count ?? 0)) return "no está en la lista: " + arg;
            SelectedIndex = index;
            return "";
        }
    }

    public class DatePicker : View
    {
        public DateTime Date { get; set; } = DateTime.Today;
        public DateTime MaximumDate { get; set; } = new DateTime(2100, 12, 31);
        internal override string Describe(string name) => Line("DatePicker", name, Date.ToString("yyyy-MM-dd")) + Off;
        internal override string Act(string verb, string arg)
        {
            if (verb != "date") return null;
            if (!DateTime.TryParseExact(arg, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var d)) return "fecha yyyy-MM-dd";
            // A date later than MaximumDate is kept exactly as typed here, unlike Xamarin.Forms,
            // which clamps Date to its minimum and maximum dates.
            Date = d;
            return "";
        }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        private bool _checked;
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
        public Color Color { get; set; }
        public bool IsChecked
        {
            get => _checked;
            set { if (_checked == value) return; _checked = value; CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value)); }
        }
        internal override string Describe(string name) => Line("CheckBox", name, _checked ? "[x]" : "[ ]");
        internal override string Act(string verb, string arg)
        {
            if (verb != "check") return null;
            IsChecked = !IsChecked;
            return "";
        }
    }

    public class ProgressBar : View
    {
        public double Progress { get; set; }
        public Task<bool> ProgressTo(double value, uint length, Easing easing)
        {
            // Progress jumps straight to the value and the task completes at once, ignoring length
            // and easing, unlike Xamarin.Forms, which animates Progress over length milliseconds.
            Progress = value;
            return Task.FromResult(true);
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    [ContentProperty("View")]
    public class ViewCell : Element
    {
        public View View { get; set; }
    }

    public class ListView : View
    {
        private object _selected;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public int RowHeight { get; set; }
        public Color SeparatorColor { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public object SelectedItem
        {
            get => _selected;
            set
            {
                if (Equals(_selected, value)) return;
                _selected = value;
                var items = (ItemsSource ?? new object[0]).Cast<object>().ToList();
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, items.IndexOf(value)));
            }
        }

        // a row: the texts of the labels bound in the item's realised template
        internal override string Describe(string name)
        {
            var rows = (ItemsSource ?? new object[0]).Cast<object>().Select((item, i) =>
            {
                var cell = ItemTemplate?.Realize(item);
                var texts = Flatten(cell is ViewCell vc ? vc.View : cell as Element).OfType<Label>().Where(l => l.Bound).Select(l => l.Text);
                return "\n  " + i + ": " + string.Join(" | ", texts);
            });
            return Line("ListView", name, string.Concat(rows));
        }

        private static IEnumerable<Element> Flatten(Element e) =>
            e == null ? Enumerable.Empty<Element>() : new[] { e }.Concat(e.VisualChildren().SelectMany(Flatten));

        internal override string Act(string verb, string arg)
        {
            if (verb != "select") return null;
            var items = (ItemsSource ?? new object[0]).Cast<object>().ToList();
            if (!int.TryParse(arg, out var i) || i < 0 || i >= items.Count) return "no hay fila " + arg;
            SelectedItem = items[i];
            return "";
        }
    }

    public class WebNavigatingEventArgs : EventArgs { }

    public class WebNavigatedEventArgs : EventArgs { }

    public class WebView : View
    {
        internal WebViewSource Loaded;
        public WebViewSource Source { get; set; }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        internal override string Describe(string name) => Line("WebView", name, Source?.ToString());

        // the screen loads the source once it is shown
        internal void Load()
        {
            // Navigating and Navigated both fire straight away and nothing is fetched, unlike
            // Xamarin.Forms, where Navigated comes only after the platform web view has finished
            // loading the source or failed to.
            Loaded = Source;
            Navigating?.Invoke(this, new WebNavigatingEventArgs());
            Navigated?.Invoke(this, new WebNavigatedEventArgs());
        }
    }

    public class ToolbarItem : Element
    {
        public string Text { get; set; }
        public string Icon { get; set; }
        public event EventHandler Clicked;
        internal override string Describe(string name) => Line("ToolbarItem", name, Text);
        internal override string Act(string verb, string arg)
        {
            if (verb != "tap") return null;
            Clicked?.Invoke(this, EventArgs.Empty);
            return "";
        }
    }
}
