/*
 * Stub entry point that only prints a warning and returns 0.
 */
using System;

namespace G2materialpacker
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("Don't run this packer directly");
            return 0;
        }
    }
}
