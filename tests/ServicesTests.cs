/*
 * Covers the services around play. Between runs, ads and the premium offer are paced by LastAd and
 * PremiumPrompted. Purchases and restores show progress, and a paid premium persists across a
 * restart. The summary keeps the play count and the top score, and it reports the top score to a
 * leaderboard. A review prompt appears once from the thirtieth play onward. The options overlay
 * toggles sound and steps the start level, with Endless reachable once unlocked. On Android,
 * level-ups report achievement progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galbetro.Components.Manager;
using Galbetro.Components.Managers;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Helpers.Constants;
using Galbetro.Helpers.Enums;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Event = Galbetro.Helpers.Enums.Event;

namespace Galbetro.Tests
{
    public class ServicesTests : GameTest
    {
        /// <summary>
        /// Read once for the default texts the overlays are compared against.
        /// </summary>
        private static readonly Localization English = ScriptableObject.CreateInstance<Localization>();

        private static PromptOverlay Prompt => Find<PromptOverlay>();

        [Fact]
        public void BetweenRunsTheFirstAdOfferIsPremiumThenAnInterstitialAtMostEveryFiveMinutes()
        {
            StartGame();
            // In this test ShowNativeRate fires once per lost run, while LastAd shows whether an
            // ad actually played.
            var rates = Listen((int)Event.ShowNativeRate);
            Lose();
            NextRun();
            Assert.Single(rates);
            // The first run ends without an ad: LastAd is still DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, LocalDataHelper.LastAd);

            // After five minutes, the first offer is the premium prompt with the price filled in,
            // and it sets PremiumPrompted.
            Wait(300f);
            Lose();
            Tap();
            WaitUntil(() => Alpha<PromptOverlay>() == 1f);
            Assert.Equal(string.Format(English.PremiumPrompt, "$1.99"), Prompt.PromptText.text);
            Assert.True(LocalDataHelper.PremiumPrompted);
            // Rejecting the premium offer lets an ad play, which sets LastAd.
            Prompt.OnReject();
            WaitUntil(() => rates.Count == 2);
            var firstAd = LocalDataHelper.LastAd;
            Assert.NotEqual(DateTime.MinValue, firstAd);

            WaitUntil(() => Poly.GameState == GameState.Started && Edges.Length > 0);
            // A loss right after that ad plays none, so LastAd stays the same.
            Lose();
            NextRun();
            Assert.Equal(3, rates.Count);
            Assert.Equal(firstAd, LocalDataHelper.LastAd);

            // Another five minutes on, an interstitial plays without a prompt, because premium was
            // already offered.
            Wait(300f);
            Lose();
            NextRun();
            Wait(1f);
            Assert.Equal(4, rates.Count);
            Assert.True(LocalDataHelper.LastAd > firstAd);
            Assert.Equal(0f, Alpha<PromptOverlay>());
        }

        [Fact]
        public void AcceptingThePremiumPromptStartsThePurchase()
        {
            StartGame();
            // Waiting five minutes first makes the tap after the loss show the premium prompt.
            Wait(300f);
            Lose();
            Tap();
            WaitUntil(() => Alpha<PromptOverlay>() == 1f);
            Prompt.OnAccept();
            Assert.Equal(English.Purchasing, Find<PurchaseOverlay>().Message.text);
            Wait(1.5f);
            // The product was not marked paid here, so the purchase ends on the failure message
            // after 1.5 seconds.
            Assert.Equal(English.PurchaseFailed, Find<PurchaseOverlay>().Message.text);
        }

        [Fact]
        public void APremiumPlayerSkipsTheAds()
        {
            StartGame();
            // Calling MarkPaid before OnBuyPremium makes the purchase succeed and sets Premium.
            UnityPurchasing.MarkPaid(PurchaseManager.PremiumProductId);
            Find<SummaryOverlay>().OnBuyPremium();
            Assert.True(LocalDataHelper.Premium);

            var rates = Listen((int)Event.ShowNativeRate);
            Wait(300f);
            Lose();
            NextRun();
            Wait(1f);
            // Both runs still fire ShowNativeRate, but no ad plays and no prompt shows.
            Assert.Equal(2, rates.Count);
            Assert.Equal(DateTime.MinValue, LocalDataHelper.LastAd);
            Assert.Equal(0f, Alpha<PromptOverlay>());
        }

        [Fact]
        public void PurchasesShowTheirProgressAndAPaidOneIsKept()
        {
            StartGame();
            var purchase = Find<PurchaseOverlay>();
            var failures = Listen(EventType.UIEvent.PURCHASE_FAILED);
            Find<SummaryOverlay>().OnBuyPremium();
            Assert.Equal(English.Purchasing, purchase.Message.text);
            Wait(0.6f);
            Assert.Equal(1f, Alpha<PurchaseOverlay>());
            // Dismissing while the purchase is still going leaves the overlay up until it fails;
            // only the second Dismiss fades it out.
            purchase.Dismiss();
            Wait(1f);
            Assert.Equal(English.PurchaseFailed, purchase.Message.text);
            Assert.Single(failures);
            Assert.False(LocalDataHelper.Premium);
            Assert.Equal(1f, Alpha<PurchaseOverlay>());
            purchase.Dismiss();
            Wait(0.6f);
            Assert.Equal(0f, Alpha<PurchaseOverlay>());

            // Restoring shows its own message, and the overlay fades out by itself within 1.2
            // seconds.
            Find<OptionsOverlay>().RestorePurchases();
            Assert.Equal(English.Restoring, purchase.Message.text);
            Wait(1.2f);
            Assert.Equal(0f, Alpha<PurchaseOverlay>());

            // With a zero fade duration, showing and dismissing take effect without stepping any
            // frames.
            purchase.FadeDuration = 0f;
            Find<SummaryOverlay>().OnBuyPremium();
            Assert.Equal(1f, Alpha<PurchaseOverlay>());
            Assert.Equal(English.PurchaseFailed, purchase.Message.text);
            purchase.Dismiss();
            Assert.Equal(0f, Alpha<PurchaseOverlay>());

            UnityPurchasing.MarkPaid(PurchaseManager.PremiumProductId);
            Find<SummaryOverlay>().OnBuyPremium();
            Assert.True(LocalDataHelper.Premium);
            Assert.False(Find<SummaryOverlay>().NoAdsObject.activeSelf);
            // Premium is stored in preferences as the string "1", which is why it survives
            // Host.Reset into a new game.
            Assert.Equal("1", PlayerPrefs.GetString("Premium"));

            Host.Reset();
            StartGame();
            Assert.True(LocalDataHelper.Premium);
            Assert.False(Find<SummaryOverlay>().NoAdsObject.activeSelf);
        }

        [Fact]
        public void TheSummaryCountsPlaysAndKeepsLabelsAndReportsANewTopScore()
        {
            LocalDataHelper.GameMode = GameMode.Endless;
            StartGame();
            var summary = Find<SummaryOverlay>();
            var label = (RectTransform)summary.TopScoreText.transform;
            // hits takes 3 and then 1. The first run sets the top score to 3. The second scores 1,
            // so the top stays at 3 and the new-top-score label moves off to the left.
            for (var hits = 3; hits >= 1; hits -= 2)
            {
                for (var i = 0; i < hits; i++)
                {
                    Hit();
                }
                // In Endless the miss marks an edge critical, and shooting that edge ends the run.
                Miss();
                Shoot(e => e.Critical);
                WaitUntil(() => Poly.GameState == GameState.Defeated);
                Wait(1f);
                Assert.Equal(3, LocalDataHelper.TopScore);
                // The top score of 3 is reported to the leaderboard and stays 3 after the lower
                // run.
                Assert.Equal(3L, Social.ReportedScores["YOUR_LEADERBOARD_ID_ENDLESS"]);
                Assert.Equal(hits == 3 ? Anchor.TopRight : Anchor.OffLeft, label.anchorMax);
                NextRun();
            }
            Assert.Equal(2, LocalDataHelper.PlayCount);
        }

        [Fact]
        public void FromTheThirtiethPlayTheReviewPromptShowsOnceAndItsYesOpensTheStore()
        {
            // Starting from 29 plays, the first loss is the thirtieth play and shows the review
            // prompt at once.
            LocalDataHelper.PlayCount = 29;
            StartGame();
            Lose();
            Assert.Equal(1f, Alpha<PromptOverlay>());
            Assert.Equal(English.Rate, Prompt.PromptText.text);
            Prompt.OnAccept();
            // Accepting opens the store link for the Android platform set in the constructor.
            Assert.Equal(new[] { "market://details?id=com.example.galbetro" }, Application.OpenedUrls);
            Wait(0.6f);
            Assert.Equal(0f, Alpha<PromptOverlay>());

            // The next loss is play 31 and shows no prompt, since the prompt appears only once.
            NextRun();
            Lose();
            Assert.Equal(0f, Alpha<PromptOverlay>());
            Assert.Equal(31, LocalDataHelper.PlayCount);

            // OnLike opens its own link, checked only by its prefix.
            Find<SummaryOverlay>().OnLike();
            Assert.StartsWith("fb://facewebmodal/", Application.OpenedUrls.Last());
        }

        [Fact]
        public void TheReviewPromptWaitsForAtMostOneLossInARow()
        {
            // Three losses in a row take the count from 27 to 30 without a prompt. Only after a
            // cleared level does the next loss show it.
            LocalDataHelper.PlayCount = 27;
            StartGame();
            for (var loss = 0; loss < 3; loss++)
            {
                Lose();
                NextRun();
            }
            Assert.Equal(30, LocalDataHelper.PlayCount);
            Assert.Equal(0f, Alpha<PromptOverlay>());

            ClearLevel();
            WaitUntil(() => Poly.GameState == GameState.Started);
            Lose();
            Assert.Equal(1f, Alpha<PromptOverlay>());
        }

        [Fact]
        public void OptionsFadeToggleTheSoundAndChooseTheNextRunsLevel()
        {
            LocalDataHelper.TopLevel = 3;
            StartGame();
            var options = Find<OptionsOverlay>();
            // Show fades the options in over about half a second.
            options.Show();
            Wait(0.6f);
            Assert.Equal(1f, Alpha<OptionsOverlay>());

            // The three toggles end with sound off at -80 on MasterVolume, but nothing is stored
            // until Close writes "0" under Sound.
            options.ToggleSound();
            Assert.Equal(English.EnableSound, options.SoundOption.text);
            Assert.True(options.Mixer.audioMixer.GetFloat("MasterVolume", out var volume));
            Assert.Equal(-80f, volume);
            options.ToggleSound();
            options.ToggleSound();
            Assert.False(PlayerPrefs.HasKey("Sound"));

            // Stepping left lowers the next run's start level from 3 to 2, which the following run
            // shows with four edges.
            options.LevelLeft();
            Assert.Equal("Level 2", options.LevelText.text);
            options.Close();
            Assert.Equal("0", PlayerPrefs.GetString("Sound"));
            Wait(0.6f);
            Assert.Equal(0f, Alpha<OptionsOverlay>());

            Lose();
            NextRun();
            Assert.Equal(4, Edges.Length);
        }

        [Fact]
        public void TheStartLevelStepsBetweenOneAndTheTopLevelAndIntoEndlessOnceUnlocked()
        {
            LocalDataHelper.TopLevel = 3;
            StartGame();
            var options = Find<OptionsOverlay>();
            // Before Endless is unlocked the level wraps within 1 to 3: right from 3 gives 1, and
            // left from 1 gives 3.
            options.LevelRight();
            Assert.Equal(1, Poly.StartLevel);
            options.LevelLeft();
            Assert.Equal(3, Poly.StartLevel);
            Assert.Equal(GameMode.Levels, LocalDataHelper.GameMode);

            // Once the top level reaches the unlock level, Endless sits between 1 and the top
            // level in the cycle. Left from 1 goes to Endless and then to the top level, and right
            // goes back through Endless to 1.
            LocalDataHelper.TopLevel = Polygon.EndlessUnlockLevel;
            Poly.StartLevel = 1;
            options.LevelLeft();
            Assert.Equal(GameMode.Endless, LocalDataHelper.GameMode);
            Assert.Equal(English.Endless, options.LevelText.text);
            options.LevelLeft();
            Assert.Equal(Polygon.EndlessUnlockLevel, Poly.StartLevel);
            options.LevelRight();
            Assert.Equal(GameMode.Endless, LocalDataHelper.GameMode);
            options.LevelRight();
            Assert.Equal(1, Poly.StartLevel);
            // Ends on Endless, so the next run uses the endless settings and its four edges.
            options.LevelLeft();

            Lose();
            NextRun();
            Assert.Equal(4, Edges.Length);
            Assert.Same(Poly.EndlessSettings, Poly.CurrentSettings);
        }

        [Fact]
        public void OnAndroidEachLevelUpReportsTheLevelAchievements()
        {
            LocalDataHelper.TopLevel = 11;
            StartGame();
            // Each value is 10 divided by the targets 20, 40, 60, 80 and 100 taken from
            // AchievementIds; after one level-up the first becomes 11 / 20 = 55%.
            Assert.Equal(new[] { 50d, 25d, 100d / 6d, 12.5d, 10d }, Progress(), new Tolerance());

            ClearLevel();
            WaitUntil(() => Poly.GameState == GameState.Started);
            Assert.Equal(55d, Progress()[0], 3);
        }

        [Fact]
        public void OnAnotherPlatformNoAchievementIsReported()
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
            LocalDataHelper.TopLevel = 11;
            StartGame();
            ClearLevel();
            WaitUntil(() => Poly.GameState == GameState.Started);
            // On a non-Android platform every achievement stays at 0.
            Assert.All(Progress(), p => Assert.Equal(0d, p));
        }

        /// <summary>
        /// Returns progress in AchievementIds order, so the index lines up with each target level.
        /// </summary>
        private static double[] Progress()
        {
            var progress = new Dictionary<string, double>();
            Social.LoadAchievements(all =>
            {
                foreach (var achievement in all)
                {
                    progress[achievement.id] = achievement.percentCompleted;
                }
            });
            return AchievementIds.Select(id => progress[id]).ToArray();
        }

        /// <summary>
        /// Compares within 0.001 so that a fraction such as 100 / 6 matches; the constant hash
        /// keeps any two values in the same bucket.
        /// </summary>
        private class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-3;
            public int GetHashCode(double obj) => 0;
        }
    }
}
