/*
 * Covers how error messages are built and routed. The collector turns reported strings into
 * messages, and the current context sends reports to the innermost open scope. Messages can also
 * be made from exceptions. The time-ignoring comparer, the entity path parsing and the severity
 * icon map are checked too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ModelErrors
{
    [TestFixture]
    public class ErrorMessageTests
    {
        [Test]
        public void Collector_ReadsSeverityPrefixAndHelpTopicsAndDropsPlainMessages()
        {
            var list = new List<ErrorMessage>();
            var origin = new StringOrigin("importer");
            IErrorContext collector = new ErrorMessageCollector(list, origin);

            // The text after "Help:" is split at the semicolon into two topics and cut from the
            // description, and "Paths#Roots" keeps its anchor.
            collector.ReportError("Missing file x.txt Help: Files ; Paths#Roots");
            // A "Warning:" prefix sets the severity and is removed, leaving the leading space of
            // the rest. The unprefixed chatter line yields no message, hence a count of three.
            collector.ReportMessage("Warning: low disk");
            collector.ReportMessage("just chatter");
            // An origin passed with the report replaces the collector's own origin as the subject
            // name.
            collector.ReportWarning("slow", new StringOrigin("scanner"));

            Assert.AreEqual(3, list.Count);
            Assert.AreEqual(Severity.Error, list[0].Severity);
            Assert.AreEqual("Missing file x.txt", list[0].Description);
            Assert.AreEqual(new[] { "Files", "Paths#Roots" }, list[0].HelpTopics.Select(t => t.WikiWord).ToArray());
            Assert.AreEqual("importer", list[0].SubjectName);
            Assert.AreEqual(Severity.Warning, list[1].Severity);
            Assert.AreEqual(" low disk", list[1].Description);
            Assert.AreEqual("scanner", list[2].SubjectName);
        }

        [Test]
        public void CurrentContext_ReportsToTheInnermostScopeAndRestoresTheOuterOne()
        {
            var outer = new CollectionErrorMessageContext(new StringOrigin("outer"));
            using (CurrentErrorMessageContext.BeginContext(outer))
            {
                // The inner scope gets only an origin, not a list, yet its report lands in the
                // outer context's list under the inner subject name. After the inner scope is
                // disposed, reports carry the outer origin again.
                using (CurrentErrorMessageContext.BeginContext(new StringOrigin("inner")))
                {
                    CurrentErrorMessageContext.Instance.ReportError(Severity.Warning, "from {0}", "inside");
                }

                CurrentErrorMessageContext.Instance.ReportError(Severity.Error, "after");
            }

            Assert.AreEqual(new[] { "inner: from inside", "outer: after" },
                outer.ErrorMessages.Select(e => e.SubjectName + ": " + e.Description).ToArray());
        }

        [Test]
        public void FromException_KeepsInnerExceptionsAndHelpLink()
        {
            var exception = new InvalidOperationException("outer failure", new ArgumentException("inner failure"))
            {
                HelpLink = "Help: Engine Connections#Sharing a kit"
            };

            // The exception message becomes the description and the inner exception becomes an
            // inner message. The text after "Help: " in HelpLink becomes the single help topic.
            var error = ErrorMessage.FromException(exception, Severity.Error);

            Assert.AreEqual("outer failure", error.Description);
            Assert.AreEqual("inner failure", error.InnerMessages.Single().Description);
            Assert.AreEqual("Engine Connections#Sharing a kit", error.HelpTopics.Single().WikiWord);
            StringAssert.Contains("\tError: ", error.ToString(FormatFlags.None));
        }

        [Test]
        public void EntityPathsInTheDescription_AreCollectedWithBackslashes()
        {
            // Slash-separated tokens are taken as entity paths, and a quoted one may contain a
            // space, while the bare word Door is not a path. The paths come back with backslashes.
            var error = new ErrorMessage("Door Scene/Level/Door and \"Scene/My Room\" broke", new StringOrigin("x"), Severity.Error);

            Assert.AreEqual(new[] { @"Scene\Level\Door", @"Scene\My Room" }, error.EntityPaths.ToArray());
        }

        [Test]
        public void IgnoreTimeComparer_EqualsMessagesThatDifferOnlyInTime()
        {
            var origin = new StringOrigin("x");
            var first = new ErrorMessage(new DateTime(2020, 1, 1), "same", origin, Severity.Error);
            var second = new ErrorMessage(new DateTime(2021, 1, 1), "same", origin, Severity.Error);
            var warning = new ErrorMessage(new DateTime(2021, 1, 1), "same", origin, Severity.Warning);

            // Messages differing only in timestamp are equal and hash alike, but a different
            // severity still makes them unequal.
            Assert.IsTrue(ErrorMessageIgnoreTimeEqualityComparer.instance.Equals(first, second));
            Assert.AreEqual(ErrorMessageIgnoreTimeEqualityComparer.instance.GetHashCode(first),
                ErrorMessageIgnoreTimeEqualityComparer.instance.GetHashCode(second));
            Assert.IsFalse(ErrorMessageIgnoreTimeEqualityComparer.instance.Equals(first, warning));
        }

        [Test]
        public void IconMap_HasAnImageForEverySeverity()
        {
            foreach (Severity severity in Enum.GetValues(typeof(Severity)))
            {
                Assert.IsNotNull(ErrorMessageIconMap.Instance[severity]);
            }
        }
    }
}
