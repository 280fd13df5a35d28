// Stands in for Xamarin.Essentials.FileSystem: the app's data folder is MIRINEX_DATA, or
// MiriNex under the user's local application data.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static readonly Lazy<string> appDataDirectory = new Lazy<string>(() =>
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("MIRINEX_DATA") is string folder && folder.Trim().Length > 0
                ? folder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiriNex")).FullName);

        public static string AppDataDirectory => appDataDirectory.Value;
    }
}
