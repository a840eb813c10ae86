/*
 * Routes ad, premium-purchase and rating events to Unity Ads and the prompt overlay. A Rate event
 * goes through CheckAd, which shows a one-time premium offer or an interstitial, or else falls
 * back to firing ShowNativeRate. ShowAd and ShowRewardedAd events first wait for the prompt
 * overlay to hide, then show the ad. The completion callbacks record the ad time when the show did
 * not fail, then fire ShowNativeRate after an interstitial or RewardAdComplete after a rewarded
 * ad. Premium players never see the rewarded ad and get the reward at once.
 */
using UnityEngine;
using System.Collections;
using System;
using Galbetro.Helpers.Enums;
using UnityEngine.Advertisements;
using Galbetro.Components.Managers;
using Galbetro.Components.UI;
using Galbetro.Components.Poly;
using Galbetro.Helpers;

namespace Galbetro.Components.Manager
{
    public class AdsManager : BaseComponent
    {
        /// <summary>
        /// Set in Awake; if more than one AdsManager awakens, the last one wins.
        /// </summary>
        public static AdsManager Instance { get; private set; }

        public bool AdAvailable
        {
            get
            {
                // All three checks must pass; CheckAd and ShowIncentivisedAd use this to decide
                // whether offering an ad is worthwhile.
                return Advertisement.isSupported && Advertisement.isInitialized && Advertisement.IsReady();
            }
        }

        /// <summary>
        /// Written only by UpdateLastAd, in seconds of game time.
        /// </summary>
        protected float LastAdTime;
        
        private static readonly int[] EventTypes =
        {
            (int)Event.Rate,
            (int)Event.PurchaseRemoveAds,
            (int)Event.ShowAd,
            (int)Event.ShowRewardedAd,
            (int)Event.SkipAd
        };

        /// <summary>
        /// Built once from the localized premium prompt and the price, then reused; it is not
        /// rebuilt if the localization or the price changes later.
        /// </summary>
        private string PromptText;

        /// <summary>
        /// Shared options object; ShowAd overwrites its resultCallback before each Show, so the
        /// callback always matches the ad type most recently requested.
        /// </summary>
        private ShowOptions AdOptions = new ShowOptions();

        protected override void Awake()
        {
            Instance = this;

            base.Awake();
        }

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                case (int)Event.PurchaseRemoveAds:
                    PurchaseOverlay.Instance.PurchaseManager.PurchasePremium();
                    break;

                case (int)Event.ShowAd:
                    StartCoroutine(FadeAndShowAd(AdType.Interstitial));
                    break;

                case (int)Event.ShowRewardedAd:
                    StartCoroutine(FadeAndShowAd(AdType.Incentivised));
                    break;

                case (int)Event.Rate:
                    CheckAd();
                    break;

                case (int)Event.SkipAd:
                    // Skipping is honoured only for premium players while the polyhedron is
                    // collapsed; in any other state the event is ignored.
                    if (LocalDataHelper.Premium && Polyhedron.Instance.GameState == GameState.Collapsed)
                    {
                        StartCoroutine(SkipAd());
                    }
                    break;
            }
        }

        protected void CheckAd()
        {
            // Default Time.time is 0, making the below false for 5 minutes after game start
            if (AdAvailable && Time.time - LastAdTime > 300f && !LocalDataHelper.Premium)
            {
                // The premium offer is made at most once per player: PremiumPrompted is set and
                // flushed before the overlay shows. It is not offered while no premium product is
                // known. The prompt is given PurchaseRemoveAds and ShowAd as its two events.
                if (!LocalDataHelper.PremiumPrompted && PurchaseOverlay.Instance.PurchaseManager.Premium != null)
                {
                    if (string.IsNullOrEmpty(PromptText))
                    {
                        PromptText = string.Format(LocalizationManager.Instance.CurrentLocalization.PremiumPrompt,
                            PurchaseOverlay.Instance.PurchaseManager.PremiumPrice);
                    }

                    LocalDataHelper.PremiumPrompted = true;

                    CachedPlayerPrefs.Flush();

                    PromptOverlay.Instance.Show(PromptText, false, (int)Event.PurchaseRemoveAds, (int)Event.ShowAd);
                }
                else
                {
                    // Once the offer has been made, or while no premium product exists, the player
                    // gets an interstitial instead.
                    ShowAd(AdType.Interstitial);
                }
            }
            else
            {
                // Premium players, and any request within 300 seconds of the last ad or with no ad
                // ready, go straight to the native rating.
                EventManager.Global.Fire((int)Event.ShowNativeRate);
            }
        }

        private IEnumerator SkipAd()
        {
            // ShowNativeRate fires only after the overlay's hide coroutine has finished.
            yield return PromptOverlay.Instance.DoHide();

            EventManager.Global.Fire((int)Event.ShowNativeRate);
        }

        public IEnumerator FadeAndShowAd(AdType adType)
        {
            yield return PromptOverlay.Instance.DoHide();

            ShowAd(adType);
        }

        /// <summary>
        /// Returns true when a second-chance prompt was shown. Premium players get it with their
        /// own text even when no ad is available. False means neither case applied, so the caller
        /// goes on without an offer.
        /// </summary>
        public bool ShowIncentivisedAd()
        {
            if (LocalDataHelper.Premium)
            {
                PromptOverlay.Instance.Show(LocalizationManager.Instance.CurrentLocalization.PremiumSecondChance,
                    true, (int)Event.ShowRewardedAd, (int)Event.CloseRewardedOverlay);

                return true;
            }
            else if (AdAvailable)
            {
                PromptOverlay.Instance.Show(LocalizationManager.Instance.CurrentLocalization.SecondChance,
                    true, (int)Event.ShowRewardedAd, (int)Event.CloseRewardedOverlay);

                return true;
            }
            else
            {
                return false;
            }
        }

        private void ShowAd(AdType adType)
        {
            // When ads are unsupported or uninitialized nothing fires, not even ShowNativeRate;
            // only a premium player's reward, which needs no ad, still comes.
            if ((Advertisement.isSupported && Advertisement.isInitialized) || (adType == AdType.Incentivised && LocalDataHelper.Premium))
            {
                switch (adType)
                {
                    case AdType.Interstitial:
                        // Interstitial results end in ShowNativeRate through
                        // InterstitialAdComplete.
                        AdOptions.resultCallback = InterstitialAdComplete;
                        break;

                    case AdType.Incentivised:
                        // Premium players are rewarded immediately and no ad is shown, which is
                        // why the outer condition lets this case through even when ads are
                        // unavailable.
                        if (LocalDataHelper.Premium)
                        {
                            EventManager.Global.Fire((int)Event.RewardAdComplete);
                            return;
                        }

                        AdOptions.resultCallback = IncentivisedAdComplete;
                        break;
                }

                Advertisement.Show(null, AdOptions);
            }
        }

        private void InterstitialAdComplete(ShowResult result)
        {
            UpdateLastAd(result);

            EventManager.Global.Fire((int)Event.ShowNativeRate);
        }

        private void IncentivisedAdComplete(ShowResult result)
        {
            UpdateLastAd(result);

            EventManager.Global.Fire((int)Event.RewardAdComplete);
        }

        private void UpdateLastAd(ShowResult result)
        {
            // A failed show leaves the spacing timer untouched, so CheckAd may offer another ad
            // straight away; skipped and finished shows both reset it.
            if (result != ShowResult.Failed)
            {
                LastAdTime = Time.time;
                // Wall-clock time is persisted alongside the in-session Time.time and flushed at
                // once.
                LocalDataHelper.LastAd = DateTime.Now;

                CachedPlayerPrefs.Flush();
            }
        }
    }
}
