/*
 * Maps a progress value k, normally from 0 to 1, to an eased value through static, stateless curve
 * functions. Each nested family offers In, which shapes the start; Out, which shapes the end; and
 * InOut, which runs the In shape on the first half and the Out shape on the second, each scaled to
 * half height. No input is clamped, so values outside 0 to 1 extrapolate the formulas.
 */
using UnityEngine;

public class Easing
{
    public static float Linear(float k) { return k; }

    public class Quadratic
    {
        public static float In(float k) { return k * k; }
        public static float Out(float k) { return k * (2f - k); }
        public static float InOut(float k) {
            // Doubling k picks the half. For example, k=0.25 becomes 0.5 and gives 0.125; k=0.75
            // becomes 1.5, --k makes it 0.5, and the result is -0.5*(0.5*-1.5-1) = 0.875.
            if ((k *= 2f) < 1f)
                return 0.5f * k * k;

            return -0.5f * ((--k) * (k - 2f) - 1f);
        }
    };

    public class Cubic
    {
        public static float In(float k) { return k * k * k; }
        /// <summary>
        /// C# evaluates operands left to right, so --k runs before the other factors read k, and
        /// this computes 1+(k-1)³. For example, k=0.5 gives 1-0.125 = 0.875.
        /// </summary>
        public static float Out(float k) { return 1f + (--k) * k * k; }
        public static float InOut(float k) {
            if ((k *= 2f) < 1f)
                return 0.5f * k * k * k;

            return 0.5f * ((k -= 2f) * k * k + 2f);
        }
    };

    public class Quartic
    {
        public static float In(float k) { return k * k * k * k; }
        public static float Out(float k) { return 1f - (--k) * k * k * k; }
        public static float InOut(float k) { 
            if ((k *= 2) < 1) 
                return 0.5f * k * k * k * k;

            return -0.5f * ((k -= 2) * k * k * k - 2);
        }
    };

    public class Quintic
    {
        public static float In(float k) { return k * k * k * k * k; }
        public static float Out(float k) { return 1f + (--k) * k * k * k * k; }
        public static float InOut(float k) {
            if ((k *= 2) < 1) 
                return 0.5f * k * k * k * k * k;

            return 0.5f * ((k -= 2f) * k * k * k * k + 2f);
        }
    };

    public class Sinusoidal
    {
        public static float In(float k) { return 1 - Mathf.Cos(k * Mathf.PI / 2f); }
        public static float Out(float k) { return Mathf.Sin(k * Mathf.PI / 2f); }
        public static float InOut(float k) { return 0.5f * (1f - Mathf.Cos(Mathf.PI * k)); }
    };

    public class Exponential
    {
        /// <summary>
        /// Pow(1024, k-1) equals 2^(10(k-1)), which is 1/1024 at k=0, so an exact 0 is returned
        /// there. Out checks k=1 in the same way, because the formula there would give 1-2^-10.
        /// </summary>
        public static float In(float k) { return k == 0f ? 0 : Mathf.Pow(1024f, k - 1f); }
        public static float Out(float k) { return k == 1f ? 1f : 1f - Mathf.Pow(2, -10f * k); }
        public static float InOut(float k) {
            if (k == 0) return 0;
            if (k == 1f) return 1f;
            if ((k *= 2f) < 1f) return 0.5f * Mathf.Pow(1024f, k - 1f);
				return 0.5f * (-Mathf.Pow(2f, -10f * (k - 1f)) + 2f);
        }
    };

    public class Circular
    {
        public static float In(float k) { return 1f - Mathf.Sqrt(1f - k * k); }
        /// <summary>
        /// After --k the radicand is 1-(k-1)², a quarter circle that reaches 1 at k=1.
        /// </summary>
        public static float Out(float k) { return Mathf.Sqrt(1f - (--k) * k); }
        public static float InOut(float k) {
            if ((k *= 2f) < 1f) 
                return -0.5f * (Mathf.Sqrt(1f - k * k) - 1f);

            return 0.5f * (Mathf.Sqrt(1f - (k -= 2f) * k) + 1f);
        }
    };

    public class Elastic
    {
        public static float In(float k) {
            if (k == 0f) return 0;
            if (k == 1f) return 1;
            // The sine has a period of 0.4 and a phase shift of 0.1. The 2^(10(k-1)) envelope
            // keeps the oscillation small until k nears 1.
            return -Mathf.Pow(2f, 10f * (--k)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f);
        }
        public static float Out(float k) {
            if (k == 0) return 0;
            if (k == 1f) return 1;
            return Mathf.Pow(2f, -10f * k) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f) + 1;
        }
        public static float InOut(float k) {
            if ((k *= 2f) < 1f) 
                return -0.5f * Mathf.Pow(2f, 10f * (--k)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f);

            return Mathf.Pow(2f, -10f * (--k)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f) * 0.5f + 1f;
        }
    };

    public class Back
    {
        /// <summary>
        /// Overshoot amount for In and Out; s2 is a larger overshoot used only by InOut. For
        /// example, In(0.2) = 0.04*(2.70158*0.2-1.70158) ≈ -0.046, which dips below 0, while In(1)
        /// is exactly 1.
        /// </summary>
        static float s = 1.70158f;
        static float s2 = 2.5949094f;
        public static float In(float k) { return k * k * ((s + 1f) * k - s); }
	    public static float Out(float k) { 
		    return --k * k * ( ( s + 1f ) * k + s ) + 1f;
	    }
	    public static float InOut(float k) { 
		    if ( ( k *= 2f ) < 1f ) 
			    return 0.5f * ( k * k * ( ( s2 + 1f ) * k - s2 ) );

		    return 0.5f * ( ( k -= 2f ) * k * ( ( s2 + 1f ) * k + s2 ) + 2f );
	    }
    };

    public class Bounce
    {
        public static float In(float k) { return 1f - Out(1f - k); }
        public static float Out(float k) {
            // Four parabolic hops, with breakpoints at 1/2.75, 2/2.75 and 2.5/2.75. Because 7.5625
            // is 2.75², the first hop reaches 1 exactly at k=1/2.75, and each later hop peaks at 1
            // with smaller dips of 0.75, 0.9375 and 0.984375 at their midpoints.
            if (k < (1f / 2.75f))
                return 7.5625f * k * k;

            if (k < (2 / 2.75f))
                return 7.5625f * (k -= 1.5f / 2.75f) * k + 0.75f;

            if (k < (2.5f / 2.75f))
                return 7.5625f * (k -= 2.25f / 2.75f) * k + 0.9375f;

            return 7.5625f * (k -= 2.625f / 2.75f) * k + 0.984375f;
        }
        public static float InOut(float k) {
            if (k < 0.5f) return In(k * 2f) * 0.5f;
            return Out(k * 2f - 1f) * 0.5f + 0.5f;
        }
    };
}
