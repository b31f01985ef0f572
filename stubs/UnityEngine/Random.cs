// Plain stand-in for the Unity engine (not Unity's code): random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // Between 0 and 1, both included.
        public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

        // Float range: max included.
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

        // Int range: max excluded (returns min when max <= min).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return rng.Next(minInclusive, maxExclusive);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
    }
}
