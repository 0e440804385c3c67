/*
 * Checks how CrashFingerPrint derives a crash type, a header frame, a Code and a Subcode from a
 * CrashData, and how NotificationAggregate.Generate merges occurrences that share a code. Crash
 * data comes either from a JSON file read by CrashData.Deserialize or from the Crash helper. This
 * lets the tests compare codes across both routes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CrashReport.CrashService;
using NUnit.Framework;

namespace Tests.CrashService
{
    [TestFixture]
    public class CrashFingerPrintTests
    {
        /// <summary>
        /// Builds a crash with a single exception of the given type. Each frame is written
        /// module!method, so "m!A" gives module m and method A. A frame without '!' has no parts[1]
        /// and throws.
        /// </summary>
        private static CrashData Crash(string type, params string[] frames)
        {
            var lines = new List<CallstackLineData>();
            foreach (var frame in frames)
            {
                var parts = frame.Split('!');
                lines.Add(new CallstackLineData { ModuleName = parts[0], MethodName = parts[1] });
            }
            return new CrashData
            {
                ModuleName = "tool.exe",
                Exceptions = new[] { new ExceptionData { Type = type, Callstack = new CallstackData { Lines = lines.ToArray() } } }
            };
        }

        [Test]
        public void FingerPrint_OfCrashJson_SkipsAssertAndFrameworkFrames()
        {
            var file = Path.Combine(Path.GetTempPath(), "crash_" + Guid.NewGuid() + ".json");
            // The stack is an assert frame, a framework frame in MSCORLIB, then Foo.Bar. Because
            // the header must be Foo.Bar, the first two frames have to be skipped.
            File.WriteAllText(file, "{ \"ModuleName\": \"tool.exe\", \"Platform\": \"Win64\", \"Exceptions\": [ { \"Type\": \"NullReferenceException: boom\", " +
                "\"Callstack\": { \"Lines\": [ { \"ModuleName\": \"tool\", \"MethodName\": \"G2Debug.Assert\" }, { \"ModuleName\": \"MSCORLIB\", \"MethodName\": \"List.Add\" }, " +
                "{ \"ModuleName\": \"tool\", \"MethodName\": \"Foo.Bar\" } ] } } ] }");
            try
            {
                var data = CrashData.Deserialize(new FileInfo(file));
                Assert.AreEqual(Platform.Win64, data.Platform);
                var print = new CrashFingerPrint(data);
                Assert.AreEqual("Foo.Bar", print.HeaderLine.MethodName);
                // The stored type "NullReferenceException: boom" gives just
                // "NullReferenceException".
                Assert.AreEqual("NullReferenceException", print.CrashType);
                // The message after the type and the filtered frames do not change the codes.
                var same = new CrashFingerPrint(Crash("NullReferenceException (other text)", "tool!Foo.Bar"));
                Assert.AreEqual(print.Code, same.Code);
                Assert.AreEqual(print.Subcode, same.Subcode);
            }
            finally
            {
                // Deleted in finally, so a failed assert leaves no file behind.
                File.Delete(file);
            }
        }

        [Test]
        public void FingerPrint_CodeFollowsTopFrameAndSubcodeTheFirstFive()
        {
            // a and sixthDiffers differ only in frame 6, outside the first five, so their Subcodes
            // must match. secondDiffers changes frame 2, so its Code stays the same while its
            // Subcode changes.
            var a = new CrashFingerPrint(Crash("E", "m!A", "m!B", "m!C", "m!D", "m!E", "m!F"));
            var sixthDiffers = new CrashFingerPrint(Crash("E", "m!A", "m!B", "m!C", "m!D", "m!E", "m!X"));
            var secondDiffers = new CrashFingerPrint(Crash("E", "m!A", "m!X", "m!C", "m!D", "m!E", "m!F"));
            var otherTop = new CrashFingerPrint(Crash("E", "m!X", "m!B"));
            var otherType = new CrashFingerPrint(Crash("F", "m!A", "m!B"));

            Assert.AreEqual(a.Subcode, sixthDiffers.Subcode);
            Assert.AreEqual(a.Code, secondDiffers.Code);
            Assert.AreNotEqual(a.Subcode, secondDiffers.Subcode);
            // Changing either the top frame or the exception type changes Code.
            Assert.AreNotEqual(a.Code, otherTop.Code);
            Assert.AreNotEqual(a.Code, otherType.Code);
        }

        [Test]
        public void FingerPrint_FallsBackToFirstFrameAndFailsWithoutFrames()
        {
            // When every frame is filtered, the first frame becomes the header; with no frames at
            // all, the constructor throws InvalidOperationException.
            var onlyFiltered = new CrashFingerPrint(Crash("E", "System!X.Y", "mscorlib!Z"));
            Assert.AreEqual("X.Y", onlyFiltered.HeaderLine.MethodName);
            Assert.Throws<InvalidOperationException>(() => new CrashFingerPrint(Crash("E")));
        }

        [Test]
        public void NotificationAggregate_TakesFirstOccurrenceAndDistinctKeys()
        {
            // An empty list gives null rather than an empty aggregate.
            Assert.IsNull(NotificationAggregate.Generate(new List<NotificationOccurence>()));
            // All four occurrences share Code 5. The empty key is dropped and the repeated T-1 is
            // kept once, so the keys come out as T-1 then T-2.
            var occurences = new List<NotificationOccurence>
            {
                new NotificationOccurence { Code = 5, Level = "Warn", Format = "F1", JiraKey = "T-1" },
                new NotificationOccurence { Code = 5, Level = "Error", JiraKey = "" },
                new NotificationOccurence { Code = 5, JiraKey = "T-1" },
                new NotificationOccurence { Code = 5, JiraKey = "T-2" },
            };
            var aggregate = NotificationAggregate.Generate(occurences);
            // Level and Format come from the first occurrence, so the second occurrence's Error
            // does not replace Warn.
            Assert.AreEqual("Warn", aggregate.Level);
            Assert.AreEqual("F1", aggregate.Format);
            CollectionAssert.AreEqual(new[] { "T-1", "T-2" }, aggregate.JiraKeys);
        }
    }
}
