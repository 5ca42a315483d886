namespace Lorrevia.Utils
{
    /// <summary>
    /// A seeded random stream (SplitMix64). Its whole state is CurrentSeed, so a stream made from
    /// another's CurrentSeed goes on with the same values; no clock or machine enters it.
    /// </summary>
    public class FastRandom
    {
        private const long DefaultSeed = 0x2545F4914F6CDD1DL;

        private ulong state;

        public FastRandom() : this(DefaultSeed)
        {
        }

        public FastRandom(long seed)
        {
            Reinitialise(seed);
        }

        public long CurrentSeed => (long)state;

        public void Reinitialise(long seed)
        {
            state = (ulong)seed;
        }

        private ulong NextULong()
        {
            unchecked
            {
                state += 0x9E3779B97F4A7C15UL;
                ulong z = state;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                return z ^ (z >> 31);
            }
        }

        /// <summary> Advances the stream by a number of values. </summary>
        public void Randomize(int steps)
        {
            for (int i = 0; i < steps; i++)
                NextULong();
        }

        public uint NextUInt() => (uint)(NextULong() >> 32);

        /// <summary> 0 to int.MaxValue - 1. </summary>
        public int Next() => (int)(NextULong() >> 33) % int.MaxValue;

        /// <summary> 0 to max - 1 (0 when max is 0 or less). </summary>
        public int Next(int max) => max <= 0 ? 0 : (int)(NextULong() % (ulong)max);

        /// <summary> min to max - 1. </summary>
        public int Next(int min, int max) => min + Next(max - min);

        /// <summary> 0 (included) to 1 (excluded). </summary>
        public float NextFloat() => (NextULong() >> 40) / (float)(1 << 24);

        public float NextFloat(float max) => NextFloat() * max;

        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);

        public bool NextBool() => (NextULong() >> 63) != 0;

        /// <summary> True with the given chance (0 to 1). </summary>
        public bool RollDice(float chance) => NextFloat() < chance;

        public T PickOne<T>(System.Collections.Generic.IList<T> list) => list.Count == 0 ? default(T) : list[Next(list.Count)];

        /// <summary> Keeps count items of the list, chosen at random, in their order. </summary>
        public void Pick<T>(System.Collections.Generic.List<T> list, int count)
        {
            while (list.Count > count && list.Count > 0)
                list.RemoveAt(Next(list.Count));
        }
    }
}
