/*
 * A language's on-screen texts, held as fields whose initializers are the English texts, so an
 * instance made with CreateInstance is already a complete English set. Each text is a plain field
 * that can be replaced per instance; the Level and PremiumPrompt strings keep a {0} slot for a
 * number or a price.
 */
using Galbetro.Helpers.Enums;
using UnityEngine;

namespace Galbetro.Data.Assets
{
    /// <summary>
    /// The game's texts in one language; Level takes the level number and PremiumPrompt the price.
    /// </summary>
    public class Localization : ScriptableObject
    {
        /// <summary>
        /// Static, so it is one value shared by every instance, apart from each instance's own
        /// Language field.
        /// </summary>
        public static Languages DefaultLanguage = Languages.English;

        public Languages Language = Languages.English;

        public string LocalizationName = "English";

        /// <summary>
        /// {0} takes the level number: level 12 gives "Level 12".
        /// </summary>
        public string Level = "Level {0}";
        public string Endless = "Endless";
        public string Perfect = "perfect";
        public string Streak = "streak";

        public string NewTopScore = "new top score";
        public string ChallengeFriends = "challenge your friends";
        public string PlayAgain = "tap to play again";

        public string Sure = "sure";
        public string NoThanks = "no thanks";
        public string Rate = "enjoying the game? rate it";
        public string SecondChance = "watch an ad for a second chance?";
        public string PremiumSecondChance = "take a second chance?";
        /// <summary>
        /// {0} takes the price text, such as "$1.99", giving "remove ads for $1.99?".
        /// </summary>
        public string PremiumPrompt = "remove ads for {0}?";

        public string Purchasing = "purchasing";
        public string Restoring = "restoring";
        public string PurchaseFailed = "purchase failed";
        public string RestoreFailed = "restore failed";

        public string Options = "options";
        public string LevelSelect = "start level";
        public string LanguageSelect = "language";
        public string RestorePurchases = "restore purchases";
        public string Save = "save";
        public string EnableSound = "enable sound";
        public string DisableSound = "disable sound";
    }
}
