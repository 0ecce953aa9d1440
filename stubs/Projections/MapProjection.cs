// Stand-in for the LANNOLOR.Projections library, which is not part of this project. "NON-UTM"
// (and an empty projection) is a plain local frame, where geographical and projected
// coordinates are the same, as they are in a geographic WKT; a projected WKT is handed to ProjNET.
using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace LANNOLOR.Projections
{
    public class MapProjection
    {
        private readonly MathTransform _toProj;
        private readonly MathTransform _toGeo;

        /// <summary>
        /// The flag is accepted as callers pass it; this stand-in has no use for it.
        /// </summary>
        public MapProjection(string wkt, bool flag)
        {
            if (string.IsNullOrEmpty(wkt) || wkt == "NON-UTM")
            {
                return;
            }

            var projected = new CoordinateSystemFactory().CreateFromWkt(wkt) as ProjectedCoordinateSystem;
            if (projected == null)
            {
                return;
            }

            var transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(projected.GeographicCoordinateSystem, projected);
            _toProj = transform.MathTransform;
            _toGeo = transform.MathTransform.Inverse();
        }

        public void Geo2Proj(double lon, double lat, out double easting, out double northing)
        {
            easting = lon;
            northing = lat;
            if (_toProj != null)
            {
                _toProj.Transform(ref easting, ref northing);
            }
        }

        public void Proj2Geo(double easting, double northing, out double lon, out double lat)
        {
            lon = easting;
            lat = northing;
            if (_toGeo != null)
            {
                _toGeo.Transform(ref lon, ref lat);
            }
        }

        /// <summary>
        /// A rotation from true north (degrees, clockwise) made relative to the projection's north.
        /// </summary>
        public double Geo2ProjRotation(double lon, double lat, double geoRotation)
        {
            return geoRotation + Convergence(lon, lat);
        }

        /// <summary>
        /// A rotation from the projection's north (degrees, clockwise) made relative to true north.
        /// </summary>
        public double Proj2GeoRotation(double easting, double northing, double projRotation)
        {
            double lon, lat;
            Proj2Geo(easting, northing, out lon, out lat);
            return projRotation - Convergence(lon, lat);
        }

        /// <summary>
        /// The angle, clockwise in degrees, from the projection's north to the projected direction
        /// of true north at a point.
        /// </summary>
        private double Convergence(double lon, double lat)
        {
            if (_toProj == null)
            {
                return 0;
            }

            double e1, n1, e2, n2;
            Geo2Proj(lon, lat, out e1, out n1);
            Geo2Proj(lon, lat + 1e-4, out e2, out n2);
            return Math.Atan2(e2 - e1, n2 - n1) * 180.0 / Math.PI;
        }
    }
}
