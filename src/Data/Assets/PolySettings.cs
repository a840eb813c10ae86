/*
 * Tuning values for one game mode, each with its default as the field initializer. GameManager
 * makes two instances: the Levels one keeps every default, and the Endless one changes only the
 * death mode and the starting side count.
 */
using Galbetro.Helpers.Enums;
using UnityEngine;

namespace Galbetro.Data.Assets
{
    /// <summary>
    /// Tuning of one game mode. Rotation speeds are in degrees per second, negative for the
    /// default spin; radii and scales in world units.
    /// </summary>
    public class PolySettings : ScriptableObject
    {
        /// <summary>
        /// Levels keeps Instant; GameManager sets CriticalEdge for Endless.
        /// </summary>
        public Deathmode Deathmode = Deathmode.Instant;

        public int StartSides = 3;
        public int MaxPolygonSides = 12;
        public bool EnableCustomPolys = false;

        public float RadiusMin = 0.5f;
        public float RadiusMax = 1f;
        public float PolygramRadiusCurve = 20f;

        /// <summary>
        /// Because the default spin is negative, Max (-180) has a larger magnitude than Min (-90),
        /// and the cap (-300) is larger again.
        /// </summary>
        public float RotationSpeedMin = -90f;
        public float RotationSpeedMax = -180f;
        public float RotationSpeedMaxCap = -300f;
        public float PolygramRotationCurve = 40f;
        public float DurationPerSideMin = 0.5f;
        public float RotationFactorMin = 0.8f;
        public float RotationFactorMax = 1.2f;

        /// <summary>
        /// Both boosts are negative, so they add speed in the default spin direction rather than
        /// slow it.
        /// </summary>
        public float SpeedBoostPerHit = -1f;
        public float SpeedBoostPerStreak = -2f;
        public int SpeedResetHits = 10;

        public float DefaultScale = 1f;
        public float MinScale = 0.5f;
        public float MaxScale = 1.5f;

        public int RegenerateStreak = 8;
        public int MaxStreakRegen = 5;
        public float StreakRegenerateFactor = 0.02f;
        public float MaxStreakRegenerateFactor = 0.05f;

        /// <summary>
        /// 0 by default, so a plain completion adds nothing, while the streak and perfect-streak
        /// variants add 0.05 and 0.1.
        /// </summary>
        public float CompleteRegenerateFactor = 0f;
        public float StreakCompleteRegenerateFactor = 0.05f;
        public float PerfectStreakCompleteRegenerateFactor = 0.1f;

        public float DegenerateFactor = 0.05f;
        public float MaxDegenerateFactor = 0.15f;
    }
}
