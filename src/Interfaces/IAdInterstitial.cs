namespace PartyBox.Interfaces
{
    // A full-screen ad; the platform's head implements it.
    public interface IAdInterstitial
    {
        /// <summary>
        /// InAppEditor calls this after every save attempt.
        /// </summary>
        void ShowAd();
    }
}
