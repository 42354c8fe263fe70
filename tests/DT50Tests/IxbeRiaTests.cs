using System;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeRia;
using Xunit;

namespace DT50Tests
{
    /// <summary>The utility libraries: Logger (its files are relative to the working folder) and FifoQueue.</summary>
    public class IxbeRiaTests
    {
        /// <summary>
        /// Removes the file left by an earlier run, so text found later was written by this test.
        /// </summary>
        private static string Fresh(string path)
        {
            File.Delete(path);
            return path;
        }

        /// <summary>
        /// Polls up to 10 s and checks once more at the end, since a line is not assumed to be on
        /// disk when log returns.
        /// </summary>
        private static bool WaitForText(string path, string text)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end && !(File.Exists(path) && File.ReadAllText(path).Contains(text)))
            {
                Thread.Sleep(50);
            }
            return File.Exists(path) && File.ReadAllText(path).Contains(text);
        }

        [Fact]
        public void LoggerWritesEachFormOfLogLine()
        {
            string path = Fresh("logger-forms.log");
            Logger logger = Logger.getInstance(path);
            // One Logger per path: asking again for the same path gives the same instance.
            Assert.Same(logger, Logger.getInstance(path));
            logger.log("Tag", "tagged");
            // A tagged line is tab-separated and ends with \r\n.
            Assert.True(WaitForText(path, "\tTag\ttagged\r\n"));
            logger.log("Tag", "timed", new DateTime(2020, 1, 2, 3, 4, 5));
            // A given time is written day first, with a two-digit year.
            Assert.True(WaitForText(path, "02/01/20 03:04:05\tTag\ttimed"));
            logger.log("untagged");
            // Without a tag, the message follows three tabs.
            Assert.True(WaitForText(path, "\t\t\tuntagged"));
            // The file also gets a header line starting with "Logger V", and Logger.dll.conf is
            // created in the working folder.
            Assert.True(WaitForText(path, "Logger V"));
            Assert.True(File.Exists("Logger.dll.conf"));

            // Without a path, the file is named after the app domain's FriendlyName.
            string named = Fresh(AppDomain.CurrentDomain.FriendlyName + ".log");
            Logger.getInstance().log("Tag", "by name");
            Assert.True(WaitForText(named, "\tTag\tby name"));

            // Two callers at once, each round while the logger is idle: each line is written.
            string shared = Fresh("logger-threads.log");
            Logger both = Logger.getInstance(shared);
            int round = 0;
            // Each caller spins until round reaches i, so both log the same round together; the
            // main thread spaces rounds 10 ms apart.
            Thread[] callers = Enumerable.Range(0, 2).Select(t => new Thread(() =>
            {
                for (int i = 1; i <= 200; i++)
                {
                    while (Volatile.Read(ref round) < i)
                    {
                        Thread.SpinWait(20);
                    }
                    both.log("T" + t, "line " + i);
                }
            })).ToArray();
            Array.ForEach(callers, caller => caller.Start());
            for (int i = 1; i <= 200; i++)
            {
                Volatile.Write(ref round, i);
                Thread.Sleep(10);
            }
            Array.ForEach(callers, caller => caller.Join());
            // 401 lines: 200 rounds times two callers, plus the header line.
            SpinWait.SpinUntil(() => File.Exists(shared) && File.ReadAllLines(shared).Length == 401, 10000);
            Assert.Equal(401, File.ReadAllLines(shared).Length);

            // DumpError is static and writes to Logger.dll.errors.log with an "ERROR:" prefix.
            Logger.DumpError("Tag", "dumped");
            Assert.True(WaitForText("Logger.dll.errors.log", "ERROR:\tdumped"));
        }

        [Fact]
        public void VerboseLinesAreKeptOutUnlessLogVerbose()
        {
            string path = Fresh("logger-verbose.log");
            Logger logger = Logger.getInstance(path);
            // Both overloads with true are verbose lines and stay out while LogVerbose is false.
            logger.log("V", "hidden", true);
            logger.log("hidden too", true);
            logger.log("V", "plain");
            Assert.True(WaitForText(path, "plain"));
            logger.LogVerbose = true;
            logger.log("V", "shown", true);
            Assert.True(WaitForText(path, "shown"));
            // The earlier hidden lines stay out even though verbose was on in between.
            logger.LogVerbose = false;
            Assert.DoesNotContain("hidden", File.ReadAllText(path));
        }

        [Fact]
        public void AFileOverMaxFileLengthBytesIsCleared()
        {
            string path = Fresh("logger-max.log");
            Logger logger = Logger.getInstance(path);
            try
            {
                // The 100 a's fit under 150 bytes; after the b's the file is over, so the write of
                // C clears it and leaves a note.
                logger.MaxFileLengthBytes = 150;
                logger.log("A", new string('a', 100));
                Assert.True(WaitForText(path, "aaa"));
                logger.log("B", new string('b', 100));
                Assert.True(WaitForText(path, "bbb"));
                logger.log("C", "after");
                Assert.True(WaitForText(path, "File was over 150 bytes. File has been cleared"));
                Assert.DoesNotContain("aaa", File.ReadAllText(path));
            }
            finally
            {
                // Restored in finally because the instance for this path is cached and outlives
                // the test.
                logger.MaxFileLengthBytes = 10000000;
            }
        }

        [Fact]
        public void ArchiveCopiesTheFileAndDeletesCopiesOlderThanDaysToArchive()
        {
            string archive = "logger-archive";
            if (Directory.Exists(archive))
            {
                Directory.Delete(archive, true);
            }
            Directory.CreateDirectory(archive);
            string old = Path.Combine(archive, "LogArchive_old.log");
            File.WriteAllText(old, "old");
            // Both times are set three days back, so the copy is older than DaysToArchive (2)
            // whichever time is checked.
            File.SetCreationTime(old, DateTime.Now.AddDays(-3));
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));
            // DaysToArchive belongs to LogSettings, not to the logger, and is set back to 30 in
            // finally.
            LogSettings.OpenSettings().DaysToArchive = 2;

            string path = Fresh("logger-archived.log");
            Logger logger = Logger.getInstance(path);
            try
            {
                logger.log("A", "first");
                Assert.True(WaitForText(path, "Logger V"));
                logger.Archive = true;
                logger.ArchiveDirectory = archive;
                // With archiving on, going over 50 bytes copies the file into the archive folder
                // before clearing it, and the old copy is deleted, leaving one.
                logger.MaxFileLengthBytes = 50;
                logger.log("B", "next");
                Assert.True(WaitForText(path, "File was over 50 bytes"));
                string[] copies = Directory.GetFiles(archive);
                Assert.Single(copies);
                Assert.Contains("\tA\tfirst", File.ReadAllText(copies[0]));
                Assert.DoesNotContain("first", File.ReadAllText(path));
            }
            finally
            {
                logger.Archive = false;
                logger.ArchiveDirectory = "LogArchive";
                logger.MaxFileLengthBytes = 10000000;
                LogSettings.OpenSettings().DaysToArchive = 30;
            }
        }

        [Fact]
        public void LogSettingsAreReadBackAndDefaultOnAMalformedFile()
        {
            LogSettings.OpenSettings().DaysToArchive = 7;
            Assert.Equal(7, LogSettings.OpenSettings().DaysToArchive);
            // Settings are written as XML to Logger.dll.conf in the working folder.
            Assert.Contains("<Setting Name=\"DaysToArchive\" DataType=\"Int\">7</Setting>", File.ReadAllText("Logger.dll.conf"));

            File.WriteAllText("Logger.dll.conf", "<Other />");
            // A file without the expected outer node gives the default 30 and a line in the errors
            // log.
            Assert.Equal(30, LogSettings.OpenSettings().DaysToArchive);
            Assert.True(WaitForText("Logger.dll.errors.log", "Unable to read log settings Using Defaults. Err: Malformed XML. Missing Outter Node"));
        }

        [Fact]
        public void FifoQueueKeepsOrderAndItsBound()
        {
            FifoQueue<string> queue = new FifoQueue<string>();
            Assert.True(queue.push("a"));
            Assert.True(queue.push("b"));
            Assert.Equal("a", queue.peek());
            Assert.Equal("a", queue.pop());
            Assert.Equal(1, queue.count());
            queue.clear();
            Assert.Equal(0, queue.count());
            // pop on an empty queue throws ArgumentOutOfRangeException instead of returning a
            // default.
            Assert.Throws<ArgumentOutOfRangeException>(() => queue.pop());

            // With a bound of 2, a third push returns false and the queue keeps the first two in
            // order.
            FifoQueue<int> bounded = new FifoQueue<int>(2);
            Assert.True(bounded.push(1));
            Assert.True(bounded.push(2));
            Assert.False(bounded.push(3));
            Assert.Equal(new[] { 1, 2 }, new[] { bounded.pop(), bounded.pop() });
        }
    }
}
