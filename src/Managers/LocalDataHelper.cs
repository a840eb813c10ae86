/*
 * Exposes the game's saved settings and progress as static typed properties. Each is a get and set
 * on CachedPlayerPrefs under its own key, with a fixed default. Setters do not flush; callers such
 * as AdsManager call CachedPlayerPrefs.Flush themselves after writing values that must persist.
 */
using UnityEngine;
using System;
using Galbetro.Helpers;
using Galbetro.Data.Assets;
using Galbetro.Helpers.Enums;

namespace Galbetro.Components.Managers
{
    public static class LocalDataHelper
    {
        public static int TopScore
        {
            get
            {
                return CachedPlayerPrefs.GetInt("TopScore", 0);
            }
            set
            {
                CachedPlayerPrefs.SetInt("TopScore", value);
            }
        }

        public static DateTime LastAd
        {
            get
            {
                // Stored as DateTime ticks in a long. With nothing saved, the default 0 yields
                // DateTime.MinValue, so an unset LastAd reads as the earliest possible time.
                return new DateTime(CachedPlayerPrefs.GetLong("LastAd", 0L));
            }
            set
            {
                // Only the ticks are kept, not the Kind, so a DateTime.Now written here reads back
                // with an unspecified Kind.
                CachedPlayerPrefs.SetLong("LastAd", value.Ticks);
            }
        }

        public static bool Premium
        {
            get
            {
                return CachedPlayerPrefs.GetBool("Premium", false);
            }
            set
            {
                CachedPlayerPrefs.SetBool("Premium", value);
            }
        }

        public static bool PremiumPrompted
        {
            get
            {
                return CachedPlayerPrefs.GetBool("PremiumPrompted", false);
            }
            set
            {
                CachedPlayerPrefs.SetBool("PremiumPrompted", value);
            }
        }

        public static bool Sound
        {
            get
            {
                return CachedPlayerPrefs.GetBool("Sound", true);
            }
            set
            {
                CachedPlayerPrefs.SetBool("Sound", value);
            }
        }

        public static GameMode GameMode
        {
            get
            {
                // Stored as the enum's int value with 1 as the default, so renumbering GameMode
                // members would change what saved data reads back as.
                return (GameMode)CachedPlayerPrefs.GetInt("GameMode", 1);
            }
            set
            {
                CachedPlayerPrefs.SetInt("GameMode", (int)value);
            }
        }

        public static int TopLevel
        {
            get
            {
                // Defaults to 1, which AchievementManager turns into zero levels completed through
                // TopLevel - 1.
                return CachedPlayerPrefs.GetInt("TopLevel", 1);
            }
            set
            {
                CachedPlayerPrefs.SetInt("TopLevel", value);
            }
        }

        public static int PlayCount
        {
            get
            {
                return CachedPlayerPrefs.GetInt("PlayCount", 0);
            }
            set
            {
                CachedPlayerPrefs.SetInt("PlayCount", value);
            }
        }

        public static bool OfferReview
        {
            get
            {
                return CachedPlayerPrefs.GetBool("OfferReview", true);
            }
            set
            {
                CachedPlayerPrefs.SetBool("OfferReview", value);
            }
        }

        public static Languages Localization
        {
            get
            {
                // Falls back to Localization.DefaultLanguage whenever the key is missing, and is
                // stored as the enum's int value.
                return (Languages)CachedPlayerPrefs.GetInt("Localization", (int)Galbetro.Data.Assets.Localization.DefaultLanguage);
            }
            set
            {
                CachedPlayerPrefs.SetInt("Localization", (int)value);
            }
        }
    }
}
