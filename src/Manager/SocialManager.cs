/*
 * Sets a static Instance in Awake and starts sign-in with Unity's Social API in Start. It records
 * whether sign-in succeeded, and only a successful sign-in fires AuthComplete. ReportScore posts
 * the best value for the current mode to the matching public leaderboard id.
 */
using Galbetro.Components.Managers;
using Galbetro.Helpers.Enums;
using UnityEngine;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Signs in to the game service at start and reports the best result of the current mode.
    /// </summary>
    public class SocialManager : BaseComponent
    {
        public static SocialManager Instance { get; private set; }

        public string EndlessLeaderboard;
        public string LevelsLeaderboard;

        public bool Authenticated { get; private set; }

        protected override void Awake()
        {
            Instance = this;

            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            Social.localUser.Authenticate(OnAuthenticated);
        }

        private void OnAuthenticated(bool success)
        {
            Authenticated = success;

            if (success)
            {
                EventManager.Global.Fire((int)Event.AuthComplete);
            }
        }

        /// <summary>
        /// Endless reports TopScore, Levels reports TopLevel.
        /// </summary>
        public void ReportScore()
        {
            // A failed or still-pending sign-in leaves Authenticated false, so reports made before
            // success are dropped, not queued.
            if (!Authenticated)
                return;

            if (LocalDataHelper.GameMode == GameMode.Endless)
            {
                Social.ReportScore(LocalDataHelper.TopScore, EndlessLeaderboard, null);
            }
            else
            {
                // Any mode other than Endless reports TopLevel to the Levels board.
                Social.ReportScore(LocalDataHelper.TopLevel, LevelsLeaderboard, null);
            }
        }
    }
}
