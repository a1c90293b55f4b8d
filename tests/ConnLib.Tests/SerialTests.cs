/*
 * Uses socat to make a linked pair of pseudo-terminals, with links a and b in a temporary folder.
 * raw and echo=0 pass bytes through unchanged and send nothing back. The constructor waits up to 5
 * seconds for both links; Dispose stops socat and deletes the folder. Needs socat on the path and
 * a system with ptys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ConnLib.Tests
{
    public class SerialTests : IDisposable
    {
        readonly string folder = Directory.CreateTempSubdirectory("ptys").FullName;
        readonly Process socat;

        public SerialTests()
        {
            socat = Process.Start("socat", $"pty,raw,echo=0,link={folder}/a pty,raw,echo=0,link={folder}/b");
            var clock = Stopwatch.StartNew();
            // Polls every 20 ms. A timeout is silent, so the test then fails at its IsConnected
            // check.
            while (!(File.Exists($"{folder}/a") && File.Exists($"{folder}/b")) && clock.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TwoRS232CtrlOnAPtyPairExchangeALineEachWay()
        {
            var a = new RS232Ctrl();
            var b = new RS232Ctrl();
            var atA = new Events();
            var atB = new Events();
            atA.Watch(a);
            atB.Watch(b);
            try
            {
                a.Connect($"{folder}/a", 19200);
                b.Connect($"{folder}/b", 19200);
                Assert.True(a.IsConnected && b.IsConnected);

                a.Send("hello");
                // one line end per command, so no empty line follows it
                Assert.Equal("hello" + Environment.NewLine, atB.WaitFor(message => message.StartsWith("hello")) + atB.WaitFor(_ => true, 500));
                b.Send("world");
                Assert.NotNull(atA.WaitFor(message => message.StartsWith("world")));
            }
            finally
            {
                a.Disconnect();
                b.Disconnect();
            }
        }
    }
}
