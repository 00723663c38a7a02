using System;
using Microsoft.Win32.TaskScheduler;
using SydaRo.Utils;
using Xunit;

namespace SydaRo.Tests
{
    public class TaskCreatorTests
    {
        /// <summary>
        /// The follow-up tasks run once after a delay (startTime left out), once at a time, or,
        /// for the weekly device scan, every delay.
        /// </summary>
        [Fact]
        public void TriggerRunsOnceAfterTheDelayOnceAtTheTimeOrRepeatsEveryDelay()
        {
            DateTime now = new DateTime(2026, 12, 13, 10, 0, 0);
            TimeSpan halfHour = new TimeSpan(0, 30, 0);
            TimeSpan week = new TimeSpan(7, 0, 0, 0);

            TimeTrigger afterDelay = TaskCreator.CreateTrigger(halfHour, default(DateTime), false, now);
            Assert.Equal(now.Add(halfHour), afterDelay.StartBoundary);
            Assert.Equal(TimeSpan.Zero, afterDelay.Repetition.Interval);

            DateTime reminder = new DateTime(2027, 1, 5, 9, 15, 0);
            Assert.Equal(reminder, TaskCreator.CreateTrigger(new TimeSpan(), reminder, false, now).StartBoundary);

            TimeTrigger weekly = TaskCreator.CreateTrigger(week, DateTime.MinValue, true, now);
            Assert.Equal(now.Add(week), weekly.StartBoundary);
            Assert.Equal(week, weekly.Repetition.Interval);
            Assert.Equal(TimeSpan.Zero, weekly.Repetition.Duration);
        }
    }
}
