/*
 * Entry point on an STA thread: shows a ChunkWindow, then runs the App's message loop.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    class ResourceAnalyzerMain
    {
        [STAThread]
        static void Main()
        {
            new ChunkWindow().Show();

            (new global::ResourceAnalyzer.App()).Run();
        }
    }
}
