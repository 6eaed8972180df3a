using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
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

                string[] pages = output.Split('\n').Where(l => l.StartsWith("=== ")).Select(l => l.Trim('=', ' ', '\r')).ToArray();
                Assert.Equal(new[] { "MainPage", "TOD_Menu", "MainPage", "IND", "MainPage", "BKC", "MainPage", "Randomizer", "MainPage",
                    "Settings", "InAppEditor", "Settings", "MainPage" }, pages);
                Assert.Contains("<translate>false</translate>", session.Config);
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
                session.Run("tap todHead", "type edAddPlayer Anna", "click 8", "type edAddPlayer Ben", "click 8", "type edAddPlayer Anna", "click 8",
                    "type edAddPlayer  ", "click 8", "type edAddPlayer Carl", "click 8", "type edAddPlayer Ben", "click 9", "select playerListView 2");

                Assert.Equal(new[] { "Anna", "Carl" }, session.Find<ListView>("playerListView").ItemsSource.Cast<string>());
                Assert.Equal("Carl", session.Find<Editor>("edAddPlayer").Text);
            }
        }

        [Fact]
        public void Tod_shows_questions_and_the_next_player()
        {
            using (var session = new Session())
            {
                string output = session.Run(new[] { "tap todHead", "type edAddPlayer Anna", "click 8", "type edAddPlayer Ben", "click 8", "click btnStart",
                    "click btnTruth" }.Concat(Session.Repeat(8, "click next")).Concat(new[] { "click btnDare", "click instructions" }).ToArray());

                string[] questions = Session.Shown(output, "question");
                string[] players = Session.Shown(output, "nextPlayer");
                Assert.Contains(questions[7], session.Lines("TOD/tod-truth.txt"));
                Assert.Equal("Truth or Dare?", questions[8]);
                Assert.Contains(questions[16], session.Lines("TOD/tod-dare.txt"));
                for (int i = 8; i <= 15; i++)
                {
                    Assert.Contains(players[i], new[] { "Next Player: Anna", "Next Player: Ben" });
                    Assert.NotEqual(players[i - 1], players[i]);
                }
                Assert.Contains("[alert] INFO: " + File.ReadAllText(session.Device("TOD/instructions.txt")), output);
            }
        }
    }
}
