/*
 * Checks Dealer against the deck rules and against the game data embedded in the app's assembly:
 * both decks, the random card, and the rank key for each element name in bkc-gamedata.txt.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PartyBox.Helper;
using Xunit;

namespace PartyBox.Tests
{
    public class DealerTests
    {
        [Fact]
        public void Decks_are_whole_and_without_repeats()
        {
            var dealer = new Dealer();
            var bridge = dealer.GetBridgeDeck();
            var skat = dealer.GetSkatDeck();

            Assert.Equal(52, bridge.Distinct().Count());
            Assert.Equal(52, bridge.Count);
            // Each rank's group must hold one card of each suit, so its sorted suit letters give
            // exactly "CDHS".
            Assert.All(bridge.GroupBy(c => c[0]), rank => Assert.Equal("CDHS", string.Concat(rank.Select(c => c[1]).OrderBy(s => s))));
            Assert.Equal(32, skat.Distinct().Count());
            Assert.Equal(32, skat.Count);
            // Chars sort by code, so the digits come before the letters: 7, 8, 9, then A, J, K, Q,
            // T.
            Assert.Equal("789AJKQT", string.Concat(skat.Select(c => c[0]).Distinct().OrderBy(r => r)));
            Assert.Contains(dealer.ReturnBridgeCard(), bridge);
        }

        [Fact]
        public void ParseTxtToNum_gives_the_key_of_each_rank_in_the_game_data()
        {
            var dealer = new Dealer();
            var bridge = dealer.GetBridgeDeck();
            Stream data = typeof(Dealer).Assembly.GetManifestResourceStream("PartyBox.Resources.BKC.bkc-gamedata.txt");
            var keys = XDocument.Load(data).Root.Elements().Select(e => dealer.ParseTxtToNum(e.Name.LocalName)).ToList();

            Assert.Equal(13, keys.Distinct().Count());
            // Every key must start exactly four bridge cards, one per suit; the empty key an
            // unknown name gives would start none, and the 13 distinct keys above rule out two
            // names sharing a rank.
            Assert.All(keys, key => Assert.Equal(4, bridge.Count(card => card.Substring(0, 1) == key)));
            Assert.Equal("T", dealer.ParseTxtToNum("ten"));
            Assert.Equal("", dealer.ParseTxtToNum("joker"));
        }
    }
}
