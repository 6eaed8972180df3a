/*
 * Keeps every setting in static fields behind instance properties, so all Config objects read and
 * write the same values and a change made through one page's Config is seen at once by every
 * other. Nothing here loads or saves them; the flags start false and the player list null until
 * something sets them.
 */
using System.Collections.Generic;

namespace PartyBox.Interfaces
{
    // The app's settings: every page makes its own Config, and all of them share these values.
    public class Config
    {
        private static bool sharedUseAssembly;
        private static bool sharedTranslate;
        private static bool sharedInfiniteCards;
        private static bool sharedTodOnlyTruth;
        private static bool sharedTodRemoveQuestion;
        /// <summary>
        /// Shared by reference: the getter hands out this one List, so adding to it through any
        /// Config changes it for all of them.
        /// </summary>
        private static List<string> sharedPlayer;

        public bool useAssembly
        {
            get { return sharedUseAssembly; }
            set { sharedUseAssembly = value; }
        }

        public bool translate
        {
            get { return sharedTranslate; }
            set { sharedTranslate = value; }
        }

        public bool infiniteCards
        {
            get { return sharedInfiniteCards; }
            set { sharedInfiniteCards = value; }
        }

        public bool todOnlyTruth
        {
            get { return sharedTodOnlyTruth; }
            set { sharedTodOnlyTruth = value; }
        }

        public bool todRemoveQuestion
        {
            get { return sharedTodRemoveQuestion; }
            set { sharedTodRemoveQuestion = value; }
        }

        public List<string> player
        {
            get { return sharedPlayer; }
            set { sharedPlayer = value; }
        }
    }
}
