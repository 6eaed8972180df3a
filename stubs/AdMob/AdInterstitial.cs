// Stand-in for the AdMob interstitial ad, which is not rebuilt here: it loads nothing and only
// says on the terminal that an ad would show.
using System.IO;
using PartyBox.Interfaces;

namespace PartyBox.Console
{
    public class AdInterstitial : IAdInterstitial
    {
        private readonly TextWriter output;

        public AdInterstitial(TextWriter output)
        {
            this.output = output;
        }

        public void ShowAd()
        {
            output.WriteLine("[ad] An interstitial ad would show here.");
        }
    }
}
