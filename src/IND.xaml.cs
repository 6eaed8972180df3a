/*
 * Shows a page of party questions. The questions come from an embedded resource or a file in a
 * platform-supplied folder, and lines starting with "<!--" are dropped. Each tap shows a random
 * remaining question and removes it from the pool. The constructor builds the controls and then
 * runs init, which reads Config and may call translate to swap label and button texts for entries
 * in an XML language file. The instructions button loads its text by the same resource-or-file
 * rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using PartyBox.Helper;
using PartyBox.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PartyBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IND : ContentPage
    {
        private const string TAG = "obvovan-PTB";
        /// <summary>
        /// Filled once by init and shrinks by one entry per tap; it is never refilled.
        /// </summary>
        private List<string> questions = new List<string>();
        Config settings;

        public IND()
        {

            InitializeComponent();

            // Must follow InitializeComponent, because translate looks up named controls that
            // exist only after it.
            init();
        }

        private void init() {
            settings = new Config();
            string filepath = System.IO.Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "IND/ind-questions.txt");
            // The embedded copy is used when useAssembly is set or the external file is absent.
            // Otherwise the file in the platform folder wins.
            if (settings.useAssembly || !File.Exists(filepath))
            {
                var assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
                string text = "";
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.IND.ind-questions.txt");
                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
                // StringSplitOptions.None keeps empty lines, so a trailing newline adds an empty
                // question that shows blank text when drawn.
                questions.AddRange(text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
                // Matches are gathered first and removed afterwards, because removing from
                // questions inside its own foreach would throw InvalidOperationException.
                List<string> comments = new List<string>();
                foreach (string line in questions)
                {
                    // Only lines whose first characters are "<!--" match, so an indented comment
                    // or a later line of a multi-line comment stays in the pool.
                    if (line.StartsWith("<!--"))
                        comments.Add(line);
                }
                foreach (string line in comments)
                    questions.Remove(line);
            }
            else
            {
                string text = File.ReadAllText(filepath);
                questions.AddRange(text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
                List<string> comments = new List<string>();
                foreach (string line in questions)
                {
                    if (line.StartsWith("<!--"))
                        comments.Add(line);
                }
                foreach (string line in comments)
                    questions.Remove(line);
            }
            Log.Warning(TAG, "should translate " + settings.translate.ToString());
            if(settings.translate)
                translate();
        }

        private void translate() {
            string lang = "lang/ind/";
            string xml = "";
            // Uses the same rule as the questions: the embedded language file unless the external
            // one exists and useAssembly is off.
            if (settings.useAssembly || !File.Exists(System.IO.Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang")))
            {
                Log.Warning(TAG, "reading language from assembly...");
                var assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");
                using (var reader = new System.IO.StreamReader(stream))
                {
                    xml = reader.ReadToEnd();
                }
            }
            else
            {
                xml = File.ReadAllText(System.IO.Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
            }
            XmlDocument x = new XmlDocument();
            // With no resolver, external references such as DTDs are not fetched while parsing.
            x.XmlResolver = null;
            x.LoadXml(xml);
            try
            {
                // Expects the root element lang, then ind, then label, whose children each hold
                // name and text. A missing section or child gives null, and the exception is
                // caught and logged, skipping the rest of that section.
                XmlNodeList n = x.SelectSingleNode(lang + "label").ChildNodes;
                foreach (XmlNode node in n)
                {
                    string nodeName = node.SelectSingleNode("name").InnerText;
                    string nodeText = node.SelectSingleNode("text").InnerText;
                    Label l = page.FindByName<Label>(nodeName);
                    l.Text = nodeText;
                }
            }
            catch (Exception e) { Log.Warning(TAG, e.Message); }
            // Buttons have their own try, so a failure among labels does not stop button texts
            // from being applied.
            try
            {
                XmlNodeList n = x.SelectSingleNode(lang + "button").ChildNodes;
                foreach (XmlNode node in n)
                {
                    string nodeName = node.SelectSingleNode("name").InnerText;
                    string nodeText = node.SelectSingleNode("text").InnerText;
                    Button b = page.FindByName<Button>(nodeName);
                    b.Text = nodeText;
                }
            }
            catch (Exception e) { Log.Warning(TAG, e.Message); }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Once the pool is empty, taps do nothing and the last question stays on screen.
            if (questions.Count == 0)
                return;
            Random rand = new Random();
            // The upper bound is exclusive. With 3 questions, i is 0, 1 or 2.
            int i = rand.Next(0, questions.Count);
            question.Text = questions[i];
            // Removal is by value and deletes the first equal string, which may be an earlier
            // duplicate, but the count still drops by one.
            questions.Remove(questions[i]);
        }
        
        private void btnInstructions_Clicked(object sender, EventArgs e) {
            Config settings = new Config(); string path = DependencyService.Get<IGetPath>().GetPath();
            
            var assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
            string text = "";
            // Prefers the external instructions file unless useAssembly is set, mirroring the rule
            // in init.
            if (!settings.useAssembly && File.Exists(System.IO.Path.Combine(path, "IND/instructions.txt")))
            {
                text = File.ReadAllText(System.IO.Path.Combine(path, "IND/instructions.txt"));
            }
            else
            {
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.IND.instructions.txt");
                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
            }
            // The returned Task is not awaited, so the handler returns while the alert is still
            // open.
            DisplayAlert("INFO", text, "OK");
        }
    }
}
