/*
 * Keeps the player's level-achievement progress in step with the highest level reached, on Android
 * only. When authentication completes, it loads the platform achievements into a cached array, and
 * the load callback pushes progress right away. Each later level start pushes progress again from
 * that cached array. Until the load has returned the array is null, so level starts report
 * nothing.
 */
using UnityEngine;
using Galbetro.Helpers.Enums;
using Galbetro.Components.Managers;
using System;
using UnityEngine.SocialPlatforms;

namespace Galbetro.Components.Manager
{
    public class AchievementManager : BaseComponent
    {
        private static readonly int[] EventTypes =
        {
            (int)Event.LevelStart,
            (int)Event.AuthComplete
        };

        public override void SubscribeEvents()
        {
            // Subscription happens only on Android, so on other platforms the global manager never
            // calls OnEvent and no achievements are loaded or reported.
            if (Application.platform == RuntimePlatform.Android)
            {
                EventManager.Global.Subscribe(this, EventTypes);
            }
        }

        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                case (int)Event.AuthComplete:
                    LoadAchievements();
                    break;
            
                case (int)Event.LevelStart:
                    OnLevelUp();
                    break;
            }
        }

        private void OnLevelUp()
        {
            // Progress is reported only in Levels mode and only once OnAchievementsLoaded has
            // filled the array.
            if (LocalDataHelper.GameMode == GameMode.Levels && Achievements != null)
            {
                for (var a = 0; a < Achievements.Length; a++)
                {
                    if (Achievements[a].id == "YOUR_ACHIEVEMENT_ID_LEVEL_20")
                    {
                        // Progress counts levels completed (TopLevel minus one) against the target
                        // and is capped at 100. For example, TopLevel 11 gives 100 * 10 / 20 = 50,
                        // and TopLevel 25 gives 120, which is clamped to 100.
                        Achievements[a].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 20f);
                    }
                    else if (Achievements[a].id == "YOUR_ACHIEVEMENT_ID_LEVEL_40")
                    {
                        Achievements[a].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 40f);
                    }
                    else if (Achievements[a].id == "YOUR_ACHIEVEMENT_ID_LEVEL_60")
                    {
                        Achievements[a].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 60f);
                    }
                    else if (Achievements[a].id == "YOUR_ACHIEVEMENT_ID_LEVEL_80")
                    {
                        Achievements[a].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 80f);
                    }
                    else if (Achievements[a].id == "YOUR_ACHIEVEMENT_ID_LEVEL_100")
                    {
                        Achievements[a].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 100f);
                    }

                    // Every loaded achievement is reported, including ones whose id matches none
                    // of the branches above; those are sent with the percentCompleted they were
                    // loaded with.
                    Achievements[a].ReportProgress(null);
                }
            }
        }

        private void LoadAchievements()
        {
            if (SocialManager.Instance.Authenticated)
            {
                // Loading is asynchronous; the result arrives later through OnAchievementsLoaded.
                Social.LoadAchievements(OnAchievementsLoaded);
            }
        }

        private void OnAchievementsLoaded(IAchievement[] achievements)
        {
            Achievements = achievements;

            OnLevelUp();
        }

        private IAchievement[] Achievements;
    }
}
