using System;

namespace Obroria
{
	/// <summary>
	/// A fraction of two ints that is never reduced: 2/4 and 1/2 stay distinct, and ToString shows
	/// "2/4".
	/// </summary>
	public struct Rational
	{
		public static readonly Rational MinValue = new Rational(Int32.MinValue, 1);
		public static readonly Rational MaxValue = new Rational(Int32.MaxValue, 1);
		public static readonly Rational Zero = new Rational(0, 1);
		public static readonly Rational One = new Rational(1, 1);

		private int _numerator;
		private int _denominator;

		public Rational(int numerator, int denominator)
		{
			if (denominator < 0)
				throw new ArgumentException("Denominator must be 0 or greater.");
			_numerator = numerator;
			_denominator = denominator;
		}

		public Rational(int value)
		{
			_numerator = value;
			_denominator = 1;
		}

		public static implicit operator Rational(byte value)
		{
			return new Rational(value, 1);
		}

		public static implicit operator Rational(short value)
		{
			return new Rational(value, 1);
		}

		public static implicit operator Rational(ushort value)
		{
			return new Rational(value, 1);
		}

		public static implicit operator Rational(int value)
		{
			return new Rational(value, 1);
		}

		public int Numerator
		{
			get { return _numerator; }
		}

		public int Denominator
		{
			get { return _denominator; }
		}

		public static Rational operator *(Rational r1, Rational r2)
		{
			// Multiplies components without reducing, e.g. 1/2 * 2/3 = 2/6. Arithmetic is
			// unchecked by default, so large components wrap.
			return new Rational(r1.Numerator * r2.Numerator, r1.Denominator * r2.Denominator);
		}

		public static Rational operator /(Rational r1, Rational r2)
		{
			// Dividing by a negative value throws here: 1/2 / -1/3 builds 3/-2. Dividing by 0/1
			// gives 1/0 instead of an exception.
			return new Rational(r1.Numerator * r2.Denominator, r1.Denominator * r2.Numerator);
		}

		public static Single ToSingle(Rational value)
		{
			return (Single)value.Numerator / (Single)value.Denominator;
		}

		public static Double ToDouble(Rational value)
		{
			return (Double)value.Numerator / (Double)value.Denominator;
		}

		public override string ToString()
		{
			return Numerator + "/" + Denominator;
		}
	}
}
