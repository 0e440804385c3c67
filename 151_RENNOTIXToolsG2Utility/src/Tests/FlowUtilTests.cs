/*
 * Tests FlowUtil.RepeatedTry with a limit of 5 attempts and IOException as the retried type. An
 * action that fails 0 to 4 times before succeeding must finish without error. An action that
 * always throws IOException must be called exactly 5 times and then let the exception through. An
 * exception of a type not in the list must surface after the first call.
 */
using System;
using System.IO;
using NUnit.Framework;


namespace RENNOTIX.Tools.G2Utility.Tests
{
    [TestFixture]
    public static class FlowUtilTests {

        [Test]
        public static void RepeatedTrySuccess()
        {
            for (int i = 0; i < 5; ++i)
            {
                // The counter is reset for each i, so the action fails exactly i times before
                // returning.
                int currentRepetitions = 0;
                Action actionToRepeat = () =>
                {
                    if (currentRepetitions == i)
                        return;

                    ++currentRepetitions;
                    throw new IOException("Failure");
                };

                // When i is 4 the fifth call is the first to succeed, which uses the whole limit
                // of 5.
                FlowUtil.RepeatedTry(actionToRepeat, 5, new[] { typeof(IOException) });
            }
        }

        [Test]
        public static void RepeatedTryExhaustion()
        {
            int attempts = 0;
            Action actionToRepeat = () =>
            {
                ++attempts;
                throw new IOException("Failure");
            };

            try
            {
                Assert.Throws<IOException>(() => FlowUtil.RepeatedTry(actionToRepeat, 5, new[] { typeof(IOException) }));
            }
            finally
            {
                // The attempt count is checked after the expected exception as well.
                Assert.That(attempts == 5);
            }
        }

        [Test]
        public static void RepeatedTryFailure()
        {
            int attempts = 0;
            Action actionToRepeat = () =>
            {
                // A second call would fail this assertion, so the test also proves that the
                // exception is not retried.
                Assert.That(attempts, Is.EqualTo(0));
                ++attempts;
                throw new UnauthorizedAccessException("Failure");
            };

            Assert.Throws<UnauthorizedAccessException>(() => FlowUtil.RepeatedTry(actionToRepeat, 5, new[] { typeof(IOException) }));
        }
    }
}
