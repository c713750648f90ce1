/*
 * Builds one isolated run of the app for a test and gives the typed commands a person would use on
 * the text screen. The constructor points HOME at a new temporary folder, optionally copies and
 * edits the portal's data, starts the portal server on the shared loopback URL, then runs
 * MainActivity.OnCreate before the first App is shown. Send forwards lines to the screen and keeps
 * the last output; Login, Employee, Drawer and Photo are short command sequences built on it.
 * Dispose stops the server so the next Phone can listen on the same port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HrPortal;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SELDERIA.Droid;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SELDERIA.Tests
{
    // The app as a person starts it: the head's services registered, new App() on the text screen, a fresh HR portal
    // stand-in on a loopback port that SELDERIA_URLBASE points at, HOME in a new temporary folder.
    public sealed class Phone : IDisposable
    {
        /// <summary>
        /// Set once per test process, so every Phone uses the same port. This only works because
        /// the assembly attribute above runs tests one at a time and each Phone stops its server on
        /// dispose.
        /// </summary>
        public static readonly string Url = PickUrl();
        private readonly WebApplication _server;
        private readonly Screen _screen;
        public readonly PortalStore Portal;
        public readonly string Home = Directory.CreateTempSubdirectory("selderia-home").FullName;
        public string Screen { get; private set; }

        private static string PickUrl()
        {
            // Port 0 makes the OS assign a free loopback port. The port is read and released right
            // away, then the URL is used for the portal server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port;
            // Set while the static field initializes, before any App is created, so the app's base
            // URL points at the portal.
            Environment.SetEnvironmentVariable("SELDERIA_URLBASE", url);
            return url;
        }

        public Phone(Action<string> editData = null, bool portal = true, string platform = "Android", string lastUser = null)
        {
            // HOME is set first so every later step, including the app, works inside this test's
            // own folder.
            Environment.SetEnvironmentVariable("HOME", Home);
            // Cleared so paths that .NET derives from XDG_DATA_HOME on Unix fall back to the new
            // HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XF_PLATFORM", platform);
            if (lastUser != null) Xamarin.Essentials.Preferences.Set("key_usuario", lastUser);
            if (portal)
            {
                var data = Path.Combine(AppContext.BaseDirectory, "Data");
                if (editData != null)
                {
                    var copy = Path.Combine(Home, "Data");
                    // The data is copied, so editData changes only this Phone's copy and leaves
                    // the data under the build folder intact for later tests.
                    foreach (var f in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
                    {
                        var target = Path.Combine(copy, Path.GetRelativePath(data, f));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(f, target);
                    }
                    // The assignment inside the call makes the server below load the edited copy.
                    editData(data = copy);
                }
                // The portal reads its data from the Data folder and writes uploads under
                // HOME/uploads, which lets tests find uploaded files there.
                _server = HrPortal.Portal.Build(new[] { "--urls", Url, "--Data", data, "--Uploads", Path.Combine(Home, "uploads"), "--Logging:LogLevel:Default=Warning" });
                // The start is waited on so the server is listening before the app makes its first
                // call.
                _server.StartAsync().GetAwaiter().GetResult();
                Portal = _server.Services.GetRequiredService<PortalStore>();
            }
            MainActivity.OnCreate();
            _screen = new Screen(() => new App());
            Screen = _screen.Start();
        }

        // each line as typed; the text the screen printed for all of them
        public string Send(params string[] lines)
        {
            var all = new StringBuilder();
            // Screen is reassigned on every line, so it ends as the output of the last line, while
            // the returned text joins them all.
            foreach (var line in lines) all.Append(Screen = _screen.Send(line));
            return all.ToString();
        }

        public string Login(string user, string password) =>
            Send("type txtUsuario " + user, "type txtContrasena " + password, "tap btnIngresar");

        public string Employee() => Login("45678912", "Selderia2024");

        /// <summary>
        /// Opens the drawer, then selects the entry by its index.
        /// </summary>
        public string Drawer(int item) => Send("menu", "select navigationDrawerList " + item);

        public string Photo(string name)
        {
            var path = Path.Combine(Home, name);
            // The photo content is 64 bytes valued 0 to 63. The returned path is what a test sends
            // to answer a PHOTO? prompt.
            File.WriteAllBytes(path, Enumerable.Range(0, 64).Select(i => (byte)i).ToArray());
            return path;
        }

        public void Dispose()
        {
            // There is no server when the Phone was built with portal false, hence the
            // null-conditional calls.
            _server?.StopAsync().GetAwaiter().GetResult();
            _server?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
