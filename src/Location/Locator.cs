using System;

namespace Location {
    /// <summary>
    /// A base class for location services
    /// </summary>
    public abstract class Locator {
        /// <summary>
        /// Gets a value indicating if the application has permission to access the service
        /// </summary>
        public virtual bool HasPermission {
            get {
                return true;
            }
        }

        /// <summary>
        /// Returns true if the locator service has been started
        /// </summary>
        public virtual bool IsRunning {
            // Private setter: subclasses change it only through the base Start and Stop, so
            // overrides must call them.
            private set;
            get;
        }

        /// <summary>
        /// Gets the current position as known by the service
        /// </summary>
        public abstract Position CurrentPosition {
            get;
        }

        /// <summary>
        /// Gets the sensor status
        /// </summary>
        public abstract SensorStatus Status {
            get;
        }

        /// <summary>
        /// Gets the initial position of the locator
        /// </summary>
        public abstract Position StartPosition {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the locator can provide accurate position data
        ///  (GPS hardware must be initialized)
        /// </summary>
        public abstract Boolean DataIsValid {
            get;
        }

        /// <summary>
        /// Gets the current distance the locator has travelled (in meters)
        /// </summary>
        public abstract double CurrentDistanceTravelled {
            get;
        }

        /// <summary>
        /// Gets the Locator update count
        /// </summary>
        public abstract int UpdateCount {
            get;
        }

        protected Locator() {
        }

        /// <summary>
        /// Starts the service
        /// </summary>
        public virtual void Start() {
            IsRunning = true;
        }

        /// <summary>
        /// Stops the service
        /// </summary>
        public virtual void Stop() {
            IsRunning = false;
        }

        /// <summary>
        /// Calculates distance between points
        /// </summary>
        /// <remarks>
        /// Assume spherical earth for earth radius 6371 km 
        /// </remarks>
        public static double CalcDistanceInMetersBetweenTwoPositions(Position pos1, Position pos2) {
            // Haversine distance on a sphere of 6371 km, with inputs in degrees. One degree of
            // latitude comes to about 111195 m.
            double R = 6371000.0; // metres
            double dLat = ToRadians(pos2.Latitude - pos1.Latitude);
            double dLon = ToRadians(pos2.Longitude - pos1.Longitude);
            double lat1 = ToRadians(pos1.Latitude);

            double lat2 = ToRadians(pos2.Latitude);

            double a = Math.Sin( dLat / 2 ) * Math.Sin( dLat / 2 ) +
                Math.Sin( dLon / 2 ) * Math.Sin( dLon / 2 ) * Math.Cos( lat1 ) * Math.Cos( lat2 ); 

            // Equivalent to 2*asin(sqrt(a)); the Atan2 form stays accurate at both tiny and
            // near-antipodal distances.
            double c = 2 * Math.Atan2( Math.Sqrt( a ), Math.Sqrt( 1 - a ) ); 

            double d = R * c;

            return d; // in metres 
        }

        static double ToRadians(double _deg) {
            return (_deg * Math.PI / 180);
        }
    } // class Locator
} // namespace Location
