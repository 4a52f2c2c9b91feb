/*
 * Unit tests for the SOLNOTEC support helpers: hex-escape copying, hex dumps, timed analog
 * stepping and ramping, loopback broadcast, atomic file writes, file event text and the bounded
 * producer-consumer queue. The timing tests share the waitFor helper, which polls a condition, and
 * they wait on events or sleeps so that background timers and consumer threads can act before the
 * assertions run.
 */
using SOLNOTEC.Support;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class SupportTests
    {
        /// <summary>
        /// Polls every 10 ms for up to five seconds and returns quietly on timeout, so the
        /// assertion that follows is what reports a failure.
        /// </summary>
        private static void waitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(10);
        }

        [Fact]
        public void CopyDecodesHexEscapesAndKeepsBytes()
        {
            // A backslash-x followed by two hex digits, in either letter case, becomes one
            // character.
            Assert.Equal("A\r,", SOLNOTECCopy.ToBinaryString(@"\x41\x0d\x2C"));
            // Escapes that are cut short or contain a non-hex digit stay as literal text.
            Assert.Equal(@"A\x4", SOLNOTECCopy.ToBinaryString(@"A\x4"));
            Assert.Equal(@"\xG1\x1", SOLNOTECCopy.ToBinaryString(@"\xG1\x1"));

            byte[] all = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            // A round trip over all 256 byte values shows that the string form loses no byte.
            Assert.Equal(all, SOLNOTECCopy.StringToBytes(SOLNOTECCopy.BytesToString(all)));
        }

        [Fact]
        public void DumpBreaksTheLineAfterTwentyBytes()
        {
            byte[] data = Enumerable.Range(0, 21).Select(i => (byte)i).ToArray();

            // Twenty bytes fill one line, and the 21st byte starts a new line after CRLF without
            // the prefix.
            Assert.Equal("> 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10 11 12 13\r\n14", SOLNOTECDump.Hex("> ", data));
        }

        [Fact]
        public void AnalogRaiseHeldKeepsSteppingToMaxAndStopEndsIt()
        {
            // Stepping starts after 20 ms and then repeats every 5 ms until it reaches Max of 10.
            var analog = new SOLNOTECAnalog { Max = 10, startTimer = 20, incrementTimer = 5 };
            var seen = new List<ushort>();
            analog.onAnalog += value => { lock (seen) seen.Add(value); };

            analog.Raise(true);
            waitFor(() => { lock (seen) return seen.Contains(10); });
            // This extra wait checks that stepping stops at Max instead of running past it.
            Thread.Sleep(50);
            Assert.Equal(10, analog.uShortValue);
            lock (seen) Assert.Equal(10, seen.Last());

            // With a Max of 1000 this ramp cannot finish during the test, so the value it holds at
            // release shows whether Raise(false) stopped it.
            var held = new SOLNOTECAnalog { Max = 1000, startTimer = 20, incrementTimer = 20 };
            held.Raise(true);
            waitFor(() => held.uShortValue >= 3);
            held.Raise(false);
            ushort stopped = held.uShortValue;
            // If the timer were still running, 100 ms at a 20 ms step would move the value by
            // several counts.
            Thread.Sleep(100);
            Assert.Equal(stopped, held.uShortValue);
        }

        [Fact]
        public void AnalogRampReportsItsTarget()
        {
            var analog = new SOLNOTECAnalog();
            var reached = new ManualResetEventSlim();
            analog.onAnalog += value => { if (value == 50) reached.Set(); };

            // A default-constructed instance must still reach the target and raise onAnalog with
            // it.
            analog.Ramp(50);

            Assert.True(reached.Wait(5000));
            Assert.Equal(50, analog.uShortValue);
        }

        [Fact]
        public void AnalogConversionsAtTheirEdges()
        {
            Assert.Equal(0, SOLNOTECAnalog.ToCrestron(-5));
            // The test pins the exact value for 99 and checks that FromCrestron maps it back to
            // 99.
            Assert.Equal(65142, SOLNOTECAnalog.ToCrestron(99));
            Assert.Equal(65535, SOLNOTECAnalog.ToCrestron(100));
            Assert.Equal(100, SOLNOTECAnalog.FromCrestron(65535));
            Assert.Equal(99, SOLNOTECAnalog.FromCrestron(65142));
            Assert.Equal(0, SOLNOTECAnalog.FromCrestron(0));
            Assert.Equal(50, SOLNOTECAnalog.Scale(5, 0, 10, 0, 100));
            // A zero-width input range (3 to 3) returns the output minimum, 7, with no division by
            // zero.
            Assert.Equal(7, SOLNOTECAnalog.Scale(5, 3, 3, 7, 100));
        }

        [Fact]
        public void BroadcastToLoopbackReachesTheListener()
        {
            int port;
            // Binding port 0 lets the OS pick a free port, which is released again before the
            // listener binds it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            var received = new ManualResetEventSlim();
            string message = null;
            using var listener = new SOLNOTECBroadcastListener(port) { onMessageReceived = m => { message = m; received.Set(); } };
            listener.Start();
            Assert.True(listener.IsRunning);

            using var broadcast = new SOLNOTECBroadcast(port);
            broadcast.Send("hello", IPAddress.Loopback);

            Assert.True(received.Wait(5000));
            Assert.Equal("hello", message);
        }

        [Fact]
        public void FileWritesAtomicallySetsFlagsListsAndDeletes()
        {
            // The trailing slash is needed because SOLNOTECFile joins dir and the file name by
            // plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            try
            {
                SOLNOTECFile.WriteAtomic(dir, "b.txt", "one");
                SOLNOTECFile.WriteAtomic(dir, "b.txt", "two");
                SOLNOTECFile.WriteAtomic(dir, "A.txt", "x");
                // A stray file with the temp extension stands for an interrupted write, and List
                // must not report it.
                File.WriteAllText(dir + "c.txt" + SOLNOTECFile.tempExtension, "left over");
                SOLNOTECFile.SetFlag(dir, "flag", true);

                Assert.Equal("two", File.ReadAllText(dir + "b.txt"));
                // Expected: the second write replaces the first, the flag appears as a file, the
                // temp file is skipped, and the names come back sorted.
                Assert.Equal(new[] { "A.txt", "b.txt", "flag" }, SOLNOTECFile.List(dir));

                SOLNOTECFile.SetFlag(dir, "flag", false);
                SOLNOTECFile.Delete(dir, "b.txt");
                Assert.Equal(new[] { "A.txt" }, SOLNOTECFile.List(dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FileEventTellsARenameFromTo()
        {
            var e = new SOLNOTECFileEvent { change = SOLNOTECFileChange.Renamed, oldRelativePath = "a.txt", relativePath = "b.txt" };
            Assert.Equal("Renamed a.txt -> b.txt", e.ToString());

            e.change = SOLNOTECFileChange.Created;
            Assert.Equal("Created b.txt", e.ToString());
        }

        [Fact]
        public void QueueKeepsOrderSurvivesExceptionsAndDrainsOnDispose()
        {
            var seen = new List<int>();
            var errors = new List<string>();
            var queue = new PCQueue<int>("test", ThreadPriority.Normal, 10)
            {
                onDequeued = i => { Thread.Sleep(5); if (i == 2) throw new InvalidOperationException(); lock (seen) seen.Add(i); },
                onException = (where, e) => errors.Add(where)
            };

            for (int i = 1; i <= 5; i++)
                Assert.True(queue.TryEnqueue(i));
            // Dispose is expected to drain the queue before it returns, so every item has been
            // handled by the next line.
            queue.Dispose();

            // Item 2 threw, which reported the queue name once to onException, and the items after
            // it were still handled in order.
            Assert.Equal(new[] { 1, 3, 4, 5 }, seen);
            Assert.Equal(new[] { "test" }, errors);
            Assert.False(queue.TryEnqueue(6));
            // After Dispose, nothing more may be processed.
            Thread.Sleep(20);
            Assert.Equal(4, seen.Count);
        }

        [Fact]
        public void QueueRefusesWhenFull()
        {
            var gate = new ManualResetEventSlim();
            var taken = new ManualResetEventSlim();
            using var queue = new PCQueue<int>("full", ThreadPriority.Normal, 1) { onDequeued = i => { taken.Set(); gate.Wait(); } };

            Assert.True(queue.TryEnqueue(1));
            // The consumer has taken item 1 and is blocked on gate, so the single slot is empty
            // again.
            Assert.True(taken.Wait(5000));
            Assert.True(queue.TryEnqueue(2));
            // The slot now holds item 2, so a capacity of one refuses item 3.
            Assert.False(queue.TryEnqueue(3));

            // This releases the blocked consumer so that disposing the queue can finish.
            gate.Set();
        }
    }
}
