/*
 * Checks that Logger.WriteLine formats its line, raises LogEvent with the text it writes and
 * appends that text to the named file in the log folder. It also checks that with WriteToFile off
 * the event still fires but the file is left unchanged.
 */
using System;
using System.IO;
using MediaEncoderService;
using Xunit;

namespace MediaSystem.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LinesGoToTheNamedFileAndTheEventUnlessFileWritingIsOff()
        {
            string file = Path.Combine(Lists.LogFolder, "test.log");
            // Deleting the file first means its content is exactly the one line written below.
            File.Delete(file);
            string message = null;
            EventHandler<LogEventArgs> handler = (sender, e) => message = e.Message;
            Logger.LogEvent += handler;
            try
            {
                Logger.WriteLine("test.log", "value={0}", 42);
                Assert.EndsWith("value=42" + Environment.NewLine, message);
                Assert.Equal(message, File.ReadAllText(file));

                Logger.WriteToFile = false;
                Logger.WriteLine("test.log", "second");
                Assert.EndsWith("second" + Environment.NewLine, message);
                Assert.DoesNotContain("second", File.ReadAllText(file));
            }
            finally
            {
                // Logger's switch and event are static, so both are put back for the other tests.
                Logger.WriteToFile = true;
                Logger.LogEvent -= handler;
            }
        }
    }
}
