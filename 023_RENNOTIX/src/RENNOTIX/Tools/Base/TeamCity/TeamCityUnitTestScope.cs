using System;
using System.Text;

namespace RENNOTIX.Tools.Base.TeamCity
{
    /// <summary>
    /// Writes TeamCity service messages to the console.
    /// </summary>
    static class TeamCityMessage
    {
        public static void Write(string name, params string[] attributes)
        {
            var text = new StringBuilder("##teamcity[" + name);
            for (int i = 0; i + 1 < attributes.Length; i += 2)
                text.AppendFormat(" {0}='{1}'", attributes[i], Escape(attributes[i + 1]));
            Console.WriteLine(text.Append(']'));
        }

        static string Escape(string value)
        {
            return (value ?? "").Replace("|", "||").Replace("'", "|'").Replace("\n", "|n").Replace("\r", "|r")
                .Replace("[", "|[").Replace("]", "|]");
        }
    }

    /// <summary>
    /// Reports a test suite to TeamCity from construction to disposal.
    /// </summary>
    public sealed class TeamCityUnitTestSuiteScope : IDisposable
    {
        readonly string name;

        public TeamCityUnitTestSuiteScope(string name)
        {
            this.name = name;
            TeamCityMessage.Write("testSuiteStarted", "name", name);
        }

        public void Dispose()
        {
            TeamCityMessage.Write("testSuiteFinished", "name", name);
        }
    }

    /// <summary>
    /// Reports one test to TeamCity from construction to disposal; Fail marks it failed.
    /// </summary>
    public sealed class TeamCityUnitTestScope : IDisposable
    {
        readonly string name;

        public TeamCityUnitTestScope(string name, bool captureStandardOutput)
        {
            this.name = name;
            TeamCityMessage.Write("testStarted", "name", name, "captureStandardOutput", captureStandardOutput ? "true" : "false");
        }

        public void Fail(string message, string details)
        {
            TeamCityMessage.Write("testFailed", "name", name, "message", message, "details", details);
        }

        public void Dispose()
        {
            TeamCityMessage.Write("testFinished", "name", name);
        }
    }
}
