namespace Brimevel.TabSecret.Stations
{
    /// <summary>
    /// The kind of a crafting station; ClassificationCache indexes by these values, so they stay 0..2.
    /// </summary>
    internal enum StationKind
    {
        Vanilla = 0,
        Cooking = 1,
        Modded = 2
    }
}
