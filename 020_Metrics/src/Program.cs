/*
 * Runs the text-template tool on GenerateMetrics.tt inside a configured folder and waits for it to
 * finish.
 */
using RENNOTIX.Tools.G2Utility;
using System.Configuration;
using System.Diagnostics;
namespace Metrics
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var G2App = new G2Application(args, "Code-Tools", false);
            Process process;
            process = new Process();
            process.StartInfo.FileName = "TextTransform.exe";
            process.StartInfo.Arguments = "GenerateMetrics.tt";
            // The relative template name is resolved by the child process against this folder.
            process.StartInfo.WorkingDirectory = ConfigurationManager.AppSettings["MetricsGeneratorFolder"];
            process.Start();
            // Blocks, so the program ends only after the generator exits.
            process.WaitForExit();
        }
    }
}
