// Stand-in for the phone's screen and touch: shows the current page as numbered lines on a
// terminal and reads one command a line, each naming an element by its number or its x:Name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Forms.Platform.Terminal
{
    public class Terminal
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly List<Element> shown = new List<Element>();
        private Application application;

        public Terminal(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        private Page CurrentPage
        {
            get { return application.MainPage is NavigationPage navigationPage ? navigationPage.CurrentPage : application.MainPage; }
        }

        // Shows the application and takes commands until "quit" or the end of the input.
        public void LoadApplication(Application app)
        {
            application = app;
            // Each alert is printed at once with its cancel label, rather than shown as a dialog
            // that waits for the user, as DisplayAlert does on a device.
            Page.AlertRequested = (title, message, cancel) => output.WriteLine("[alert] " + title + ": " + message + " [" + cancel + "]");
            output.WriteLine("commands: tap, doubletap, swipe, click, type <text>, check, pick <n>, select <n> (each after an element's number or x:Name), back, quit");
            app.SendStart();
            CurrentPage.SendAppearing();
            Show();
            string line;
            while ((line = input.ReadLine()) != null && Execute(line.Trim()))
                Show();
        }

        private void Show()
        {
            shown.Clear();
            output.WriteLine("=== " + CurrentPage.GetType().Name + " ===");
            Walk(CurrentPage);
        }

        private void Walk(Element element)
        {
            if (element is View view && !view.IsVisible)
                return;
            string text = Describe(element);
            if (text != null)
            {
                shown.Add(element);
                output.WriteLine(shown.Count + ". " + element.GetType().Name + (element.StyleId != null ? " " + element.StyleId : "") + text);
            }
            foreach (Element child in element.LogicalChildren)
                Walk(child);
        }

        private static string Describe(Element element)
        {
            string text = null;
            switch (element)
            {
                case Label label: text = ": " + label.Text; break;
                case Button button: text = ": [" + button.Text + "]"; break;
                case InputView inputView: text = ": " + (string.IsNullOrEmpty(inputView.Text) ? "(" + inputView.Placeholder + ")" : inputView.Text); break;
                case CheckBox checkBox: text = checkBox.IsChecked ? ": [x]" : ": [ ]"; break;
                case Picker picker: text = ": " + picker.Title + Items(picker.Items) + " selected: " + picker.SelectedItem; break;
                case ListView listView: text = ":" + Items(listView.ItemsSource); break;
                case Image image: text = image.Source == null ? ": (no image)" : ": " + image.Source + (image.Source.Exists ? "" : " (not in the assembly)"); break;
                case View view when view.GetType().Namespace != typeof(View).Namespace: text = ""; break;  // the app's own views, such as the ad banner
            }
            if (element is View gestures && gestures.GestureRecognizers.Count > 0)
            {
                text += " <" + string.Join(", ", gestures.GestureRecognizers.Select(g =>
                    g is TapGestureRecognizer tap && tap.NumberOfTapsRequired == 2 ? "doubletap" : g is TapGestureRecognizer ? "tap" : "swipe")) + ">";
            }
            return text;
        }

        private static string Items(System.Collections.IEnumerable items)
        {
            int i = 0;
            return items == null ? "" : string.Concat(items.Cast<object>().Select(item => " " + ++i + ") " + item));
        }

        // Carries out one command; false when the command quits.
        private bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            if (command == "quit")
                return false;
            if (command == "back")
            {
                ((NavigationPage)application.MainPage).PopAsync();
                return true;
            }
            Element element = words.Length > 1 ? Find(words[1]) : null;
            string argument = words.Length > 2 ? words[2] : "";
            switch (command)
            {
                case "tap":
                case "doubletap":
                    int taps = command == "tap" ? 1 : 2;
                    Gesture<TapGestureRecognizer>(element, command, t => t.NumberOfTapsRequired == taps, (t, view) => t.SendTapped(view));
                    break;
                case "swipe":
                    Gesture<SwipeGestureRecognizer>(element, command, s => true, (s, view) => s.SendSwiped(view));
                    break;
                case "click" when element is Button button:
                    // Only Clicked fires; a real Button's click would also execute its Command,
                    // which this stub's Button doesn't have.
                    button.SendClicked();
                    break;
                case "type" when element is InputView inputView:
                    inputView.Text = argument;
                    break;
                case "check" when element is CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                case "pick" when element is Picker picker && int.TryParse(argument, out int pick) && pick >= 1 && pick <= picker.Items.Count:
                    picker.SelectedIndex = pick - 1;
                    break;
                case "select" when element is ListView listView && int.TryParse(argument, out int select)
                        && listView.ItemsSource?.Cast<object>().ElementAtOrDefault(select - 1) is object item:
                    listView.Select(item);
                    break;
                default:
                    output.WriteLine(element == null ? "No such element or command: " + line : "That element can't do that: " + line);
                    break;
            }
            return true;
        }

        private Element Find(string key)
        {
            if (int.TryParse(key, out int number))
                return number >= 1 && number <= shown.Count ? shown[number - 1] : null;
            return shown.FirstOrDefault(e => e.StyleId == key);
        }

        // A gesture goes to the element, or else to its nearest ancestor, that has a recognizer for it.
        private void Gesture<T>(Element element, string command, Func<T, bool> matches, Action<T, View> send)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                List<T> recognizers = (e as View)?.GestureRecognizers.OfType<T>().Where(matches).ToList();
                if (recognizers?.Count > 0)
                {
                    foreach (T recognizer in recognizers)
                        send(recognizer, (View)e);
                    return;
                }
            }
            output.WriteLine("Nothing there takes a " + command + ".");
        }
    }
}
