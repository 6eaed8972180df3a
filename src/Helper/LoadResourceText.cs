namespace PartyBox.Helper
{
    // Names the app's assembly, which holds the embedded text resources.
    public class LoadResourceText
    {
    }
}
