/*
 * Runs each game and page as a user would, feeding terminal commands to the console head and
 * picking screens, shown values and device files out of what was printed. Screens are counted from
 * the start screen as 0, one more after each command, and values are taken per screen by an
 * element's x:Name. Commands that name an element by its number, such as "click 8", depend on the
 * order in which the terminal lists that page's elements.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PartyBox.Tests
{
    // Each job as a user runs it: the console head, driven by the terminal's commands.
    public class JobTests
    {
        [Fact]
        public void Start_makes_the_config_copies_the_data_and_opens_every_page()
        {
            using (var session = new Session())
            {
                string output = session.Run("tap todHead", "back", "tap indHead", "back", "tap bkcHead", "back", "tap rndHead", "back",
                    "click btnSettigs", "click btnOpenEditor", "back", "back");

                // Keeps only the "=== Name ===" headers the terminal prints for each screen; the
                // trim strips the equals signs, the spaces and a trailing carriage return.
                string[] pages = output.Split('\n').Where(l => l.StartsWith("=== ")).Select(l => l.Trim('=', ' ', '\r')).ToArray();
                // Twelve commands after the start screen give 13 headers; each "back" must land on
                // the main page again.
                Assert.Equal(new[] { "MainPage", "TOD_Menu", "MainPage", "IND", "MainPage", "BKC", "MainPage", "Randomizer", "MainPage",
                    "Settings", "InAppEditor", "Settings", "MainPage" }, pages);
                // The first start must write the config file, with translation off here.
                Assert.Contains("<translate>false</translate>", session.Config);
                // After the first start, each data file must be on the device under these relative
                // paths.
                foreach (string file in new[] { "obvovan-partybox.lang", "TOD/tod-truth.txt", "TOD/tod-dare.txt", "TOD/instructions.txt",
                    "IND/ind-questions.txt", "IND/instructions.txt", "BKC/bkc-gamedata.txt", "BKC/instructions.txt" })
                    Assert.True(File.Exists(session.Device(file)), file);
            }
        }

        [Fact]
        public void Tod_setup_adds_removes_and_picks_players()
        {
            using (var session = new Session())
            {
                // Before Execute, the terminal trims each line, so "type edAddPlayer  " types an
                // empty name. Anna and Ben are added, the second Anna and the empty name must be
                // refused, Carl is added, and Ben is removed by typing his name and clicking 9,
                // which leaves Anna and Carl.
                string output = session.Run("tap todHead", "type edAddPlayer Anna", "click 8", "type edAddPlayer Ben", "click 8", "type edAddPlayer Anna", "click 8",
                    "type edAddPlayer  ", "click 8", "type edAddPlayer Carl", "click 8", "type edAddPlayer Ben", "click 9", "select playerListView 2", "click 9");

                string[] lists = Session.Shown(output, "playerListView");
                Assert.Equal("1) Anna 2) Carl", lists[lists.Length - 2]);
                // Both arrays hold one value per screen, so the same index picks the screen after
                // "select playerListView 2", where the selected Carl must have been copied into
                // the entry.
                Assert.Equal("Carl", Session.Shown(output, "edAddPlayer")[lists.Length - 2]);
                Assert.Equal("1) Anna", lists.Last());
                // Removing the selected Carl must clear the entry and leave only Anna.
                Assert.Equal("", session.Find<Editor>("edAddPlayer").Text);
            }
        }

        [Fact]
        public void Tod_shows_questions_and_the_next_player()
        {
            using (var session = new Session())
            {
                string output = session.Run(new[] { "tap todHead", "type edAddPlayer Anna", "click 8", "type edAddPlayer Ben", "click 8", "click btnStart",
                    "click btnTruth" }.Concat(Session.Repeat(8, "click next")).Concat(new[] { "click btnDare", "click instructions" }).ToArray());

                // Screen 7 is the one after btnTruth, screens 8 to 15 are the eight "next"
                // presses, and screen 16 is btnDare.
                string[] questions = Session.Shown(output, "question");
                string[] players = Session.Shown(output, "nextPlayer");
                Assert.Contains(questions[7], session.Lines("TOD/tod-truth.txt"));
                // The first "next" after a truth must reset the question to the prompt.
                Assert.Equal("Truth or Dare?", questions[8]);
                Assert.Contains(questions[16], session.Lines("TOD/tod-dare.txt"));
                // With two players, each "next" must switch to the other one.
                for (int i = 8; i <= 15; i++)
                {
                    Assert.Contains(players[i], new[] { "Next Player: Anna", "Next Player: Ben" });
                    Assert.NotEqual(players[i - 1], players[i]);
                }
                // The alert shows the device copy of the instructions, in the "[alert] title:
                // message [cancel]" form the terminal prints.
                Assert.Contains("[alert] INFO: " + File.ReadAllText(session.Device("TOD/instructions.txt")), output);
            }
        }

        [Fact]
        public void Tod_with_only_truth_and_no_duplicates_shows_each_truth_once_on_dare()
        {
            using (var session = new Session())
            {
                // Only truth with question removal turns on, so each dare press must draw a truth
                // that hasn't been shown yet.
                string output = session.Run(new[] { "tap todHead", "check cbOnlyTruth", "check cbRemoveQuestion", "click btnStart" }
                    .Concat(Session.Repeat(13, "click btnDare")).ToArray());

                // Skip(5) drops screens 0 to 4, so index 0 is the first dare press.
                string[] questions = Session.Shown(output, "question").Skip(5).ToArray();
                // The sorted first twelve answers must equal the sorted truth lines, so each truth
                // appears once in any order; this requires the truth file to hold twelve lines.
                Assert.Equal(session.Lines("TOD/tod-truth.txt").OrderBy(q => q), questions.Take(12).OrderBy(q => q));
                // With every truth used, the 13th press must leave the last question standing.
                Assert.Equal(questions[11], questions[12]);
                Assert.Equal("Truth", session.Find<Button>("btnDare").Text);
            }
        }

        [Fact]
        public void Ind_shows_each_question_once_on_a_double_tap()
        {
            using (var session = new Session())
            {
                // The question only takes a double tap, so the single "tap question" finds no tap
                // recognizer on it or its ancestors.
                string output = session.Run(new[] { "tap indHead", "tap question" }.Concat(Session.Repeat(13, "doubletap question"))
                    .Concat(new[] { "click btnInstructions" }).ToArray());

                // Skip(3) drops the start screen, the page's first screen and the single tap, so
                // index 0 is the first double tap.
                string[] questions = Session.Shown(output, "question").Skip(3).ToArray();
                Assert.Equal(session.Lines("IND/ind-questions.txt").OrderBy(q => q), questions.Take(12).OrderBy(q => q));
                Assert.Equal(questions[11], questions[12]);
                Assert.Contains("Nothing there takes a tap.", output);
                Assert.Contains("[alert] INFO: " + File.ReadAllText(session.Device("IND/instructions.txt")), output);
            }
        }

        [Fact]
        public void Bkc_turns_and_hides_cards_and_ends_after_the_deck()
        {
            using (var session = new Session())
            {
                string output = session.Run(new[] { "tap bkcHead", "tap imgCard", "tap imgCard" }.Concat(Session.Repeat(52, "swipe imgCard"))
                    .Concat(new[] { "click btnInstructions" }).ToArray());

                // Screen 1 is the game's first screen, 2 the first tap, 3 the second tap, and 4 to
                // 55 the 52 swipes.
                string[] cards = Session.Shown(output, "imgCard");
                string[] titles = Session.Shown(output, "title");
                // The game's first screen must show the blank card.
                Assert.Equal("PartyBox.Resources.gfx.cards.blank.png", cards[1]);
                // The second tap must hide the card and clear the title.
                Assert.Equal("", titles[3]);
                // Skip(2) starts at screen 2, and i != 1 drops the hidden card at screen 3,
                // leaving screen 2 and screens 4 to 54: 52 cards that must all differ.
                Assert.Equal(52, cards.Skip(2).Take(53).Where((c, i) => i != 1).Distinct().Count());
                // The 52nd swipe, at screen 55, must end the game and show the blank card again.
                Assert.Equal("Game ended!", titles[55]);
                Assert.Equal("PartyBox.Resources.gfx.cards.blank.png", cards[55]);
                Assert.Contains("[alert] INFO: " + File.ReadAllText(session.Device("BKC/instructions.txt")), output);

                // Takes the rank letter from the first card's image name, for example "T" from
                // "PartyBox.Resources.gfx.cards.TH.png".
                string rank = cards[2].Substring("PartyBox.Resources.gfx.cards.".Length, 1);
                string data = File.ReadAllText(session.Device("BKC/bkc-gamedata.txt"));
                Assert.Contains("<title>" + titles[2] + "</title>", data);
                // The element whose title the first card showed must be named for that card's
                // rank, such as "ten" for "T".
                Assert.Equal(rank, new PartyBox.Helper.Dealer().ParseTxtToNum(System.Xml.Linq.XDocument.Parse(data).Root.Elements()
                    .First(e => (string)e.Element("title") == titles[2]).Name.LocalName));
            }
        }
    }
}
