/*
 * Runs a MetricsEditor as the main form on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace Metrics
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MetricsEditor());
        }
    }
}
