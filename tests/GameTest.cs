using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Galbetro.Components.Manager;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Helpers;
using Galbetro.Helpers.Enums;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galbetro.Tests
{
    /// <summary>
    /// Each test starts from a clean engine and empty preferences, as the phone does on a fresh
    /// install, then plays through GameManager by stepping frames at 60 per second.
    /// </summary>
    public abstract class GameTest
    {
        protected const float Frame = 1f / 60f;

        protected static readonly string[] AchievementIds = new[] { 20, 40, 60, 80, 100 }.Select(l => "YOUR_ACHIEVEMENT_ID_LEVEL_" + l).ToArray();

        protected GameTest()
        {
            Host.Reset();
            CachedPlayerPrefs.Flush();
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            UnityEngine.Random.InitState(7);
            Application.platform = RuntimePlatform.Android;
            Application.OpenedUrls.Clear();
            Advertisement.isSupported = true;
            Social.ReportedScores.Clear();
            foreach (var id in AchievementIds)
            {
                Social.RegisterAchievement(id);
            }
            UnityPurchasing.SetPrice(PurchaseManager.PremiumProductId, "$1.99");
        }

        protected static Polyhedron Poly => Polyhedron.Instance;

        /// <summary>
        /// Starts the game and waits until the first run's edges are built.
        /// </summary>
        protected static void StartGame()
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            Host.Step(Frame);
            WaitUntil(() => Edges.Length > 0);
        }

        protected static void Wait(float seconds)
        {
            for (var i = (int)Math.Round(seconds * 60f); i > 0; i--)
            {
                Host.Step(Frame);
            }
        }

        protected static void WaitUntil(Func<bool> condition, float seconds = 20f)
        {
            for (var i = 0; !condition(); i++)
            {
                Assert.True(i < seconds * 60f, "timed out");
                Host.Step(Frame);
            }
        }

        protected static void Tap() => Press(Vector3.zero, 0);

        protected static void Swipe(float dx, float dy) => Press(new Vector3(dx * Screen.width, dy * Screen.height, 0f), 6);

        private static void Press(Vector3 move, int frames)
        {
            var center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Input.SetPointer(true, center);
            Host.Step(Frame);
            for (var i = 1; i <= frames; i++)
            {
                Input.SetPointer(true, center + move * ((float)i / frames));
                Host.Step(Frame);
            }
            Input.SetPointer(false, center + move);
            Host.Step(Frame);
        }

        protected static Edge[] Edges => Poly.EdgeContainer.GetComponentsInChildren<Edge>();

        protected static Edge Facing => UnityEngine.Object.FindObjectsOfType<Shooter>()[0].NearestEdge();

        /// <summary>
        /// Waits for an unlit edge to face the shooter, then taps.
        /// </summary>
        protected static void Hit() => Shoot(e => !e.Lit);

        /// <summary>
        /// Waits for a lit edge to face the shooter, then taps.
        /// </summary>
        protected static void Miss() => Shoot(e => e.Lit);

        /// <summary>
        /// Waits until an edge that fits faces the shooter squarely during a run, then taps.
        /// </summary>
        protected static void Shoot(Func<Edge, bool> fits)
        {
            WaitUntil(() => Poly.GameState == GameState.Started && Facing != null && fits(Facing) && Squarely(Facing));
            Tap();
        }

        private static bool Squarely(Edge edge)
        {
            var direction = edge.transform.position - Poly.transform.position;
            return Math.Abs(direction.x) < 0.25f * direction.magnitude && direction.y < 0f;
        }

        /// <summary>
        /// A Levels run lost: one hit, then a shot at the lit edge; waits for the defeated poly.
        /// </summary>
        protected static void Lose()
        {
            Hit();
            Miss();
            WaitUntil(() => Poly.GameState == GameState.Defeated);
        }

        /// <summary>
        /// Taps the defeated poly away and waits for the next run's edges.
        /// </summary>
        protected static void NextRun()
        {
            Tap();
            WaitUntil(() => Poly.GameState == GameState.Started && Edges.Length > 0);
        }

        /// <summary>
        /// Hits every unlit edge of the current level; the last hit starts the level-up.
        /// </summary>
        protected static void ClearLevel()
        {
            while (Poly.GameState == GameState.Started && Edges.Any(e => !e.Lit))
            {
                Hit();
            }
        }

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>()[0];

        protected static float Alpha<T>() where T : Component => Find<T>().GetComponent<CanvasGroup>().alpha;

        /// <summary>
        /// Fires of one event id, counted from now on.
        /// </summary>
        protected static List<object> Listen(int eventName)
        {
            var listener = new Listener();
            EventManager.Global.Subscribe(listener, eventName);
            return listener.Received;
        }

        private class Listener : Components.IEventSubscriber
        {
            public List<object> Received { get; } = new List<object>();
            public IList<int> SubscribedEvents { get; } = new List<int>();
            public IList<int> GlobalSubscribedEvents { get; } = new List<int>();
            public void OnEvent(int eventName, object data) => Received.Add(data ?? eventName);
        }

        /// <summary>
        /// Starts the console start in a new process on the same preferences file, its input and
        /// output open to the test.
        /// </summary>
        protected static Process StartPlay()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Play.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Directory.GetCurrentDirectory()
            };
            return Process.Start(start);
        }

        /// <summary>
        /// Runs the console start on the given commands and returns what it prints.
        /// </summary>
        protected static string Play(string commands)
        {
            using var process = StartPlay();
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
