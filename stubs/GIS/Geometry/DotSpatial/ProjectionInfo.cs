// Stand-in for DotSpatial.Projections: ProjectionInfo and its datum, for EPSG 4326, 3857 (900913), 28992 and ESRI .prj text; handed on to ProjNET.
using System;
using ProjNet.CoordinateSystems;

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        private const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433],AUTHORITY[\"EPSG\",\"4326\"]]";

        private const string PseudoMercator = "PROJCS[\"WGS 84 / Pseudo-Mercator\"," + Wgs84 + ",PROJECTION[\"Pseudo-Mercator\"],"
            + "PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",0],PARAMETER[\"scale_factor\",1],PARAMETER[\"false_easting\",0],PARAMETER[\"false_northing\",0],"
            + "UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"3857\"]]";

        private const string RdNew = "PROJCS[\"Amersfoort / RD New\",GEOGCS[\"Amersfoort\",DATUM[\"Amersfoort\",SPHEROID[\"Bessel 1841\",6377397.155,299.1528128],"
            + "TOWGS84[565.417,50.3319,465.552,-0.398957,0.343988,-1.8774,4.0725]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],"
            + "PROJECTION[\"Oblique_Stereographic\"],PARAMETER[\"latitude_of_origin\",52.15616055555555],PARAMETER[\"central_meridian\",5.38763888888889],"
            + "PARAMETER[\"scale_factor\",0.9999079],PARAMETER[\"false_easting\",155000],PARAMETER[\"false_northing\",463000],UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"28992\"]]";

        internal string Wkt;
        private string _proj4;

        public string Name { get; set; }
        public int EpsgCode { get; set; }
        public int AuthorityCode { get; set; }
        public GeographicInfo GeographicInfo { get; set; }

        public static ProjectionInfo FromEpsgCode(int code)
        {
            var p = new ProjectionInfo { EpsgCode = code, AuthorityCode = code };
            switch (code)
            {
                case 4326:
                    p.Load(Wgs84, "+proj=longlat +datum=WGS84 +no_defs");
                    break;
                case 3857:
                case 900913:
                    p.Load(PseudoMercator, "+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +nadgrids=@null +wktext +no_defs");
                    break;
                case 28992:
                    p.Load(RdNew, "+proj=sterea +lat_0=52.15616055555555 +lon_0=5.38763888888889 +k=0.9999079 +x_0=155000 +y_0=463000 +ellps=bessel "
                        + "+towgs84=565.417,50.3319,465.552,-0.398957,0.343988,-1.8774,4.0725 +units=m +no_defs");
                    break;
                default:
                    // Only EPSG 4326, 3857, 900913 and 28992 are known in this stub and any other
                    // code throws NotSupportedException, whereas DotSpatial's FromEpsgCode covers
                    // a large table of EPSG codes.
                    throw new NotSupportedException("EPSG:" + code);
            }
            return p;
        }

        public static ProjectionInfo FromEsriString(string esriString)
        {
            var p = new ProjectionInfo();
            p.ParseEsriString(esriString);
            return p;
        }

        public void ParseEsriString(string esriString)
        {
            Load(esriString.Replace("\"Double_Stereographic\"", "\"Oblique_Stereographic\"").Replace("\"Mercator_Auxiliary_Sphere\"", "\"Pseudo-Mercator\""), null);
        }

        /// <summary>
        /// Gives the fixed proj4 text of the four EPSG cases but null after FromEsriString or
        /// ParseEsriString, unlike DotSpatial, which builds proj4 text from the parsed parameters.
        /// </summary>
        public string ToProj4String() { return _proj4; }

        private void Load(string wkt, string proj4)
        {
            var cs = (CoordinateSystem)Transforms.Parse(wkt);
            Wkt = wkt;
            _proj4 = proj4;
            Name = cs.Name;
            var geog = cs as GeographicCoordinateSystem ?? ((ProjectedCoordinateSystem)cs).GeographicCoordinateSystem;
            GeographicInfo = new GeographicInfo { Datum = new Datum { Name = geog.HorizontalDatum.Name } };
        }
    }

    public class GeographicInfo
    {
        public Datum Datum { get; set; }
    }

    public class Datum
    {
        public string Name { get; set; }
    }

    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = ProjectionInfo.FromEpsgCode(4326);
            }
        }
    }

    public static class ProjCloneableEM
    {
        public static T Copy<T>(this T original)
        {
            return (T)((ICloneable)original).Clone();
        }
    }
}
