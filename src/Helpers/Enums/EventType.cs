/*
 * Event ids for the EventManager as int constants, so a subscriber's list holds plain numbers and
 * any two names with the same value reach the same subscribers. The grouped classes use ranges by
 * leading digits (10000s local, 20000s UI, 40000s game, 50000s session, 61000s UI events), the
 * loose ids run from 1 to 24, and the Event enum adds 70001 to 70005.
 */
namespace Galbetro.Helpers.Enums
{
    /// <summary>
    /// Event ids for EventManager. Where the parts name one event differently, the names share its
    /// id.
    /// </summary>
    public static class EventType
    {
        /// <summary>
        /// Language and colour-scheme changes, 10014 and 10015.
        /// </summary>
        public static class Local
        {
            public const int SET_LANGUAGE = 10014;
            public const int SET_COLOR_SCHEME = 10015;
        }

        public static class UI
        {
            /// <summary>
            /// GameManager.OnEvent fires SHOW_MENU and then SHOW_GAME for both of the events it
            /// handles.
            /// </summary>
            public const int SHOW_MENU = 20001;
            public const int SHOW_GAME = 20002;
        }

        public static class Game
        {
            /// <summary>
            /// 40001 to 40004; HIT and DEFEAT also serve as EdgeHit and OnGameDefeat below.
            /// </summary>
            public const int HIT = 40001;
            public const int DEFEAT = 40002;
            public const int START_GAME = 40003;
            public const int TOO_EARLY = 40004;
        }

        public static class SessionEvent
        {
            public const int SCORE_CHANGED = 50001;
            public const int REWARD_HIT = 50002;
        }

        public static class UIEvent
        {
            /// <summary>
            /// Purchase, restore and popup answers, 61001 to 61008.
            /// </summary>
            public const int PURCHASE_STARTED = 61001;
            public const int PURCHASE_SUCCESS = 61002;
            public const int PURCHASE_FAILED = 61003;
            public const int RESTORE_PURCHASE_STARTED = 61004;
            public const int RESTORE_PURCHASE_COMPLETE = 61005;
            public const int RESTORE_PURCHASE_FAILED = 61006;
            public const int POPUP_YES = 61007;
            public const int POPUP_NO = 61008;
        }

        /// <summary>
        /// These five aliases are constants equal to grouped ids, so firing EdgeHit is the same as
        /// firing Game.HIT: a subscriber to either name receives both.
        /// </summary>
        public const int EdgeHit = Game.HIT;
        public const int ActionGameLevelUp = SessionEvent.SCORE_CHANGED;
        public const int ActionGameStreaked = SessionEvent.REWARD_HIT;
        public const int OnGameDefeat = Game.DEFEAT;
        /// <summary>
        /// ActionGameScore has the value of START_GAME (40003), not of SCORE_CHANGED, which
        /// ActionGameLevelUp takes.
        /// </summary>
        public const int ActionGameScore = Game.START_GAME;

        /// <summary>
        /// The loose ids 1 to 24 lie below every grouped range, so they cannot collide with them.
        /// </summary>
        public const int EdgeDegenerate = 1;
        public const int TouchMove = 2;
        public const int TouchEnd = 3;
        public const int OnTap = 4;
        public const int GameSetupReady = 5;
        public const int GameSetupComplete = 6;
        public const int GameStart = 7;
        public const int GameCrash = 8;
        public const int Retry = 9;
        public const int RetryReject = 10;
        public const int OnReset = 11;
        public const int BulletUIStartHighlight = 12;
        /// <summary>
        /// 13 is one of the two ids GameManager subscribes to; firing it makes GameManager fire
        /// GameStart.
        /// </summary>
        public const int UIGameOverlayReset = 13;
        public const int ActionGameStartCollapse = 14;
        public const int ActionGameFullFlash = 15;
        public const int ActionGameLoader = 16;
        public const int ActionGameReleaseBullets = 17;
        public const int ActionGameSlowMotion = 18;
        public const int ActionGameWarn = 19;
        public const int SfxDegenerate = 20;
        public const int SfxLevelUp = 21;
        public const int SfxPolyHit = 22;
        public const int SfxStreak = 23;
        public const int SfxStreakRegenerate = 24;
    }

    /// <summary>
    /// Event ids of the managers; the values shared with EventType name the same events.
    /// </summary>
    public enum Event
    {
        /// <summary>
        /// Each value below copies an EventType constant, so (int)Event.Highlight is 40001, the
        /// same as EdgeHit, and reaches the same subscribers.
        /// </summary>
        Highlight = EventType.EdgeHit,
        LevelStart = EventType.ActionGameLevelUp,
        /// <summary>
        /// Shares id 8 with GameCrash; likewise CloseRewardedOverlay is 10 (RetryReject),
        /// ColorChanged 12, Rate 13 and SkipAd 14.
        /// </summary>
        RewardAdComplete = EventType.GameCrash,
        CloseRewardedOverlay = EventType.RetryReject,
        ColorChanged = EventType.BulletUIStartHighlight,
        Rate = EventType.UIGameOverlayReset,
        SkipAd = EventType.ActionGameStartCollapse,
        /// <summary>
        /// 70001 to 70005 have no EventType name and start a range of their own.
        /// </summary>
        AuthComplete = 70001,
        PurchaseRemoveAds = 70002,
        ShowAd = 70003,
        ShowRewardedAd = 70004,
        ShowNativeRate = 70005
    }
}
