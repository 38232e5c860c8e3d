/*
 * Names the HERE map styles that can be chosen; each value is its position from 0.
 */
namespace ZenreVik.Layers
{
    public enum HereMapType
    {
        Roads,
        RoadsNight,
        Hybrid,
        Hybrid_No_Label,
        Terrain,
        Terrain_No_Label,
        Satelite,
        Gray,
        Transit,
        Traffic,
        Pedestrian,
        Reduced_Day,
        Reduced_Night,
        Simple,
        Reduced_No_Street
    }
}
