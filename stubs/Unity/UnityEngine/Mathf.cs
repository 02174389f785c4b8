// Stand-in for Unity's Mathf: only what the scripts call.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Sqrt(float f)
        {
            return MathF.Sqrt(f);
        }
    }
}
