/*
 * Registered with DependencyService as ISaveFile. saveFile writes bytes into a Download folder
 * under the user profile and returns the path, or null on any failure. GetLocalFilePath only joins
 * a name to the local application data folder.
 */
using System;
using System.IO;
using SELDERIA.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(SELDERIA.Droid.SaveFile))]
namespace SELDERIA.Droid
{
    public class SaveFile : ISaveFile
    {
        // the device's Download folder
        public string saveFile(byte[] bytes, string FileName, string FileExtension)
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Download");
                Directory.CreateDirectory(folder);
                // The extension is appended as given, dot included: "report" and ".pdf" give
                // "report.pdf".
                string path = Path.Combine(folder, FileName + FileExtension);
                File.WriteAllBytes(path, bytes);
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetLocalFilePath(string FileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FileName);
        }
    }
}
