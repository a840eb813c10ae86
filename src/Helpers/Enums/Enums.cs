/*
 * Enumerations shared by the managers and components. GameMode has explicit values because it is
 * stored as a number; the others rely on their declaration order.
 */
namespace Galbetro.Helpers.Enums
{
    /// <summary>
    /// Stored as an int in LocalDataHelper, whose default 1 means Levels.
    /// </summary>
    public enum GameMode
    {
        /// <summary>
        /// Fixed values, so the stored int keeps its meaning even if the members are reordered.
        /// </summary>
        Endless = 0,
        Levels = 1
    }

    public enum GameState
    {
        /// <summary>
        /// Program's state command reads the facing edge only in Started.
        /// </summary>
        Stopped,
        Started,
        Transition,
        Defeated,
        Collapsed
    }

    public enum AdType
    {
        Interstitial,
        Incentivised
    }

    public enum Deathmode
    {
        Instant,
        CriticalEdge,
        NoMoreEdges
    }

    public enum PoolableType
    {
        /// <summary>
        /// Its value, 0, indexes ComponentManager.Prefabs, and that list holds only the edge prefab
        /// GameManager supplies.
        /// </summary>
        Edge
    }

    public enum Languages
    {
        English
    }

    public enum PolyType
    {
        /// <summary>
        /// Declaration order sets each value, so inserting a member shifts the numbers of all later
        /// ones.
        /// </summary>
        Polygon,
        CustomPoly,
        Polygram,
        ThreeSteppedPolygram,
        FourSteppedFanPolygram,
        FourSteppedStellarPolygram,
        FiveSteppedFanPolygram,
        FiveSteppedStellarPolygram,
        SixSteppedFanPolygram,
        SixSteppedBiFanPolygram,
        SixSteppedStellarPolygram,
        SevenSteppedFanPolygram,
        SevenSteppedBiFanPolygram,
        SevenSteppedStellarFanPolygram,
        EightSteppedFanPolygram,
        EightSteppedBiFanPolygram,
        EightSteppedStellarPolygram,
        NineSteppedFanPolygram,
        NineSteppedBiFanPolygram,
        NineSteppedTriFanPolygram,
        NineSteppedStellarPolygram,
        TenSteppedFanPolygram,
        TenSteppedBiFanPolygram,
        TenSteppedTriFanPolygram,
        TenSteppedStellarPolygram,
        ElevenSteppedFanPolygram,
        ElevenSteppedBiFanPolygram,
        ElevenSteppedTriFanPolygram,
        ElevenSteppedStellarPolygram,
        TwelveSteppedFanPolygram,
        TwelveSteppedBiFanPolygram,
        TwelveSteppedTriFanPolygram,
        TwelveSteppedStellarPolygram
    }
}
