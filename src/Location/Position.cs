namespace Location {
    /// <summary>
    /// A container class for position values
    /// </summary>
    public sealed class Position {
        /// <summary>
        /// Leaves latitude, longitude and altitude at 0. Latitude and longitude are in degrees, as
        /// Locator converts them with ToRadians.
        /// </summary>
        public Position() {
        }

        public Position(double _lat, double _long, double _alt) {
            Latitude = _lat;
            Longitude = _long;
            Altitude = _alt;
        }

        /// <summary>
        /// Latitude
        /// </summary>
        public double Latitude {
            set;
            get;
        }

        /// <summary>
        /// Longitude
        /// </summary>
        public double Longitude {
            set;
            get;
        }

        /// <summary>
        /// Altitude
        /// </summary>
        public double Altitude {
            set;
            get;
        }
    } // class Position
} // namespace Location
