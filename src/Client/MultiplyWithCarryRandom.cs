/*
 * Generates pseudo-random numbers with a multiply-with-carry recurrence over five 64-bit slots
 * holding the four previous 32-bit outputs and a carry; every method draws from NextUInt and
 * advances that shared state. Equal seeds give equal sequences, and CopyFrom clones a state so two
 * instances continue identically.
 */
namespace Client
{
    public class MultiplyWithCarryRandom
    {
        public MultiplyWithCarryRandom() { Seed(0); }
        public MultiplyWithCarryRandom(int seed) { Seed(seed); }

        public uint NextUInt()
        {
            // Weighted sum of the four stored outputs plus the carry; the high 32 bits become the
            // new carry and the low 32 bits are shifted in as the newest output.
            long sum  = 2111111111L * mState[3] + 1492L * mState[2] + 1776L * mState[1] + 5115L * mState[0] + mState[4];
            mState[4] = (sum >> 32) & 0xFFFFFFFF;
            mState[3] = mState[2];
            mState[2] = mState[1];
            mState[1] = mState[0];
            mState[0] = sum & 0xFFFFFFFF;
            return (uint)mState[0];
        }

        public double NextDouble()
        {
            double d =  NextUInt();
            // Dividing by the largest uint maps results onto 0 to 1 with both ends reachable.
            d        /= 4294967295.0;
            return d;
        }

        public float NextFloat()
        {
            float f = (float)NextUInt();
            f /= (float)4294967295.0;
            return f;
        }

        public int NextInt(int range)
        {
            // Modulo reduction; a range of zero throws DivideByZeroException.
            var result = NextUInt() % (uint)range;
            return (int)result;
        }

        public int NextIntInRange(int min, int max)
        {
            // The upper bound is exclusive: min 3 and max 7 draw NextInt(4), which gives 0 to 3,
            // so the result is 3 to 6.
            int range = NextInt(max - min);
            return range + min;
        }

        public void CopyFrom(MultiplyWithCarryRandom copyFrom)
        {
            for (var i = 0; i < mState.Length; ++i)
            {
                mState[i] = copyFrom.mState[i];
            }
        }

        private long[] mState = new long[5];

        private void Seed(int seed)
        {
            uint n = (uint)seed;
            int  i;
            for (i      = 0; i < 5; i++)
            {
                n         = 29943829u * n - 1u;
                mState[i] = n;
            }

            // Runs the recurrence 19 times before any value is returned, so early outputs are not
            // read directly from the seed chain.
            for (i = 0; i < 19; i++)
            {
                NextUInt();
            }
        }
    }
}
