// Stand-in for System.Device.Location.GeoCoordinate, which Mono does not ship: only the members
// that the service calls, with the distance worked out by the haversine formula.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        private const double RadioTierraMetros = 6371000;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>Great-circle distance to other, in metres.</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = Latitude * Math.PI / 180, lat2 = other.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (other.Longitude - Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * RadioTierraMetros * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
