/*
 * Optional GPS point with a validity check.
 */
using System;

namespace ServiceDefinitions.Server
{
    public class UserLocation
    {
        public double? Latitude { get; }
        public double? Longitude { get; }

        /// <summary>
        /// Valid only when both coordinates are set and strictly inside the ranges, so exactly ±90
        /// or ±180 is invalid. The parameterless constructor yields an invalid location.
        /// </summary>
        public bool IsValid => Latitude.HasValue && Longitude.HasValue
            && Math.Abs(Latitude.Value) < 90.0 && Math.Abs(Longitude.Value) < 180.0;

        public UserLocation() { }
        public UserLocation(double latitude, double longitude)
        {
            Latitude = latitude; Longitude = longitude;
        }
    }
}
