using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PartyBox;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PartyBox.Tests
{
    // Runs the console head as a user would, in a temporary home folder, never the user's.
    public sealed class Session : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "partybox-test-" + Guid.NewGuid().ToString("N"));
        public App App;

        public Session(string culture = "")
        {
            Directory.CreateDirectory(Home);
            // Environment variables and the culture are shared by the whole process, which is why
            // the assembly runs its tests one at a time.
            Environment.SetEnvironmentVariable("HOME", Home);
            // Cleared so that HOME alone decides where the device data goes.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // An empty name gives the invariant culture; the UI culture decides the language of
            // the first start.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
        }

        public Page Page
        {
            get { return ((NavigationPage)App.MainPage).CurrentPage; }
        }

        // Starts the app through the head, gives it these commands, and returns what the terminal showed.
        public string Run(params string[] commands)
        {
            var output = new StringWriter();
            // Every Run builds a new App on the same home, with the commands as the terminal's
            // input lines.
            App = PartyBox.Console.Program.Run(new StringReader(string.Join("\n", commands)), output);
            return output.ToString();
        }

        public T Find<T>(string name)
        {
            return Page.FindByName<T>(name);
        }

        public string Text(string label)
        {
            return Find<Label>(label).Text;
        }

        public string Device(string file)
        {
            return Path.Combine(Home, "PartyBox", file);
        }

        public string[] Lines(string file)
        {
            // Header lines starting with "<!--" are not entries.
            return File.ReadAllLines(Device(file)).Where(l => !l.StartsWith("<!--")).ToArray();
        }

        public string Config
        {
            get { return File.ReadAllText(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "partybox-config.xml")); }
            set { File.WriteAllText(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "partybox-config.xml"), value); }
        }

        // What the terminal showed: one screen at the start, then one a command.
        public static string[] Screens(string output)
        {
            // Skip(1) drops whatever the terminal printed before the first screen header.
            return output.Split(new[] { "\n=== " }, StringSplitOptions.None).Skip(1).ToArray();
        }

        // What the terminal showed for a named element, screen by screen.
        public static string[] Shown(string output, string name)
        {
            // Null where the element is not on that screen; "\r?" allows CRLF output.
            return Screens(output).Select(screen => Regex.Match(screen, @"^\d+\. \w+ " + name + ": (.*?)\r?$", RegexOptions.Multiline))
                .Select(m => m.Success ? m.Groups[1].Value : null).ToArray();
        }

        public static string[] Repeat(int times, string command)
        {
            return Enumerable.Repeat(command, times).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Home, true);
        }
    }
}
