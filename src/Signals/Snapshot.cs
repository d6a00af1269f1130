/*
 * Public-field record of an instrument, a series, an enabled flag and two numbers.
 */
using System;
using Signals;

namespace Signals
{
    public class Snapshot
    {
        public Instrument Origin;
        public Series Target;
        public Boolean IsEnabled;
        public double Threshold;
        public double Tolerance;
    }
}
