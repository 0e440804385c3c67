/*
 * Progress callback whose total count and remaining time may be absent.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    public delegate void ProgressReporterDelegate (Int32 index, Int32? count, TimeSpan elapsed,
                                                      TimeSpan? remaining);
}
