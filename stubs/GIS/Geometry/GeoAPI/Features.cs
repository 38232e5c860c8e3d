// Stand-in for GeoAPI 1.x (SharpMap features branch): GeoAPI.Features.
using System.Collections.Generic;
using GeoAPI.Geometries;

namespace GeoAPI.Features
{
    public interface IFeature
    {
        IFeatureFactory Factory { get; }
        IGeometry Geometry { get; set; }
        IFeatureAttributes Attributes { get; }
        bool IsNull(string name);
    }

    public interface IFeatureAttributes
    {
        object this[string name] { get; set; }
    }

    public interface IFeatureFactory
    {
        IFeature Create(IGeometry geometry);
    }

    public interface IFeatureCollection : IEnumerable<IFeature> { }
}
