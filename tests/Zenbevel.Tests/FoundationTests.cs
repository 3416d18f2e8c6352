/*
 * Exercises the foundation helpers through their public entry points: exception codes, IDs and
 * help links, exception messages, the activity scope, the daily trace listener and its retention,
 * host-name checks, and the command splitter, parser and console input loop. Several tests change
 * process-wide state, such as the correlation activity ID, Console.In and folders under the log
 * folder. They restore or inspect that state afterwards. Two private helpers record calls:
 * Recorder stores trace events with the activity current at the time, and Command stores the
 * argument lists it receives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zenbevel.CommandLine.Parser;
using Zenbevel.Exceptions;
using Zenbevel.Exceptions.Console;
using Zenbevel.Net;
using Zenbevel.Trace;

namespace Zenbevel.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void ExceptionInfoGivesStableCodesAndHelpLink() {
            var denied = new UnauthorizedAccessException("a");
            Assert.Equal("0x80070005", ExceptionInfo.GetCodes(denied)[0]);
            // For a Win32Exception the result has two entries: a fixed first code, then the native
            // error number 5 written as four hex digits.
            Assert.Equal(new[] { "0x80004005", "0x0005" }, ExceptionInfo.GetCodes(new System.ComponentModel.Win32Exception(5)));
            // messages never change the ID, the chain's types do
            Assert.Equal(ExceptionInfo.GetID(denied), ExceptionInfo.GetID(new UnauthorizedAccessException("b")));
            // Wrapping the same exception in an outer Exception changes the chain of types, so the
            // ID differs even though the outer message is identical.
            Assert.NotEqual(ExceptionInfo.GetID(denied), ExceptionInfo.GetID(new Exception("a", denied)));
            // The regex checks only the link's shape: a braced 36-character ID segment, a zero,
            // and a three-part dotted version.
            Assert.Matches(@"^http://kb\.vendor\.example/errorcode/cli/ASPDE-\{[0-9a-f-]{36}\}/0/\d+\.\d+\.\d+$", ExceptionInfo.GetSerLink(denied));
        }

        [Fact]
        public void ExceptionMessagesComeFromResources() {
            Assert.Equal("User dom\\bob has no role db_owner in database WSS.",
                new UserHaveNotAccessRightsToDatabaseException("WSS", "dom\\bob", "db_owner", null).Message);
            Assert.Contains("Failed to initialize", new FailedToInitializeLocalFarmOnAgent(null).Message);
        }

        /// <summary>
        /// Write and WriteLine are ignored, so only events and transfers are recorded. Each event
        /// line keeps the activity ID current when it was emitted, which shows which activity a
        /// Stop ran under.
        /// </summary>
        class Recorder : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
            public override void TraceEvent(TraceEventCache c, string s, TraceEventType t, int id, string format, params object[] args) {
                Lines.Add(t + ":" + System.Diagnostics.Trace.CorrelationManager.ActivityId);
            }
            public override void TraceTransfer(TraceEventCache c, string s, int id, string m, Guid related) { Lines.Add("Transfer:" + related); }
        }

        [Fact]
        public void ActivityScopeSwitchesAndRestoresTheActivity() {
            var recorder = new Recorder();
            var source = new TraceSource("scope-test", SourceLevels.All);
            source.Listeners.Add(recorder);
            Guid outer = Guid.NewGuid();
            System.Diagnostics.Trace.CorrelationManager.ActivityId = outer;
            using (new ActivityScopeTracer(source, "Job")) {
                Assert.NotEqual(outer, System.Diagnostics.Trace.CorrelationManager.ActivityId);
            }
            Assert.Equal(outer, System.Diagnostics.Trace.CorrelationManager.ActivityId);
            Assert.StartsWith("Transfer:", recorder.Lines[0]);
            // On dispose the scope must transfer back to the outer ID last, after logging its
            // Stop.
            Assert.Equal("Transfer:" + outer, recorder.Lines[recorder.Lines.Count - 1]);
            Assert.Contains(recorder.Lines, l => l.StartsWith("Stop:"));
        }

        [Fact]
        public void DailyXmlListenerWritesTheDaysFileAndKeepsTheConfiguredDays() {
            // dayFolder(n) is the log folder's subdirectory named for n days ago as yyyy-MM-dd.
            // For example, n = 0 is today's folder, where the listener writes.
            Func<int, string> dayFolder = days => Path.Combine(LogFolderProvider.Get(), DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd"));
            // Folders from 1 to 5 days back are seeded, each with one empty .svclog file, so
            // retention has something to delete.
            for (int days = 1; days <= 5; days++) {
                Directory.CreateDirectory(dayFolder(days));
                System.IO.File.WriteAllText(Path.Combine(dayFolder(days), Guid.NewGuid() + ".svclog"), "");
            }
            string marker = Guid.NewGuid().ToString();
            // as configuration makes it: the constructor first, then the attributes
            using (var listener = new DailyXmlTraceListener()) {
                listener.Attributes["MaxTraceDayCount"] = "3";
                listener.TraceEvent(new TraceEventCache(), "daily-test", TraceEventType.Information, 1, marker);
                listener.Flush();
            }
            Assert.Contains(Directory.GetFiles(dayFolder(0), "*.svclog"), f => System.IO.File.ReadAllText(f).Contains(marker));
            // With MaxTraceDayCount set to 3, the folders 1 to 3 days old remain and those 4 and 5
            // days old are gone.
            Assert.Equal(new[] { true, true, true, false, false }, new[] { 1, 2, 3, 4, 5 }.Select(days => Directory.Exists(dayFolder(days))));
        }

        [Fact]
        public void HostNamesAreRecognizedAndLocal() {
            Assert.True(HostEntry.IsRecognizedHostName("localhost"));
            Assert.True(HostEntry.IsLocalHost(System.Net.Dns.GetHostName()));
            // The .invalid top-level domain is reserved and never resolves, so both checks should
            // fail whatever the network setup.
            Assert.False(HostEntry.IsRecognizedHostName("no-such-host.invalid"));
            Assert.False(HostEntry.IsLocalHost("no-such-host.invalid"));
        }

        class Command : CommandLineCommand
        {
            public readonly List<List<string>> Calls = new List<List<string>>();
            readonly string Name;
            public Command(string name) { Name = name; }
            /// <summary>
            /// A null name makes the command accept every identifier; the not-found fallback is
            /// built that way.
            /// </summary>
            public bool IsYourIdentifier(string id) { return Name == null || id == Name; }
            public void Execute(List<string> args) { Calls.Add(args); }
            public string Description() { return Name; }
        }

        [Fact]
        public void ParserDispatchesSplitCommands() {
            var parser = new CommandLineParser();
            var copy = new Command("copy");
            var notFound = new Command(null);
            parser.AppendCommand(copy);
            parser.SetNotFoundCommandCommand(notFound);
            // The quotes keep "a b" as one token, and the dispatched arguments leave out the
            // matched word "copy".
            parser.Process(new List<string>(CommandStringSplitter.Split("copy \"a b\" c")));
            parser.Process(new List<string>(CommandStringSplitter.Split("move x")));
            Assert.Equal(new[] { "a b", "c" }, copy.Calls[0]);
            // The fallback receives the full token list, including the unmatched word "move".
            Assert.Equal(new[] { "move", "x" }, notFound.Calls[0]);
        }

        [Fact]
        public void SplitterTakesAnUnclosedQuoteToTheEndOfTheLine() {
            // An unclosed double quote runs to the end of the line, and the quote character is
            // dropped.
            Assert.Equal(new[] { "copy", "a b" }, CommandStringSplitter.Split("copy \"a b"));
            // Inside quotes, a backslash-quote pair is kept as written, backslash included.
            Assert.Equal(new[] { "copy", "a \\\" b" }, CommandStringSplitter.Split("copy \"a \\\" b"));
            // A single quote does not group as the double quote does; its character stays in the
            // token.
            Assert.Equal(new[] { "copy", "'a b" }, CommandStringSplitter.Split("copy 'a b"));
        }

        [Fact]
        public void InputHandlerStopsAtEndOfInput() {
            var parser = new CommandLineParser();
            var copy = new Command("copy");
            parser.AppendCommand(copy);
            TextReader stdin = Console.In;
            Console.SetIn(new StringReader("copy 1\ncopy 2\n"));
            // The handler must return once the reader reaches the end of input, or this call never
            // finishes. The finally block restores the real stdin for the other tests.
            try { new ConsoleInputHandler().ForwardInputTo(parser); } finally { Console.SetIn(stdin); }
            Assert.Equal(2, copy.Calls.Count);
        }
    }
}
