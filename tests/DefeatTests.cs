/*
 * Covers how runs end and what follows a defeat. In Levels a miss first stops the run and later
 * defeats the poly, with the summary and score shown. In Endless the run ends on a second miss of
 * the critical edge, or at minimum scale under NoMoreEdges. After a defeat, swipes turn the poly,
 * a fling spins it, and a tap starts the next run. OfferSecondChance builds the third losing
 * attempt that brings up the second-chance prompt, and three tests accept it, accept it as
 * premium, or decline it.
 */
using System.Linq;
using Galbetro.Components.Manager;
using Galbetro.Components.Managers;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Helpers.Enums;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

namespace Galbetro.Tests
{
    public class DefeatTests : GameTest
    {
        /// <summary>
        /// A new Localization instance on each read, used only for its default texts.
        /// </summary>
        private static Localization Texts => ScriptableObject.CreateInstance<Localization>();

        [Fact]
        public void AMissInLevelsEndsTheRunAndTheSummaryTakesTheScore()
        {
            StartGame();
            var score = Find<ScoreOverlay>();
            Hit();
            // The miss stops the run at once, but the defeated state comes later, so the wait
            // below is needed before the cleared edges are checked.
            Miss();
            Assert.Equal(GameState.Stopped, Poly.GameState);

            WaitUntil(() => Poly.GameState == GameState.Defeated);
            Assert.Empty(Edges);
            Wait(1f);
            // A second after defeat the summary has fully faded in, and the score overlay is still
            // visible.
            Assert.Equal(1f, Alpha<SummaryOverlay>());
            Assert.Equal(1f, Alpha<ScoreOverlay>());
            Assert.Equal("Level 1", score.ShareScoreText.text);
            // The score text moves to the summary position and takes the levels result font size.
            Assert.Equal(score.SummaryPosition, ((RectTransform)score.ScoreText.transform).anchoredPosition.y);
            Assert.Equal(score.LevelsScoreResultSize, score.ScoreText.fontSize);
        }

        [Fact]
        public void CriticalEdgeEndsTheRunOnASecondMissOfTheSameEdge()
        {
            // Set before StartGame so that the first run is Endless.
            LocalDataHelper.GameMode = GameMode.Endless;
            StartGame();
            Hit();
            Hit();
            // In Endless a first miss does not end the run; instead it marks exactly one edge
            // critical.
            Miss();
            Assert.Equal(GameState.Started, Poly.GameState);
            Assert.Single(Edges, e => e.Critical);

            // A miss on another lit edge leaves the run going; only shooting the critical edge
            // again stops it.
            Shoot(e => e.Lit && !e.Critical);
            Assert.Equal(GameState.Started, Poly.GameState);

            Shoot(e => e.Critical);
            Assert.Equal(GameState.Stopped, Poly.GameState);
        }

        [Fact]
        public void NoMoreEdgesEndsTheRunAtMinScale()
        {
            LocalDataHelper.GameMode = GameMode.Endless;
            StartGame();
            // Changed after the start, on the live endless settings, so from here on this run ends
            // by NoMoreEdges.
            Poly.EndlessSettings.Deathmode = Deathmode.NoMoreEdges;
            Hit();
            var misses = 0;
            // Counts misses until the run leaves Started; after a single hit, this takes four
            // misses.
            while (Poly.GameState == GameState.Started)
            {
                Miss();
                misses++;
            }
            Assert.Equal(GameState.Stopped, Poly.GameState);
            Assert.Equal(4, misses);
        }

        [Fact]
        public void AfterADefeatSwipesTurnThePolyAFlingSpinsItAndATapStartsTheNextRun()
        {
            StartGame();
            Lose();
            Wait(1f);
            var pivot = Poly.Pivot.transform.localRotation;
            // A short, slow swipe (0.005 of the width and 0.1 of the height, over six frames)
            // turns the pivot. A second later the y rotation holds still, so this swipe gives no
            // spin.
            Swipe(0.005f, 0.1f);
            Assert.NotEqual(pivot.eulerAngles, Poly.Pivot.transform.localRotation.eulerAngles);
            Wait(1f);
            var still = Poly.transform.localRotation.eulerAngles.y;
            Wait(0.5f);
            Assert.Equal(still, Poly.transform.localRotation.eulerAngles.y, 2);

            // A horizontal swipe of half the screen counts as a fling, and the y rotation keeps
            // changing after release.
            Swipe(0.5f, 0f);
            var flung = Poly.transform.localRotation.eulerAngles.y;
            Wait(0.5f);
            Assert.NotEqual(flung, Poly.transform.localRotation.eulerAngles.y);

            // The next run starts fresh at level 1: three edges, none hit, the summary faded out
            // and the score back at its default position.
            NextRun();
            Assert.Equal(3, Edges.Length);
            Assert.Equal(0, Poly.EdgesHit);
            Wait(1f);
            Assert.Equal(0f, Alpha<SummaryOverlay>());
            Assert.Equal(Find<ScoreOverlay>().DefaultPosition, ((RectTransform)Find<ScoreOverlay>().ScoreText.transform).anchoredPosition.y);
        }

        /// <summary>
        /// Loses twice, then misses with two of the three edges lit: the third attempt offers the
        /// second chance, without an ad once premium is bought.
        /// </summary>
        private static PromptOverlay OfferSecondChance(bool premium = false)
        {
            StartGame();
            if (premium)
            {
                // Marking the product paid before OnBuyPremium makes the purchase succeed, so the
                // prompt later shows the premium wording.
                UnityPurchasing.MarkPaid(PurchaseManager.PremiumProductId);
                Find<SummaryOverlay>().OnBuyPremium();
            }
            Lose();
            NextRun();
            Lose();
            NextRun();
            Hit();
            Hit();
            Miss();
            // The prompt fades in, so the wait is for its alpha to reach 1.
            WaitUntil(() => Alpha<PromptOverlay>() == 1f);
            Assert.Equal(premium ? Texts.PremiumSecondChance : Texts.SecondChance, Find<PromptOverlay>().PromptText.text);
            return Find<PromptOverlay>();
        }

        [Fact]
        public void AnAcceptedSecondChanceGoesOnWithTheSummaryHiddenAndTheScoreBack()
        {
            OfferSecondChance().OnAccept();
            WaitUntil(() => Poly.GameState == GameState.Started);
            Wait(1f);
            Assert.Equal(0f, Alpha<PromptOverlay>());
            Assert.Equal(0f, Alpha<SummaryOverlay>());
            Assert.Equal(1f, Alpha<ScoreOverlay>());
            Assert.Equal(Find<ScoreOverlay>().DefaultPosition, ((RectTransform)Find<ScoreOverlay>().ScoreText.transform).anchoredPosition.y);
            // After the second chance, the lit edges keep the current highlight colour.
            Assert.All(Edges.Where(e => e.Lit), e => Assert.Equal(ColorSchemeManager.Instance.CurrentHighlightColor, e.GetComponent<Renderer>().material.color));
            Hit();
            // A single further hit clears the three-edge level, so two edges were still lit after
            // the second chance.
            WaitUntil(() => Poly.StartLevel == 2);
        }

        [Fact]
        public void APremiumPlayerGoesOnAfterASecondChanceWhereAdsAreUnsupported()
        {
            // With ads unsupported, the premium path still continues the run.
            Advertisement.isSupported = false;
            OfferSecondChance(premium: true).OnAccept();
            WaitUntil(() => Poly.GameState == GameState.Started);
        }

        [Fact]
        public void ADeclinedSecondChanceDestroysThePoly()
        {
            OfferSecondChance().OnReject();
            // Rejecting leads straight to defeat, and the poly's edges are removed.
            WaitUntil(() => Poly.GameState == GameState.Defeated);
            Assert.Empty(Edges);
            Wait(0.6f);
            Assert.Equal(0f, Alpha<PromptOverlay>());
        }

        [Fact]
        public void TheSecondChanceNeedsEnoughAttemptsAndHalfTheEdges()
        {
            StartGame();
            // Attempts 1 and 2 light two of three edges but have too few attempts. Attempt 3 has
            // enough attempts but lights only one edge. None of these gets the prompt, so each
            // condition on its own withholds it.
            for (var attempt = 1; attempt <= 3; attempt++)
            {
                Hit();
                if (attempt < 3)
                {
                    Hit();
                }
                Miss();
                WaitUntil(() => Poly.GameState == GameState.Defeated);
                Assert.Equal(0f, Alpha<PromptOverlay>());
                NextRun();
            }
            // On the fourth attempt, two hits meet both conditions and the prompt appears.
            Hit();
            Hit();
            Miss();
            WaitUntil(() => Alpha<PromptOverlay>() == 1f);
        }
    }
}
