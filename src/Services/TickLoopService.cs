/*
 * Raises Tick on the UI thread about 60 times a second with the time since the previous tick, so
 * handlers can move the overlay window directly and scale motion by the real elapsed time.
 */
using System.Diagnostics;
using System.Windows.Threading;

namespace sixScreenRec.App.Services
{
    public sealed class TickLoopService
    {
        // Created on the UI thread (by AppController), so it ticks on that thread's dispatcher.
        private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(1000.0 / 60) };
        private readonly Stopwatch _stopwatch = new();

        public event EventHandler<TimeSpan>? Tick;

        public TickLoopService()
        {
            _timer.Tick += (_, _) =>
            {
                var delta = _stopwatch.Elapsed;
                _stopwatch.Restart();
                Tick?.Invoke(this, delta);
            };
        }

        public void Start()
        {
            _stopwatch.Restart();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            _stopwatch.Stop();
        }
    }
}
