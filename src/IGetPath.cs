namespace PartyBox
{
    // The folder on the device that holds the app's editable data; the platform's head implements it.
    public interface IGetPath
    {
        /// <summary>
        /// Returns the base folder. Callers append subfolders such as "BKC/".
        /// </summary>
        string GetPath();
    }
}
