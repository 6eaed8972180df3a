using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace PartyBox.Helper
{
    // Deals cards. A card's name is its rank (2-9, T, J, Q, K, A) and its suit (C, D, H, S),
    // such as "TH"; it also names the card's image, PartyBox.Resources.gfx.cards.<card>.png.
    public class Dealer
    {
        private const string TAG = "obvovan-PTB";
        /// <summary>
        /// Order matters: ParseTxtToNum maps the nth rank name to the nth character here.
        /// </summary>
        private const string BridgeRanks = "23456789TJQKA";
        private const string SkatRanks = "789TJQKA";
        private const string Suits = "CDHS";

        /// <summary>
        /// This is shared by all Dealers, since pages create a new Dealer for each draw.
        /// </summary>
        private static readonly Random random = new Random();

        public List<string> GetBridgeDeck()
        {
            return Deck(BridgeRanks);
        }

        public List<string> GetSkatDeck()
        {
            return Deck(SkatRanks);
        }

        public string ReturnBridgeCard()
        {
            List<string> deck = GetBridgeDeck();
            // Picks uniformly from a full 52-card deck, so repeats are possible.
            return deck[random.Next(deck.Count)];
        }

        // Turns a rank's name, as bkc-gamedata.txt names its elements, into the rank's key: the first character of its cards.
        public string ParseTxtToNum(string txt)
        {
            string[] names = { "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "jack", "queen", "king", "ace" };
            int index = Array.IndexOf(names, txt.ToLowerInvariant());
            // Unknown names give "", which matches no card's rank.
            if (index < 0)
            {
                Log.Warning(TAG, "unknown card rank " + txt);
                return "";
            }
            return BridgeRanks[index].ToString();
        }

        private List<string> Deck(string ranks)
        {
            // Cards are ordered by rank, then suit: "2C", "2D", "2H", "2S", "3C", and so on.
            List<string> deck = new List<string>();
            foreach (char rank in ranks)
            {
                foreach (char suit in Suits)
                    deck.Add(rank.ToString() + suit);
            }
            return deck;
        }
    }
}
