/*
 * Checks that PrintLog.Log writes to Trace with a "[Class.Method]" prefix naming its caller. A
 * TextWriterTraceListener captures the output and is removed in finally, so no other test's Trace
 * output is collected. The object form writes its text without formatting, so the braces stay.
 */
using System.Diagnostics;
using System.IO;
using ConnLib.Log;
using Xunit;

namespace ConnLib.Tests
{
    public class PrintLogTests
    {
        [Fact]
        public void LogWritesTheFormattedMessageWithItsCallerToTrace()
        {
            var text = new StringWriter();
            var listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
            try
            {
                PrintLog.Log("unit {0} answered {1}", 7, "OK");
                PrintLog.Log((object)"plain {text}");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("[PrintLogTests.LogWritesTheFormattedMessageWithItsCallerToTrace] unit 7 answered OK", text.ToString());
            Assert.Contains("[PrintLogTests.LogWritesTheFormattedMessageWithItsCallerToTrace] plain {text}", text.ToString());
        }
    }
}
