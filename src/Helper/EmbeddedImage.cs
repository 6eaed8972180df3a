namespace PartyBox.Helper
{
    // Names the app's assembly, which holds the embedded images.
    public class EmbeddedImage
    {
    }
}
