/*
 * A Xamarin.Forms page that runs a card-drawing game. init loads a rule table from XML, taken from
 * an app-data file or an embedded resource, and fills gamedata. The swipe and tap handlers then
 * draw cards and show each card's image with the title and description of its matching rule. When
 * countCards is true, cards come from the finite cards list without replacement, and endGame runs
 * once that list is empty. gameStateCardOpen is shared by both handlers and decides whether a tap
 * hides the open card or draws a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PartyBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BKC : ContentPage
    {
        private const string TAG = "obvovan-PTB";
        
        /// <summary>
        /// Resource-name prefix for card images; a card string plus ".png" is appended to it to
        /// form the full embedded resource name.
        /// </summary>
        private string imageloc = "PartyBox.Resources.gfx.cards.";
        /// <summary>
        /// When true, draws come from the cards list and deplete it; init sets it to the inverse of
        /// config.infiniteCards.
        /// </summary>
        private Boolean countCards = false;
        private List<String> cards = new List<String>();
        /// <summary>
        /// Each entry is [key, title, description]; addDescription matches key against the first
        /// character of a card string.
        /// </summary>
        private List<List<String>> gamedata = new List<List<String>>();

        private string txtGameEndedTitle = "Game ended!";
        private string txtGameEndedDesc = "Return to main menu to restart 'Big King's Cup'";
        //brain for gameflow
        private Boolean gameStateCardOpen = false;
        public BKC()
        {
            // Must run before init, because init assigns to controls that the XAML creates.
            InitializeComponent();
            init();
        }

        private void init()
        {
            // The blank image is shown until the first card is drawn.
            this.imgCard.Source = ImageSource.FromResource(this.imageloc + "blank.png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
            Interfaces.Config config = new Interfaces.Config();
            Helper.Dealer dealer = new Helper.Dealer();
            cards = dealer.GetBridgeDeck();
            string gameDataPath = Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "BKC/bkc-gamedata.txt");
            string data = "";
            // The embedded resource is used when config forces it or the app-data copy is missing;
            // otherwise the app-data file takes precedence.
            if (config.useAssembly || !File.Exists(gameDataPath))
            {
                Assembly assembly = typeof(Helper.LoadResourceText).GetTypeInfo().Assembly;
                Stream gamedataStream = assembly.GetManifestResourceStream("PartyBox.Resources.BKC.bkc-gamedata.txt");
                using (var reader = new System.IO.StreamReader(gamedataStream))
                {
                    data = reader.ReadToEnd();
                }
            }
            else
            {
                data = File.ReadAllText(gameDataPath);
            }
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the data are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(data);
            // Expects a root <bkc> element. Each child element's name is converted to a key, and
            // the child must contain title and desc elements. A missing one makes SelectSingleNode
            // return null, so the InnerText access throws out of init.
            XmlNodeList xmlList = xmlDoc.SelectSingleNode("bkc").ChildNodes;
            foreach (XmlNode node in xmlList)
            {
                string key = dealer.ParseTxtToNum(node.Name);
                string title = node.SelectSingleNode("title").InnerText;
                string description = node.SelectSingleNode("desc").InnerText;
                gamedata.Add(new List<string>() { key, title, description });
            }
            this.countCards = !config.infiniteCards;
            // Runs after gamedata is filled; it changes only button texts and the end-of-game
            // strings, not the rules.
            if(config.translate)this.translate();
        }

        /// <summary>
        /// Uses the same source choice as init, applied to the language file.
        /// </summary>
        private void translate()
        {
            Interfaces.Config config = new Interfaces.Config();
            string xPathStart = "lang/bkc/";
            string content = "";
            if(config.useAssembly || !File.Exists(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang")))
            {
                Log.Warning(TAG, "reading language from assembly...");
                Assembly assembly = typeof(Helper.LoadResourceText).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");
                using (var reader = new System.IO.StreamReader(stream))
                {
                    content = reader.ReadToEnd();
                }
            }
            else
            {
                content = File.ReadAllText(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(content);
            // A missing node throws partway through. Assignments made before the failure remain,
            // the rest keep their defaults, and the exception is only logged.
            try
            {
                XmlNodeList xmlList = xmlDoc.SelectSingleNode(xPathStart + "button").ChildNodes;
                foreach(XmlNode node in xmlList)
                {
                    string key = node.SelectSingleNode("name").InnerText;
                    string text = node.SelectSingleNode("text").InnerText;
                    // Each name must match a Button named inside the element called page; an
                    // unknown name leaves item null and lands in the catch.
                    Button item = page.FindByName<Button>(key);
                    item.Text = text;
                }
                this.txtGameEndedTitle = xmlDoc.SelectSingleNode(xPathStart + "extra/gameEndedTitle").InnerText;
                this.txtGameEndedDesc = xmlDoc.SelectSingleNode(xPathStart + "extra/gameEndedDesc").InnerText;
            }
            catch (Exception e)
            {
                Log.Warning(TAG, e.Message);
            }
        }

        /// <summary>
        /// Only the first character of the card string is compared, so only rules whose key is a
        /// single character can ever match. The first matching entry wins. If none matches, title
        /// and desc keep whatever text they showed before.
        /// </summary>
        private void addDescription(string card)
        {
            string key = card.Substring(0, 1);
            foreach (List<String> rule in this.gamedata)
            {
                if (rule[0] == key)
                {
                    this.title.Text = rule[1];
                    this.desc.Text = rule[2];
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike a tap, a swipe always reveals a new card, even while one is already open.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (!this.countCards)
            {
                // In infinite mode each draw comes from the Dealer, so the cards list is never
                // consumed.
                Helper.Dealer dealer = new Helper.Dealer();
                string card = dealer.ReturnBridgeCard();
                this.imgCard.Source = ImageSource.FromResource(this.imageloc + card + ".png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
                addDescription(card);
                this.gameStateCardOpen = true;
            }
            else
            {
                // Once the deck is empty, every further swipe calls endGame again.
                if (this.cards.Count == 0)
                {
                    this.gameStateCardOpen = false;
                    this.endGame();
                }
                else
                {
                    var rnd = new System.Random();
                    // Next has an exclusive upper bound; with 3 cards left, index is 0, 1 or 2.
                    int index = rnd.Next(0, this.cards.Count);
                    string card = this.cards[index];
                    this.imgCard.Source = ImageSource.FromResource(this.imageloc + card + ".png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
                    addDescription(card);
                    // Removed after display, so each card appears at most once per game.
                    this.cards.RemoveAt(index);
                    this.gameStateCardOpen = true;
                }
            }
        }

        /// <summary>
        /// Taps alternate between states: one tap reveals a card and the next hides it. A full
        /// cycle therefore takes two taps per card.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (this.gameStateCardOpen)
            {
                this.imgCard.Source = ImageSource.FromResource(this.imageloc + "blank.png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
                // The chained assignment clears both labels to the empty string.
                this.title.Text = this.desc.Text = "";
                this.gameStateCardOpen = false;
            }
            else if (!this.countCards)
            {
                Helper.Dealer dealer = new Helper.Dealer();
                string card = dealer.ReturnBridgeCard();
                this.imgCard.Source = ImageSource.FromResource(this.imageloc + card + ".png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
                addDescription(card);
                this.gameStateCardOpen = true;
            }
            else
            {
                // The same empty-deck handling as the swipe handler, reached only when no card is
                // open.
                if (this.cards.Count == 0)
                {
                    this.gameStateCardOpen = false;
                    this.endGame();
                }
                else
                {
                    var rnd = new System.Random();
                    int index = rnd.Next(0, this.cards.Count);
                    string card = this.cards[index];
                    this.imgCard.Source = ImageSource.FromResource(this.imageloc + card + ".png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
                    addDescription(card);
                    this.cards.RemoveAt(index);
                    this.gameStateCardOpen = true;
                }
            }
        }

        /// <summary>
        /// Shows the end-of-game texts, which translate may have replaced.
        /// </summary>
        private void endGame()
        {
            this.imgCard.Source = ImageSource.FromResource(this.imageloc + "blank.png", typeof(PartyBox.Helper.EmbeddedImage).GetTypeInfo().Assembly);
            this.title.Text = txtGameEndedTitle;
            this.desc.Text = txtGameEndedDesc;
        }

        private void btnInstructions_Clicked(object sender, EventArgs e)
        {
            Interfaces.Config config = new Interfaces.Config();
            string pathToAppData = DependencyService.Get<IGetPath>().GetPath();
            Assembly assembly = typeof(Helper.LoadResourceText).GetTypeInfo().Assembly;
            String message = "";
            // The app-data file is read only when config does not force the assembly and the file
            // exists; otherwise the embedded copy is used.
            if (!config.useAssembly && File.Exists(Path.Combine(pathToAppData, "BKC/instructions.txt")))
            {
                // file exists
                message = File.ReadAllText(Path.Combine(pathToAppData, "BKC/instructions.txt"));
            }
            else
            {
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.BKC.instructions.txt");
                using (var reader = new System.IO.StreamReader(stream))
                {
                    message = reader.ReadToEnd();
                }
            }
            // The returned task is not awaited, so the handler returns while the alert is still
            // showing.
            DisplayAlert("INFO", message, "OK");
        }
    }
}
