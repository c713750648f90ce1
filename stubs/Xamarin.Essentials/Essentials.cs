// Stand-in for Xamarin.Essentials: preferences in a file of the user's local app-data folder, this machine as
// the device, permissions granted, files opened and photos chosen on the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SELDERIA", "preferences.json");

        private static Dictionary<string, string> Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue) => Read().TryGetValue(key, out var v) ? v : defaultValue;

        public static void Set(string key, string value)
        {
            var all = Read();
            all[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }

    public static class AppInfo
    {
        private static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;
        public static string VersionString => Version.ToString(2);
        public static string BuildString => Version.Build.ToString();
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;
        public DevicePlatform(string name) { _name = name; }
        public override string ToString() => _name;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;
        public DeviceIdiom(string name) { _name = name; }
        public override string ToString() => _name;
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static string Manufacturer => "PC";
        public static string Model => Environment.MachineName;
        public static string Name => Environment.MachineName;
        public static DevicePlatform Platform => new DevicePlatform(Device.RuntimePlatform);
        public static string VersionString => Environment.OSVersion.VersionString;
        /// <summary>
        /// Idiom is always Phone and DeviceType always Physical here, whatever the machine, unlike
        /// Xamarin.Essentials, which reports the device the app runs on.
        /// </summary>
        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class StorageWrite : BasePermission { }
        public class Phone : BasePermission { }
        /// <summary>
        /// Both calls give Granted at once and show nothing, unlike Xamarin.Essentials, where
        /// RequestAsync asks the user and either call can give Denied.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }
        public string FullPath { get; }
        public string FileName { get; set; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(uri.StartsWith("file://"));

        public static Task OpenAsync(OpenFileRequest request)
        {
            Screen.Print("OPEN " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    // the camera and the gallery: the screen asks for a file's path; an empty line cancels
    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync() => Photo();
        public static Task<FileResult> CapturePhotoAsync() => Photo();

        private static async Task<FileResult> Photo()
        {
            var path = (await Screen.Ask("PHOTO?")).Trim();
            return path == "" ? null : new FileResult(path);
        }
    }
}
