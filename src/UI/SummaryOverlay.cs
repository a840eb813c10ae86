/*
 * Runs the end-of-round summary panel. On DEFEAT it bumps the play count, updates the top score,
 * may ask once for a review, flushes prefs and fades itself in; SHOW_MENU fades it out. The panel
 * is hidden in Awake and blocks raycasts only once fully shown, so it takes input only after the
 * fade-in ends. Awake and the purchase events call CheckPremium, which hides NoAdsObject once
 * premium is recorded. Answers to the review prompt come back as POPUP_YES and POPUP_NO.
 */
namespace Galbetro.Components.UI
{
    using Galbetro.Helpers.Constants;
    using Galbetro.Helpers.Enums;
    using Managers;
    using Manager;
    using Helpers;
    using Poly;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class SummaryOverlay : BaseComponent
    {
        public Text TopScoreText;
        public Text ChallengeText;
        public Text RestartText;

        public GameObject NoAdsObject;

        protected OverlayGroup Overlay;

        /// <summary>
        /// Set once premium is seen; nothing here clears it.
        /// </summary>
        protected bool HasPremium;

        private static int[] EventTypes = new int[]
        {
            EventType.Local.SET_LANGUAGE,
            EventType.UI.SHOW_MENU,
            EventType.Game.DEFEAT,
            EventType.UIEvent.PURCHASE_SUCCESS,
            EventType.UIEvent.RESTORE_PURCHASE_COMPLETE,
            EventType.UIEvent.POPUP_YES,
            EventType.UIEvent.POPUP_NO
        };

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                case EventType.Game.DEFEAT:
                    StartCoroutine(OnDefeat());
                    break;
                case EventType.UI.SHOW_MENU:
                    StartCoroutine(OnRestart());
                    break;
                case EventType.UIEvent.PURCHASE_SUCCESS:
                case EventType.UIEvent.RESTORE_PURCHASE_COMPLETE:
                    CheckPremium();
                    break;
                case EventType.UIEvent.POPUP_YES:
                    // A yes runs OnRate before the prompt is hidden; a no only hides it.
                    OnRate();

                    PromptOverlay.Instance.Hide();
                    break;
                case EventType.UIEvent.POPUP_NO:
                    PromptOverlay.Instance.Hide();
                    break;
                case EventType.Local.SET_LANGUAGE:
                    TopScoreText.text = LocalizationManager.Instance.CurrentLocalization.NewTopScore;
                    ChallengeText.text = LocalizationManager.Instance.CurrentLocalization.ChallengeFriends;

                    RestartText.text = LocalizationManager.Instance.CurrentLocalization.PlayAgain;

                    break;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            Overlay = GetComponent<OverlayGroup>();

            Overlay.Hide();

            CheckPremium();
        }

        protected IEnumerator OnDefeat()
        {
            LocalDataHelper.PlayCount++;
            // The prompt needs at least 30 plays, a LosingStreak of at most 1, and OfferReview
            // still set. OfferReview is cleared before showing, so it is offered at most once.
            if ((LocalDataHelper.PlayCount >= 30) &&
                (Polyhedron.Instance.LosingStreak <= 1) &&
                LocalDataHelper.OfferReview)
            {
                LocalDataHelper.OfferReview = false;
                PromptOverlay.Instance.Show(LocalizationManager.Instance.CurrentLocalization.Rate,
                    true, EventType.UIEvent.POPUP_YES, EventType.UIEvent.POPUP_NO);
            }

            // Only a strictly higher score counts, so a tie leaves the record alone. A new record
            // anchors TopScoreText across the top and reports it; otherwise the text is anchored
            // off to the left.
            if (Polyhedron.Instance.Score > LocalDataHelper.TopScore)
            {
                LocalDataHelper.TopScore = Polyhedron.Instance.Score;

                UIHelper.Anchor(TopScoreText.gameObject, Anchor.TopLeft, Anchor.TopRight);

                SocialManager.Instance.ReportScore();
            }
            else
            {
                UIHelper.Anchor(TopScoreText.gameObject, Anchor.OffLeft, Anchor.OffLeft);
            }

            // Flushed after the PlayCount, OfferReview and TopScore changes above.
            CachedPlayerPrefs.Flush();

            yield return Wait.Half;

            // In Levels mode the score is reported whether or not it is a record, and the fade-in
            // waits for WaitDestroy.
            if (LocalDataHelper.GameMode == GameMode.Levels)
            {
                SocialManager.Instance.ReportScore();

                yield return Polyhedron.Instance.WaitDestroy;
            }

            yield return Overlay.Fade(0f, 1f, 0.5f);

            // Raycasts are enabled only after the fade finishes.
            Overlay.CanvasGroup.blocksRaycasts = true;
        }

        protected IEnumerator OnRestart()
        {
            // Blocking is turned off before the fade-out, so the fading panel stops taking input
            // at once.
            Overlay.CanvasGroup.blocksRaycasts = false;

            yield return Overlay.Fade(1f, 0f, 0.5f);
        }

        protected void CheckPremium()
        {
            // The HasPremium guard runs the hide once; NoAdsObject is never reactivated here.
            if (!HasPremium && LocalDataHelper.Premium)
            {
                HasPremium = true;

                NoAdsObject.SetActive(false);
            }
        }

        public void OnRate()
        {
            // Clearing OfferReview keeps OnDefeat from prompting again. Then a platform-specific
            // link opens; platforms other than Android and iPhone get nothing.
            LocalDataHelper.OfferReview = false;

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    Application.OpenURL("market://details?id=com.example.galbetro");
                    break;
                case RuntimePlatform.IPhonePlayer:
                    Application.OpenURL("itms-apps://itunes.apple.com/app/id0000000000");
                    break;
            }
        }

        public void OnLike()
        {
            // Opens a platform-specific link on iPhone and Android only.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    Application.OpenURL("fb://profile/000000000000000");
                    break;
                case RuntimePlatform.Android:
                    Application.OpenURL("fb://facewebmodal/f?href=https%3A%2F%2Fwww.facebook.com%2Fexample-page%2F");
                    break;
            }
        }

        public void OnBuyPremium()
        {
            // Hands the purchase to PurchaseManager; this panel changes only when PURCHASE_SUCCESS
            // or RESTORE_PURCHASE_COMPLETE reaches CheckPremium.
            PurchaseOverlay.Instance.PurchaseManager.PurchasePremium();
        }
    }
}
