/*
 * The game's own seeded generator: MT19937 (Matsumoto and Nishimura, 1998), one instance per
 * eIndex so each side's drops and obstructions follow their own stream. Create seeds every
 * stream with one value; SetSeed reseeds one stream, as online play does with the shared seeds.
 */
namespace PseudoRandom
{
	public class MersenneTwister
	{
		/// <summary>
		/// Side 0 and 1 draw pieces from P1Drop and P2Drop; obstruction columns use side + 2.
		/// </summary>
		public enum eIndex
		{
			P1Drop,
			P2Drop,
			P1Distube,
			P2Distube,
			Max,
		}

		const int N = 624;
		const int M = 397;
		const uint MATRIX_A = 0x9908b0dfU;
		const uint UPPER_MASK = 0x80000000U;
		const uint LOWER_MASK = 0x7fffffffU;

		static MersenneTwister[] m_Instances = new MersenneTwister[(int)eIndex.Max];

		uint[] mt = new uint[N];
		int mti = N + 1;

		public MersenneTwister(uint seed)
		{
			init_genrand(seed);
		}

		/// <summary>
		/// Builds every stream from the same seed (the low 32 bits, as init_genrand takes them).
		/// </summary>
		public static void Create(ulong seed)
		{
			for (int i = 0; i < m_Instances.Length; i++)
			{
				m_Instances[i] = new MersenneTwister((uint)seed);
			}
		}

		public static void SetSeed(eIndex idx, uint seed)
		{
			if (m_Instances[(int)idx] == null)
			{
				m_Instances[(int)idx] = new MersenneTwister(seed);
			}
			else
			{
				m_Instances[(int)idx].init_genrand(seed);
			}
		}

		public static MersenneTwister GetSideInstanse(eIndex idx)
		{
			return m_Instances[(int)idx];
		}

		void init_genrand(uint s)
		{
			mt[0] = s;
			for (mti = 1; mti < N; mti++)
			{
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
			}
		}

		/// <summary>
		/// [0, 0xffffffff]
		/// </summary>
		uint genrand_int32()
		{
			uint y;
			if (mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
				}
				for (; kk < N - 1; kk++)
				{
					y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
				}
				y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
				mti = 0;
			}

			y = mt[mti++];
			y ^= (y >> 11);
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= (y >> 18);
			return y;
		}

		/// <summary>
		/// [0, n): the upper part of a 32-bit draw times n.
		/// </summary>
		public int genrand_N(int n)
		{
			return (int)(((ulong)genrand_int32() * (ulong)n) >> 32);
		}

		/// <summary>
		/// [0, 1] real number.
		/// </summary>
		public double genrand_real1()
		{
			return genrand_int32() * (1.0 / 4294967295.0);
		}
	}
}
