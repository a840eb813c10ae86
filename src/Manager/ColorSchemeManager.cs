/*
 * Applies the current color scheme to the polyhedron material, the background gradient, the
 * particles and the UI, and switches schemes as play goes on. Highlight events count hits. At each
 * level start, once the count reaches HitsToChange, the next scheme is taken from the playlist in
 * order, or at random from ColorSchemes when the playlist is empty. The count then resets and a
 * coroutine blends to the new scheme over BlendDuration seconds. Awake caches the components from
 * the assigned objects and Start reads the polyhedron's material, so SetColorScheme and blending
 * need both to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galbetro.Helpers;
using Galbetro.Helpers.Enums;
using Galbetro.Data.Assets;
using System.Collections;
using Galbetro.Components.Poly;
using Galbetro.Components.Managers;

namespace Galbetro.Components.Manager
{
    public class ColorSchemeManager : BaseComponent
    {
        private static readonly int[] EventTypes =
        {
            (int)Event.Highlight,
            (int)Event.LevelStart
        };

        /// <summary>
        /// Static, and read in Start only when Playlist.QFirst() gives null, so a scheme can be
        /// chosen before this component starts.
        /// </summary>
        public static ColorScheme LoadingColorScheme;

        public static ColorSchemeManager Instance { get; private set; }

        public ColorScheme CurrentColorScheme { get; private set; }
        public GameObject GradientTopObject;
        public GameObject GradientBottomObject;

        /// <summary>
        /// Number of Highlight events needed before a level start may switch schemes; zero or less
        /// switches on every level start.
        /// </summary>
        public int HitsToChange;
        public float BlendDuration;

        public GameObject ScoreObject;
        public GameObject GhostObject;
        public GameObject StrikeObject;
        public GameObject ParticleObject;

        public List<Image> Images;
        public List<Text> Texts;

        public List<ColorScheme> ColorSchemes;
        public List<ColorScheme> Playlist;
        
        public Color CurrentHighlightColor { get { return CurrentColorScheme.Highlight; } }
        public Color CurrentGlowColor { get { return CurrentColorScheme.Glow; } }
        public Color CurrentDegenColor { get { return CurrentColorScheme.Degen; } }

        protected Light PrimaryLight;
        protected Light BounceLight;

        protected Image GradientTop;
        protected Material PolyMaterial;
        protected Camera GradientBottom;

        protected ParticleSystem Particles;
        
        protected Text ScoreText;
        protected Text GhostText;
        protected Text StrikeText;

        /// <summary>
        /// Counts Highlight events since the last switch; it is reset only when a switch starts.
        /// </summary>
        protected int HitsSinceChange;
        protected int PlaylistIndex;

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                case (int)Event.Highlight:
                    HitsSinceChange++;
                    break;
                    
                case (int)Event.LevelStart:
                    ColorScheme nextColorScheme = null;
                    if (HitsSinceChange >= HitsToChange)
                    {
                        if (Playlist.Count > 0)
                        {
                            // The index is incremented before use, so the first switch goes to
                            // entry 1. With three entries the index runs 1, 2, 0, 1 and so on; a
                            // playlist of one keeps returning entry 0.
                            PlaylistIndex = ++PlaylistIndex % Playlist.Count;
                            nextColorScheme = Playlist[PlaylistIndex];
                        }
                        else
                        {
                            nextColorScheme = ColorSchemes.Random(CurrentColorScheme);
                        }

                        // The counter resets before the blend starts, so hits during the blend
                        // count toward the next switch.
                        HitsSinceChange = 0;
                        StartCoroutine(BlendNextColorScheme(nextColorScheme));
                    }
                    break;
            }
        }

        protected override void Awake()
        {
            Instance = this;

            base.Awake();

            GradientTop = GradientTopObject.GetComponent<Image>();
            GradientBottom = GradientBottomObject.GetComponent<Camera>();

            Particles = ParticleObject.GetComponent<ParticleSystem>();

            ScoreText = ScoreObject.GetComponent<Text>();
            GhostText = GhostObject.GetComponent<Text>();
            StrikeText = StrikeObject.GetComponent<Text>();
        }

        protected override void Start()
        {
            base.Start();

            PolyMaterial = Polyhedron.Instance.GetComponent<Renderer>().material;

            // A non-empty playlist wins over LoadingColorScheme, which in turn wins over a random
            // pick.
            ColorScheme startingColorScheme = Playlist.QFirst() ?? LoadingColorScheme ?? ColorSchemes.Random();

            SetColorScheme(startingColorScheme);
        }

        public void SetColorScheme(ColorScheme colorScheme)
        {
            CurrentColorScheme = colorScheme;

            // The shader lights _Light0 to _Light3 take the sky, bounce, highlight and global
            // colors. BlendNextColorScheme lerps the same four properties, so both places must
            // stay in step.
            PolyMaterial.SetColor("_Light0", CurrentColorScheme.MaterialSky);
            PolyMaterial.SetColor("_Light1", CurrentColorScheme.MaterialBounce);
            PolyMaterial.SetColor("_Light2", CurrentColorScheme.MaterialHighlight);
            PolyMaterial.SetColor("_Light3", CurrentColorScheme.Global);

            GradientTop.color = CurrentColorScheme.GradientTop;
            GradientBottom.backgroundColor = CurrentColorScheme.GradientBottom;

            // startColor affects only particles emitted after this point; particles already alive
            // keep their color.
            Particles.startColor = CurrentColorScheme.Font;

            for (var a = 0; a < Images.Count; a++)
            {
                Images[a].color = CurrentColorScheme.Font.A(Images[a].color.a);
            }

            for (var a = 0; a < Texts.Count; a++)
            {
                Texts[a].color = CurrentColorScheme.Font;
            }

            // Listeners are notified only after every target above has been updated.
            EventManager.Global.Fire(EventType.Local.SET_COLOR_SCHEME);
        }

        public IEnumerator BlendNextColorScheme(ColorScheme nextColorScheme)
        {
            // CurrentColorScheme switches to the target at once, so the Current*Color properties
            // and ColorChanged listeners see the new scheme while the visual blend is still
            // running.
            ColorScheme currentColorScheme = CurrentColorScheme;
            CurrentColorScheme = nextColorScheme;

            EventManager.Global.Fire((int)Event.ColorChanged);

            float time = 0f;

            // StrikeText, the particles, Images and Texts switch instantly here; only ScoreText
            // and GhostText are lerped in the loop below.
            if (currentColorScheme.Font != nextColorScheme.Font)
            {
                StrikeText.color = nextColorScheme.Font;
                Particles.startColor = nextColorScheme.Font;

                for (var i = 0; i < Images.Count; i++)
                {
                    Images[i].color = CurrentColorScheme.Font.A(Images[i].color.a);
                }

                for (var i = 0; i < Texts.Count; i++)
                {
                    Texts[i].color = CurrentColorScheme.Font;
                }
            }

            // Time is added before lerping, so on the last frame the factor can exceed 1;
            // Color.Lerp clamps it, which leaves exactly the target colors. For example, with
            // BlendDuration 0.5 a frame at time 0.25 uses factor 0.5.
            while (time < BlendDuration)
            {
                time += Time.deltaTime;

                PolyMaterial.SetColor("_Light0", Color.Lerp(currentColorScheme.MaterialSky, nextColorScheme.MaterialSky, time / BlendDuration));
                PolyMaterial.SetColor("_Light1", Color.Lerp(currentColorScheme.MaterialBounce, nextColorScheme.MaterialBounce, time / BlendDuration));
                PolyMaterial.SetColor("_Light2", Color.Lerp(currentColorScheme.MaterialHighlight, nextColorScheme.MaterialHighlight, time / BlendDuration));
                PolyMaterial.SetColor("_Light3", Color.Lerp(currentColorScheme.Global, nextColorScheme.Global, time / BlendDuration));

                GradientTop.color = Color.Lerp(currentColorScheme.GradientTop, nextColorScheme.GradientTop, time / BlendDuration);
                GradientBottom.backgroundColor = Color.Lerp(currentColorScheme.GradientBottom, nextColorScheme.GradientBottom, time / BlendDuration);

                if (currentColorScheme.Font != nextColorScheme.Font)
                {
                    ScoreText.color = GhostText.color =
                        Color.Lerp(currentColorScheme.Font, nextColorScheme.Font, time / BlendDuration);
                }

                yield return null;
            }
        }
    }
}
