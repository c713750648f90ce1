// Stand-in for the Xamarin.Forms renderer: a text screen with a single-threaded UI loop.
// After each command, once the app is idle, it prints the page shown; alerts, action sheets, prompts and
// photo requests are printed when asked and take the next line as their answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public sealed class Screen
    {
        private static Screen _current;
        private readonly UiContext _ui = new UiContext();
        private readonly StringBuilder _out = new StringBuilder();
        private TaskCompletionSource<string> _question;
        private Page _shown;

        // starts the app on the screen; Start's text is the first screen, Send's the answer to each line
        public Screen(Func<Application> createApp)
        {
            _current = this;
            OnUi(() => createApp());
        }

        public static void Run(Func<Application> createApp, TextReader input, TextWriter output)
        {
            var screen = new Screen(createApp);
            output.Write(screen.Start());
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                output.Write(screen.Send(line));
                output.Flush();
            }
        }

        public string Start() => Settle();

        public string Send(string line)
        {
            if (_question != null)
            {
                var q = _question;
                _question = null;
                OnUi(() => q.SetResult(line));
            }
            else OnUi(() => Command(line.Trim()));
            return Settle();
        }

        internal static void Print(string line)
        {
            if (_current == null) { Console.WriteLine(line); return; }
            lock (_current._out) _current._out.AppendLine(line);
        }

        internal static Task<string> Ask(string line)
        {
            Print(line);
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _current._question = tcs;
            return tcs.Task;
        }

        private void OnUi(Action action)
        {
            var previous = SynchronizationContext.Current;
            // Async code run here resumes through this context's queue, not on a platform UI
            // thread, so its continuations run only when Settle drains that queue.
            SynchronizationContext.SetSynchronizationContext(_ui);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        // runs the app's continuations until nothing is left running, or until something waits for an answer
        private string Settle()
        {
            OnUi(() =>
            {
                while (true)
                {
                    while (_ui.Queue.TryTake(out var work)) work();
                    if (_question != null) break;
                    if (Appear()) continue;
                    if (_ui.Running == 0 && _ui.Queue.Count == 0) { Render(); break; }
                    // While work is still running but none is queued, the loop waits up to 60 s
                    // for the next continuation. It then prints a note and returns the screen as
                    // it stands, where a device's UI thread would keep waiting.
                    if (_ui.Queue.TryTake(out var next, TimeSpan.FromSeconds(60))) next();
                    else { Print("(sin respuesta tras 60 s)"); break; }
                }
            });
            lock (_out)
            {
                var text = _out.ToString();
                _out.Clear();
                return text;
            }
        }

        private static Page Resolve(Page page, bool drawer)
        {
            while (true)
            {
                if (page is NavigationPage n) page = n.CurrentPage;
                else if (page is MasterDetailPage m) page = drawer && m.IsPresented ? m.Master : m.Detail;
                else return page;
            }
        }

        private MasterDetailPage Drawer()
        {
            Page page = Application.Current?.MainPage;
            while (page is NavigationPage n) page = n.CurrentPage;
            return page as MasterDetailPage;
        }

        // a page becoming the one shown gets OnAppearing; a web view shown loads its source
        private bool Appear()
        {
            var page = Resolve(Application.Current?.MainPage, false);
            if (page != null && page != _shown)
            {
                _shown = page;
                page.SendAppearing();
                return true;
            }
            var web = Visible(Resolve(Application.Current?.MainPage, true), true).Keys.OfType<WebView>().FirstOrDefault(w => w.Source != null && w.Loaded != w.Source);
            if (web == null) return false;
            web.Load();
            return true;
        }

        private static Dictionary<Element, string> Visible(Page page, bool hiddenToo = false)
        {
            var names = new Dictionary<Element, string>();
            if (page == null) return names;
            foreach (var f in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element e && !names.ContainsKey(e)) names[e] = f.Name;
            var visible = new Dictionary<Element, string>();
            void Walk(Element e)
            {
                if (e == null || e is VisualElement v && !v.IsVisible && !hiddenToo) return;
                visible[e] = names.TryGetValue(e, out var n) ? n : null;
                foreach (var c in e.VisualChildren()) Walk(c);
            }
            Walk(page);
            return visible;
        }

        private void Render()
        {
            var page = Resolve(Application.Current?.MainPage, true);
            if (page == null) return;
            Print("=== " + page.Title + " (" + page.GetType().Name + ") ===");
            foreach (var (e, name) in Visible(page))
            {
                var line = e.Describe(name);
                if (line != null) Print(line);
            }
        }

        private void Command(string line)
        {
            var parts = line.Split(' ', 3);
            var verb = parts[0];
            var drawer = Drawer();
            switch (verb)
            {
                case "": return;
                case "menu":
                    if (drawer == null) Print("? no hay menú");
                    else drawer.IsPresented = true;
                    return;
                case "back":
                    if (drawer != null && drawer.IsPresented) { drawer.IsPresented = false; return; }
                    for (Element e = Resolve(Application.Current.MainPage, false); e != null; e = e.Owner)
                        if (e is NavigationPage n && n.CanPop) { n.PopAsync(); return; }
                    Print("? no hay a dónde volver");
                    return;
            }
            if (parts.Length < 2) { Print("? " + line); return; }
            var target = parts[1];
            var arg = parts.Length > 2 ? parts[2] : "";
            if (verb == "tap" && parts.Length > 2) target = parts[1] + " " + parts[2];
            var visible = Visible(Resolve(Application.Current.MainPage, true));
            var element = visible.FirstOrDefault(kv => kv.Value == parts[1]).Key
                ?? visible.Keys.FirstOrDefault(e => e is Button b && b.Text == target || e is Span s && s.Text == target || e is ToolbarItem t && t.Text == target);
            if (element == null) { Print("? no se ve " + target); return; }
            var result = element.Act(verb, arg);
            if (result == null) Print("? " + verb + " no sirve para " + target);
            else if (result != "") Print("? " + result);
        }

        private sealed class UiContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            public int Running;
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref Running);
            public override void OperationCompleted() => Interlocked.Decrement(ref Running);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
