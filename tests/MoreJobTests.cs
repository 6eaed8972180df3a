/*
 * Runs the Random page, Settings, downloads, the in-app editor and the games' data sources through
 * the console head as a user would, counting screens from the start screen as 0, one more after
 * each command. Several tests call Run once with no commands so the first start writes the config
 * and data, then overwrite the config or device files before the next Run. Each Run's output is
 * checked on its own, through the lines the terminal prints for screens, alerts, toasts and ads.
 */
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
    // Random, Settings, download, the in-app editor and the data on the device, as a user runs them.
    public class MoreJobTests
    {
        private const string Cards = "PartyBox.Resources.gfx.cards.";

        // The dealt card's image, line 5 of Random's page, screen by screen.
        private static string[] DealtImages(string output)
        {
            // Substring(10) cuts the ten characters of "5. Image: " after the trim has dropped a
            // carriage return, leaving the image name with any suffix the terminal adds, such as "
            // <tap>".
            return output.Split('\n').Where(l => l.StartsWith("5. Image: ")).Select(l => l.Trim().Substring(10)).ToArray();
        }

        [Fact]
        public void Random_deals_decks_until_they_end()
        {
            using (var session = new Session())
            {
                // Picker item 1 is the bridge deck: screen 3 is the load, taps run from screen 4
                // to 56, and the 53rd tap comes after all 52 cards.
                string bridge = session.Run(new[] { "tap rndHead", "pick picker 1", "click btnLoad" }.Concat(Session.Repeat(53, "tap 5")).ToArray());
                string[] ended = Session.Shown(bridge, "lblEnd");
                Assert.Equal("Game ended! Load new game above.", ended.Last());
                // Screen 55 is the 52nd tap, which still shows a card, so the end label must not
                // be shown there yet.
                Assert.Null(ended[55]);
                string[] images = DealtImages(bridge);
                // Skip(1) drops the image shown before the first tap; the next 52 must all differ.
                Assert.Equal(52, images.Skip(1).Take(52).Distinct().Count());
                Assert.Equal(Cards + "blank.png <tap>", images.Last());

                // Picker item 3 is the skat deck: 33 taps give 32 cards and then the end.
                string skat = session.Run(new[] { "tap rndHead", "pick picker 3", "click btnLoad" }.Concat(Session.Repeat(33, "tap 5")).ToArray());
                string[] skatImages = DealtImages(skat);
                Assert.Equal(32, skatImages.Skip(1).Take(32).Distinct().Count());
                // Each dealt skat card must carry a skat rank letter.
                Assert.All(skatImages.Skip(1).Take(32), c => Assert.Contains(c.Substring(Cards.Length, 1), "789TJQKA"));
                Assert.Equal("Game ended! Load new game above.", Session.Shown(skat, "lblEnd").Last());

                // Picker item 2 must deal without end: after 60 taps, more than a full deck, there
                // is no end message and each tap shows a card.
                string infinite = session.Run(new[] { "tap rndHead", "pick picker 2", "click btnLoad" }.Concat(Session.Repeat(60, "tap 5")).ToArray());
                Assert.DoesNotContain("Game ended!", infinite);
                Assert.Equal(60, infinite.Split('\n').Count(l => l.StartsWith("5. Image: " + Cards) && !l.Contains("blank")));
            }
        }

        [Fact]
        public void Random_gives_numbers_and_dice()
        {
            using (var session = new Session())
            {
                // Picker item 4 takes a lowest number in element 5 and a highest in element 6, and
                // button 7 draws between them: 3 and 5 give 3, 4 or 5. The word "three" must then
                // give an error instead of a number.
                string output = session.Run("tap rndHead", "pick picker 4", "click btnLoad", "type 5 3", "type 6 5", "click 7", "type 5 three", "click 7",
                    "pick picker 5", "click btnLoad", "tap 5", "pick picker 6", "click btnLoad", "tap 6");

                string[] alerts = output.Split('\n').Where(l => l.StartsWith("[alert]")).ToArray();
                Assert.Equal(2, alerts.Length);
                Assert.Matches(@"^\[alert\] Selected new Random: [345] \[OK\]", alerts[0]);
                Assert.StartsWith("[alert] ERROR: Enter a smallest and a highest whole number", alerts[1]);
                string[] screens = Session.Screens(output);
                // Screen 11 is the tap after loading picker item 5, which must show one die;
                // screen 14, after item 6, must show two.
                Assert.Matches(@"\n5\. Image: PartyBox\.Resources\.gfx\.dices\.[1-6]\.png <tap>", screens[11]);
                Assert.Matches(@"\n6\. Image: PartyBox\.Resources\.gfx\.dices\.[1-6]\.png\r?\n7\. Image: PartyBox\.Resources\.gfx\.dices\.[1-6]\.png", screens[14]);
            }
        }

        [Fact]
        public void Settings_show_and_save_the_config_and_the_pages_follow()
        {
            using (var session = new Session())
            {
                // This first Run only makes the config and data files, so the next line can
                // overwrite the config before the app starts again.
                session.Run();
                session.Config = "<xml><useAssembly>false</useAssembly><translate>false</translate><infiniteCards>true</infiniteCards></xml>";
                string output = session.Run(new[] { "click btnSettigs", "check cbTranslateGUI", "click btnSave", "doubletap lblCopyright", "back", "tap bkcHead" }
                    .Concat(Session.Repeat(60, "swipe imgCard")).ToArray());

                string[] screens = Session.Screens(output);
                // Screen 1, the Settings page, must show the config as written: infinite cards on,
                // translation off.
                Assert.Contains("cbInfiniteCards: [x]", screens[1]);
                Assert.Contains("cbTranslateGUI: [ ]", screens[1]);
                Assert.DoesNotContain("lblDedication", screens[3]);
                Assert.Contains("lblDedication: Für: Anna", screens[4]);
                // The toast must come right before a main page header, so it is printed by the
                // command that ends on the main page.
                Assert.Contains("[toast] Loaded language DE from obvovan\n=== MainPage", output.Replace("\r", ""));
                Assert.Contains("todHead: Wahrheit oder Pflicht", screens[5]);
                // Saving must write translation on; the expected value is capitalized.
                Assert.Contains("<translate>True</translate>", session.Config);
                // Infinite cards stay on, so 60 swipes, more than a deck, must not end the game.
                Assert.DoesNotContain("Spiel beendet!", output);
                Assert.Contains(Cards, Session.Shown(output, "imgCard").Last());
            }
        }

        [Fact]
        public void Download_installs_the_served_file_and_its_game_uses_it()
        {
            using (var session = new Session())
            {
                // Binding to port 0 makes the system pick a free port; the listener is stopped so
                // the HTTP server can take that port.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                string url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
                tcp.Stop();
                var server = new HttpListener();
                server.Prefixes.Add(url);
                server.Start();
                // Answers two requests with the same body: only "/ind.txt" gets 200, any other
                // path gets 404.
                Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = server.GetContext();
                        byte[] body = System.Text.Encoding.UTF8.GetBytes("Ich hab noch nie einen Server gefragt.");
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ind.txt" ? 200 : 404;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                string lang = Path.Combine(session.Home, "lang.xml");
                File.WriteAllText(lang, "<!-- LANG=XX AUTH=test !-->\n<lang><settings><label><item><name>caption</name><text>Konfig</text></item></label></settings></lang>");
                session.Run();
                session.Config = "<xml><useAssembly>false</useAssembly><translate>true</translate><infiniteCards>false</infiniteCards></xml>";

                // Counting from screen 0, the failed download of "missing" is screen 6, the
                // download of "ind.txt" with picker item 5 is screen 8, the language file with
                // picker item 1 is screen 11, and reopening Settings is screen 13.
                string output = session.Run("click btnSettigs", "click btnDownloadFile", "pick picker 5", "click btnDownloadFile",
                    "type tbUrl " + url + "missing", "click btnDownloadFile", "type tbUrl " + url + "ind.txt", "click btnDownloadFile",
                    "pick picker 1", "type tbUrl file://" + lang, "click btnDownloadFile", "back", "click btnSettigs", "back", "tap indHead", "doubletap question");
                server.Stop();

                // Of the downloads, only the 404 for "missing" may print a toast.
                Assert.Single(output.Split('\n'), l => l.StartsWith("[toast"));
                Assert.Contains("[toast, long] Failed to update file 'IND.ind-questions.txt': ", output);
                // Screen 13 must show the caption from the downloaded language file, since
                // translation is on.
                Assert.Equal("Konfig", Session.Shown(output, "caption")[13]);
                // The IND game must then ask the text the server gave for "/ind.txt".
                Assert.Equal("Ich hab noch nie einen Server gefragt.", session.Text("question"));
            }
        }

        [Fact]
        public void Editor_loads_saves_and_clears_the_data_files()
        {
            using (var session = new Session())
            {
                session.Run();
                // The dare file is deleted from the device before the app starts again.
                File.Delete(session.Device("TOD/tod-dare.txt"));
                string output = session.Run("click btnSettigs", "click btnOpenEditor", "click btnSave", "pick picker 2", "click btnLoad",
                    "type editor Neue Frage?", "click btnSave", "pick picker 3", "click btnLoad", "click btnClear");

                string[] editor = Session.Shown(output, "editor");
                // Screen 3 saves before any file is loaded, so the save must fail with an empty
                // file name and an ad must follow.
                Assert.Contains("[toast, long] UNABLE TO SAVE TO FILE ''\n[ad] An interstitial ad would show here.", output.Replace("\r", ""));
                // Screen 5 is the load of picker item 2, the truth file.
                Assert.StartsWith("<!-- Wahrheit", editor[5]);
                Assert.Contains("[toast] Saved to '" + session.Device("TOD/tod-truth.txt") + "'\n[ad] An interstitial ad would show here.", output.Replace("\r", ""));
                // Saving must replace the truth file with just the typed text.
                Assert.Equal("Neue Frage?", File.ReadAllText(session.Device("TOD/tod-truth.txt")));
                // Screen 9 loads picker item 3, the dare file, which must still load after its
                // device file was deleted.
                Assert.StartsWith("<!-- Pflicht", editor[9]);
                // The terminal shows empty text as its placeholder in parentheses, so "()" means
                // Clear left no text and the placeholder is empty.
                Assert.Equal("()", editor[10]);
            }
        }

        [Fact]
        public void Games_read_the_device_data_unless_it_is_disabled()
        {
            using (var session = new Session())
            {
                session.Run();
                // The device files and language file are overwritten before the next Run, and the
                // config turns off the built-in data and turns on translation.
                File.WriteAllText(session.Device("IND/ind-questions.txt"), "Ich hab noch nie ein Gerät gefragt.");
                File.WriteAllText(session.Device("IND/instructions.txt"), "Geräteregeln");
                File.WriteAllText(session.Device("obvovan-partybox.lang"), "<!-- LANG=XX AUTH=test !-->\n<lang><ind><label><item><name>caption</name><text>Gerät</text></item></label></ind></lang>");
                session.Config = "<xml><useAssembly>false</useAssembly><translate>true</translate><infiniteCards>false</infiniteCards></xml>";
                string device = session.Run("tap indHead", "doubletap question", "click btnInstructions");

                Assert.Equal("Gerät", session.Text("caption"));
                Assert.Equal("Ich hab noch nie ein Gerät gefragt.", session.Text("question"));
                Assert.Contains("[alert] INFO: Geräteregeln [OK]", device);

                // Turning the built-in data back on must bring back its questions, caption and
                // instructions in place of the device files.
                session.Config = session.Config.Replace("<useAssembly>false", "<useAssembly>true");
                string own = session.Run("tap indHead", "doubletap question", "click btnInstructions");

                Assert.Equal("Ich hab noch nie...", session.Text("caption"));
                Assert.StartsWith("Ich hab noch nie ", session.Text("question"));
                Assert.NotEqual("Ich hab noch nie ein Gerät gefragt.", session.Text("question"));
                Assert.Contains("[alert] INFO: Ich hab noch nie...", own);
            }
        }

        [Fact]
        public void German_first_start_translates_every_page()
        {
            // Starts as a German device, so the first start must write translation on.
            using (var session = new Session("de-DE"))
            {
                string output = session.Run("tap todHead", "type edAddPlayer Anna", "click 8", "click btnStart", "back", "back", "tap indHead", "back",
                    "tap bkcHead", "back", "tap rndHead", "back", "click btnSettigs", "click btnOpenEditor");

                // Screen 4 is btnStart, 7 is IND, 9 is BKC, 11 is Random, 13 is Settings and 14 is
                // the editor; screens 5, 6, 8, 10 and 12 are the "back" commands.
                string[] screens = Session.Screens(output);
                Assert.Contains("<translate>true</translate>", session.Config);
                Assert.Contains("todHead: Wahrheit oder Pflicht", screens[0]);
                Assert.Contains("btnSettigs: [Einstellungen]", screens[0]);
                Assert.Contains("caption: Wahrheit oder Pflicht - Einrichtung", screens[1]);
                Assert.Contains("btnStart: [Spiel starten]", screens[1]);
                // No player has been drawn before the first question, so the next player shows
                // "?".
                Assert.Contains("nextPlayer: Nächster Spieler: ?", screens[4]);
                Assert.Contains("btnTruth: [Wahrheit]", screens[4]);
                Assert.Contains("question: Doppeltippen für die nächste Frage!", screens[7]);
                Assert.Contains("btnInstructions: [Anleitung]", screens[9]);
                Assert.Contains("btnLoad: [LADEN]", screens[11]);
                Assert.Contains("caption: Einstellungen", screens[13]);
                Assert.Contains("btnLoad: [Laden]", screens[14]);
            }
        }
    }
}
