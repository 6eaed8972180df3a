/*
 * Builds a page of random draws: picking a mode from the picker and pressing load rebuilds the
 * grid `layout` with an image, two images, or number inputs, and taps or clicks then draw cards,
 * roll dice or pick an integer. `BtnLoad_Clicked` maps the picked text to a mode, `loadOneImg` or
 * `loadTwoImg` builds the controls and wires the tap handlers, and those handlers share the `img`,
 * `imgSidekick`, `cards` and editor fields. Finite decks are drawn without replacement from
 * `cards` until it is empty, and then `endGame` runs. At start-up, label and button texts may be
 * replaced from an XML language file.
 */
using PartyBox.Interfaces;
using PartyBox.Helper;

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
    public partial class Randomizer : ContentPage
    {
        /// <summary>
        /// Log tag passed to every `Log.Warning` call on this page.
        /// </summary>
        private const string TAG = "obvovan-PTB";

        /// <summary>
        /// Picker entries; `BtnLoad_Clicked` compares the selection against these by index, so
        /// reordering this list changes which mode each entry loads.
        /// </summary>
        private List<string> rndOptions;
        /// <summary>
        /// Cards still in the current finite deck; each draw removes one, and load refills it for
        /// the bridge and skat modes.
        /// </summary>
        private List<string> cards;
        private Image img, imgSidekick;
        /// <summary>
        /// Created only by `loadOneImg(2)` and read by `CalcRdm_Clicked`, which is only wired in
        /// that mode.
        /// </summary>
        private Editor numMin, numMax;
        private Button calcRdm;

        /// <summary>
        /// Embedded-resource name prefixes; a card or dice name plus ".png" is appended to form the
        /// full resource name.
        /// </summary>
        private string cardloc = "PartyBox.Resources.gfx.cards.";
        private string diceloc = "PartyBox.Resources.gfx.dices.";

        public Randomizer()
        {
            // Must run before `init`, which uses the XAML-declared `picker`.
            InitializeComponent();

            init();
        }

        #region init
        void init()
        {
            rndOptions = new List<string>()
            {
                "Bridge Deck (52 Cards)",
                "Bridge Deck (Infinite Cards)",
                "Skat Deck (32 Cards)",
                "Random Number",
                "Dice (1-6, laplace)",
                "2 Dice (1-12)"
            };

            foreach(string str in rndOptions)
                picker.Items.Add(str);

            Config cfg = new Config();

            // A new `Config` is read here, and `translate` reads it again for `useAssembly`.
            if (cfg.translate)
                translate();
        }

        void translate()
        {
            Config cfg = new Config();
            string selector = "lang/rnd/";
            string xml = "";

            // Uses the bundled language resource when configured to, or when no language file
            // exists in the platform path from `IGetPath`; otherwise the file on disk overrides
            // it.
            if (cfg.useAssembly || !File.Exists(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang")))
            {
                Log.Warning(TAG, "reading language from assembly...");

                Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");

                using (StreamReader sR = new StreamReader(stream))
                {
                    xml = sR.ReadToEnd();
                }
            }
            else
            {
                xml = File.ReadAllText(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities referenced by
            // the loaded text.
            doc.XmlResolver = null;
            // Sits outside both try blocks, so malformed XML throws out of `translate` and out of
            // the constructor.
            doc.LoadXml(xml);

            // Each child of lang/rnd/label needs `name` and `text` children; a missing node or
            // unknown name throws, and the catch then skips the remaining labels in this section.
            try
            {
                XmlNodeList nodes = doc.SelectSingleNode(selector + "label").ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    string name = node.SelectSingleNode("name").InnerText;
                    string text = node.SelectSingleNode("text").InnerText;

                    // Looks up a named label on `page`; a name that is not a `Label` there leaves
                    // `lbl` null, and the next line throws into the catch.
                    Label lbl = page.FindByName<Label>(name);

                    lbl.Text = text;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(TAG, ex.Message);
            }

            // Same scheme as the labels, for lang/rnd/button, with its own catch so a label
            // failure does not stop the buttons.
            try
            {
                XmlNodeList nodes = doc.SelectSingleNode(selector + "button").ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    string name = node.SelectSingleNode("name").InnerText;
                    string text = node.SelectSingleNode("text").InnerText;

                    Button btn = page.FindByName<Button>(name);

                    btn.Text = text;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(TAG, ex.Message);
            }
        }

        /// <summary>
        /// Codes differ from picker positions: 0 bridge deck, 1 skat deck, 2 number range, 3 one
        /// die, 4 infinite bridge deck.
        /// </summary>
        void loadOneImg(int _option)
        {
            // Range mode uses three equal columns: min editor, max editor and the Calculate
            // button.
            if (_option == 2)
            {
                layout.ColumnDefinitions.Clear();
                layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                numMin = new Editor();

                numMin.Keyboard = Keyboard.Numeric;
                numMin.VerticalOptions = LayoutOptions.CenterAndExpand;
                numMin.HorizontalOptions = LayoutOptions.CenterAndExpand;
                numMin.Placeholder = "smallest number";

                numMax = new Editor();
                numMax.Keyboard = Keyboard.Numeric;
                numMax.VerticalOptions = LayoutOptions.CenterAndExpand;
                numMax.HorizontalOptions = LayoutOptions.CenterAndExpand;
                numMax.Placeholder = "highest number";

                calcRdm = new Button();
                calcRdm.Text = "Calculate";
                calcRdm.Clicked += CalcRdm_Clicked;

                layout.Children.Add(numMin, 0, 0);
                layout.Children.Add(numMax, 1, 0);
                layout.Children.Add(calcRdm, 2, 0);
            }
            else
            {
                // Every other single-image mode uses one full-width column, and the tap handler is
                // attached to the image itself.
                layout.ColumnDefinitions.Clear();
                layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                img = new Image();

                if(_option == 3)
                {
                    img.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(() => newDice())
                    });

                    img.Source = ImageSource.FromResource(diceloc + "blank.png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
                }
                else if(_option == 0 || _option == 1)
                {
                    img.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(() => newCard())
                    });

                    img.Source = ImageSource.FromResource(cardloc + "blank.png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
                }
                else if (_option == 4)
                {
                    img.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(() => newCardInfinite())
                    });

                    img.Source = ImageSource.FromResource(cardloc + "blank.png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
                }

                layout.Children.Add(img, 0, 0);
                
                Dealer d = new Dealer();

                // Reset on each load, so only modes 0 and 1 fill a deck; for modes 3 and 4 it
                // stays empty and unused.
                cards = new List<string>();

                if (_option == 0)
                    cards = d.GetBridgeDeck();

                if (_option == 1)
                    cards = d.GetSkatDeck();
            }
        }

        /// <summary>
        /// The tap recognizer goes on the grid itself, so a tap anywhere in it rolls both dice;
        /// `BtnLoad_Clicked` clears grid recognizers first, so reloading does not stack handlers.
        /// </summary>
        void loadTwoImg()
        {
            layout.ColumnDefinitions.Clear();
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => newDices())
            });

            img = new Image();
            imgSidekick = new Image();

            img.Source = ImageSource.FromResource(diceloc + "blank.png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
            imgSidekick.Source = ImageSource.FromResource(diceloc + "blank.png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
            
            layout.Children.Add(img, 0, 0);
            layout.Children.Add(imgSidekick, 1, 0);
        }
        #endregion

        #region methods
        /// <summary>
        /// Asks `Dealer` for a card name on each tap and removes nothing, so there is no deck to
        /// run out.
        /// </summary>
        void newCardInfinite()
        {
            Dealer d = new Dealer();

            img.Source = ImageSource.FromResource(cardloc + d.ReturnBridgeCard() + ".png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
        }
        void newCard()
        {
            // When every card has been drawn, the next tap ends the game instead of drawing.
            if(cards.Count == 0)
            {
                endGame();
            }
            else
            {
                Random rdm = new Random();
                // The upper bound is exclusive, so any remaining index can be picked; with 52
                // cards that is 0 to 51.
                int number = rdm.Next(0, cards.Count);

                string card_loc = cards[number];

                img.Source = ImageSource.FromResource(cardloc + card_loc + ".png", typeof(EmbeddedImage).GetTypeInfo().Assembly);

                // Removing after display draws without replacement, so each card shows once per
                // load.
                cards.RemoveAt(number);
            }

        }

        void newDice()
        {
                Random rdm = new Random();
                // `Next(1, 7)` yields 1 to 6, matching dice images "1.png" to "6.png".
                int number = rdm.Next(1, 7);

                img.Source = ImageSource.FromResource(diceloc + number.ToString() + ".png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
        }

        /// <summary>
        /// Both dice come from one `Random` instance and are shown side by side in the two columns.
        /// </summary>
        void newDices()
        {
            Random rdm = new Random();
            int number1 = rdm.Next(1, 7);
            int number2 = rdm.Next(1, 7);

            img.Source = ImageSource.FromResource(diceloc + number1.ToString() + ".png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
            imgSidekick.Source = ImageSource.FromResource(diceloc + number2.ToString() + ".png", typeof(EmbeddedImage).GetTypeInfo().Assembly);
        }

        void CalcRdm_Clicked(object sender, EventArgs e)
        {
            try
            {
                int minValue = Convert.ToInt32(numMin.Text);
                // Adding one makes the entered maximum inclusive: min 3 and max 5 call `Next(3,
                // 6)`, giving 3, 4 or 5.
                int maxValue = Convert.ToInt32(numMax.Text) + 1;

                Random rdm = new Random();
                // `Next` throws when the lower bound exceeds the upper, and text that does not
                // convert to an int throws too; an entered maximum of int.MaxValue makes the +1
                // fail, and all of these land in the catch.
                int rndNumber = rdm.Next(minValue, maxValue);

                DisplayAlert("Selected new Random", rndNumber.ToString(), "OK");
            }
            catch
            {
                DisplayAlert("ERROR", "Enter a smallest and a highest whole number, the smallest not above the highest.", "OK");
            }
        }

        /// <summary>
        /// Shows a blank card and the end label; only a new load hides the label and deals a fresh
        /// deck.
        /// </summary>
        void endGame()
        {
            img.Source = ImageSource.FromResource(cardloc + "blank.png", typeof(EmbeddedImage).GetTypeInfo().Assembly);

            lblEnd.IsVisible = true;
        }

        #endregion

        #region events
        /// <summary>
        /// Resets the page on every press: hides the end label and removes old controls and grid
        /// tap handlers before building the chosen mode.
        /// </summary>
        void BtnLoad_Clicked(object sender, EventArgs e)
        {
            lblEnd.IsVisible = false;

            layout.Children.Clear();
            layout.GestureRecognizers.Clear();

            // With nothing selected, `selected` is null, no mode loads, and the grid stays empty.
            string selected = picker.SelectedItem?.ToString();

            if (!String.IsNullOrWhiteSpace(selected))
            {
                // Each branch compares the selected text with one `rndOptions` entry, and the
                // picker holds exactly these strings.
                if (selected == rndOptions[0])   //Bridge Deck (52 Cards)
                    loadOneImg(0);

                if (selected == rndOptions[1])
                    loadOneImg(4);

                if (selected == rndOptions[2])   //Skat Deck (32 Cards)
                    loadOneImg(1);

                if (selected == rndOptions[3])  //Random
                {
                    loadOneImg(2);
                }

                if (selected == rndOptions[4])
                    loadOneImg(3);

                if (selected == rndOptions[5])
                    loadTwoImg();
            }
        }
        #endregion
    }
}
