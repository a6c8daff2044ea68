/*
 * Exercises BallManager over a serial line whose far end is the file named by BOARD_IO. A
 * background thread queues every line the manager writes, so the gate commands can be checked in
 * order. The test then writes board lines back and polls the manager until the sensor presses
 * arrive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Assets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs under stubs/board/run: BOARD_IO is the board's end of the serial line.
    /// </summary>
    public class BoardTests
    {
        [Fact]
        public void BallManagerSendsTheGatesCommandsAndQueuesTheBoardsSensorPresses()
        {
            string boardEnd = Environment.GetEnvironmentVariable("BOARD_IO");
            Assert.True(boardEnd != null, "run the tests under stubs/board/run");
            var received = new BlockingCollection<string>();
            // A buffer size of 1 stops the FileStream from holding bytes back, so each command
            // reaches the reader as soon as the manager writes it.
            var reader = new StreamReader(new FileStream(boardEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1));
            new Thread(() =>
            {
                for (string line; (line = reader.ReadLine()) != null;) received.Add(line);
            }) { IsBackground = true }.Start();

            var manager = new BallManager();
            try
            {
                // Drains anything already sent and stops once 300 ms pass with no new line, so the
                // assertion below sees only the three commands.
                while (received.TryTake(out _, 300)) { }
                manager.PlayBalls(3);
                manager.HoldBalls();
                manager.ReleaseBalls();
                Assert.Equal(new[] { "Balls,Release,3", "Balls,Hold", "Balls,Release" }, Enumerable.Range(0, 3).Select(_ => Next(received)));
                Assert.Throws<ArgumentOutOfRangeException>(() => manager.PlayBalls(0));

                using (var writer = new FileStream(boardEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                {
                    // Only the SEN lines are sensor presses. The BUT line between them must not
                    // reach the callback, which is why the expected presses are 3 and 8.
                    writer.Write(Encoding.ASCII.GetBytes("SEN,Press,3\nBUT,Press,2\nSEN,Press,8\n"));
                }
                var presses = new List<int>();
                var clock = Stopwatch.StartNew();
                while (presses.Count < 2 && clock.ElapsedMilliseconds < 5000)
                {
                    manager.PollBallActions(presses.Add);
                    Thread.Sleep(20);
                }
                // A final poll after a pause catches any late extra press, so the assertion proves
                // there were exactly two. The presses are sorted because their order is not
                // checked.
                Thread.Sleep(200);
                manager.PollBallActions(presses.Add);
                Assert.Equal(new[] { 3, 8 }, presses.OrderBy(press => press));
            }
            finally
            {
                manager.Dispose();
            }
        }

        private static string Next(BlockingCollection<string> received)
        {
            Assert.True(received.TryTake(out string line, 5000), "the board read no line");
            // Strips a trailing carriage return, so lines compare equal when the sender ends them
            // with CRLF.
            return line.TrimEnd('\r');
        }
    }
}
