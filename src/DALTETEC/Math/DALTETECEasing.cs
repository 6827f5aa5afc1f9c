// DALTETEC easing equations: value at time t of a tween starting at b, changing by c over duration d.
namespace DALTETEC.Math
{
	public delegate float EasingFunction(float t, float b, float c, float d);

	public static class DALTETECEasing
	{
		private const float PI = (float)System.Math.PI;

		private static float Sin(float x) { return (float)System.Math.Sin(x); }
		private static float Cos(float x) { return (float)System.Math.Cos(x); }
		private static float Sqrt(float x) { return (float)System.Math.Sqrt(x); }
		private static float Pow2(float x) { return (float)System.Math.Pow(2, x); }

		private static float OutIn(EasingFunction outEase, EasingFunction inEase, float t, float b, float c, float d)
		{
			if (t < d / 2)
				return outEase(t * 2, b, c / 2, d);
			return inEase(t * 2 - d, b + c / 2, c / 2, d);
		}

		public static float EaseNone(float t, float b, float c, float d)
		{
			return c * t / d + b;
		}

		public static float EaseInQuad(float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t + b;
		}

		public static float EaseOutQuad(float t, float b, float c, float d)
		{
			t /= d;
			return -c * t * (t - 2) + b;
		}

		public static float EaseInOutQuad(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1)
				return c / 2 * t * t + b;
			t -= 1;
			return -c / 2 * (t * (t - 2) - 1) + b;
		}

		public static float EaseOutInQuad(float t, float b, float c, float d)
		{
			return OutIn(EaseOutQuad, EaseInQuad, t, b, c, d);
		}

		public static float EaseInCubic(float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t * t + b;
		}

		public static float EaseOutCubic(float t, float b, float c, float d)
		{
			t = t / d - 1;
			return c * (t * t * t + 1) + b;
		}

		public static float EaseInOutCubic(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1)
				return c / 2 * t * t * t + b;
			t -= 2;
			return c / 2 * (t * t * t + 2) + b;
		}

		public static float EaseOutInCubic(float t, float b, float c, float d)
		{
			return OutIn(EaseOutCubic, EaseInCubic, t, b, c, d);
		}

		public static float EaseInQuart(float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t * t * t + b;
		}

		public static float EaseOutQuart(float t, float b, float c, float d)
		{
			t = t / d - 1;
			return -c * (t * t * t * t - 1) + b;
		}

		public static float EaseInOutQuart(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1)
				return c / 2 * t * t * t * t + b;
			t -= 2;
			return -c / 2 * (t * t * t * t - 2) + b;
		}

		public static float EaseOutInQuart(float t, float b, float c, float d)
		{
			return OutIn(EaseOutQuart, EaseInQuart, t, b, c, d);
		}

		public static float EaseInQuint(float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t * t * t * t + b;
		}

		public static float EaseOutQuint(float t, float b, float c, float d)
		{
			t = t / d - 1;
			return c * (t * t * t * t * t + 1) + b;
		}

		public static float EaseInOutQuint(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1)
				return c / 2 * t * t * t * t * t + b;
			t -= 2;
			return c / 2 * (t * t * t * t * t + 2) + b;
		}

		public static float EaseOutInQuint(float t, float b, float c, float d)
		{
			return OutIn(EaseOutQuint, EaseInQuint, t, b, c, d);
		}

		public static float EaseInSine(float t, float b, float c, float d)
		{
			return -c * Cos(t / d * (PI / 2)) + c + b;
		}

		public static float EaseOutSine(float t, float b, float c, float d)
		{
			return c * Sin(t / d * (PI / 2)) + b;
		}

		public static float EaseInOutSine(float t, float b, float c, float d)
		{
			return -c / 2 * (Cos(PI * t / d) - 1) + b;
		}

		public static float EaseOutInSine(float t, float b, float c, float d)
		{
			return OutIn(EaseOutSine, EaseInSine, t, b, c, d);
		}

		public static float EaseInExpo(float t, float b, float c, float d)
		{
			return t == 0 ? b : c * Pow2(10 * (t / d - 1)) + b;
		}

		public static float EaseOutExpo(float t, float b, float c, float d)
		{
			return t == d ? b + c : c * (-Pow2(-10 * t / d) + 1) + b;
		}

		public static float EaseInOutExpo(float t, float b, float c, float d)
		{
			if (t == 0)
				return b;
			if (t == d)
				return b + c;
			t /= d / 2;
			if (t < 1)
				return c / 2 * Pow2(10 * (t - 1)) + b;
			t -= 1;
			return c / 2 * (-Pow2(-10 * t) + 2) + b;
		}

		public static float EaseOutInExpo(float t, float b, float c, float d)
		{
			return OutIn(EaseOutExpo, EaseInExpo, t, b, c, d);
		}

		public static float EaseInCirc(float t, float b, float c, float d)
		{
			t /= d;
			return -c * (Sqrt(1 - t * t) - 1) + b;
		}

		public static float EaseOutCirc(float t, float b, float c, float d)
		{
			t = t / d - 1;
			return c * Sqrt(1 - t * t) + b;
		}

		public static float EaseInOutCirc(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1)
				return -c / 2 * (Sqrt(1 - t * t) - 1) + b;
			t -= 2;
			return c / 2 * (Sqrt(1 - t * t) + 1) + b;
		}

		public static float EaseOutInCirc(float t, float b, float c, float d)
		{
			return OutIn(EaseOutCirc, EaseInCirc, t, b, c, d);
		}

		public static float EaseInElastic(float t, float b, float c, float d)
		{
			if (t == 0)
				return b;
			t /= d;
			if (t == 1)
				return b + c;
			float p = d * 0.3f;
			float s = p / 4;
			t -= 1;
			return -(c * Pow2(10 * t) * Sin((t * d - s) * (2 * PI) / p)) + b;
		}

		public static float EaseOutElastic(float t, float b, float c, float d)
		{
			if (t == 0)
				return b;
			t /= d;
			if (t == 1)
				return b + c;
			float p = d * 0.3f;
			float s = p / 4;
			return c * Pow2(-10 * t) * Sin((t * d - s) * (2 * PI) / p) + c + b;
		}

		public static float EaseInOutElastic(float t, float b, float c, float d)
		{
			if (t == 0)
				return b;
			t /= d / 2;
			if (t == 2)
				return b + c;
			float p = d * (0.3f * 1.5f);
			float s = p / 4;
			t -= 1;
			if (t < 0)
				return -0.5f * (c * Pow2(10 * t) * Sin((t * d - s) * (2 * PI) / p)) + b;
			return c * Pow2(-10 * t) * Sin((t * d - s) * (2 * PI) / p) * 0.5f + c + b;
		}

		public static float EaseOutInElastic(float t, float b, float c, float d)
		{
			return OutIn(EaseOutElastic, EaseInElastic, t, b, c, d);
		}

		public static float EaseInBack(float t, float b, float c, float d)
		{
			const float s = 1.70158f;
			t /= d;
			return c * t * t * ((s + 1) * t - s) + b;
		}

		public static float EaseOutBack(float t, float b, float c, float d)
		{
			const float s = 1.70158f;
			t = t / d - 1;
			return c * (t * t * ((s + 1) * t + s) + 1) + b;
		}

		public static float EaseInOutBack(float t, float b, float c, float d)
		{
			const float s = 1.70158f * 1.525f;
			t /= d / 2;
			if (t < 1)
				return c / 2 * (t * t * ((s + 1) * t - s)) + b;
			t -= 2;
			return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
		}

		public static float EaseOutInBack(float t, float b, float c, float d)
		{
			return OutIn(EaseOutBack, EaseInBack, t, b, c, d);
		}

		public static float EaseOutBounce(float t, float b, float c, float d)
		{
			t /= d;
			if (t < 1 / 2.75f)
				return c * (7.5625f * t * t) + b;
			if (t < 2 / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return c * (7.5625f * t * t + 0.75f) + b;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return c * (7.5625f * t * t + 0.9375f) + b;
			}
			t -= 2.625f / 2.75f;
			return c * (7.5625f * t * t + 0.984375f) + b;
		}

		public static float EaseInBounce(float t, float b, float c, float d)
		{
			return c - EaseOutBounce(d - t, 0, c, d) + b;
		}

		public static float EaseInOutBounce(float t, float b, float c, float d)
		{
			if (t < d / 2)
				return EaseInBounce(t * 2, 0, c, d) * 0.5f + b;
			return EaseOutBounce(t * 2 - d, 0, c, d) * 0.5f + c * 0.5f + b;
		}

		public static float EaseOutInBounce(float t, float b, float c, float d)
		{
			return OutIn(EaseOutBounce, EaseInBounce, t, b, c, d);
		}
	}

	public static class Easing
	{
		private static readonly EasingFunction[] functions =
		{
			DALTETECEasing.EaseNone,
			DALTETECEasing.EaseInQuad, DALTETECEasing.EaseOutQuad, DALTETECEasing.EaseInOutQuad, DALTETECEasing.EaseOutInQuad,
			DALTETECEasing.EaseInCubic, DALTETECEasing.EaseOutCubic, DALTETECEasing.EaseInOutCubic, DALTETECEasing.EaseOutInCubic,
			DALTETECEasing.EaseInQuart, DALTETECEasing.EaseOutQuart, DALTETECEasing.EaseInOutQuart, DALTETECEasing.EaseOutInQuart,
			DALTETECEasing.EaseInQuint, DALTETECEasing.EaseOutQuint, DALTETECEasing.EaseInOutQuint, DALTETECEasing.EaseOutInQuint,
			DALTETECEasing.EaseInSine, DALTETECEasing.EaseOutSine, DALTETECEasing.EaseInOutSine, DALTETECEasing.EaseOutInSine,
			DALTETECEasing.EaseInExpo, DALTETECEasing.EaseOutExpo, DALTETECEasing.EaseInOutExpo, DALTETECEasing.EaseOutInExpo,
			DALTETECEasing.EaseInCirc, DALTETECEasing.EaseOutCirc, DALTETECEasing.EaseInOutCirc, DALTETECEasing.EaseOutInCirc,
			DALTETECEasing.EaseInElastic, DALTETECEasing.EaseOutElastic, DALTETECEasing.EaseInOutElastic, DALTETECEasing.EaseOutInElastic,
			DALTETECEasing.EaseInBack, DALTETECEasing.EaseOutBack, DALTETECEasing.EaseInOutBack, DALTETECEasing.EaseOutInBack,
			DALTETECEasing.EaseInBounce, DALTETECEasing.EaseOutBounce, DALTETECEasing.EaseInOutBounce, DALTETECEasing.EaseOutInBounce
		};

		public static float Ease(EaseType type, float t, float b, float c, float d)
		{
			return functions[(int)type](t, b, c, d);
		}
	}
}
