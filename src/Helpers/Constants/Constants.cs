using UnityEngine;

namespace Galbetro.Helpers.Constants
{
    /// <summary>
    /// Shared waits, so coroutines allocate none.
    /// </summary>
    public static class Wait
    {
        public static readonly WaitForSeconds Tenth = new WaitForSeconds(0.1f);
        public static readonly WaitForSeconds Fifth = new WaitForSeconds(0.2f);
        public static readonly WaitForSeconds Half = new WaitForSeconds(0.5f);
        public static readonly WaitForSeconds FourFifth = new WaitForSeconds(0.8f);
    }

    /// <summary>
    /// Parts of the shape names, and the rules for the second chance and Endless.
    /// </summary>
    public static class Polygon
    {
        public const string Stellar = "Stellated ";
        public const string Serratus = "Serrated ";
        public const string Hedron = "hedron";

        /// <summary>
        /// 3 to 20 sides.
        /// </summary>
        public static readonly string[] Singular =
        {
            "Tri", "Tetra", "Penta", "Hexa", "Hepta", "Octa", "Ennea", "Deca", "Hendeca", "Dodeca",
            "Trideca", "Tetradeca", "Pentadeca", "Hexadeca", "Heptadeca", "Octadeca", "Enneadeca", "Icosa"
        };

        /// <summary>
        /// Tens from 20 on.
        /// </summary>
        public static readonly string[] Tens =
        {
            "Icosi", "Triaconta", "Tetraconta", "Pentaconta", "Hexaconta", "Heptaconta", "Octaconta", "Enneaconta"
        };

        /// <summary>
        /// Ones from 1.
        /// </summary>
        public static readonly string[] Ones =
        {
            "hena", "di", "tri", "tetra", "penta", "hexa", "hepta", "octa", "ennea"
        };

        /// <summary>
        /// Levels attempts after which a defeat may offer the second chance.
        /// </summary>
        public const int AttemptsBeforeRetry = 2;

        /// <summary>
        /// Share of the sides that must be hit for the second chance.
        /// </summary>
        public const float CompletitionForRetry = 0.5f;

        public const int EndlessUnlockLevel = 10;
    }

    public static class Colors
    {
        public static readonly Color ClearWhite = new Color(1f, 1f, 1f, 0f);
    }

    /// <summary>
    /// Anchor corners for UIHelper.Anchor.
    /// </summary>
    public static class Anchor
    {
        public static readonly Vector2 TopLeft = new Vector2(0f, 1f);
        public static readonly Vector2 TopRight = new Vector2(1f, 1f);
        public static readonly Vector2 OffLeft = new Vector2(-1f, 1f);
    }
}
