// Stand-in for Xamarin.Essentials' FileSystem: the app's private data folder, here a folder
// of its own, named after the program, under this user's local application data.
using System;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    Assembly.GetEntryAssembly()?.GetName().Name ?? "app");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
