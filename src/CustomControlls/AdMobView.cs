using Xamarin.Forms;

namespace PartyBox.CustomControlls
{
    public enum Sizes
    {
        Standardbanner
    }

    // The ad banner that every page places; the platform's head renders it.
    public class AdMobView : View
    {
        /// <summary>
        /// The chosen banner size. It defaults to Standardbanner, the enum's first value.
        /// </summary>
        public Sizes Size { get; set; }
    }
}
