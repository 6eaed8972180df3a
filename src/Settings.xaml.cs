/*
 * Loads three boolean options from an XML file in the app data directory into checkboxes, and
 * writes them back when Save is pressed, also copying them into a Config instance. When that
 * Config's translate flag is set, label and button texts are replaced from a language file, read
 * either from an embedded resource or from the directory returned by IGetPath. A picker lists
 * downloadable content; downloading fetches a URL as text and saves it under a file name mapped
 * from the picked entry. init runs after InitializeComponent because it fills controls declared in
 * XAML.
 */
using Plugin.Permissions;
using PartyBox.Interfaces;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PartyBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// In-memory copy of the options; translate() reads its flags and BtnSave_Clicked updates
        /// them.
        /// </summary>
        private Config settings;
        private const string TAG = "rtb-PTB";

        /// <summary>
        /// Picker entries; each must equal a case label in btnDownloadFile_Clicked to get a target
        /// file name.
        /// </summary>
        readonly string[] files = new string[] {
            "Translation",
            "Truth or Dare - Truth",
            "Truth or Dare - Dare",
            "Truth or Dare - Instructions",
            "I never did...",
            "I never did... - Instructions",
            "Big King's Cup",
            "Big King's Cup - Instructions"
        };

        private string backingFile = "";

        public Settings()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            settings = new Config();
            backingFile = Path.Combine(FileSystem.AppDataDirectory, "partybox-config.xml");
            var xml = new XmlDocument();
            // Load throws if the config file does not exist yet, and a missing element makes
            // SelectSingleNode return null so InnerText throws; Convert.ToBoolean reads the
            // "True"/"False" strings that BtnSave_Clicked writes.
            xml.Load(backingFile);
            cbUseAssembly.IsChecked = Convert.ToBoolean(xml.SelectSingleNode("xml/useAssembly").InnerText);
            cbTranslateGUI.IsChecked = Convert.ToBoolean(xml.SelectSingleNode("xml/translate").InnerText);
            cbInfiniteCards.IsChecked = Convert.ToBoolean(xml.SelectSingleNode("xml/infiniteCards").InnerText);

            // The decision uses the Config object's flag, not the translate value just loaded into
            // the checkbox.
            if (settings.translate)
                translate();

            foreach (var i in files)
                picker.Items.Add(i);

            lblCopyright.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2,
                Command = new Command(() =>
                {
                    lblDedication.IsVisible = !lblDedication.IsVisible;
                })
            });
        }

        private void translate()
        {
            string xpath = "lang/settings/";
            string fileContent = "";

            // The embedded resource is used when the assembly option is set or when no downloaded
            // language file exists in the app's path.
            if (settings.useAssembly || !File.Exists(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang")))
            {
                Log.Warning(TAG, "reading language from assembly...");

                var asm = typeof(Helper.LoadResourceText).GetTypeInfo().Assembly;
                var stream = asm.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");

                using (var reader = new StreamReader(stream))
                {
                    fileContent = reader.ReadToEnd();
                }
            }
            else
            {
                fileContent = File.ReadAllText(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
            }

            var xmlDoc = new XmlDocument();
            // With no resolver, external entities or DTDs referenced by the file are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(fileContent);

            // Labels and buttons have separate try blocks so a failure in one section still lets
            // the other be translated, though an exception stops the remaining entries of that
            // section.
            try
            {
                XmlNodeList elemList = xmlDoc.SelectSingleNode(xpath + "label").ChildNodes;

                foreach (XmlNode n in elemList)
                {
                    string name = n.SelectSingleNode("name").InnerText;
                    string text = n.SelectSingleNode("text").InnerText;

                    // Each child needs name and text elements; a name with no matching Label
                    // yields null, and the resulting exception lands in the catch below.
                    Label item = page.FindByName<Label>(name);
                    item.Text = text;
                }
            }
            catch (Exception e)
            {
                Log.Warning(TAG, e.Message);
            }

            try
            {
                XmlNodeList elemList = xmlDoc.SelectSingleNode(xpath + "button").ChildNodes;

                foreach (XmlNode n in elemList)
                {
                    string name = n.SelectSingleNode("name").InnerText;
                    string text = n.SelectSingleNode("text").InnerText;

                    Button item = page.FindByName<Button>(name);
                    item.Text = text;
                }
            }
            catch (Exception e)
            {
                Log.Warning(TAG, e.Message);
            }
        }

        private void BtnEditor_Clicked(object sender, EventArgs e)
            => Navigation.PushAsync(new InAppEditor());

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool useAssembly = cbUseAssembly.IsChecked;
            bool translateGUI = cbTranslateGUI.IsChecked;
            bool infiniteCards = cbInfiniteCards.IsChecked;

            settings.useAssembly = useAssembly;
            settings.translate = translateGUI;
            settings.infiniteCards = infiniteCards;

            // The file is reloaded and only three nodes are changed, so any other content in it is
            // kept.
            var xml = new XmlDocument();
            xml.Load(backingFile);
            xml.SelectSingleNode("xml/useAssembly").InnerText = useAssembly.ToString();
            xml.SelectSingleNode("xml/translate").InnerText = translateGUI.ToString();
            xml.SelectSingleNode("xml/infiniteCards").InnerText = infiniteCards.ToString();
            xml.Save(backingFile);
        }

        private void btnDownloadFile_Clicked(object sender, EventArgs e)
        {
            if (picker.SelectedItem == null || string.IsNullOrWhiteSpace(tbUrl.Text)) return;

            var url = tbUrl.Text;
            var data = "";
            var content = picker.SelectedItem.ToString();
            var file = "/";

            switch (content)
            {
                case "Translation": file = "obvovan-partybox.lang"; break;
                case "Truth or Dare - Truth": file = "TOD.tod-truth.txt"; break;
                case "Truth or Dare - Dare": file = "TOD.tod-dare.txt"; break;
                case "Truth or Dare - Instructions": file = "TOD.instructions.txt"; break;
                case "I never did...": file = "IND.ind-questions.txt"; break;
                case "I never did... - Instructions": file = "IND.instructions.txt"; break;
                case "Big King's Cup": file = "BKC.bkc-gamedata.txt"; break;
                case "Big King's Cup - Instructions": file = "BKC.instructions.txt"; break;
            }

            // The first four characters have dots turned into slashes, e.g. "TOD.tod-truth.txt"
            // becomes "TOD/tod-truth.txt", while "obvovan-partybox.lang" has no dot there and
            // stays flat.
            var saveFile = Path.Combine(DependencyService.Get<IGetPath>().GetPath(), file.Substring(0, 4).Replace(".", "/") + file.Substring(4));

            try
            {
                using (var webClient = new WebClient())
                {
                    data = webClient.DownloadString(url);
                }
                // WriteAllText replaces an existing file but needs the subfolder to exist.
                File.WriteAllText(saveFile, data);
            }
            catch (Exception ex)
            {
                // Both download and write failures end here and are shown to the user with the
                // target file name.
                DependencyService.Get<IMessageService>().LongAlert("Failed to update file '" + file + "': " + ex.Message);
            }
        }
    }
}
