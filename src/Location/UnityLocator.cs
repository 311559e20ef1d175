using System.Collections.Generic;
using UnityEngine;

namespace Location {
    /// <summary>
    /// A Unity implementation of GPS Location Service
    /// </summary>
    public sealed class Locator_Unity : Locator {
        /// <summary>
        /// Statics hold one live instance: each construction creates a new poller object and
        /// replaces s_this, so only the latest instance receives updates.
        /// </summary>
        static GameObject s_gameObject = null;

        const int c_numSamples = 3;

        List<Position> m_currentPositions = new List<Position>();

        Position m_avgPosition;
        SensorStatus m_currentStatus;
        bool m_GPSInitialized;
        int m_updateCount;
        Position m_startPosition;
        double m_currentDistanceInMeters;
        private static Locator_Unity s_this;
        private static UnityLocatorService s_service;

        /// <summary>
        /// Creates an instance of the gps locator
        /// </summary>
        public Locator_Unity() {
            s_gameObject = new GameObject();
            // The component is added by type name, so UnityLocatorService must keep that class
            // name.
            s_service = s_gameObject.AddComponent("UnityLocatorService") as UnityLocatorService;

            // Survives scene loads, so polling continues for the rest of the process.
            UnityEngine.Object.DontDestroyOnLoad(s_gameObject);

            s_this = this;
        }

        /// <summary>
        /// Gets the current position as known by the service
        /// </summary>
        public override Position CurrentPosition {
            get {
                return m_avgPosition;
            }
        }

        /// <summary>
        /// Gets the overall status of the service
        /// </summary>
        public override SensorStatus Status {
            get {
                // A running service reads as Initializing until the third sample has set the start
                // position.
                if (m_currentStatus == SensorStatus.Ready && !m_GPSInitialized) {
                    return SensorStatus.Initializing;
                } else {
                    return m_currentStatus;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if the application has permission to access the service
        /// </summary>
        public override bool HasPermission {
            get {
                return iPhoneSettings.locationServiceEnabledByUser;
            }
        }

        public override Position StartPosition {
            get {
                return m_startPosition;
            }
        }

        public override bool DataIsValid {
            get {
                return m_GPSInitialized;
            }
        }

        public override double CurrentDistanceTravelled {
            get {
                return m_currentDistanceInMeters;
            }
        }

        public override int UpdateCount {
            get {
                return m_updateCount;
            }
        }

        /// <summary>
        /// Starts the service
        /// </summary>
        public override void Start() {
            // Restarts the lock, so three new updates are needed. m_GPSInitialized is cleared only
            // by Stop, not here.
            m_avgPosition = new Position(0, 0, 0);
            m_startPosition = new Position(0, 0, 0);
            m_currentPositions.Clear();
            m_updateCount = 0;

            iPhoneSettings.StartLocationServiceUpdates();

            base.Start();
        }

        /// <summary>
        /// Stops the service
        /// </summary>
        public override void Stop() {
            iPhoneSettings.StopLocationServiceUpdates();
            m_GPSInitialized = false;

            base.Stop();
        }

        /// <summary>
        /// Called once per second by UnityLocatorService; does nothing before any instance exists.
        /// </summary>
        public static void StaticServiceUpdate() {
            if (s_this != null) {
                s_this.ServiceUpdate();
            }
        }

        private void ServiceUpdate() {
            switch (iPhoneSettings.locationServiceStatus) {
                case LocationServiceStatus.Initializing: {
                    m_currentStatus = SensorStatus.Initializing;
                    break;
                }

                case LocationServiceStatus.Running: {
                    m_currentStatus = SensorStatus.Ready;
                    break;
                }

                case LocationServiceStatus.Failed: {
                    m_currentStatus = SensorStatus.NoData;
                    break;
                }

                case LocationServiceStatus.Stopped:
                default: {
                    m_currentStatus = SensorStatus.Disabled;
                    break;
                }
            }

            UpdatePosition();
        }

        private void UpdatePosition() {
            // Ticks while not Ready neither count as updates nor add samples.
            if (m_currentStatus != SensorStatus.Ready) {
                return;
            }

            m_updateCount++;

            LocationInfo loc = iPhoneInput.lastLocation;

            // remove old samples
            if (m_currentPositions.Count > c_numSamples) {
                // Trimmed before adding, so the window grows to c_numSamples + 1 samples once the
                // fourth update arrives.
                m_currentPositions.RemoveAt(0);
            }

            // add new sample
            m_currentPositions.Add(new Position(loc.latitude, loc.longitude, loc.altitude));

            // calculate average position
            double latitude = m_currentPositions[0].Latitude;
            double longitude = m_currentPositions[0].Longitude;
            double altitude = m_currentPositions[0].Altitude;

            for (int i = 1; i < m_currentPositions.Count; i++) {
                latitude += m_currentPositions[i].Latitude;
                longitude += m_currentPositions[i].Longitude;
                altitude += m_currentPositions[i].Altitude;
            }

            latitude /= m_currentPositions.Count;
            longitude /= m_currentPositions.Count;
            altitude /= m_currentPositions.Count;

            m_avgPosition = new Position(latitude, longitude, altitude);

            // We want to make sure we're not getting updates from the cache. We take the very first three updates we get and 
            // use them to say where we're starting from, and we say that we're locked on when we get the third.
            if (m_updateCount == c_numSamples) {
                // Fires once per Start, as the count keeps rising; the start position is the
                // average of the first three samples.
                m_startPosition = m_avgPosition;
                m_GPSInitialized = true;
            }
            
            // Update current distance travelled in meters if we know where we've started from (ie we've been running a while.)
            if (m_GPSInitialized) {
                // Straight-line distance from the start position to the current average, not
                // accumulated path length.
                m_currentDistanceInMeters = CalcDistanceInMetersBetweenTwoPositions(m_startPosition, m_avgPosition);
            }
        }
    }
}

/// <summary>
/// Polls the active locator once per second from Awake until this object is destroyed.
/// </summary>
public class UnityLocatorService : MonoBehaviour {
    public void Awake() {
        StartCoroutine(ServiceUpdate());
    }

    System.Collections.IEnumerator ServiceUpdate() {
        while (true) {
            Location.Locator_Unity.StaticServiceUpdate();
            // WaitForSeconds runs on scaled time, so Time.timeScale changes the polling rate, and
            // a scale of 0 stops it.
            yield return new WaitForSeconds(1f);
        }
    }
}
