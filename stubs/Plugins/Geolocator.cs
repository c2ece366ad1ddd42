// Stand-in for Plugin.Geolocator: the device's GPS. The position is read from the environment
// variable GPS_POSITION ("lat,long[,altitude[,accuracy]]", invariant culture) at each fix;
// without it the device stands at 52.6309,-1.1398, 60 m up, 5 m accuracy. While listening, a fix
// is reported shortly after StartListeningAsync returns and then every minimumTime; an
// unreadable GPS_POSITION is reported as PositionError instead.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;

        public Position Position { get; }
    }

    /// <summary>
    /// Carries no data in this stub, unlike the plugin's, whose Error property tells what failed.
    /// </summary>
    public class PositionErrorEventArgs : EventArgs { }

    public interface IGeolocator
    {
        bool IsListening { get; }

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);

        Task<bool> StopListeningAsync();

        event EventHandler<PositionEventArgs> PositionChanged;

        event EventHandler<PositionErrorEventArgs> PositionError;
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();
    }

    internal class Geolocator : IGeolocator
    {
        // A first fix takes a moment; the caller subscribes right after its await returns.
        private static readonly TimeSpan FirstFixDelay = TimeSpan.FromMilliseconds(200);

        private readonly object _gate = new object();
        private Timer _timer;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public event EventHandler<PositionErrorEventArgs> PositionError;

        public bool IsListening
        {
            get { lock (_gate) return _timer != null; }
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            lock (_gate)
            {
                if (_timer != null)
                    throw new InvalidOperationException("Already listening.");
                // A zero or negative minimumTime falls back to one second here, where the plugin
                // throws ArgumentOutOfRangeException for a negative one.
                var period = minimumTime > TimeSpan.Zero ? minimumTime : TimeSpan.FromSeconds(1);
                // minimumDistance and includeHeading are ignored in this stub, so a fix is
                // reported every period even when the position has not moved, while the plugin
                // filters updates by distance.
                _timer = new Timer(_ => ReportFix(), null, FirstFixDelay, period);
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (_gate)
            {
                _timer?.Dispose();
                _timer = null;
            }
            return Task.FromResult(true);
        }

        private void ReportFix()
        {
            if (!IsListening)
                return;
            var position = ReadPosition();
            if (position != null)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            else
                PositionError?.Invoke(this, new PositionErrorEventArgs());
        }

        private static Position ReadPosition()
        {
            var text = Environment.GetEnvironmentVariable("GPS_POSITION");
            if (string.IsNullOrWhiteSpace(text))
                text = "52.6309,-1.1398,60,5";
            var parts = text.Split(',');
            var values = new double[4];
            if (parts.Length < 2 || parts.Length > 4)
                return null;
            for (var i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return null;
            }
            return new Position
            {
                Latitude = values[0],
                Longitude = values[1],
                Altitude = values[2],
                Accuracy = values[3],
                Timestamp = DateTimeOffset.Now
            };
        }
    }
}
