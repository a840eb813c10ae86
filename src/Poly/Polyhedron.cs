/*
 * Drives the spinning pyramid the game revolves around: it picks a base shape for the current
 * level, calls builders inherited from PolyBuilder to make the mesh, lays one pooled Edge along
 * each base side, and reacts to global events. Edge hits and degenerations arrive through OnEvent;
 * in Endless mode they feed score, streaks and a logical scale that grows and shrinks, while in
 * Levels mode hitting every side completes the level. LevelUp, DoReset, Defeat, Destroy and
 * Collapse are coroutines that animate transitions by temporarily overriding rotationSpeed, which
 * the endless Rotate coroutine reads each frame. GameState gates input: drag, release and tap only
 * act once Destroy has set it to Defeated. PolyTypeCount and BuildPolyTypes must stay in step,
 * since level numbers are mapped to side counts by summing the former and indexed into the latter.
 */
namespace Galbetro.Components.Poly
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Components.Manager;
    using Galbetro.Data.Assets;
    using Data.EventData.Gesture;
    using Managers;
    using UI;
    using UnityEngine;
    using Helpers;
    using Helpers.Enums;
    using Constants = Helpers.Constants;

    /// <summary>
    /// Singleton component; Awake publishes it as Instance and allocates the mesh and the list
    /// buffers that later rebuilds reuse.
    /// </summary>
    public class Polyhedron : PolyBuilder
    {
        /// <summary>
        /// Set in Awake; the last instance to wake replaces any earlier one.
        /// </summary>
        public static Polyhedron Instance { get; private set; }

        // Full list of events to subscribe to
        private static readonly int[] EventTypes = {                                
            EventType.EdgeHit,
            EventType.EdgeDegenerate,
            EventType.TouchMove,
            EventType.TouchEnd,
            EventType.OnTap,
            EventType.GameSetupReady,
            EventType.GameStart,
            EventType.GameCrash,
            EventType.RetryReject,
            EventType.BulletUIStartHighlight
        };

        /// <summary>
        /// Parent of every Edge; LevelUp detaches it from this transform during the flip and
        /// reattaches it with unit scale and identity rotation.
        /// </summary>
        public GameObject EdgeContainer;

        /// <summary>
        /// Child transform whose X rotation tilts the pyramid; Flip turns it a full circle, Shake
        /// jiggles its position and the defeated view lets the player drag its pitch.
        /// </summary>
        public GameObject Pivot;

        /// <summary>
        /// Chosen by game mode in Awake and again on every ResetPoly, so a mode switch takes effect
        /// at the next reset.
        /// </summary>
        public PolySettings EndlessSettings;
        public PolySettings LevelsSettings;

        /// <summary>
        /// Bounds and curve for SteppedRatio; the curve is how many sides past PolygramStart the
        /// lerp takes to go from min to max.
        /// </summary>
        public float SteppedRatioMin;
        public float SteppedRatioMax;
        public float SteppedRatioCurve;

        /// <summary>
        /// Fan depth bounds; BuildFan lerps between them using the tiles per fan step minus 3,
        /// divided by FanRatioCurve.
        /// </summary>
        public float FanRatioMin;
        public float FanRatioMax;
        public float FanRatioCurve; 

        /// <summary>
        /// PolygramRatio lerps from min to max with t = (Sides - PolygramStart) /
        /// PolygramRatioCurve, clamped by Mathf.Lerp; with min 0.5, max 0.8, curve 10 and
        /// PolygramStart 6, an 11-sided poly gets 0.65.
        /// </summary>
        public float PolygramRatioMin;
        public float PolygramRatioMax;
        public float PolygramRatioCurve;

        /// <summary>
        /// Seconds for the level-up pivot flip; ScaleEdge also runs for 0.9 or 0.5 of it.
        /// </summary>
        public float FlipDuration;

        /// <summary>
        /// Apex and underside heights; for generated shapes they are multiplied by Radius, while a
        /// custom outline gets TopHeight unscaled.
        /// </summary>
        public float TopHeight;
        public float BottomHeight;

        /// <summary>
        /// Degrees per second that ScaleEdge turns the detached edge container about X during a
        /// streak level-up.
        /// </summary>
        public float LevelStreakRotateSpeed;

        /// <summary>
        /// Smallest side count that unlocks the Polygram variant, which also needs an even count.
        /// </summary>
        public int PolygramStart;
        /// <summary>
        /// Smallest side count for the three-, four- and five-stepped variants; six- to
        /// twelve-stepped variants instead need more than three tiles per step.
        /// </summary>
        public int SteppedPolygramStart;

        /// <summary>
        /// Degrees of turn per unit of normalized swipe delta while Defeated; X drives yaw of the
        /// whole poly, Y the pivot pitch.
        /// </summary>
        public Vector2 DegreePerScreenPercentage;

        /// <summary>
        /// Each of DeathShakeIterations passes lasts DeathShakeInterval seconds of scaled time,
        /// moves the pivot sideways and shrinks the poly by DeathShakeScaleDelta;
        /// DeathShakeTimeScale is written to Time.timeScale for the whole shake.
        /// </summary>
        public float DeathShakeInterval;
        public float DeathShakeIterations;
        public float DeathShakePositionDelta;
        public float DeathShakeScaleDelta;
        public float DeathShakeTimeScale;

        /// <summary>
        /// Hand-made shapes for Levels mode, matched to a level by their Level field equalling
        /// StartLevel.
        /// </summary>
        public List<CustomPoly> CustomPolys;

        /// <summary>
        /// Pooled edges in base-vertex order: Edges[i] spans BaseVertices[i] to the next vertex, so
        /// indices double as side ids for CriticalEdges.
        /// </summary>
        protected List<Edge> Edges;

        /// <summary>
        /// Indices into Edges of sides that degenerated in CriticalEdge death mode; they count
        /// toward level completion and BuildEdges marks those slots critical.
        /// </summary>
        protected List<int> CriticalEdges;

        /// <summary>
        /// Edge that caused a Levels defeat, kept only when the retry ad was shown; GameCrash
        /// clears its killer state.
        /// </summary>
        protected Edge KillerEdge;

        /// <summary>
        /// Handles kept so StopRotate, StopDefeat and StopSpin can cancel the running coroutine
        /// before a new one takes over.
        /// </summary>
        protected Coroutine RotateCoroutine;
        protected Coroutine DefeatCoroutine;
        protected Coroutine SpinCoroutine;

        /// <summary>
        /// Reused by Name so each call does not allocate a new builder.
        /// </summary>
        protected StringBuilder NameBuilder = new StringBuilder(30);

        /// <summary>
        /// Custom shape for the current level, set by BuildCurrentPoly; Radius, TotalRotationSpeed
        /// and Destroy read it whenever CurrentPolyType is CustomPoly.
        /// </summary>
        protected CustomPoly CustomPoly;

        /// <summary>
        /// Endless level counter: 1 after a reset, incremented by each LevelUp.
        /// </summary>
        public int Level { get; protected set; }

        /// <summary>
        /// Highest totalEdgesHit reached since the last Endless reset.
        /// </summary>
        public int Score { get; protected set; }

        /// <summary>
        /// Lasts DeathShakeInterval * DeathShakeIterations seconds of scaled time, the same total
        /// as one Shake.
        /// </summary>
        public WaitForSeconds WaitDestroy { get; protected set; }

        /// <summary>
        /// Levels-mode level being played; loaded from the saved top level in Awake and advanced by
        /// LevelUp.
        /// </summary>
        public int StartLevel;

        public PolySettings CurrentSettings { get; protected set; }

        /// <summary>
        /// Logical target scale of the poly; EdgeHit, Degenerate and LevelUp change it and then
        /// start Scale to animate the transform toward it.
        /// </summary>
        private float scale = 1f;

        /// <summary>
        /// Endless hits since the last speed reset; each adds SpeedBoostPerHit to the rotation
        /// speed.
        /// </summary>
        private int SpeedBoostHits;
        /// <summary>
        /// Running Endless total that also drops by one on each degeneration, so Score only rises
        /// when this passes its earlier best.
        /// </summary>
        private int totalEdgesHit;
        private int health;

        /// <summary>
        /// Regenerations granted in the current streak; at MaxStreakRegen the streak starts over.
        /// </summary>
        private int streakRegen;
        /// <summary>
        /// Next entry of PolyTypes to use in Endless mode; in Levels mode it is derived from the
        /// level number.
        /// </summary>
        private int variantIndex;
        /// <summary>
        /// Levels-mode resets since the last level-up or granted retry, compared with the retry
        /// threshold in Defeat.
        /// </summary>
        private int attemptsSinceRetry;

        /// <summary>
        /// Override speed in degrees per second; any nonzero value replaces the computed speed in
        /// RotationSpeed, and 0 hands control back.
        /// </summary>
        private float rotationSpeed;
        /// <summary>
        /// Pivot pitch in degrees while Defeated; set to -30 to match the tilt Destroy leaves on
        /// the pivot.
        /// </summary>
        private float pivotMoveRotation;

        private PolyType CurrentPolyType;

        /// <summary>
        /// Radius multiplier per step for stepped shapes; refilled by BuildCurrentPoly, BuildFan
        /// and BuildSteppedStellar before each stepped build.
        /// </summary>
        private List<float> SteppedRatios = new List<float>(10);
        /// <summary>
        /// Variants for the current Sides, in the order BuildPolyTypes adds them.
        /// </summary>
        private List<PolyType> PolyTypes = new List<PolyType>(10);

        /// <summary>
        /// Time of the first hit since the last reset or level-up, or -1 when there has been none;
        /// LevelUp measures the perfect-streak window from it.
        /// </summary>
        private float firstHitTime;

        /// <summary>
        /// Last yaw drag rate in degrees per second, used by OnTouchEnd to fling the poly.
        /// </summary>
        private float touchMoveVelocity;

        /// <summary>
        /// Builds a display name from a prefix chosen by shape type plus count words from the
        /// Constants.Polygon tables; Sides must be at least 3 since the singular table starts at
        /// three.
        /// </summary>
        public string Name
        {
            get
            {
                // Truncating reuses the shared builder's buffer.
                this.NameBuilder.Length = 0;

                // Polygram and FourSteppedStellarPolygram take the Stellar prefix, a plain Polygon
                // none, and every other type, CustomPoly included, the Serratus prefix.
                switch (this.CurrentPolyType)
                {
                    case PolyType.Polygram:
                    case PolyType.FourSteppedStellarPolygram:
                        this.NameBuilder.Append(Constants.Polygon.Stellar);
                        break;
                    case PolyType.Polygon:
                        break;
                    default:
                        this.NameBuilder.Append(Constants.Polygon.Serratus);
                        break;
                }

                // Counts 3 to 20 have their own word, Singular[Sides - 3]; Sides is used rather
                // than CurrentSides, and SetPolyTypeForLevel leaves it unchanged for a custom
                // poly.
                if (this.Sides <= 20)
                {
                    this.NameBuilder.Append(Constants.Polygon.Singular[this.Sides - 3]);
                }
                else
                {
                    // Above 20 the count is split into tens and ones: 24 gives Tens[0] and
                    // Ones[3], while 30 gives Tens[1] and no ones word.
                    var tens = this.Sides / 10;
                    var ones = this.Sides % 10;

                    this.NameBuilder.Append(Constants.Polygon.Tens[tens - 2]);

                    if (ones > 0)
                    {
                        this.NameBuilder.Append(Constants.Polygon.Ones[ones - 1]);
                    }
                }

                this.NameBuilder.Append(Constants.Polygon.Hedron);

                return this.NameBuilder.ToString();
            }
        }

        /// <summary>
        /// True when the next hit reaches RegenerateStreak and the poly can still grow.
        /// </summary>
        public bool NextHitStreak => this.Streak + 1 >= this.CurrentSettings.RegenerateStreak && this.scale < this.CurrentSettings.MaxScale;

        /// <summary>
        /// Regenerating, NextHitRegen and AllowRegen expose NextHitStreak's two tests separately;
        /// StreaksRemaining counts regenerations left before the streak resets.
        /// </summary>
        public bool Regenerating => this.Streak >= this.CurrentSettings.RegenerateStreak;

        public bool NextHitRegen => this.Streak + 1 >= this.CurrentSettings.RegenerateStreak;

        public bool AllowRegen => this.scale < this.CurrentSettings.MaxScale;

        public int StreaksRemaining => this.CurrentSettings.MaxStreakRegen - this.streakRegen;

        /// <summary>
        /// Hits still needed to reach the regeneration streak, or int.MaxValue at MaxScale where a
        /// streak cannot grow the poly; zero or negative once the streak is running.
        /// </summary>
        public int HitsTillStreak => this.scale < this.CurrentSettings.MaxScale ? this.CurrentSettings.RegenerateStreak - this.Streak : int.MaxValue;

        /// <summary>
        /// Endless consecutive hits; cleared by a degeneration, by a reset and after MaxStreakRegen
        /// regenerations.
        /// </summary>
        public int Streak { get; private set; }

        /// <summary>
        /// Like Streak, but not cleared when regenerations run out.
        /// </summary>
        public int HitStreak { get; private set; }

        /// <summary>
        /// True until the first non-fatal degeneration of the current level; LevelUp uses it for
        /// the streak and perfect-streak bonuses and then sets it again.
        /// </summary>
        public bool LevelStreak { get; private set; }

        /// <summary>
        /// Base spin in degrees per second before RotationSpeedFactor is applied.
        /// </summary>
        public float TotalRotationSpeed
        {
            get
            {
                if (LocalDataHelper.GameMode == GameMode.Endless)
                {
                    // The side-count lerp plus the per-hit boost is compared with
                    // RotationSpeedMaxCap by Mathf.Max, then each hit beyond RegenerateStreak adds
                    // SpeedBoostPerStreak. Mathf.Max keeps the value nearer zero when both are
                    // negative, so with negative speeds the cap limits how fast the poly turns.
                    return Mathf.Max(this.CurrentSettings.RotationSpeedMaxCap, Mathf.Lerp(this.CurrentSettings.RotationSpeedMin, this.CurrentSettings.RotationSpeedMax, this.CurrentSides / this.CurrentSettings.PolygramRotationCurve) + (this.SpeedBoostHits * this.CurrentSettings.SpeedBoostPerHit)) + Mathf.Max(0, this.Streak - this.CurrentSettings.RegenerateStreak) * this.CurrentSettings.SpeedBoostPerStreak;
                }
                else
                {
                    // A custom shape's own RotationSpeed wins when it is nonzero.
                    if (this.CurrentPolyType == PolyType.CustomPoly && this.CustomPoly.RotationSpeed != 0f)
                    {
                        return this.CustomPoly.RotationSpeed;
                    }
                    
                    // Guards the division below; a custom poly counts zero sides until BuildEdges
                    // has filled Edges.
                    if (this.CurrentSides > 0)
                    {
                        // Speed at which one turn takes CurrentSides * DurationPerSideMin seconds:
                        // 6 sides at 0.5 s each gives -360 / 3 = -120 degrees per second.
                        // Mathf.Max then keeps whichever of this and the lerped speed is nearer
                        // zero.
                        var durationSpeed = -360f / (this.CurrentSides * this.CurrentSettings.DurationPerSideMin);

                        return Mathf.Max(durationSpeed, Mathf.Lerp(this.CurrentSettings.RotationSpeedMin, this.CurrentSettings.RotationSpeedMax, this.CurrentSides / this.CurrentSettings.PolygramRotationCurve));
                    } 

                    return this.CurrentSettings.RotationSpeedMin;
                }
            }
        } 

        /// <summary>
        /// Generated side count; set from the level number in Levels mode, and from StartSides and
        /// IncrementSides in Endless.
        /// </summary>
        public int Sides { get; private set; }

        /// <summary>
        /// For a custom poly the side count is the number of built edges, so it only means
        /// something after BuildEdges.
        /// </summary>
        public int CurrentSides => (this.CurrentPolyType == PolyType.CustomPoly ? this.Edges.Count : this.Sides);
        
        /// <summary>
        /// Sides hit in the current level; cleared by reset and level-up, decremented by a
        /// non-fatal degeneration.
        /// </summary>
        public int EdgesHit { get; private set; }

        /// <summary>
        /// Random multiplier drawn between RotationFactorMin and RotationFactorMax at each Levels
        /// reset and each level-up; an Endless reset and Collapse set it to the minimum.
        /// </summary>
        public float RotationSpeedFactor { get; protected set; }

        /// <summary>
        /// Levels-mode defeats since the last completed level.
        /// </summary>
        public int LosingStreak { get; private set; }

        public Renderer Renderer { get; protected set; }

        /// <summary>
        /// Started during play, Transition during LevelUp, Stopped at defeat, Defeated once Destroy
        /// has finished its zoom, Collapsed after a tap; the input handlers act only in Defeated.
        /// </summary>
        public GameState GameState { get; protected set; }

        /// <summary>
        /// Generated shapes grow from RadiusMin to RadiusMax as CurrentSides rises above
        /// StartSides, over PolygramRadiusCurve sides; custom shapes use their own radius.
        /// </summary>
        private float Radius => this.CurrentPolyType == PolyType.CustomPoly ? this.CustomPoly.Radius : Mathf.Lerp(this.CurrentSettings.RadiusMin, this.CurrentSettings.RadiusMax, (this.CurrentSides - this.CurrentSettings.StartSides) / this.CurrentSettings.PolygramRadiusCurve);
        
        /// <summary>
        /// The two comparisons test for a nonzero override, which animations set and clear; at 0
        /// the computed speed times the factor is used.
        /// </summary>
        private float RotationSpeed => this.rotationSpeed > 0f || this.rotationSpeed < 0f ? this.rotationSpeed : this.TotalRotationSpeed * this.RotationSpeedFactor;

        /// <summary>
        /// Star depth used for Polygram shapes and stellar spikes, ramping with side count as the
        /// ratio fields describe.
        /// </summary>
        private float PolygramRatio => Mathf.Lerp(this.PolygramRatioMin, this.PolygramRatioMax, (this.Sides - this.PolygramStart) / this.PolygramRatioCurve);

        /// <summary>
        /// Scale of the random step drops, also measured from PolygramStart.
        /// </summary>
        private float SteppedRatio => Mathf.Lerp(this.SteppedRatioMin, this.SteppedRatioMax, (this.Sides - this.PolygramStart) / this.SteppedRatioCurve);

        /// <summary>
        /// Subscribes to every type in EventTypes; each is routed by OnEvent.
        /// </summary>
        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        /// <summary>
        /// Routes global events to handlers; payloads are cast with as, so one of the wrong type
        /// arrives as null.
        /// </summary>
        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                // Starts the endless spin and the first build together; Rotate keeps running until
                // a stop call.
                case EventType.GameSetupReady:
                    this.RotateCoroutine = this.StartCoroutine(this.Rotate());
                    this.StartCoroutine(this.DoReset());
                    break;
                case EventType.EdgeHit:
                    this.EdgeHit(data as Edge);
                    break;
                case EventType.EdgeDegenerate:
                    this.Degenerate(data as Edge);
                    break;
                case EventType.TouchMove:
                    this.OnMove(data as SwipeGestureData);
                    break;
                case EventType.TouchEnd:
                    this.OnTouchEnd();
                    break;
                case EventType.OnTap:
                    this.OnTap();
                    break;
                case EventType.BulletUIStartHighlight:
                    this.BlendHighlight();
                    break;
                case EventType.GameStart:
                    this.Restart();
                    break;
                case EventType.RetryReject:
                    this.StartCoroutine(RetryReject());
                    break;
                // Resumes a poly that Defeat kept alive: play restarts, the KillerEdge Defeat
                // stored loses its killer state, Retry is fired, and the poly grows back by the
                // DeathShakeIterations * DeathShakeScaleDelta that Shake removed.
                case EventType.GameCrash:
                    this.GameState = GameState.Started;

                    this.KillerEdge.RemoveKiller();

                    EventManager.Global.Fire(EventType.Retry);
                    this.StartCoroutine(this.Scale(this.transform.localScale.x + this.DeathShakeIterations * this.DeathShakeScaleDelta, 0.15f));
                    break;
            }
        }

        /// <summary>
        /// Allocates the mesh and lists once with generous capacities so rebuilds can reuse them.
        /// </summary>
        protected override void Awake()
        {
            Polyhedron.Instance = this;

            this.Renderer = this.GetComponent<Renderer>();

            this.MeshFilter = this.GetComponent<MeshFilter>();
            this.Mesh = new Mesh();

            this.Vertices = new List<Vector3>(1000);         
            this.Triangles = new List<int>(3000);

            this.BaseVertices = new List<Vector3>(100);

            this.Edges = new List<Edge>(1000);

            this.CriticalEdges = new List<int>(1000);

            this.MeshFilter.mesh = this.Mesh;

            // Set initial scale to 0
            this.transform.localScale = Vector3.zero;

            // The mode is read at wake time; ResetPoly reads it again for each run.
            this.CurrentSettings = LocalDataHelper.GameMode == GameMode.Endless ? this.EndlessSettings : this.LevelsSettings;

            // Levels mode resumes from the highest level saved.
            this.StartLevel = LocalDataHelper.TopLevel;

            // Created once to match the length of Shake.
            this.WaitDestroy = new WaitForSeconds(this.DeathShakeInterval * this.DeathShakeIterations);

            // Base initialisation runs after this class has set up its mesh and lists.
            base.Awake();
        }

        /// <summary>
        /// Reapplies each edge's colour when a bullet highlight starts.
        /// </summary>
        private void BlendHighlight()
        {
            for (var i = 0; i < this.Edges.Count; i++)
            {
                this.Edges[i].SetColor();
            }
        }

        /// <summary>
        /// Does nothing when no Rotate coroutine is tracked; clearing the handle lets later callers
        /// tell that none runs.
        /// </summary>
        private void StopRotate()
        {
            if (null != this.RotateCoroutine)
            { 
                this.StopCoroutine(this.RotateCoroutine);
                this.RotateCoroutine = null;
            }
        }

        /// <summary>
        /// Yaws the poly about its local up axis by RotationSpeed degrees per second each frame,
        /// until StopRotate ends it.
        /// </summary>
        private System.Collections.IEnumerator Rotate()
        {
            while (true)
            {
                this.transform.localRotation = Quaternion.Euler(this.transform.localRotation.eulerAngles + this.RotationSpeed * Time.deltaTime * Vector3.up);

                yield return null;
            }
        }

        /// <summary>
        /// Turns the pivot about X from startRotation to -450 over FlipDuration; from the default
        /// -90 that is exactly one revolution, and since Mathf.Lerp clamps, the last frame lands on
        /// -450 so the pivot ends where it began.
        /// </summary>
        private System.Collections.IEnumerator Flip(float startRotation = -90f)
        {
            var time = 0f;

            while (time < this.FlipDuration)
            {
                time += Time.deltaTime;

                this.Pivot.transform.localRotation = Quaternion.Euler(Mathf.Lerp(startRotation, -450, time / this.FlipDuration), 0, 0);

                yield return null;
            }
        }

        /// <summary>
        /// Keeps edges at unit world thickness when the poly is scaled up, since they inherit its
        /// scale: at poly scale 2 an edge gets 0.5. Below 1 the edges shrink with the poly.
        /// </summary>
        private float EdgeThickness(float polyScale)
        {
            return polyScale > 1f ? 1f / polyScale : 1f;
        }

        /// <summary>
        /// Glow width grows from 0.3 at zero length to 0.9 at 0.4 units, and glow height falls from
        /// 1.45 to 1.25 over 0 to 2 units; a side of 0.2 gets 0.6 by 1.43.
        /// </summary>
        private Vector3 EdgeGlowScale(float polySideLength)
        {
            return new Vector3(Mathf.Lerp(0.3f, 0.9f, polySideLength / 0.4f), Mathf.Lerp(1.45f, 1.25f, polySideLength / 2f), 1f); 
        }

        /// <summary>
        /// Lays one edge per base side, reusing edges already in Edges, drawing more from the pool
        /// when short and returning any extras.
        /// </summary>
        private void BuildEdges()
        {
            for (var i = 0; i < this.BaseVertices.Count; i++)
            {
                var start = this.BaseVertices[i];
                // The modulo closes the loop: the last edge runs back to vertex 0.
                var end = this.BaseVertices[(i + 1) % this.BaseVertices.Count];
                var edgeVector = end - start;

                if (i >= this.Edges.Count)
                {
                    this.Edges.Add(ComponentManager.Instance.GetPooledComponent<Edge>(PoolableType.Edge));
                } 

                var edge = this.Edges[i];

                // Clears whatever state a reused edge carried from its previous shape.
                edge.Reset();
                edge.GlowObject.transform.localScale = this.EdgeGlowScale(edgeVector.magnitude);
                // Parented first so the scale, rotation and position below are local to the
                // container.
                edge.transform.SetParent(this.EdgeContainer.transform);
                // Local Y is the edge's length axis and X its thickness.
                edge.transform.localScale = new Vector3(this.EdgeThickness(this.scale), edgeVector.magnitude, 1f);
                // LookRotation points local Z along the side, and the 90 degree X turn then swings
                // local Y onto that direction, matching the length stretched on Y.
                edge.transform.localRotation = Quaternion.LookRotation(edgeVector) * Quaternion.Euler(90, 0, 0);
                // Centred on the side's midpoint.
                edge.transform.localPosition = 0.5f * (start + end);

                // Edge is defined as critical
                if(this.CriticalEdges.QContains(i))
                {
                    // CriticalEdges is cleared only by ResetPoly, so marks carry over a level-up
                    // to the same index on the new shape.
                    edge.SetCritical();
                }                
            }

            // Remove any extraneous edges
            for(var i = this.Edges.Count - 1; i >= this.BaseVertices.Count; i--)
            {
                // Runs backward from the end so RemoveAt never shifts an index still to be
                // visited.
                this.Edges[i].Deactivate();
                this.Edges.RemoveAt(i);
            }
        }

        /// <summary>
        /// Completes a level: applies mode-specific rewards, plays the flip with the old edges,
        /// then swaps in the next shape and fresh edges. Everything before the first yield runs
        /// inside StartCoroutine, so the counters are reset before EdgeHit returns.
        /// </summary>
        private System.Collections.IEnumerator LevelUp()
        {
            // Transition keeps the state away from Started until the new shape is live.
            this.GameState = GameState.Transition;

            // Detach edge container before transition since rotation and scale are logical, but not visual
            this.EdgeContainer.transform.SetParent(null);

            // Perfect when no side degenerated and all sides fell within 1.2 turns of the first
            // hit: at -120 degrees per second a turn is 3 s, so the window is 3.6 s.
            var perfectStreak = this.LevelStreak && Time.time - this.firstHitTime <= Mathf.Abs(360f / this.TotalRotationSpeed) * 1.2f;

            if (LocalDataHelper.GameMode == GameMode.Endless)
            {
                this.Level++;

                // Growth applies only below MaxScale; the bonus is the perfect, streak or plain
                // factor in that order of preference, and a factor of zero turns it off.
                if (this.scale < this.CurrentSettings.MaxScale)
                {
                    var bonusScale = perfectStreak ? this.CurrentSettings.PerfectStreakCompleteRegenerateFactor : this.LevelStreak ? this.CurrentSettings.StreakCompleteRegenerateFactor : this.CurrentSettings.CompleteRegenerateFactor;

                    // Bonus scaling is enabled
                    if (bonusScale > 0)
                    {
                        this.scale = Mathf.Min(this.CurrentSettings.MaxScale, this.scale + bonusScale);
                        this.StartCoroutine(this.Scale(this.scale, 0.15f));
                    }
                }
            }
            else
            {
                // Levels progress: the losing streak ends, the next level is unlocked and, when it
                // passes the saved top level, saved and flushed at once.
                this.LosingStreak = 0;

                if (perfectStreak)
                {
                    EventManager.Global.Fire(EventType.ActionGameStreaked);
                }

                this.StartLevel++;
                this.attemptsSinceRetry = 0;

                if (this.StartLevel > LocalDataHelper.TopLevel)
                {
                    LocalDataHelper.TopLevel = this.StartLevel;

                    CachedPlayerPrefs.Flush();
                }
            }

            // GameLevelUp - Sounds, animations, etc
            EventManager.Global.Fire(EventType.ActionGameLevelUp);

            // A fixed -400 override spins the poly fast during the flip; it is cleared to 0 at the
            // end.
            this.rotationSpeed = -400f;
            this.StartCoroutine(this.Flip());
            // Edges blow up by 2.5, 2 or 1.5 for perfect, streak and plain completions, and spin
            // only on a streak.
            this.StartCoroutine(this.ScaleEdge(perfectStreak ? 2.5f : this.LevelStreak ? 2f : 1.5f, this.LevelStreak, this.LevelStreak ? this.FlipDuration * 0.9f : this.FlipDuration * 0.5f));

            // Update level streak and edge stats
            this.LevelStreak = true;
            // Cleared before the first yield, so the EdgeHit call that started this coroutine
            // already sees zero hits.
            this.EdgesHit = 0;
            this.firstHitTime = -1f;

            yield return Constants.Wait.Fifth;

            // Get next poly
            if (LocalDataHelper.GameMode == GameMode.Endless)
            {
                // Endless plays every variant of the current side count before moving on; after
                // ResetPoly the list is empty, so the first level-up goes straight to the next
                // side count above StartSides.
                if (this.variantIndex >= this.PolyTypes.Count)
                {
                    this.variantIndex = 0;

                    this.Sides = IncrementSides(this.Sides);

                    BuildPolyTypes();
                }

                this.CurrentPolyType = this.PolyTypes[this.variantIndex++];
            }
            else
            {
                // Levels mode recomputes the shape from the already advanced StartLevel.
                this.SetPolyTypeForLevel();
            }

            // The mesh is rebuilt mid-flip while the old edges are still detached and scaling.
            this.BuildCurrentPoly();

            yield return Constants.Wait.FourFifth;

            // Edges are laid only after the second wait, reusing the old edge objects for the new
            // sides.
            this.BuildEdges();

            // Reattach edge container at final position and unset rotation and scale
            this.EdgeContainer.transform.SetParent(this.transform);
            // Reattachment keeps the world pose, so scale and rotation are reset to make the
            // container follow the poly again.
            this.EdgeContainer.transform.localScale = Vector3.one;
            this.EdgeContainer.transform.localRotation = Quaternion.identity;

            // Clearing the override returns control to TotalRotationSpeed with a new random
            // factor.
            this.rotationSpeed = 0;
            this.RotationSpeedFactor = UnityEngine.Random.Range(this.CurrentSettings.RotationFactorMin, this.CurrentSettings.RotationFactorMax);
            this.GameState = GameState.Started;
        }

        /// <summary>
        /// Fills BaseVertices and the mesh for CurrentPolyType; Sides, Radius and the ratio
        /// properties must already match the new level. Fan cases fill SteppedRatios with BuildFan,
        /// and multi-fan cases append further fans with clear set to false; in each case the fan
        /// sizes add up to the step count in the case name, such as 4 + 3 for
        /// SevenSteppedBiFanPolygram.
        /// </summary>
        private void BuildCurrentPoly()
        {
            switch (this.CurrentPolyType)
            {
                case PolyType.CustomPoly: 
                    // Looked up by level; CustomPoly must be assigned before Radius is read for
                    // this shape.
                    this.CustomPoly = this.CustomPolys.QFind(p => p.Level == this.StartLevel);

                    this.BaseVertices.Clear();
                    // The outline becomes the base that BuildEdges traces.
                    this.BaseVertices.AddRange(this.CustomPoly.OutlineVertices);

                    // Mesh is provided to poly
                    if (this.CustomPoly.CustomMesh != null)
                    {
                        // A supplied mesh replaces the generated one; otherwise a pyramid is
                        // raised from the outline.
                        MeshFilter.mesh = this.CustomPoly.CustomMesh;
                    }
                    // Mesh is built from provided outline
                    else
                    {
                        this.BuildPyramidFromBase(this.TopHeight, this.TopHeight);
                    }

                    break;
                case PolyType.Polygon:
                    // Generated heights scale with Radius so proportions hold as the shape grows.
                    this.BuildPolygonPyramid(this.Sides, this.Radius, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.Polygram:
                    this.BuildPolygramPyramid(this.Sides, this.Radius, this.PolygramRatio, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.ThreeSteppedPolygram:
                    // Three radii: the full 1, one lowered by 10 to 20 percent of SteppedRatio and
                    // one a further 15 to 20 percent lower, then shuffled; with SteppedRatio 1
                    // this gives values like 1, 0.85 and 0.68 in random order.
                    this.SteppedRatios.Clear();

                    var half = 1f - UnityEngine.Random.Range(0.1f, 0.2f) * this.SteppedRatio;

                    this.SteppedRatios.Add(1f);
                    this.SteppedRatios.Add(half);
                    this.SteppedRatios.Add(half - UnityEngine.Random.Range(0.15f, 0.2f) * this.SteppedRatio);

                    this.SteppedRatios.Shuffle();
                    
                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, this.SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);   
                    break;
                case PolyType.FourSteppedStellarPolygram:
                    // Random shrink of a steppedRatio
                    this.SteppedRatios.Clear();

                    // A small, full, small, large pattern: large sits 15 to 20 percent of
                    // SteppedRatio below 1, and small a further 20 to 25 percent below large.
                    var large = 1f - UnityEngine.Random.Range(0.15f, 0.2f) * this.SteppedRatio;
                    var small = large - UnityEngine.Random.Range(0.2f, 0.25f) * this.SteppedRatio;

                    this.SteppedRatios.Add(small);
                    this.SteppedRatios.Add(1f);
                    this.SteppedRatios.Add(small);
                    this.SteppedRatios.Add(large);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, this.SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.FourSteppedFanPolygram:
                    this.BuildFan(4);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.FiveSteppedFanPolygram:
                    this.BuildFan(5);            

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.FiveSteppedStellarPolygram:
                    this.BuildSteppedStellar(5);
                    break;
                case PolyType.SixSteppedFanPolygram:
                    this.BuildFan(6);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.SixSteppedBiFanPolygram:
                    // Bi- and tri-fan shapes concatenate fans; passing false keeps the ratios
                    // already added.
                    this.BuildFan(3);
                    this.BuildFan(3, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.SixSteppedStellarPolygram:
                    this.BuildSteppedStellar(6);
                    break;
                case PolyType.SevenSteppedFanPolygram:
                    this.BuildFan(7);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.SevenSteppedBiFanPolygram:
                    this.BuildFan(4);
                    this.BuildFan(3, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.SevenSteppedStellarFanPolygram:
                    this.BuildSteppedStellar(7);
                    break;
                case PolyType.EightSteppedFanPolygram:
                    this.BuildFan(8);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.EightSteppedBiFanPolygram:
                    this.BuildFan(4);
                    this.BuildFan(4, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.EightSteppedStellarPolygram:
                    this.BuildSteppedStellar(8);
                    break;
                case PolyType.NineSteppedFanPolygram:
                    this.BuildFan(9);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.NineSteppedBiFanPolygram:
                    this.BuildFan(5);
                    this.BuildFan(4, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.NineSteppedTriFanPolygram:
                    this.BuildFan(3);
                    this.BuildFan(3, false);
                    this.BuildFan(3, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.NineSteppedStellarPolygram:
                    this.BuildSteppedStellar(9);
                    break;
                case PolyType.TenSteppedFanPolygram:
                    this.BuildFan(10);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.TenSteppedBiFanPolygram:
                    this.BuildFan(5);
                    this.BuildFan(5, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.TenSteppedTriFanPolygram:
                    this.BuildFan(4);
                    this.BuildFan(3, false);
                    this.BuildFan(3, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.TenSteppedStellarPolygram:
                    this.BuildSteppedStellar(10);
                    break;
                case PolyType.ElevenSteppedFanPolygram:
                    this.BuildFan(11);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.ElevenSteppedBiFanPolygram:
                    this.BuildFan(6);
                    this.BuildFan(5, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.ElevenSteppedTriFanPolygram:
                    this.BuildFan(4);
                    this.BuildFan(4, false);
                    this.BuildFan(3, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.ElevenSteppedStellarPolygram:
                    this.BuildSteppedStellar(11);
                    break;
                case PolyType.TwelveSteppedFanPolygram:
                    this.BuildFan(12);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.TwelveSteppedBiFanPolygram:
                    this.BuildFan(6);
                    this.BuildFan(6, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.TwelveSteppedTriFanPolygram:
                    this.BuildFan(4);
                    this.BuildFan(4, false);
                    this.BuildFan(4, false);

                    this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
                    break;
                case PolyType.TwelveSteppedStellarPolygram:
                    this.BuildSteppedStellar(12);
                    break;
            }
        }

        /// <summary>
        /// Builds a stepped star of points steps: a fan of points - 2 steps plus a two-step spike,
        /// then the stepped pyramid.
        /// </summary>
        private void BuildSteppedStellar(int points)
        {
            this.BuildFan(points - 2);

            float last;

            // When the fan ends below full radius, last, a raised value 20 to 25 percent of
            // PolygramRatio higher, and last again close the sequence; otherwise the first value,
            // a 10 to 15 percent rise and the first value again open it.
            if (this.SteppedRatios.QLast() != 1f)
            {
                last = this.SteppedRatios.QLast();

                this.SteppedRatios.Add(last + UnityEngine.Random.Range(0.2f, 0.25f) * this.PolygramRatio);
                this.SteppedRatios.Add(last);
            }
            else
            {
                var first = this.SteppedRatios.QFirst();

                this.SteppedRatios.Insert(0, first + UnityEngine.Random.Range(0.1f, 0.15f) * this.PolygramRatio);
                this.SteppedRatios.Insert(0, first);
            }

            this.BuildSteppedPolygramPyramid(this.Sides, this.Radius, this.SteppedRatios, this.TopHeight * this.Radius, this.BottomHeight * this.Radius);
        }

        /// <summary>
        /// Appends points radius ratios shaped as a single peak: a rising run toward 1, the 1
        /// itself and a falling run. The depth, fanRatio, grows with the number of tiles each step
        /// covers.
        /// </summary>
        private void BuildFan(int points, bool clear = true)
        {
            // Integer division: 24 sides in 4 steps gives 6 tiles per step, so the lerp parameter
            // is 3 / FanRatioCurve.
            var tilesPerSet = this.Sides / points;
            var fanRatio = Mathf.Lerp(this.FanRatioMin, this.FanRatioMax, (tilesPerSet - 3) / this.FanRatioCurve);

            if (clear)
            {
                this.SteppedRatios.Clear();
            }

            // Start is 0 through n - 1 where n is number of subsets
            var startPoint = UnityEngine.Random.Range(0, points - 1);
            
            // The rising run starts 35 to 50 percent of fanRatio below full radius.
            var startDelta = UnityEngine.Random.Range(0.35f, 0.5f) * fanRatio;
            var startTargetRatio = 1f - startDelta;

            // Unity's integer Random.Range excludes its upper bound, so startPoint is 0 to points
            // - 2 and at least one falling ratio follows the peak; with startPoint 0 this loop is
            // skipped and its division never runs.
            for (var i = 0; i < startPoint; i++)
            {
                this.SteppedRatios.Add(startTargetRatio + ((i * startDelta * UnityEngine.Random.Range(1f, 1.2f)) / (startPoint)));
            }

            this.SteppedRatios.Add(1f);

            var endDelta = UnityEngine.Random.Range(0.35f, 0.5f) * fanRatio;
            var endPoints = (points - startPoint) - 1;       

            for (var i = 0; i < endPoints; i++)
            {
                // With points 4, fanRatio 1, startPoint 2, startDelta 0.4 and endDelta 0.4: rising
                // 0.6 and about 0.8, then 1, then one falling value between 0.6 and 0.68.
                this.SteppedRatios.Add(1f - (((i + 1) * endDelta * UnityEngine.Random.Range(0.8f, 1f)) / endPoints));
            }
        }

        /// <summary>
        /// Returns the next side count above sides that has at least one variant, skipping counts
        /// PolyTypeCount gives 0.
        /// </summary>
        private int IncrementSides(int sides)
        {
            sides++;

            while (this.PolyTypeCount(sides) == 0)
            {
                sides++;
            }

            return sides;
        }

        private bool IsPrime(int number)
        {
            var limit = Mathf.FloorToInt(Mathf.Sqrt(number));

            for (var i = 2; i <= limit; i++)
            {
                if (number % i == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps StartLevel to a shape. A custom level takes its own poly; otherwise side counts are
        /// walked upward from StartSides, each contributing PolyTypeCount levels, until the running
        /// total reaches StartLevel.
        /// </summary>
        private void SetPolyTypeForLevel()
        {
            if (this.CurrentSettings.EnableCustomPolys && this.CustomPolys.QAny(p => p.Level == this.StartLevel))
            {
                this.CurrentPolyType = PolyType.CustomPoly;
            }
            else
            {
                // Start with poly sides lower by 1, since increment is done at the front
                var target = this.CurrentSettings.StartSides - 1;

                var levelsCompleted = 0;

                // Lower levels taken by custom polys are counted as already played, since they
                // occupy level numbers.
                if (this.CurrentSettings.EnableCustomPolys)
                {
                    levelsCompleted += this.CustomPolys.QCount(p => p.Level < this.StartLevel);
                }

                // With StartSides 3, PolygramStart 6, SteppedPolygramStart 9 and no custom polys,
                // sides 3, 4, 5 and 6 each have one variant, so StartLevel 4 stops at target 6
                // with levelsCompleted 4.
                while (this.StartLevel > levelsCompleted)
                {
                    target = this.IncrementSides(target);

                    levelsCompleted += this.PolyTypeCount(target);
                }

                this.Sides = target;
                // Offset from the end of this side count's block: StartLevel 4 with
                // levelsCompleted 4 gives index 0. The lowest level in a block gets the last
                // PolyTypes entry and the highest gets the first, the reverse of Endless order.
                this.variantIndex = levelsCompleted - this.StartLevel;

                this.BuildPolyTypes();

                this.CurrentPolyType = this.PolyTypes[this.variantIndex];
            }
        }

        /// <summary>
        /// Counts the variants BuildPolyTypes would list for sides without building them; each term
        /// must equal the number of types the matching block there adds, or level numbers and
        /// PolyTypes indices fall out of step.
        /// </summary>
        private int PolyTypeCount(int sides)
        {
            var count = 0;

            if (sides % 2 == 0 && sides >= this.PolygramStart)
            {
                count++;
            }

            if (sides % 3 == 0 && sides >= this.SteppedPolygramStart)
            {
                count++;
            }

            if (sides % 4 == 0 && sides >= this.SteppedPolygramStart)
            {
                count += 2;
            }

            if (sides % 5 == 0 && sides >= this.SteppedPolygramStart)
            {
                count += 2;
            }

            // Six- to twelve-stepped variants need more than three tiles per step: multiples of 6
            // qualify from 24, of 7 from 28, up to multiples of 12 from 48.
            if (sides % 6 == 0 && sides / 6f > 3)
            {
                count += 3;
            }

            if (sides % 7 == 0 && sides / 7f > 3)
            {
                count += 3;
            }

            if (sides % 8 == 0 && sides / 8f > 3)
            {
                count += 3;
            }

            if (sides % 9 == 0 && sides / 9f > 3)
            {
                count += 4;
            }

            if (sides % 10 == 0 && sides / 10f > 3)
            {
                count += 4;
            }

            if (sides % 11 == 0 && sides / 11f > 3)
            {
                count += 4;
            }

            if (sides % 12 == 0 && sides / 12f > 3)
            {
                count += 4;
            }

            // A plain polygon is offered only when nothing else fits and the count is within
            // MaxPolygonSides; a count with neither is worth 0. For 12 sides with PolygramStart 6
            // and SteppedPolygramStart 9 the total is 1 + 1 + 2 = 4.
            if (count == 0 && sides <= this.CurrentSettings.MaxPolygonSides)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Lists the variants for Sides in a fixed order; Endless plays them front to back and
        /// Levels indexes them from SetPolyTypeForLevel.
        /// </summary>
        private void BuildPolyTypes()
        {
            this.PolyTypes.Clear();

            if (this.Sides % 2 == 0 && this.Sides >= this.PolygramStart)
            {
                this.PolyTypes.Add(PolyType.Polygram);
            }

            if (this.Sides % 3 == 0 && this.Sides >= this.SteppedPolygramStart)
            {
                this.PolyTypes.Add(PolyType.ThreeSteppedPolygram);
            }

            if (this.Sides % 4 == 0 && this.Sides >= this.SteppedPolygramStart)
            {
                this.PolyTypes.Add(PolyType.FourSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.FourSteppedStellarPolygram);
            }

            if (this.Sides % 5 == 0 && this.Sides >= this.SteppedPolygramStart)
            {
                this.PolyTypes.Add(PolyType.FiveSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.FiveSteppedStellarPolygram);
            }

            if (this.Sides % 6 == 0 && this.Sides / 6f > 3)
            {
                this.PolyTypes.Add(PolyType.SixSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.SixSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.SixSteppedStellarPolygram);
            }

            if (this.Sides % 7 == 0 && this.Sides / 7f > 3)
            {
                this.PolyTypes.Add(PolyType.SevenSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.SevenSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.SevenSteppedStellarFanPolygram);
            }

            if (this.Sides % 8 == 0 && this.Sides / 8f > 3)
            {
                this.PolyTypes.Add(PolyType.EightSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.EightSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.EightSteppedStellarPolygram);
            }

            if (this.Sides % 9 == 0 && this.Sides / 9f > 3)
            {
                this.PolyTypes.Add(PolyType.NineSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.NineSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.NineSteppedTriFanPolygram);
                this.PolyTypes.Add(PolyType.NineSteppedStellarPolygram);
            }

            if (this.Sides % 10 == 0 && this.Sides / 10f > 3)
            {
                this.PolyTypes.Add(PolyType.TenSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.TenSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.TenSteppedTriFanPolygram);
                this.PolyTypes.Add(PolyType.TenSteppedStellarPolygram);
            }

            if (this.Sides % 11 == 0 && this.Sides / 11f > 3)
            {
                this.PolyTypes.Add(PolyType.ElevenSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.ElevenSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.ElevenSteppedTriFanPolygram);
                this.PolyTypes.Add(PolyType.ElevenSteppedStellarPolygram);
            }

            if (this.Sides % 12 == 0 && this.Sides / 12f > 3)
            {
                this.PolyTypes.Add(PolyType.TwelveSteppedFanPolygram);
                this.PolyTypes.Add(PolyType.TwelveSteppedBiFanPolygram);
                this.PolyTypes.Add(PolyType.TwelveSteppedTriFanPolygram);
                this.PolyTypes.Add(PolyType.TwelveSteppedStellarPolygram);
            }

            // Same fallback rule as PolyTypeCount, so the list is empty only when that count is 0.
            if (this.PolyTypes.Count == 0 && this.Sides <= this.CurrentSettings.MaxPolygonSides)
            {
                this.PolyTypes.Add(PolyType.Polygon);
            }
        }

        /// <summary>
        /// Returns the per-run state to its start for the current mode.
        /// </summary>
        private void ResetPoly()
        {
            // Critical marks belong to a run, so they are dropped here and nowhere else.
            this.CriticalEdges.Clear();

            this.CurrentSettings = LocalDataHelper.GameMode == GameMode.Endless ? this.EndlessSettings : this.LevelsSettings;
            this.EdgesHit = 0;
            this.firstHitTime = -1f;

            // Each run starts at the mode's DefaultScale; DoReset animates the transform to it.
            this.scale = this.CurrentSettings.DefaultScale;

            if (LocalDataHelper.GameMode == GameMode.Endless)
            {
                // Endless opens on a plain polygon of StartSides with an empty variant list and
                // the slowest factor.
                this.CurrentPolyType = PolyType.Polygon;
                this.Sides = this.CurrentSettings.StartSides;
                this.Level = 1;
                this.Score = 0;
                this.totalEdgesHit = 0;
                this.SpeedBoostHits = 0;
                this.Streak = 0;
                this.HitStreak = 0;
                this.streakRegen = 0;
                this.LevelStreak = true;
                this.PolyTypes.Clear();
                this.variantIndex = 0;
                this.RotationSpeedFactor = this.CurrentSettings.RotationFactorMin;
            }
            else
            {
                // Each Levels reset counts as an attempt toward the retry offer in Defeat.
                this.attemptsSinceRetry++;

                this.SetPolyTypeForLevel();
                this.RotationSpeedFactor = UnityEngine.Random.Range(this.CurrentSettings.RotationFactorMin, this.CurrentSettings.RotationFactorMax);
            }
        }

        /// <summary>
        /// Rebuilds the poly for a new run: state and shape first, then a half-second spin-in while
        /// it grows, then edges and GameSetupComplete.
        /// </summary>
        private System.Collections.IEnumerator DoReset()
        {
            // Started is set before anything is built, while edges are laid only at the end.
            this.GameState = GameState.Started;

            this.ResetPoly();

            // Undoes Destroy's tilt, the drag pitch and any custom offset, but keeps the current
            // yaw so the spin does not jump.
            this.Pivot.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            this.transform.localRotation = Quaternion.Euler(0, this.transform.localRotation.eulerAngles.y, 0);
            this.transform.localPosition = Vector3.zero;

            // Grows the transform from its current scale, zero after Awake, Destroy or Collapse,
            // to the run's scale.
            this.StartCoroutine(this.Scale(this.scale, 0.5f));

            this.BuildCurrentPoly();

            // Shader radius values for play; Destroy raises both to 0.25 for the defeated view.
            this.Renderer.material.SetFloat("_Radius", 0.15f);
            this.Renderer.material.SetFloat("_RadiusBottom", 0.15f);

            EventManager.Global.Fire(EventType.OnReset);

            // A full collection runs here, during the transition, before play begins.
            GC.Collect();

            var time = 0f;
            var duration = 0.5f;

            while (time < duration)
            {
                time += Time.deltaTime;

                // The spin-in override eases from -1000 to 0; the clamped lerp reaches exactly 0
                // on the last frame, handing back to the computed speed.
                this.rotationSpeed = Mathf.Lerp(-1000f, 0, time / duration);

                yield return null;
            }

            // Edges appear only after the spin-in, so for a custom poly CurrentSides stays 0 until
            // here.
            this.BuildEdges();

            EventManager.Global.Fire(EventType.GameSetupComplete);
        }

        /// <summary>
        /// Sets edge thickness for the target scale at once, then lerps the transform's scale from
        /// its current value to target over duration seconds of scaled time; a target of 0 leaves
        /// edge thickness unchanged.
        /// </summary>
        private System.Collections.IEnumerator Scale(float target, float duration = 0.15f)
        {
            var targetVector = target * Vector3.one;
            var start = this.transform.localScale;

            var time = 0f;

            if(target > 0)
            { 
                for(var i = 0; i < this.Edges.Count; i++)
                {
                    this.Edges[i].transform.localScale = this.Edges[i].transform.localScale.X(this.EdgeThickness(target));
                }
            }

            // The clamped lerp lands exactly on target on the final frame.
            while (time < duration)
            {
                time += Time.deltaTime;

                this.transform.localScale = Vector3.Lerp(start, targetVector, time / duration);

                yield return null;
            }
        }

        /// <summary>
        /// Scales edges from initial to target while applying rotation
        /// </summary>
        private System.Collections.IEnumerator ScaleEdge(float target, bool shouldRotate, float duration)
        {
            var targetScale = target * Vector3.one;
            var start = this.EdgeContainer.transform.localScale.x;
            // The container never grows past 3: from 1, target 2.5 gives 2.5, and from 2, target 2
            // gives 3.
            var end = Mathf.Min(3f, start * target);

            var time = 0f;

            var spin = this.LevelStreak;
            var rotation = this.EdgeContainer.transform.localRotation.eulerAngles;

            while (time < duration)
            {
                time += Time.deltaTime;

                if (shouldRotate)
                {
                    rotation += Time.deltaTime * this.LevelStreakRotateSpeed * Vector3.right;

                    this.EdgeContainer.transform.localRotation = Quaternion.Euler(rotation);
                }

                this.EdgeContainer.transform.localScale = MathfExtensions.EaseOut(start, end, time / duration, 2f) * Vector3.one;

                yield return null;
            }

            // Ends at unit scale whatever the eased value reached.
            this.EdgeContainer.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Declining the retry finishes the defeat that Defeat left pending: the prompt is hidden,
        /// then the usual Destroy runs.
        /// </summary>
        private System.Collections.IEnumerator RetryReject()
        {
            yield return PromptOverlay.Instance.DoHide();

            yield return this.Destroy();
        }

        /// <summary>
        /// Stops the tracked Defeat coroutine, if any, and clears the handle.
        /// </summary>
        private void StopDefeat()
        {
            if (null != this.DefeatCoroutine)
            {
                this.StopCoroutine(this.DefeatCoroutine);
                this.DefeatCoroutine = null;
            }
        }

        /// <summary>
        /// Ends a run. Endless goes straight to Destroy; Levels shakes the poly and then either
        /// keeps it alive for a retry or destroys it.
        /// </summary>
        private System.Collections.IEnumerator Defeat(Edge edge)
        {
            this.GameState = GameState.Stopped;

            EventManager.Global.Fire(EventType.OnGameDefeat);

            if (LocalDataHelper.GameMode == GameMode.Levels)
            {
                this.LosingStreak++;
                edge.SetKiller();
                
                yield return this.Shake();

                this.Pivot.transform.localPosition = Vector3.zero;

                // The retry is offered only after more than AttemptsBeforeRetry resets since the
                // last one, with enough of this shape's sides hit, and only when the ad call
                // returns true; the conditions short-circuit, so the ad is not requested
                // otherwise.
                if (this.attemptsSinceRetry > Constants.Polygon.AttemptsBeforeRetry && this.EdgesHit >= Constants.Polygon.CompletitionForRetry * this.CurrentSides && AdsManager.Instance.ShowIncentivisedAd())
                {
                    // The coroutine ends here with edges still in place, waiting for GameCrash to
                    // resume or RetryReject to destroy.
                    this.KillerEdge = edge;
                    this.attemptsSinceRetry = 0;
                }
                else
                {
                    yield return this.Destroy();
                }
            }
            else
            {
                yield return this.Destroy();
            }
        }

        /// <summary>
        /// Decommissions this poly, cleaning up and removing any resources used
        /// </summary>
        private System.Collections.IEnumerator Destroy()
        {
            // Edges go back to the pool and the list is emptied before the zoom, so later Scale
            // calls find none.
            EventManager.Global.Fire(EventType.ActionGameReleaseBullets);

            for (var i = 0; i < this.Edges.Count; i++)
            {
                this.Edges[i].Deactivate();
            }

            this.Edges.Clear();

            // Shrinks to nothing first, then zooms back in below.
            yield return this.Scale(0, 0.15f);

            this.Renderer.material.SetFloat("_Radius", 0.25f);
            this.Renderer.material.SetFloat("_RadiusBottom", 0.25f);

            // Fast spin override that slows to 60 in the second phase and stays there.
            this.rotationSpeed = 1000f;

            var time = 0f;
            var duration = 0.5f;

            var rotationStart = Quaternion.Euler(-90, 0, 0);
            var rotationEnd = Quaternion.Euler(-30, 0, 0);

            // Custom shapes carry their own pose adjustments for the defeated view; DoReset zeroes
            // the position again.
            if (this.CurrentPolyType == PolyType.CustomPoly)
            {
                this.transform.localRotation = Quaternion.Euler(this.CustomPoly.DestroyRotateOffset + this.transform.localRotation.eulerAngles);
                this.transform.localPosition = this.CustomPoly.DestroyPositionOffset;
            }

            while (time < duration)
            {
                time += Time.deltaTime;

                // Final scale is 2 / Radius so the shown size does not depend on the shape: radius
                // 0.5 ends at scale 4, radius 1 at 2.
                this.transform.localScale = Mathf.Lerp(0f, 2f / this.Radius, time / duration) * Vector3.one;
                // The pivot tilts from -90 to -30 degrees.
                this.Pivot.transform.localRotation = Quaternion.Lerp(rotationStart, rotationEnd, time / duration);

                yield return null;
            }

            // Input handlers become active from here, while the spin is still slowing.
            this.GameState = GameState.Defeated;

            time = 0f;
            duration = 1f;

            while (time < duration)
            {
                time += Time.deltaTime;

                this.rotationSpeed = Mathf.Lerp(1000f, 60f, time / duration);

                yield return null;
            }

            // Matches the drag pitch to the pivot's -30 degree tilt.
            this.pivotMoveRotation = -30f;
        }

        private void StopSpin()
        {
            if (null != this.SpinCoroutine)
            {
                this.StopCoroutine(this.SpinCoroutine);

                this.SpinCoroutine = null;
            }
        }

        /// <summary>
        /// Lerps the override speed from from to to; the value reached at the end stays in force.
        /// </summary>
        private System.Collections.IEnumerator Spin(float from, float to, float duration)
        {
            var time = 0f;

            while (time < duration)
            {
                time += Time.deltaTime;

                this.rotationSpeed = Mathf.Lerp(from, to, time / duration);

                yield return null;
            }
        }

        /// <summary>
        /// Slows the game clock, then jiggles the pivot sideways and shrinks the poly in
        /// DeathShakeIterations passes of DeathShakeInterval scaled seconds each; because
        /// Time.deltaTime is scaled, a time scale of 0.5 doubles the real duration.
        /// </summary>
        protected System.Collections.IEnumerator Shake()
        {
            Time.timeScale = this.DeathShakeTimeScale;

            var iterations = 0;
            var positionDirection = -1f;

            while (iterations < this.DeathShakeIterations)
            {
                var time = 0f;
                var start = this.Pivot.transform.localPosition;

                // Direction flips each pass, starting positive.
                positionDirection *= -1;

                // Each pass moves on from where the last ended, with amplitude falling from the
                // full delta toward a tenth: with 4 iterations the factors are 1, 0.775, 0.55 and
                // 0.325.
                var end = start + (positionDirection * this.DeathShakePositionDelta * Mathf.Lerp(1, 0.1f, iterations / this.DeathShakeIterations) * Vector3.right);
                var startScale = this.transform.localScale;
                // Shrinking is cumulative, DeathShakeScaleDelta per pass; GameCrash adds the total
                // back.
                var endScale = this.transform.localScale - (this.DeathShakeScaleDelta * Vector3.one);

                while (time < this.DeathShakeInterval)
                {
                    time += Time.deltaTime;

                    this.Pivot.transform.localPosition = Vector3.Lerp(start, end, time / this.DeathShakeInterval);
                    this.transform.localScale = Vector3.Lerp(startScale, endScale, time / this.DeathShakeInterval);

                    yield return null;
                }

                iterations++;
            }

            // The offset is cleared and the normal clock restored once the shake is over.
            this.Pivot.transform.localPosition = Vector3.zero;

            Time.timeScale = 1;
        }

        /// <summary>
        /// Records a successful hit on edge. Levels mode only counts sides toward completion and
        /// picks a cue; Endless also tracks score, streaks, speed boost, critical sides and streak
        /// regrowth.
        /// </summary>
        protected void EdgeHit(Edge edge)
        {
            // Set timer for streak completion
            if (this.firstHitTime < 0f)
            {
                // Only the first hit after a reset or level-up sets the time, with -1 as the unset
                // marker.
                this.firstHitTime = Time.time;
            }

            if (LocalDataHelper.GameMode == GameMode.Levels)
            {

                this.EdgesHit++;

                // Level completed
                if (this.EdgesHit >= this.CurrentSides)
                {
                    // Slow-motion and sound cues fire only for hits whose bullet has ShooterIndex
                    // 1; the level-up sound and the level-up itself happen for any shooter.
                    if(edge.HitBullet.ShooterIndex == 1)
                    {
                        EventManager.Global.Fire(EventType.ActionGameSlowMotion);
                    }

                    EventManager.Global.Fire(EventType.SfxLevelUp);

                    this.StartCoroutine(this.LevelUp());
                }
                // Warning for completion
                else if ((this.CurrentSides >= 10 && this.CurrentSides - this.EdgesHit < 5) || (this.CurrentSides < 10 && this.EdgesHit > this.CurrentSides * 0.66f))
                {
                    // Warning band: with 10 or more sides, fewer than 5 left, so 12 sides warn at
                    // hits 8 to 11; with fewer sides, more than 66 percent hit, so 6 sides warn at
                    // hits 4 and 5.
                    if (edge.HitBullet.ShooterIndex == 1)
                    {
                        EventManager.Global.Fire(EventType.ActionGameWarn);
                    }
                }
                // Standard interaction
                else if (edge.HitBullet.ShooterIndex == 1)
                {
                    EventManager.Global.Fire(EventType.SfxPolyHit);
                }
            }
            else
            {
                this.totalEdgesHit++;

                // Score follows the best total: after 5 hits and one degeneration, the next hit
                // brings the total back to 5 without an event, and the one after scores 6.
                if (this.totalEdgesHit > this.Score)
                {
                    this.Score = this.totalEdgesHit;

                    EventManager.Global.Fire(EventType.ActionGameScore);
                }

                this.EdgesHit++;
                this.Streak++;
                this.HitStreak++;
                this.SpeedBoostHits++;

                if (this.CurrentSettings.Deathmode == Deathmode.CriticalEdge)
                {
                    // A hit restores a critical side, so its index is no longer pending.
                    this.CriticalEdges.QRemove(this.Edges.QIndexOf(edge));
                }

                // Level completed
                if (this.EdgesHit + this.CriticalEdges.Count >= this.CurrentSides)
                {                
                    // Critical sides count as done: with 8 sides, 6 hits plus 2 critical sides
                    // complete the level.
                    this.StartCoroutine(this.LevelUp());
                }

                // Exact equality plays the streak sounds once, on the hit that reaches the
                // threshold.
                if (this.Streak == this.CurrentSettings.RegenerateStreak)
                {
                    EventManager.Global.Fire(EventType.SfxLevelUp);
                    EventManager.Global.Fire(EventType.SfxStreak);
                }

                // Streak regeneration
                if (this.Streak >= this.CurrentSettings.RegenerateStreak)
                {
                    // Completion and scaling are both enabled
                    if (this.scale < this.CurrentSettings.MaxScale)
                    {
                        // Growth lerps from StreakRegenerateFactor toward
                        // MaxStreakRegenerateFactor by the fraction of sides hit and is capped at
                        // MaxScale; on the hit that finishes a level LevelUp has already zeroed
                        // EdgesHit, so that hit uses StreakRegenerateFactor.
                        this.scale = Mathf.Min(this.CurrentSettings.MaxScale, this.scale + Mathf.Lerp(this.CurrentSettings.StreakRegenerateFactor, this.CurrentSettings.MaxStreakRegenerateFactor, (float)this.EdgesHit / this.CurrentSides));
                        this.StartCoroutine(this.Scale(this.scale, 0.15f));

                        EventManager.Global.Fire(EventType.SfxStreakRegenerate);
                    }
                    else
                    {
                        EventManager.Global.Fire(EventType.SfxPolyHit);
                    }

                    // Each hit past the threshold is a regeneration: with RegenerateStreak 5 and
                    // MaxStreakRegen 3, hits 5, 6 and 7 regrow and hit 7 starts the streak over.
                    this.streakRegen++;

                    // Reset streak
                    if (this.streakRegen >= this.CurrentSettings.MaxStreakRegen)
                    {
                        EventManager.Global.Fire(EventType.ActionGameFullFlash);

                        this.streakRegen = 0;
                        this.Streak = 0;
                    }
                }
                // Warning for streak regen
                else if (this.CurrentSettings.RegenerateStreak - this.Streak <= 5 && this.scale < this.CurrentSettings.MaxScale)
                {
                    // Warns during the last five hits before a streak, only while growth is still
                    // possible.
                    EventManager.Global.Fire(EventType.ActionGameWarn);
                }
                // Standard interaction
                else
                {
                    EventManager.Global.Fire(EventType.SfxPolyHit);
                }
            }
        }

        /// <summary>
        /// Handles a side that degenerated. Instant mode, or a critical side in CriticalEdge mode,
        /// ends the run; otherwise the hit is taken back, every streak ends and the poly shrinks,
        /// which can be fatal in NoMoreEdges mode.
        /// </summary>
        protected void Degenerate(Edge edge)
        {
            // Defeat mechanism - Instant
            if (this.CurrentSettings.Deathmode == Deathmode.Instant || (this.CurrentSettings.Deathmode == Deathmode.CriticalEdge && edge.Critical))
            {
                this.DefeatCoroutine = this.StartCoroutine(this.Defeat(edge));
            }
            // Other defeat mechanisms
            else
            {
                // Streak was completed, but not because of level
                if (this.Streak >= this.CurrentSettings.RegenerateStreak)
                {
                    // The flash marks the loss of a streak that had already reached the
                    // regeneration threshold.
                    EventManager.Global.Fire(EventType.ActionGameFullFlash);
                }

                // Set this edge as critical
                if (this.CurrentSettings.Deathmode == Deathmode.CriticalEdge)
                {
                    // Remembered by index; BuildEdges marks that slot critical on the next layout,
                    // and a later hit on it removes it.
                    this.CriticalEdges.Add(this.Edges.QIndexOf(edge));
                }

                // Takes back one hit from both the run total and this level's count.
                this.totalEdgesHit--;
                this.EdgesHit--;
                this.Streak = 0;
                this.HitStreak = 0;
                this.LevelStreak = false;
                this.streakRegen = 0;

                // Remove speed boost if passed a given threshold
                if (this.SpeedBoostHits > this.CurrentSettings.SpeedResetHits)
                {
                    // Small speed boosts survive a degeneration; only a boost above SpeedResetHits
                    // hits is dropped.
                    this.SpeedBoostHits = 0;
                }

                // The shrink lerps from MaxDegenerateFactor toward DegenerateFactor as more sides
                // are hit, floored at MinScale; once scale sits at MinScale, further degenerations
                // neither shrink nor defeat.
                if (this.scale > this.CurrentSettings.MinScale)
                {
                    // Degeneration is enabled, update the scale
                    this.scale = Mathf.Max(this.CurrentSettings.MinScale, this.scale - Mathf.Lerp(this.CurrentSettings.MaxDegenerateFactor, this.CurrentSettings.DegenerateFactor, (float)this.EdgesHit / this.CurrentSides));

                    // Poly is destroyed because there is no more edges and degeneration is slated to exceed 0
                    if (this.CurrentSettings.Deathmode == Deathmode.NoMoreEdges && this.scale <= this.CurrentSettings.MinScale)
                    {
                        // In NoMoreEdges mode the degeneration that brings the scale down to
                        // MinScale is fatal.
                        this.DefeatCoroutine = this.StartCoroutine(this.Defeat(edge));
                    }
                    else
                    {
                        this.StartCoroutine(this.Scale(this.scale, 0.15f));

                        EventManager.Global.Fire(EventType.SfxDegenerate);
                    }
                }
            }
        }

        /// <summary>
        /// Defeated-view drag: cancels the spins, tilts the pivot by the vertical swipe and yaws
        /// the poly by the horizontal one, then records the yaw rate in degrees per second for
        /// OnTouchEnd.
        /// </summary>
        protected void OnMove(SwipeGestureData touchData)
        {
            if (this.GameState == GameState.Defeated)
            {
                this.StopSpin();
                this.StopRotate();
                this.StopDefeat();

                // Update pivot up/down rot
                this.pivotMoveRotation += this.DegreePerScreenPercentage.y * touchData.NormalizedSwipeDelta.y;
                this.Pivot.transform.localRotation = Quaternion.Euler(this.pivotMoveRotation * Vector3.right);

                // Update level left/right spin
                this.transform.localRotation = Quaternion.Euler(this.transform.localRotation.eulerAngles + this.DegreePerScreenPercentage.x * touchData.NormalizedSwipeDelta.x * Vector3.down);

                // Updated from input
                this.touchMoveVelocity = (this.DegreePerScreenPercentage.x * touchData.NormalizedSwipeDelta.x) / Time.deltaTime;
            }
        }

        protected void OnTouchEnd()
        {
            if (this.GameState == GameState.Defeated)
            {
                // A release faster than 60 degrees per second flings the poly; slower releases
                // leave it where the drag put it, since OnMove stopped Rotate.
                var absoluteVelocity = Mathf.Abs(this.touchMoveVelocity);

                if (absoluteVelocity > 60)
                {
                    // sign is +1 or -1; the speed exceeds 60 here, so the divisor is never zero.
                    var sign = absoluteVelocity / this.touchMoveVelocity;
                    // Negated because the drag yawed about Vector3.down while Rotate turns about
                    // Vector3.up, so the fling continues the drag's direction; clamped to 1000
                    // either way.
                    var inertiaSpeed = Mathf.Clamp(-1 * this.touchMoveVelocity, -1000, 1000);

                    this.StopRotate();
                    this.StopSpin();
                    this.RotateCoroutine = this.StartCoroutine(this.Rotate());
                    // Decays to 60 degrees per second in the fling direction over 0.25 to 2
                    // seconds by release speed: a 500 degrees per second release starts at -500
                    // and settles at -60 after 1.125 s.
                    this.SpinCoroutine = this.StartCoroutine(this.Spin(inertiaSpeed, sign * -60, Mathf.Lerp(0.25f, 2f, absoluteVelocity / 1000f)));
                }
            }
        }

        /// <summary>
        /// Starts a new run on GameStart.
        /// </summary>
        protected void Restart()
        {
            EventManager.Global.Fire(EventType.ActionGameLoader);
            this.StartCoroutine(this.DoReset());
        }

        /// <summary>
        /// Tap-out animation: shrinks the poly to nothing while the spin swings from 60 toward
        /// -1000, then fires the overlay reset. The override is only updated in the first half, so
        /// it stops near lerp(60, -1000, 0.5) = -470 and stays there until DoReset overrides it.
        /// </summary>
        protected System.Collections.IEnumerator Collapse()
        {
            this.GameState = GameState.Collapsed;

            EventManager.Global.Fire(EventType.ActionGameStartCollapse);

            // OnTap stopped the rotation, so a fresh Rotate carries the collapse spin.
            this.StopRotate();
            this.RotateCoroutine = this.StartCoroutine(this.Rotate());
            this.RotationSpeedFactor = this.CurrentSettings.RotationFactorMin;

            this.StartCoroutine(this.Scale(0f, 0.5f));

            var time = 0f;
            var duration = 0.5f;

            while (time < duration)
            {
                time += Time.deltaTime;

                if (time < duration / 2f)
                { 
                    this.rotationSpeed = Mathf.Lerp(60f, -1000f, time / duration);
                }

                yield return null;
            }

            EventManager.Global.Fire(EventType.UIGameOverlayReset);
        }

        /// <summary>
        /// Tapping the defeated view collapses it; the state leaves Defeated before the coroutine
        /// starts, so a second tap is ignored.
        /// </summary>
        public void OnTap()
        {
            if (this.GameState == GameState.Defeated)
            {
                this.GameState = GameState.Collapsed;

                this.StopDefeat();
                this.StopSpin();
                this.StopRotate();

                this.StartCoroutine(this.Collapse());
            }
        }
    }
}
