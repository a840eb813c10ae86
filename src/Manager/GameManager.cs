/*
 * Builds the whole game in code: each object is made inactive, given its components and fields,
 * and only then activated, so each component's Awake sees the values set here. Awake makes the
 * global EventManager first, then the pooled edge prefab, the localization, social, polyhedron,
 * shooter and gesture objects, and finally the overlays and colour schemes. Start fires
 * GameSetupReady once all of these are awake, and later UIGameOverlayReset or Retry, routed
 * through OnEvent, re-show the menu and game.
 */
using System.Collections.Generic;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Helpers.Constants;
using Galbetro.Helpers.Enums;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// The start: Awake builds the objects that the scene held, with the values that the
    /// inspector held; Start begins the first run, and the end of each run starts the next.
    /// </summary>
    public class GameManager : BaseComponent
    {
        /// <summary>
        /// The only ids this component subscribes to, so OnEvent needs to tell apart just these
        /// two.
        /// </summary>
        private static readonly int[] EventTypes =
        {
            EventType.UIGameOverlayReset,
            EventType.Retry
        };

        public override void SubscribeEvents()
        {
            // Called from base.Awake, and Awake activates the EventManager object before making
            // that call.
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName, object data)
        {
            // Both hide the summary and bring the score back; only a reset starts a new run.
            EventManager.Global.Fire(EventType.UI.SHOW_MENU);
            EventManager.Global.Fire(EventType.UI.SHOW_GAME);

            // Retry gets only the two UI events; no GameStart is fired for it.
            if (eventName == EventType.UIGameOverlayReset)
            {
                EventManager.Global.Fire(EventType.GameStart);
            }
        }

        protected override void Start()
        {
            base.Start();

            // Every object built in Awake was activated there and has already woken, so all of
            // them are subscribed when this event fires.
            EventManager.Global.Fire(EventType.GameSetupReady);
        }

        protected override void Awake()
        {
            // IsGlobal is set while the object is still inactive, so the EventManager's Awake
            // already sees it when SetActive runs.
            var eventObject = NewObject("EventManager");
            eventObject.AddComponent<EventManager>().IsGlobal = true;
            eventObject.SetActive(true);

            base.Awake();

            // The edge prefab is never activated: it is a template for ComponentManager to
            // Instantiate, and it is not in any pool itself, so GetPooledComponent never hands out
            // the template.
            var edgePrefab = NewObject("Edge");
            edgePrefab.AddComponent<MeshRenderer>();
            var edge = edgePrefab.AddComponent<Edge>();
            // Unlit edges are white at 35% alpha.
            edge.UnlitColor = new Color(1f, 1f, 1f, 0.35f);
            // A Glow child of the prefab, so every clone carries its own glow object.
            edge.GlowObject = NewObject("Glow", edgePrefab.transform);
            edge.GlowObject.AddComponent<MeshRenderer>();

            var componentObject = NewObject("ComponentManager");
            // Index 0 of Prefabs must be the edge, matching PoolableType.Edge = 0.
            componentObject.AddComponent<ComponentManager>().Prefabs = new List<GameObject> { edgePrefab };
            componentObject.SetActive(true);

            var localizationObject = NewObject("LocalizationManager");
            // A single Localization instance, holding its English field defaults.
            localizationObject.AddComponent<LocalizationManager>().Localizations = new List<Localization> { ScriptableObject.CreateInstance<Localization>() };
            localizationObject.SetActive(true);

            var socialObject = NewObject("SocialManager");
            var social = socialObject.AddComponent<SocialManager>();
            social.EndlessLeaderboard = "YOUR_LEADERBOARD_ID_ENDLESS";
            social.LevelsLeaderboard = "YOUR_LEADERBOARD_ID_LEVELS";
            socialObject.SetActive(true);

            // Built before the Shooter, so the Polyhedron has woken by the time the Shooter's
            // Awake runs.
            BuildPoly();

            var shooterObject = NewObject("Shooter");
            // Three units below the origin, where the Pivot sits by default.
            shooterObject.transform.localPosition = new Vector3(0f, -3f, 0f);
            // The Bullet sits on the Shooter's own object and is linked to the Shooter before
            // activation.
            var bullet = shooterObject.AddComponent<Bullet>();
            bullet.ShooterIndex = 1;
            shooterObject.AddComponent<Shooter>().Bullet = bullet;
            shooterObject.SetActive(true);

            var gestureObject = NewObject("GestureManager");
            gestureObject.AddComponent<GestureManager>();
            gestureObject.SetActive(true);

            BuildUI();
        }

        private void BuildPoly()
        {
            // The Pivot is activated while it has no children; the Polyhedron under it stays
            // inactive until its fields are set.
            var pivot = NewObject("Pivot");
            pivot.SetActive(true);

            var polyObject = NewObject("Polyhedron", pivot.transform);
            polyObject.AddComponent<MeshFilter>();
            polyObject.AddComponent<MeshRenderer>();

            // Set active itself but inactive in the hierarchy until polyObject is activated, so it
            // wakes together with its parent.
            var edgeContainer = NewObject("EdgeContainer", polyObject.transform);
            edgeContainer.SetActive(true);

            // The Levels settings keep every default: Instant death and 3 starting sides.
            var levels = ScriptableObject.CreateInstance<PolySettings>();

            // Endless differs from the defaults only in its death mode and starting sides.
            var endless = ScriptableObject.CreateInstance<PolySettings>();
            endless.Deathmode = Deathmode.CriticalEdge;
            endless.StartSides = 4;

            var poly = polyObject.AddComponent<Polyhedron>();
            poly.Pivot = pivot;
            poly.EdgeContainer = edgeContainer;
            poly.LevelsSettings = levels;
            poly.EndlessSettings = endless;
            // An empty list; EnableCustomPolys is false in both settings anyway.
            poly.CustomPolys = new List<CustomPoly>();
            poly.SteppedRatioMin = 0.5f;
            poly.SteppedRatioMax = 1f;
            poly.SteppedRatioCurve = 20f;
            poly.FanRatioMin = 0.5f;
            poly.FanRatioMax = 1f;
            poly.FanRatioCurve = 5f;
            poly.PolygramRatioMin = 0.6f;
            poly.PolygramRatioMax = 0.8f;
            poly.PolygramRatioCurve = 20f;
            poly.FlipDuration = 1f;
            poly.TopHeight = 0.6f;
            poly.BottomHeight = 0.3f;
            poly.LevelStreakRotateSpeed = 360f;
            poly.PolygramStart = 6;
            poly.SteppedPolygramStart = 9;
            poly.DegreePerScreenPercentage = new Vector2(360f, 180f);
            poly.DeathShakeInterval = 0.1f;
            poly.DeathShakeIterations = 4;
            poly.DeathShakePositionDelta = 0.1f;
            poly.DeathShakeScaleDelta = 0.05f;
            poly.DeathShakeTimeScale = 0.5f;
            // Activated last, after every field above is set, so Polyhedron's Awake sees them all.
            polyObject.SetActive(true);
        }

        private void BuildUI()
        {
            // Alpha 1 makes the overlay visible and raycast-blocking; the prompt, options and
            // purchase overlays start at 0.
            var scoreObject = NewOverlay("ScoreOverlay", 1f);
            var scoreText = NewGraphic<Text>("Score", scoreObject);
            var perfectText = NewGraphic<Text>("Perfect", scoreObject);
            // Perfect starts fully transparent, so Program's screen command leaves it out until
            // its colour changes.
            perfectText.color = Colors.ClearWhite;

            // Streak is an overlay of its own, parented under the score overlay; its own
            // OverlayGroup makes the screen command print its texts on a separate line.
            var streakObject = NewOverlay("Streak", 1f);
            streakObject.SetActive(true);
            streakObject.transform.SetParent(scoreObject.transform);
            var streakText = NewGraphic<Text>("StreakCount", streakObject);
            var streakLabel = NewGraphic<Text>("StreakLabel", streakObject);

            var summaryObject = NewOverlay("SummaryOverlay", 1f);
            var shareScoreText = NewGraphic<Text>("ShareScore", summaryObject);
            var topScoreText = NewGraphic<Text>("TopScore", summaryObject);
            var challengeText = NewGraphic<Text>("Challenge", summaryObject);
            var restartText = NewGraphic<Text>("Restart", summaryObject);
            var noAdsImage = NewGraphic<Image>("NoAds", summaryObject);

            var promptObject = NewOverlay("PromptOverlay", 0f);
            var optionsObject = NewOverlay("OptionsOverlay", 0f);
            var optionTexts = new List<Text>();
            // Eight texts in a fixed order; the option fields below take indices 0 to 7, so this
            // order and those indices must agree.
            foreach (var name in new[] { "Options", "Sound", "LevelLabel", "Level", "LanguageLabel", "Language", "Restore", "Save" })
            {
                optionTexts.Add(NewGraphic<Text>(name, optionsObject));
            }

            var purchaseObject = NewOverlay("PurchaseOverlay", 0f);
            var message = NewGraphic<Text>("Message", purchaseObject);

            // The list is copied from optionTexts before the extra texts are added, so optionTexts
            // keeps exactly the eight entries indexed below.
            BuildColorSchemes(scoreText, shareScoreText, streakText, new List<Text>(optionTexts) { topScoreText, challengeText, restartText, streakLabel, message }, noAdsImage);

            var achievementObject = NewObject("AchievementManager");
            achievementObject.AddComponent<AchievementManager>();
            achievementObject.SetActive(true);

            var adsObject = NewObject("AdsManager");
            adsObject.AddComponent<AdsManager>();
            adsObject.SetActive(true);

            // The script is added after its child graphics exist and its fields are filled before
            // SetActive, so its Awake sees them.
            var score = scoreObject.AddComponent<ScoreOverlay>();
            score.ScoreText = scoreText;
            score.ShareScoreText = shareScoreText;
            score.PerfectText = perfectText;
            score.StreakContainer = streakObject.GetComponent<OverlayGroup>();
            score.StreakText = streakText;
            score.StreakLabel = streakLabel;
            score.BlinkDuration = 0.25f;
            score.DefaultPosition = -160f;
            score.SummaryPosition = -480f;
            score.StreakOffset = 40f;
            score.StreakOffsetPerDigit = 20f;
            // The score comes in at anchor x 0 and goes out at x -1, one full width to the left.
            score.InAnchorMin = new Vector3(0f, 0.6f, 0f);
            score.OutAnchorMin = new Vector3(-1f, 0.6f, 0f);
            score.AnchorMax = new Vector3(1f, 0.7f, 0f);
            score.BlinkScale = new Vector3(1.3f, 1.3f, 1f);
            // Font sizes per mode: Endless uses 120 while playing and 160 on the result, Levels 60
            // and 80.
            score.EndlessScoreSize = 120;
            score.EndlessScoreResultSize = 160;
            score.LevelsScoreSize = 60;
            score.LevelsScoreResultSize = 80;
            scoreObject.SetActive(true);

            var summary = summaryObject.AddComponent<SummaryOverlay>();
            summary.TopScoreText = topScoreText;
            summary.ChallengeText = challengeText;
            summary.RestartText = restartText;
            // The same NoAds image is also in ColorSchemeManager.Images.
            summary.NoAdsObject = noAdsImage.gameObject;
            summaryObject.SetActive(true);

            var prompt = promptObject.AddComponent<PromptOverlay>();
            // The prompt's graphics are made here, with the script already on the overlay, and
            // before the overlay is activated.
            prompt.PromptText = NewGraphic<Text>("Prompt", promptObject);
            prompt.AcceptText = NewGraphic<Text>("Accept", promptObject);
            prompt.RejectText = NewGraphic<Text>("Reject", promptObject);
            prompt.AcceptImage = NewGraphic<Image>("AcceptButton", promptObject);
            prompt.RejectImage = NewGraphic<Image>("RejectButton", promptObject);
            prompt.OverlayImage = NewGraphic<Image>("Backdrop", promptObject);
            prompt.DefaultColor = new Color(0.2f, 0.2f, 0.25f);
            promptObject.SetActive(true);

            var options = optionsObject.AddComponent<OptionsOverlay>();
            options.Mixer = new AudioMixerGroup();
            options.OptionsLabel = optionTexts[0];
            options.SoundOption = optionTexts[1];
            options.LevelLabel = optionTexts[2];
            options.LevelText = optionTexts[3];
            options.LanguageLabel = optionTexts[4];
            options.LanguageText = optionTexts[5];
            options.RestoreText = optionTexts[6];
            // Indices 0 to 7 follow the names in the loop above: Options, Sound, LevelLabel,
            // Level, LanguageLabel, Language, Restore, Save.
            options.SaveText = optionTexts[7];
            optionsObject.SetActive(true);

            var purchase = purchaseObject.AddComponent<PurchaseOverlay>();
            purchase.Message = message;
            purchase.FadeDuration = 0.5f;
            purchaseObject.SetActive(true);

            var orientationObject = NewObject("OrientationTracker");
            orientationObject.AddComponent<OrientationTracker>();
            orientationObject.SetActive(true);
        }

        /// <summary>
        /// ghostText receives the share-score text and strikeText the streak count.
        /// </summary>
        private void BuildColorSchemes(Text scoreText, Text ghostText, Text strikeText, List<Text> texts, Image noAdsImage)
        {
            // The top gradient image has no parent, so it is active from the start.
            var gradientTop = NewGraphic<Image>("GradientTop", null);

            var cameraObject = NewObject("Main Camera");
            cameraObject.AddComponent<Camera>();
            cameraObject.SetActive(true);

            var particleObject = NewObject("Particles");
            particleObject.AddComponent<ParticleSystem>();
            particleObject.SetActive(true);

            // Ocean keeps every ColorScheme default; sunset and paper override only the fields set
            // below.
            var ocean = ScriptableObject.CreateInstance<ColorScheme>();

            var sunset = ScriptableObject.CreateInstance<ColorScheme>();
            sunset.MaterialSky = new Color(0.95f, 0.6f, 0.4f);
            sunset.GradientTop = new Color(0.95f, 0.5f, 0.3f);
            sunset.GradientBottom = new Color(0.4f, 0.1f, 0.3f);
            sunset.Highlight = new Color(0.3f, 0.9f, 1f);
            sunset.Glow = new Color(0.5f, 0.95f, 1f, 0.5f);

            var paper = ScriptableObject.CreateInstance<ColorScheme>();
            paper.MaterialSky = new Color(0.9f, 0.9f, 0.85f);
            paper.GradientTop = new Color(0.95f, 0.95f, 0.9f);
            paper.GradientBottom = new Color(0.8f, 0.8f, 0.75f);
            paper.Font = new Color(0.15f, 0.15f, 0.2f);
            paper.Highlight = new Color(0.2f, 0.5f, 0.9f);
            paper.Glow = new Color(0.3f, 0.6f, 1f, 0.5f);
            paper.Degen = new Color(0.8f, 0.1f, 0.3f);

            var colorObject = NewObject("ColorSchemeManager");
            var colors = colorObject.AddComponent<ColorSchemeManager>();
            colors.GradientTopObject = gradientTop.gameObject;
            // The camera object stands as the bottom gradient.
            colors.GradientBottomObject = cameraObject;
            // HitsToChange 10: the colour scheme changes every ten hits.
            colors.HitsToChange = 10;
            colors.BlendDuration = 1f;
            colors.ScoreObject = scoreText.gameObject;
            colors.GhostObject = ghostText.gameObject;
            colors.StrikeObject = strikeText.gameObject;
            colors.ParticleObject = particleObject;
            colors.Images = new List<Image> { noAdsImage };
            colors.Texts = texts;
            colors.ColorSchemes = new List<ColorScheme> { ocean, sunset, paper };
            // The playlist holds the same three schemes, in the same order.
            colors.Playlist = new List<ColorScheme> { ocean, sunset, paper };
            colorObject.SetActive(true);
        }

        /// <summary>
        /// An inactive object, as a scene holds it before loading; activating it wakes its
        /// components.
        /// </summary>
        private static GameObject NewObject(string name, Transform parent = null)
        {
            var gameObject = new GameObject(name);
            // Deactivated before any component is added, so none of them wakes until the caller
            // calls SetActive(true).
            gameObject.SetActive(false);

            if (parent != null)
            {
                gameObject.transform.SetParent(parent);
            }

            return gameObject;
        }

        /// <summary>
        /// An overlay's object, still inactive: its script is added by the caller.
        /// </summary>
        private static GameObject NewOverlay(string name, float alpha)
        {
            var gameObject = NewObject(name);
            gameObject.AddComponent<RectTransform>();

            var group = gameObject.AddComponent<CanvasGroup>();
            group.alpha = alpha;
            // Raycasts are blocked only when the overlay starts visible.
            group.blocksRaycasts = alpha > 0f;

            // The screen command reads each OverlayGroup's CanvasGroup, which this object already
            // holds.
            gameObject.AddComponent<OverlayGroup>();

            return gameObject;
        }

        private static T NewGraphic<T>(string name, GameObject parent) where T : Graphic, new()
        {
            // Unlike NewObject, the object stays active: under an inactive overlay it wakes with
            // that overlay, and with no parent it wakes at once.
            var gameObject = new GameObject(name);
            gameObject.AddComponent<RectTransform>();

            if (parent != null)
            {
                gameObject.transform.SetParent(parent.transform);
            }

            return gameObject.AddComponent<T>();
        }
    }
}
