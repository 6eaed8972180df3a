namespace PartyBox.Interfaces
{
    // A toast on the device's screen; the platform's head implements it.
    public interface IMessageService
    {
        void ShortAlert(string message);
        /// <summary>
        /// InAppEditor uses LongAlert only for a failed save.
        /// </summary>
        void LongAlert(string message);
    }
}
