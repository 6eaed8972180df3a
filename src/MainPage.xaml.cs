/*
 * Builds the app's start page, which loads settings and sets up the game data. The constructor
 * runs three steps in order: preInit reads or creates an XML settings file, getPerm asks for
 * storage permission, and init copies the bundled game files to the device and sets the menu
 * images. translate replaces label and button texts with entries from a language file. The file is
 * read from disk if it was copied there, and otherwise from the embedded resource. OnAppearing
 * runs again whenever the page returns to view; it clears the selected player and applies
 * translation if it was switched on meanwhile. The tap handlers push one game page each.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PartyBox.Interfaces;
using PartyBox.Helper;

namespace PartyBox
{
    [DesignTimeVisible(true)]
    public partial class MainPage : ContentPage
    {
        private const string TAG = "obvovan-PTB";

        /// <summary>
        /// Stays false while the constructor runs, so translate shows its language toast only when
        /// it is called later from OnAppearing.
        /// </summary>
        bool active = false;
        bool permGranted = false;
        /// <summary>
        /// Set once translate finishes and never reset, so OnAppearing translates at most once per
        /// page instance.
        /// </summary>
        bool translated = false;

        public string AdUnitId;

        Config settings;

        public MainPage ()
        {
            InitializeComponent ();

            preInit ();

            // getPerm is async void and is not awaited. It returns at its first await, so
            // permGranted may still be false when init reads it on the next line.
            if (!settings.useAssembly) {
                getPerm ();
            }
            init ();
            active = true;

            // This changes only the in-memory flag, not the file. Later reads in init, translate
            // and other pages fall back to the embedded resources.
            if (!permGranted)
                settings.useAssembly = true;
        }

        /// <summary>
        /// Always leaves settings non-null, even if file access throws. If the failure happens
        /// before any value is assigned, the Config defaults remain.
        /// </summary>
        void preInit ()
        {

            settings = new Config ();
            try {
                string configPath = Path.Combine (Xamarin.Essentials.FileSystem.AppDataDirectory, "partybox-config.xml");

                // On first run, writes all three flags as false. translate becomes true when the
                // UI language is German, for example a culture of de-AT gives "de", and "DE" after
                // upper-casing.
                if (!File.Exists (configPath)) {
                    string data = "<xml>" +
                                "\r\n<useAssembly>false</useAssembly>" +
                                "\r\n<translate>false</translate>" +
                                "\r\n<infiniteCards>false</infiniteCards>" +
                                "\r\n</xml>";
                    if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant () == "DE")
                        data = data.Replace ("<translate>false</translate>", "<translate>true</translate>");
                    File.WriteAllText (configPath, data);

                    settings.useAssembly = false;
                    if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant () == "DE")
                        settings.translate = true;
                    else
                        settings.translate = false;
                } else {

                    XmlDocument xml = new XmlDocument ();
                    // With no resolver, loading the file fetches no external DTDs or entities.
                    xml.XmlResolver = null;
                    xml.Load (configPath);
                    // Any missing node gives a null reference, and any text other than true or
                    // false fails bool.Parse. Either case lands in the catch and rewrites the
                    // whole file with defaults. Flags parsed before the failing one keep their
                    // values in settings. infiniteCards is not reset there.
                    try {
                        settings.useAssembly = bool.Parse (xml.SelectSingleNode ("xml/useAssembly").InnerText);
                        settings.translate = bool.Parse (xml.SelectSingleNode ("xml/translate").InnerText);
                        settings.infiniteCards = bool.Parse (xml.SelectSingleNode ("xml/infiniteCards").InnerText);
                    } catch (Exception xmlException) {
                        Log.Warning (TAG, "Failed to load internal configs " + xmlException.Message + "! Overwriting old file");
                        string data = "<xml>" +
                                "\r\n<useAssembly>false</useAssembly>" +
                                "\r\n<translate>false</translate>" +
                                "\r\n<infiniteCards>false</infiniteCards>" +
                                "\r\n</xml>";
                        if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant () == "DE")
                            data = data.Replace ("<translate>false</translate>", "<translate>true</translate>");
                        File.WriteAllText (configPath, data);

                        settings.useAssembly = false;
                        if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant () == "DE")
                            settings.translate = true;
                        else
                            settings.translate = false;

                    }

                }

            } catch (Exception e) {
                Log.Warning (TAG, "Failed to save/ load internal configs " + e.Message);
            }

        }

        /// <summary>
        /// Checks first and prompts only when storage access is not already granted. A null result
        /// or a thrown exception leaves permGranted unchanged.
        /// </summary>
        private async void getPerm ()
        {
            Log.Warning (TAG, "GETTING PERM");
            try {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync (Permission.Storage);
                Log.Warning (TAG, "PERM STATUS: " + status.ToString ());
                if (status != PermissionStatus.Granted) {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync (new[] { Permission.Storage });
                    Log.Warning (TAG, "PERM STATUS: " + results?.ToString ());
                    // The null-conditional gives null when results is null, which is not equal to
                    // Granted, so permGranted becomes false.
                    this.permGranted = results?[Permission.Storage] == PermissionStatus.Granted;
                } else {
                    this.permGranted = true;
                }

            } catch (Exception ex) {
                Log.Warning (TAG, "PERM ERROR: " + ex.ToString ());
            }
        }

        void init ()
        {
            // A second request runs here, also not awaited. The check on the next line may
            // therefore still see the old permGranted value.
            if (!permGranted && !settings.useAssembly) {
                getPerm ();
            }
            // Copies every embedded resource to the external folder only when that file does not
            // already exist. Existing files are never overwritten, so edits made on the device
            // survive restarts. Deleting a file restores the bundled copy on the next launch.
            if (permGranted && !settings.useAssembly) {
                // The path comes from a platform-specific IGetPath implementation registered with
                // the DependencyService.
                string basePath = DependencyService.Get<IGetPath> ().GetPath ();

                Assembly langAssembly = typeof (LoadResourceText).GetTypeInfo ().Assembly;

                if (!Directory.Exists (basePath))
                    Directory.CreateDirectory (basePath);

                if (!File.Exists (Path.Combine (basePath, "obvovan-partybox.lang"))) {
                    string text;
                    // The manifest name is the default namespace plus the folder path joined by
                    // dots. If a resource is renamed or moved, this returns null and the
                    // StreamReader constructor throws.
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.obvovan-partybox.lang");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "obvovan-partybox.lang"), text);
                }

                if (!Directory.Exists (Path.Combine (basePath, "TOD")))
                    Directory.CreateDirectory (Path.Combine (basePath, "TOD"));

                // The forward slash in "TOD/tod-truth.txt" is kept as part of the combined path.
                // It works as a separator on the Android and iOS file systems.
                if (!File.Exists (Path.Combine (basePath, "TOD/tod-truth.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.TOD.tod-truth.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "TOD/tod-truth.txt"), text);
                }
                if (!File.Exists (Path.Combine (basePath, "TOD/tod-dare.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.TOD.tod-dare.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "TOD/tod-dare.txt"), text);
                }
                if (!File.Exists (Path.Combine (basePath, "TOD/instructions.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.TOD.instructions.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "TOD/instructions.txt"), text);
                }

                if (!Directory.Exists (Path.Combine (basePath, "IND")))
                    Directory.CreateDirectory (Path.Combine (basePath, "IND"));

                if (!File.Exists (Path.Combine (basePath, "IND/ind-questions.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.IND.ind-questions.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "IND/ind-questions.txt"), text);
                }
                if (!File.Exists (Path.Combine (basePath, "IND/instructions.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.IND.instructions.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "IND/instructions.txt"), text);
                }

                if (!Directory.Exists (Path.Combine (basePath, "BKC")))
                    Directory.CreateDirectory (Path.Combine (basePath, "BKC"));

                if (!File.Exists (Path.Combine (basePath, "BKC/bkc-gamedata.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.BKC.bkc-gamedata.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "BKC/bkc-gamedata.txt"), text);
                }
                if (!File.Exists (Path.Combine (basePath, "BKC/instructions.txt"))) {
                    string text;
                    Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.BKC.instructions.txt");
                    using (var reader = new StreamReader (stream)) {
                        text = reader.ReadToEnd ();
                    }

                    File.WriteAllText (Path.Combine (basePath, "BKC/instructions.txt"), text);
                }
            } else {

            }

            // Images always load from the embedded resources, whatever the permission or
            // useAssembly state.
            todImage.Source = ImageSource.FromResource ("PartyBox.Resources.gfx.tod.png", typeof (EmbeddedImage).GetTypeInfo ().Assembly);
            rndImage.Source = ImageSource.FromResource ("PartyBox.Resources.gfx.rnd.png", typeof (EmbeddedImage).GetTypeInfo ().Assembly);

            if (settings.translate)
                translate ();
        }

        /// <summary>
        /// Expects the language document to have a "lang" root with a "main" child, which holds
        /// "label" and "button" sections. Each entry in them has a "name" child naming an x:Name in
        /// this page and a "text" child with the new text.
        /// </summary>
        private void translate ()
        {
            string rootPathTrans = "lang/main/";
            string readFile = "";
            XmlDocument xmlLang;
            // The disk copy is used only when permission was granted, the file exists and
            // useAssembly is false. In every other case the embedded file is read, so a
            // translation is always available.
            if (permGranted && File.Exists (Path.Combine (DependencyService.Get<IGetPath> ().GetPath (), "obvovan-partybox.lang")) && !settings.useAssembly) {
                readFile = File.ReadAllText (Path.Combine (DependencyService.Get<IGetPath> ().GetPath (), "obvovan-partybox.lang"));
            } else {
                Log.Warning (TAG, "reading language from assembly...");
                Assembly langAssembly = typeof (LoadResourceText).GetTypeInfo ().Assembly;
                Stream stream = langAssembly.GetManifestResourceStream ("PartyBox.Resources.obvovan-partybox.lang");
                using (var reader = new StreamReader (stream)) {
                    readFile = reader.ReadToEnd ();
                }
            }

            xmlLang = new XmlDocument ();
            xmlLang.XmlResolver = null;
            xmlLang.LoadXml (readFile);
            // Translate Labels
            try {
                // FindByName returns null for an unknown name, so the assignment throws. The catch
                // then skips that entry and every label after it, but buttons are still processed.
                XmlNodeList labels = xmlLang.SelectSingleNode (rootPathTrans + "label").ChildNodes;
                foreach (XmlNode label in labels) {
                    string name = label.SelectSingleNode ("name").InnerText;
                    string text = label.SelectSingleNode ("text").InnerText;
                    Label labelItem = mainPage.FindByName<Label> (name);
                    labelItem.Text = text;
                }
            } catch (Exception e) {
                Log.Warning (TAG, e.Message);
            }
            // Translate Buttons
            try {
                // Kept in its own try block, so a failure in the label section does not stop the
                // buttons from being translated.
                XmlNodeList buttons = xmlLang.SelectSingleNode (rootPathTrans + "button").ChildNodes;
                foreach (XmlNode button in buttons) {
                    string name = button.SelectSingleNode ("name").InnerText;
                    string text = button.SelectSingleNode ("text").InnerText;
                    Button buttonItem = mainPage.FindByName<Button> (name);
                    buttonItem.Text = text;
                }
            } catch (Exception e) {
                Log.Warning (TAG, e.Message);
            }

            if (active) {
                try {
                    // Reads the header comment at the top of the file, for example "<!-- LANG=EN
                    // AUTH=Team !-->". After the markers are removed and the text is trimmed, it
                    // becomes "LANG=EN AUTH=Team". Splitting on whitespace gives "EN" and "Team"
                    // for the toast. A file without "!-->" makes IndexOf return -1, Substring
                    // throws, and only the log warning results.
                    string head = readFile.Substring (0, readFile.IndexOf ("!-->"));
                    head = head.Replace ("<!--", "").Replace ("!-->", "").Trim ();
                    string lang = head.Split ()[0].Replace ("LANG=", "").Trim ();
                    string auth = head.Split ()[1].Replace ("AUTH=", "").Trim ();
                    DependencyService.Get<IMessageService> ().ShortAlert (string.Format ("Loaded language {0} from {1}", lang, auth));
                } catch (Exception e) {
                    Log.Warning (TAG, "Failed to read xml-head: " + e.Message);
                }
            }

            translated = true;
        }

        protected override void OnAppearing ()
        {

            // A guard for OnAppearing running before construction has finished. preInit normally
            // assigns settings first.
            if (settings == null)
                return;

            // Clears the shared player selection each time the page returns into view, so games
            // opened next start without one.
            if (settings.player != null)
                settings.player = null;

            // Picks up a translate setting switched on in Settings after this page was built.
            // Switching it off later does not restore the original XAML texts, because nothing
            // resets translated or the labels.
            if (translated != settings.translate && settings.translate)
                translate ();

            base.OnAppearing ();
        }

        /// <summary>
        /// Each tap creates a new page instance. PushAsync needs this page to be hosted in a
        /// NavigationPage, and the task is not awaited.
        /// </summary>
        private void TOD_Tapped (object sender, EventArgs e)
        {
            Navigation.PushAsync (new TOD_Menu ());
        }

        private void IND_Tapped (object sender, EventArgs e)
        {
            Navigation.PushAsync (new IND ());
        }

        private void BKC_Tapped (object sender, EventArgs e)
        {
            Navigation.PushAsync (new BKC ());
        }

        private void RND_Tapped (object sender, EventArgs e)
        {
            Navigation.PushAsync (new Randomizer ());
        }

        /// <summary>
        /// The Settings page edits the shared configuration that OnAppearing checks when navigation
        /// returns here.
        /// </summary>
        void BtnSettigs_Clicked (object sender, EventArgs e)
        {
            Navigation.PushAsync (new Settings ());
        }
    }
}
