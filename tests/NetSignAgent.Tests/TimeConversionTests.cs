/*
 * Checks that a millisecond count converts to a DateTime and back through TransUtil without
 * change.
 */
using System;
using Brivetor.NetSign.Agent;
using Xunit;

namespace Brivetor.NetSign.Agent.Tests
{
    public class TimeConversionTests
    {
        [Fact]
        public void JavaTimeConvertsToAndFromDateTime()
        {
            DateTime date = TransUtil.JAVA_TIME.AddMilliseconds(1234567890123);

            Assert.Equal(1234567890123, TransUtil.Date2JavaTime(date));
            // The millisecond result is scaled to ticks from DateTime's zero point, which must
            // rebuild the same date.
            Assert.Equal(date, new DateTime((long)TransUtil.JavaTime2MSTime("1234567890123") * TimeSpan.TicksPerMillisecond));
        }
    }
}
