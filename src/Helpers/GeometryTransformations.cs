/*
 * Rebuilds polygon and multipolygon geometries through the given factory so that each ring ends on
 * its first coordinate, while points and any other geometry type are returned untouched. For each
 * polygon the exterior ring and every interior ring go through the same close-then-rebuild steps,
 * and then a new polygon is made from them. The same steps run for every polygon of a
 * multipolygon, and the results are gathered into a new multipolygon. Polygons whose rings are
 * already closed are still rebuilt by gf.
 */
using GeoAPI.Geometries;

namespace ZenreVik.Helpers
{
    class GeometryTransformations
    {
        /// <summary>
        /// Make geometries valid. GeoAPI.Geometries by definition need to be closed.
        /// </summary>
        public static IGeometry MakeValid(IGeometry geometry, IGeometryFactory gf)
        {
            // Do something special for points...
            if (geometry is IPoint)
            {
                // A point has no rings to close.
                return geometry;
            }

            //If the geometry is a Polygon then make sure it is closed
            if (geometry is IPolygon)
            {
                var g = (IPolygon)geometry;
                var exteriorRing = g.ExteriorRing;
                var holeList = new ILinearRing[g.NumInteriorRings];

                // The ring is closed by overwriting its last coordinate with a copy of the first,
                // not by appending one, so the coordinate count stays the same: A,B,C,D becomes
                // A,B,C,A. The source coordinates are copied first so the input geometry is not
                // changed.
                if (exteriorRing.Coordinates[0] != exteriorRing.Coordinates[exteriorRing.Coordinates.Length - 1])
                {
                    var coords = new Coordinate[exteriorRing.Coordinates.Length];
                    exteriorRing.Coordinates.CopyTo(coords, 0);
                    coords[coords.Length - 1] = new Coordinate(coords[0]);

                    exteriorRing = gf.CreateLineString(coords);
                }

                // Interior rings are closed the same way, and each goes into holeList at the index
                // it had, so the order of the holes is kept.
                for (var i = 0; i < g.NumInteriorRings; i++)
                {
                    var inner = g.InteriorRings[i];

                    if (inner.Coordinates[0] != inner.Coordinates[inner.Coordinates.Length - 1])
                    {
                        var coords = new Coordinate[inner.Coordinates.Length];
                        inner.Coordinates.CopyTo(coords, 0);
                        coords[coords.Length - 1] = new Coordinate(coords[0]);

                        inner = gf.CreateLineString(coords);
                    }

                    // The ring is converted to a linear ring from its coordinates, closed or not
                    // as the check above left them.
                    holeList[i] = gf.CreateLinearRing(inner.Coordinates);
                }

                // The original input is replaced only by this new polygon, which is built by gf
                // from the closed exterior ring and the holes.
                geometry = gf.CreatePolygon(gf.CreateLinearRing(exteriorRing.Coordinates), holeList);
                return geometry;
            }

            // Do MultiPolygons
            if (geometry is IMultiPolygon)
            {
                var polygons = new IPolygon[geometry.NumGeometries];

                // Each member is cast to IPolygon and repaired with the same steps as the
                // single-polygon branch; polygons[i] keeps its member's position.
                for (var i = 0; i < geometry.NumGeometries; i++)
                {

                    var g = (IPolygon)geometry.GetGeometryN(i);
                    var exteriorRing = g.ExteriorRing;
                    var holeList = new ILinearRing[g.NumInteriorRings];

                    if (exteriorRing.Coordinates[0] != exteriorRing.Coordinates[exteriorRing.Coordinates.Length - 1])
                    {
                        var coords = new Coordinate[exteriorRing.Coordinates.Length];
                        exteriorRing.Coordinates.CopyTo(coords, 0);
                        coords[coords.Length - 1] = new Coordinate(coords[0]);

                        exteriorRing = gf.CreateLineString(coords);
                    }

                    for (var j = 0; j < g.NumInteriorRings; j++)
                    {
                        var innerRing = g.InteriorRings[j];

                        if (innerRing.Coordinates[0] != innerRing.Coordinates[innerRing.Coordinates.Length - 1])
                        {
                            var coords = new Coordinate[innerRing.Coordinates.Length];
                            innerRing.Coordinates.CopyTo(coords, 0);
                            coords[coords.Length - 1] = new Coordinate(coords[0]);

                            innerRing = gf.CreateLineString(coords);
                        }

                        holeList[j] = gf.CreateLinearRing(innerRing.Coordinates);
                    }
                    polygons[i] = gf.CreatePolygon(gf.CreateLinearRing(exteriorRing.Coordinates), holeList);
                }

                geometry = gf.CreateMultiPolygon(polygons);
                return geometry;
            }

            // Line strings, collections and other types reach this point unchanged.
            return geometry;
        }
    }
}
