// Stand-in for Xamarin.Forms' pages, navigation and Application; alerts, action sheets and prompts are
// asked on the text screen and answered by the next line typed.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public string BackgroundImage { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
        public INavigation Navigation
        {
            get
            {
                // Gives null for a page with no NavigationPage above it, unlike Xamarin.Forms,
                // where Navigation is never null.
                for (Element e = this; e != null; e = e.Owner) if (e is NavigationPage n) return n;
                return null;
            }
        }

        protected virtual void OnAppearing() { }
        internal void SendAppearing() => OnAppearing();

        public async Task DisplayAlert(string title, string message, string cancel) =>
            await Screen.Ask("ALERT " + title + ": " + Flat(message) + " [" + cancel + "]");

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await Screen.Ask("ALERT " + title + ": " + Flat(message) + " [" + accept + "|" + cancel + "]") == accept;

        public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var answer = await Screen.Ask("ACTIONS " + title + ": " + string.Join(" | ", buttons) + " [" + cancel + "]");
            return buttons.Contains(answer) || answer == destruction ? answer : cancel;
        }

        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            // Placeholder, maxLength, keyboard, initialValue and accept are ignored here, and only
            // an answer equal to the cancel text gives null, whereas Xamarin.Forms uses those
            // settings in its dialog.
            var answer = await Screen.Ask("PROMPT " + title + ": " + Flat(message));
            return answer == cancel ? null : answer;
        }

        private static string Flat(string text) => (text ?? "").Replace("\n", " ");

        internal override IEnumerable<Element> VisualChildren() => ToolbarItems;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content { get; set; }
        internal override IEnumerable<Element> VisualChildren() => base.VisualChildren().Append(Content);
    }

    public class NavigationPage : Page, INavigation
    {
        private readonly List<Page> _stack = new List<Page>();
        public NavigationPage(Page root) { Add(root); }
        public Color BarBackgroundColor { get; set; }
        public Color BarTextColor { get; set; }
        public Page CurrentPage => _stack.Last();
        internal bool CanPop => _stack.Count > 1;

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.Attached["NavigationPage.HasNavigationBar"] = value;

        private void Add(Page page)
        {
            page.Owner = this;
            _stack.Add(page);
        }

        public Task PushAsync(Page page)
        {
            Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (!CanPop) return Task.FromResult<Page>(null);
            var top = CurrentPage;
            _stack.Remove(top);
            return Task.FromResult(top);
        }

        public Task PopToRootAsync()
        {
            _stack.RemoveRange(1, _stack.Count - 1);
            return Task.CompletedTask;
        }
    }

    public class MasterDetailPage : Page
    {
        private Page _master, _detail;
        public Page Master { get => _master; set { _master = value; value.Owner = this; } }
        public Page Detail { get => _detail; set { _detail = value; value.Owner = this; } }
        public bool IsPresented { get; set; }
    }

    public class Application : Element
    {
        public Application() { Current = this; }
        public static Application Current { get; set; }
        public Page MainPage { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
    }
}
