// Stand-in for Unity's Random (UnityEngine): a process-wide pseudo-random source with Unity's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        /// <summary>A float in [0, 1], both ends included.</summary>
        private static float Value => (float)(s_random.Next() / (double)(int.MaxValue - 1));

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * Value;

        /// <summary>An int from min up to but not including max; min when they are equal; (max, min] when min is larger.</summary>
        public static int Range(int min, int max)
        {
            if (min < max)
                return s_random.Next(min, max);
            if (min == max)
                return min;
            return max + 1 + s_random.Next(min - max);
        }

        /// <summary>A random point inside or on a sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do
                    p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }
}
