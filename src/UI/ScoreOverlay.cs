/*
 * Drives the in-game score display: the main score or level label, a streak counter and a
 * short-lived perfect banner, all reacting to events from EventManager.Global. OnEvent mostly sets
 * flags or starts coroutines. Two endless coroutines started in Awake, Blink and StreakBlink, poll
 * those flags each frame and animate scale and alpha. On defeat the score fades out, is restyled,
 * moves to the summary position, is copied into ShareScoreText, and fades back in. SHOW_GAME
 * reverses that layout. CurrentGameMode and CurrentLevel are captured at defeat so that a language
 * change can redraw the level label shown with the summary.
 */
namespace Galbetro.Components.UI
{
    using Galbetro.Helpers.Constants;
    using Galbetro.Helpers.Enums;
    using Managers;
    using Manager;
    using Galbetro.Helpers;
    using Poly;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScoreOverlay : BaseComponent
    {
        /// <summary>
        /// Starting score text in Endless mode; Levels mode shows a formatted level label instead.
        /// </summary>
        private string DefaultText = "0";

        public Text ScoreText;
        public Text ShareScoreText;
        public Text PerfectText;

        public OverlayGroup StreakContainer;
        public Text StreakText;
        public Text StreakLabel;

        public float BlinkDuration;
        public float DefaultPosition;
        public float SummaryPosition;
        public float StreakOffset;
        public float StreakOffsetPerDigit;

        /// <summary>
        /// OutAnchorMin is where the perfect banner's slide starts and InAnchorMin is where it
        /// comes to rest; both pair with AnchorMax.
        /// </summary>
        public Vector3 InAnchorMin;
        public Vector3 OutAnchorMin;
        public Vector3 AnchorMax;

        /// <summary>
        /// Scale the score and streak text jump to at the start of a blink, before easing back to
        /// Vector3.one over BlinkDuration.
        /// </summary>
        public Vector3 BlinkScale;
        public Vector3 SummaryScale;

        /// <summary>
        /// Font sizes per mode: the first of each pair is used during play, and the Result size
        /// once the score moves to the summary.
        /// </summary>
        public int EndlessScoreSize;
        public int EndlessScoreResultSize;

        public int LevelsScoreSize;
        public int LevelsScoreResultSize;

        private OverlayGroup Overlay;

        /// <summary>
        /// ShouldBlink is a request set by events and consumed by Blink on its next frame. Several
        /// requests before then count as one, and a request during a blink restarts it from
        /// BlinkScale.
        /// </summary>
        private bool ShouldBlink;
        private bool Blinking;
        private float BlinkTime;

        /// <summary>
        /// Seconds the streak container has been fading since its one-second hold ended.
        /// </summary>
        private float StreakShowTime;

        private bool StreakShouldBlink;
        private bool StreakBlinking;
        private float StreakBlinkTime;
        /// <summary>
        /// Time.time of the latest qualifying hit; the container stays fully visible for one second
        /// after it.
        /// </summary>
        private float StreakBlinkStartTime;
        private bool StreakShowing;

        /// <summary>
        /// Mode and level captured in OnDefeat, used by SET_LANGUAGE to redraw the level label
        /// shown with the summary.
        /// </summary>
        private GameMode CurrentGameMode;
        private int CurrentLevel;

        /// <summary>
        /// Handle to the running ShowPerfect, so a new reward can stop it first.
        /// </summary>
        private Coroutine PerfectCoroutine;

        /// <summary>
        /// Events handled by OnEvent, subscribed in SubscribeEvents.
        /// </summary>
        private static int[] EventTypes = new int[]
        {
            EventType.Local.SET_COLOR_SCHEME,
            EventType.Local.SET_LANGUAGE,
            EventType.UI.SHOW_MENU,
            EventType.UI.SHOW_GAME,

            EventType.Game.DEFEAT,
            EventType.Game.START_GAME,

            EventType.SessionEvent.REWARD_HIT,

            EventType.SessionEvent.SCORE_CHANGED,

            EventType.Game.HIT,
            EventType.Game.TOO_EARLY
        };

        protected override void Awake()
        {
            base.Awake();

            Overlay = GetComponent<OverlayGroup>();

            // The score starts transparent and becomes visible through the one-second Fade started
            // on SET_COLOR_SCHEME.
            ScoreText.color = Colors.ClearWhite;
            // Both animation loops run for the life of the component and only act when their flags
            // are set.
            StartCoroutine(Blink());
            StartCoroutine(StreakBlink());

            // Hidden until HIT first shows a streak.
            StreakContainer.CanvasGroup.alpha = 0f;

            // Parks the perfect banner at its out anchor so ShowPerfect can slide it in.
            UIHelper.Anchor(PerfectText.gameObject, OutAnchorMin, AnchorMax);
        }

        protected override void Start()
        {
            SetDefaultText();

            base.Start();
        }

        protected void SetDefaultText()
        {
            // Endless starts at "0"; any other mode shows the localized level label for
            // Polyhedron.Instance.StartLevel.
            if (LocalDataHelper.GameMode == GameMode.Endless)
            {
                ScoreText.text = DefaultText;
            }
            else
            {
                SetLevelText(Polyhedron.Instance.StartLevel);
            }
        }

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                // Only Endless shows the numeric score here; other modes keep the level label.
                case EventType.Game.START_GAME:
                    if (LocalDataHelper.GameMode == GameMode.Endless)
                    {
                        ScoreText.text = Convert.ToString(Polyhedron.Instance.Score);
                        ShouldBlink = true;
                    }
                    break;
                case EventType.UI.SHOW_MENU:
                    // Fades the overlay out over half a second when the menu opens.
                    StartCoroutine(Overlay.Fade(1f, 0f, 0.5f));
                    break;
                case EventType.Game.DEFEAT:
                    StartCoroutine(OnDefeat());
                    break;
                case EventType.UI.SHOW_GAME:
                    StartCoroutine(DoReset());
                    break;
                case EventType.Local.SET_COLOR_SCHEME:
                    // The font size is reapplied, then the text fades from the scheme's font
                    // colour at zero alpha to full over one second.
                    ScoreText.fontSize = LocalDataHelper.GameMode == GameMode.Endless ?
                        EndlessScoreSize : LevelsScoreSize;

                    StartCoroutine(Fade(ScoreText, ColorSchemeManager.Instance.CurrentColorScheme.Font.A(0f),
                        ColorSchemeManager.Instance.CurrentColorScheme.Font, 1f));
                    break;
                case EventType.SessionEvent.REWARD_HIT:
                    // Stopping the running banner first keeps two ShowPerfect loops from writing
                    // anchor, colour and scale at once; the new run resets them.
                    StopPerfect();

                    PerfectCoroutine = StartCoroutine(ShowPerfect());
                    break;
                case EventType.SessionEvent.SCORE_CHANGED:
                    // Levels mode redraws the label from StartLevel rather than from the score,
                    // and pops it.
                    if (LocalDataHelper.GameMode == GameMode.Levels)
                    {
                        SetLevelText(Polyhedron.Instance.StartLevel);

                        ShouldBlink = true;
                    }
                    break;
                case EventType.Game.HIT:
                    // The streak counter appears only in Endless once HitStreak reaches 10; lower
                    // streaks leave it untouched.
                    if ((LocalDataHelper.GameMode == GameMode.Endless) &&
                        (Polyhedron.Instance.HitStreak >= 10))
                    {
                        StreakText.text = Convert.ToString(Polyhedron.Instance.HitStreak);

                        // The text shifts with its digit count: for a streak of 12 the text is
                        // "12", so x is StreakOffset + 2 × StreakOffsetPerDigit.
                        UIHelper.Position(StreakText.gameObject,
                            StreakOffset + (StreakOffsetPerDigit * StreakText.text.Length), 0f);

                        // Each qualifying hit restarts the one-second hold, so steady hits keep
                        // the counter visible.
                        StreakBlinkStartTime = Time.time;
                        StreakShowing = true;
                        StreakShouldBlink = true;
                    }
                    break;
                case EventType.Local.SET_LANGUAGE:
                    PerfectText.text = LocalizationManager.Instance.CurrentLocalization.Perfect;
                    StreakLabel.text = LocalizationManager.Instance.CurrentLocalization.Streak;

                    //cntr w = 360
                    //offset w = 40
                    var streakAnchorX = (360f - LayoutUtility.GetPreferredWidth(StreakLabel.transform as RectTransform) / 2f + 40f) / 720f;

                    UIHelper.Anchor(StreakLabel.gameObject, new Vector2(streakAnchorX, 1f), Vector2.one);
                    UIHelper.Anchor(StreakText.gameObject, new Vector2(streakAnchorX, 1f), new Vector2(streakAnchorX, 1f));

                    // Redraws the level label in the new language only if the last defeat was in
                    // Levels mode, using the level captured then.
                    if (CurrentGameMode == GameMode.Levels)
                    {
                        SetLevelText(CurrentLevel);
                    }

                    break;
            }
        }

        /// <summary>
        /// Fills the localized Level format string with the level number.
        /// </summary>
        private void SetLevelText(int level)
        {
            ScoreText.text = string.Format(LocalizationManager.Instance.CurrentLocalization.Level, level);
        }

        /// <summary>
        /// Polls ShouldBlink every frame; a blink eases ScoreText from BlinkScale back to normal
        /// over BlinkDuration. Vector3.Lerp clamps t, so the last frame lands exactly on
        /// Vector3.one.
        /// </summary>
        IEnumerator Blink()
        {
            while (true)
            {
                if (ShouldBlink)
                {
                    BlinkTime = 0f;
                    ShouldBlink = false;
                    Blinking = true;
                }

                if (Blinking)
                {
                    BlinkTime += Time.deltaTime;
                    ScoreText.transform.localScale = Vector3.Lerp(BlinkScale, Vector3.one, BlinkTime / BlinkDuration);

                    if (BlinkTime >= BlinkDuration)
                    {
                        Blinking = false;
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Gives StreakText the same pop as Blink, and also runs the container's life cycle. The
        /// container holds full alpha and normal scale for one second after the last hit. Over the
        /// next BlinkDuration its alpha falls to 0 while its scale grows to 2×, then StreakShowing
        /// clears and the container stays at alpha 0.
        /// </summary>
        IEnumerator StreakBlink()
        {
            while (true)
            {
                if (StreakShouldBlink)
                {
                    StreakBlinkTime = 0f;
                    StreakShouldBlink = false;
                    StreakBlinking = true;
                }

                if (StreakBlinking)
                {
                    StreakBlinkTime += Time.deltaTime;
                    StreakText.transform.localScale = Vector3.Lerp(BlinkScale, Vector3.one, StreakBlinkTime / BlinkDuration);

                    if (StreakBlinkTime >= BlinkDuration)
                    {
                        StreakBlinking = false;
                    }
                }

                if (StreakShowing)
                {
                    if ((Time.time - StreakBlinkStartTime) < 1f)
                    {
                        StreakContainer.CanvasGroup.alpha = 1f;
                        StreakContainer.transform.localScale = Vector3.one;

                        // Holds the fade timer at zero during the hold, so each fade starts from
                        // full.
                        StreakShowTime = 0f;
                    }
                    else
                    {
                        StreakShowTime += Time.deltaTime;

                        StreakContainer.CanvasGroup.alpha = Mathf.Lerp(1f, 0f, StreakShowTime / BlinkDuration);
                        StreakContainer.transform.localScale = Vector3.Lerp(Vector3.one, 2f * Vector3.one, StreakShowTime / BlinkDuration);
                        if (StreakShowTime >= BlinkDuration)
                        {
                            StreakShowing = false;
                        }
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Runs on DEFEAT and captures mode and level first. It fades the display out, switches to
        /// the result size, moves the score to SummaryPosition and mirrors its text into
        /// ShareScoreText. In Levels mode the fade back in waits for
        /// Polyhedron.Instance.WaitDestroy.
        /// </summary>
        IEnumerator OnDefeat()
        {
            CurrentGameMode = LocalDataHelper.GameMode;
            CurrentLevel = Polyhedron.Instance.StartLevel;

            yield return Overlay.Fade(1f, 0f, 0.5f);

            var resultSize = LocalDataHelper.GameMode == GameMode.Endless ?
                EndlessScoreResultSize : LevelsScoreResultSize;

            ScoreText.fontSize = resultSize;
            ShareScoreText.fontSize = resultSize;

            UIHelper.Position(ScoreText.gameObject, 0f, SummaryPosition);

            // ShareScoreText takes whatever the score shows at this moment, either the number or
            // the level label.
            ShareScoreText.text = ScoreText.text;

            if (LocalDataHelper.GameMode == GameMode.Levels)
            {
                yield return Polyhedron.Instance.WaitDestroy;
            }

            yield return Overlay.Fade(0f, 1f, 0.5f);
        }

        /// <summary>
        /// Runs on SHOW_GAME: after Wait.Half it restores the play size, default text and
        /// DefaultPosition, undoing OnDefeat, then fades in.
        /// </summary>
        IEnumerator DoReset()
        {
            yield return Wait.Half;

            ScoreText.fontSize = LocalDataHelper.GameMode == GameMode.Endless ?
                EndlessScoreSize : LevelsScoreSize;

            SetDefaultText();

            UIHelper.Position(ScoreText.gameObject, 0f, DefaultPosition);

            yield return Overlay.Fade(0f, 1f, 0.5f);
        }

        /// <summary>
        /// Lerps the graphic's colour from start to end. On the final frame t is at or above 1,
        /// which Color.Lerp clamps, so the colour lands on end.
        /// </summary>
        IEnumerator Fade(MaskableGraphic graphic, Color start, Color end, float duration)
        {
            var time = 0f;

            while (time < duration)
            {
                time += Time.deltaTime;

                graphic.color = Color.Lerp(start, end, time / duration);

                yield return null;
            }
        }

        /// <summary>
        /// Clearing the handle makes a second call do nothing.
        /// </summary>
        private void StopPerfect()
        {
            if (PerfectCoroutine != null)
            {
                StopCoroutine(PerfectCoroutine);

                PerfectCoroutine = null;
            }
        }

        /// <summary>
        /// Resets colour and scale first, since a stopped run may leave the banner faded or
        /// enlarged. It slides from OutAnchorMin to InAnchorMin in 0.15 s, holds for
        /// Wait.FourFifth, then over another 0.15 s fades to zero alpha while growing to 2×. It
        /// ends transparent at the in anchor, and the next run restores it.
        /// </summary>
        IEnumerator ShowPerfect()
        {
            PerfectText.color = ColorSchemeManager.Instance.CurrentColorScheme.Font;

            PerfectText.transform.localScale = Vector3.one;

            var time = 0f;
            var duration = 0.15f;

            while (time < duration)
            {
                time += Time.deltaTime;

                UIHelper.Anchor(PerfectText.gameObject,
                    Vector3.Lerp(OutAnchorMin, InAnchorMin, time / duration),
                    AnchorMax);

                yield return null;
            }

            yield return Wait.FourFifth;

            time = 0f;

            var startColor = PerfectText.color;
            var endColor = PerfectText.color.A(0f);

            var endScale = 2f * Vector3.one;

            while (time < duration)
            {
                time += Time.deltaTime;

                PerfectText.color = Color.Lerp(startColor, endColor, time / duration);

                PerfectText.transform.localScale = Vector3.Lerp(Vector3.one, endScale, time / duration);

                yield return null;
            }
        }
    }
}
