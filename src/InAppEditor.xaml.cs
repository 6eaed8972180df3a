/*
 * A page for editing the app's translation file and game data text files. The constructor fills a
 * picker with the editable entries and, if settings say so, replaces label and button texts with
 * ones from a translation XML. Load reads the chosen file from the app's data directory or, if it
 * is not there, from the embedded resource of the same name, and records the target path in
 * currentFilePath. Save writes the editor text back to that path, so nothing is saved to a chosen
 * file until a Load has set it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using PartyBox.Helper;
using PartyBox.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PartyBox {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InAppEditor : ContentPage {
        private Config settings;
        /// <summary>
        /// Picker entries; each string must match a case label in btnLoad_Clicked exactly, or no
        /// file name is chosen for it.
        /// </summary>
        private string[] files = {
            "Translation",
            "Truth or Dare - Truth",
            "Truth or Dare - Dare",
            "Truth or Dare - Instructions",
            "I never did...",
            "I never did... - Instructions",
            "Big King's Cup",
            "Big King's Cup - Instructions"
        };
        /// <summary>
        /// Set only by btnLoad_Clicked; until then it is empty, and Save lands in its failure
        /// alert.
        /// </summary>
        public string currentFilePath = "";
        private const string TAG = "obvovan-PTB";

        public InAppEditor() {
            InitializeComponent();
            init();
        }

        private void init() {
            settings = new Config();
            if (settings.translate) translate();

            // create picker-files
            foreach (string file in files) {
                picker.Items.Add(file);
            }
        }

        private void translate() {
            string path = "lang/editor/";

            // read data from app
            string translationData = "";
            // The embedded resource is used when the settings ask for it or when no translation
            // file exists in the data directory.
            if (settings.useAssembly || !File.Exists(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"))) {
                Log.Warning(TAG, "reading language from assembly...");
                Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");
                using (StreamReader reader = new StreamReader(stream)) {
                    translationData = reader.ReadToEnd();
                }
            } else {
                translationData = File.ReadAllText(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
            }

            //  load translation data
            XmlDocument translation = new XmlDocument();
            // With no resolver, DTDs and external entities in the translation text are not fetched
            // while the XML is parsed.
            translation.XmlResolver = null;
            translation.LoadXml(translationData);

            // find necesarry lable and update it's text
            try {
                var nodes = translation.SelectSingleNode(path + "label").ChildNodes;
                foreach (XmlNode node in nodes) {
                    string name = node.SelectSingleNode("name").InnerText;
                    string text = node.SelectSingleNode("text").InnerText;
                    var label = page.FindByName<Label>(name);
                    label.Text = text;
                }
            } catch (Exception ex) {
                Log.Warning(TAG, ex.Message);
            }
            // find necesarry buttons and update its text
            try {
                var nodes = translation.SelectSingleNode(path + "button").ChildNodes;
                foreach (XmlNode node in nodes) {
                    string name = node.SelectSingleNode("name").InnerText;
                    string text = node.SelectSingleNode("text").InnerText;
                    var button = page.FindByName<Button>(name);
                    button.Text = text;
                }
            } catch (Exception ex) {
                Log.Warning(TAG, ex.Message);
            }
        }

        private void btnSave_Clicked(object sender, EventArgs e) {
            try {
                // With an empty currentFilePath the write throws and the catch shows the error
                // alert instead.
                File.WriteAllText(currentFilePath, editor.Text);
                DependencyService.Get<IMessageService>().ShortAlert("Saved to '" + currentFilePath + "'");
            } catch {
                DependencyService.Get<IMessageService>().LongAlert("UNABLE TO SAVE TO FILE '" + currentFilePath + "'");
            }

            // The interstitial is shown whether or not the save succeeded.
            DependencyService.Get<IAdInterstitial>().ShowAd();
        }

        private void btnLoad_Clicked(object sender, EventArgs e) {
            if (picker.SelectedItem == null) return;
            string value = picker.SelectedItem.ToString();
            string fileName = "/";
            switch(value) {
                case "Translation":
                    fileName = "obvovan-partybox.lang";
                break;
                case "Truth or Dare - Truth":
                    fileName = "TOD.tod-truth.txt";
                break;
                case "Truth or Dare - Dare":
                    fileName = "TOD.tod-dare.txt";
                break;
                case "Truth or Dare - Instructions":
                    fileName = "TOD.instructions.txt";
                break;
                case "I never did...":
                    fileName = "IND.ind-questions.txt";
                break;
                case "I never did... - Instructions":
                    fileName = "IND.instructions.txt";
                break;
                case "Big King's Cup":
                    fileName = "BKC.bkc-gamedata.txt";
                break;
                case "Big King's Cup - Instructions":
                    fileName = "BKC.instructions.txt";
                break;
            }
            // The first four characters hold the folder: "TOD.tod-truth.txt" becomes
            // "TOD/tod-truth.txt" under the data directory, while "obvovan-partybox.lang" has no
            // dot there and stays as is. The embedded resource name keeps the dotted form.
            string path = Path.Combine(DependencyService.Get<IGetPath>().GetPath(), fileName.Substring(0, 4).Replace(".", "/") + fileName.Substring(4));

            if (File.Exists(path)) {
                try {
                    editor.Text = File.ReadAllText(path);
                    // Assigned only after a successful read, so a failed load keeps the previous
                    // save target.
                    currentFilePath = path;
                } catch {
                    DependencyService.Get<IMessageService>().ShortAlert("Failed to load '" + path + "'");
                }
            } else {
                Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
                string content = "";
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources." + fileName);
                using (StreamReader reader = new StreamReader(stream)) {
                    content = reader.ReadToEnd();
                }
                editor.Text = content;
                // The target is the disk path even though the text came from the resource, so a
                // successful Save creates the disk copy that later loads will prefer.
                currentFilePath = path;
            }
        }

        private void btnClear_Clicked(object sender, EventArgs e) {
            // currentFilePath is kept, so saving after a clear writes an empty file to the last
            // loaded path.
            editor.Text = "";
        }
    }
}
