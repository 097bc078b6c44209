/*
 * Tracks refill periods as timed intervals and updates a shared bag of them from each bundle's
 * start and stop flags. A start without a stop opens a new interval unless the newest one is still
 * open; a stop, or a bundle with neither flag set, closes an open interval. An open interval's
 * duration keeps growing with the current time until it is closed.
 */
using FluentAssertions;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Velmeto.Apps.EAS3
{
    public class RefillInterval
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Finished { get; set; }
        public TimeSpan Duration => Finished ? EndTime - StartTime : DateTime.Now - StartTime;
        /// <summary>
        /// Whole seconds, truncated: a duration of 12.9 s gives 12.
        /// </summary>
        public int Length => (int) Duration.TotalSeconds;
        public Xamarin.Forms.Color Color => Xamarin.Forms.Color.FromHex("#200");

        public static void UpsertRefillInterval(
            ConcurrentBag<RefillInterval> intervals, 
            Eas3Gui1BundleData bundle)
        {
            intervals.Should().NotBeNull("UpsertRefillInterval: Intervals must be valid!");
            bundle.Should().NotBeNull("UpsertRefillInterval: Bundle must be valid!");

            try
            {
                if (bundle.RefillStart && !bundle.RefillStop)
                {
                    // Sorting by start time finds the newest interval, because the bag keeps no
                    // useful order.
                    var interval = intervals.OrderBy(i => i.StartTime).LastOrDefault();

                    if (interval == null || interval.Finished)
                    {
                        interval = new RefillInterval
                        {
                            StartTime = DateTime.Now,
                            Finished = false
                        };
                        intervals.Add(interval);
                    }
                }

                if (bundle.RefillStop)
                {
                    // Closes whichever open interval the bag yields first.
                    var interval = intervals.FirstOrDefault(i => !i.Finished);
                    if (interval != null)
                    {
                        interval.EndTime = DateTime.Now;
                        interval.Finished = true;
                    }
                }

                // With neither flag set, an interval still open, for example because no stop flag
                // arrived, is closed here as well.
                if (!bundle.RefillStart && !bundle.RefillStop)
                {
                    var inprogress = intervals.Count(i => !i.Finished);
                    if (inprogress > 0)
                    {
                        var interval = intervals.FirstOrDefault(i => !i.Finished);
                        if (interval != null)
                        {
                            interval.EndTime = DateTime.Now;
                            interval.Finished = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            
        }
    }
}
