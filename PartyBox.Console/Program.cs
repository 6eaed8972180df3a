using System;
using System.IO;
using PartyBox.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Terminal;

namespace PartyBox.Console
{
    // The app's head on this machine: registers the platform's services and runs the app on the terminal.
    public static class Program
    {
        public static void Main()
        {
            Run(System.Console.In, System.Console.Out);
        }

        public static App Run(TextReader input, TextWriter output)
        {
            DependencyService.RegisterSingleton<IGetPath>(new DevicePath());
            DependencyService.RegisterSingleton<IMessageService>(new MessageService(output));
            DependencyService.RegisterSingleton<IAdInterstitial>(new AdInterstitial(output));

            App app = new App();
            new Terminal(input, output).LoadApplication(app);
            return app;
        }
    }

    // The device's storage folder for the app: PartyBox in the user's home folder.
    public class DevicePath : IGetPath
    {
        public string GetPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PartyBox");
        }
    }

    // A toast, printed on the terminal.
    public class MessageService : IMessageService
    {
        private readonly TextWriter output;

        public MessageService(TextWriter output)
        {
            this.output = output;
        }

        public void ShortAlert(string message)
        {
            output.WriteLine("[toast] " + message);
        }

        public void LongAlert(string message)
        {
            output.WriteLine("[toast, long] " + message);
        }
    }
}
