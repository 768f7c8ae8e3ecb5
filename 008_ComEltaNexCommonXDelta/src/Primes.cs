using System.Collections;
using System;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Exceptions;
namespace Com.EltaNex.Common.XDelta
{
	/// <summary>
	/// Bit sieve implementation of a list of prime numbers.
	/// </summary>
	class Primes
	{
    private BitArray m_bitmap;
		private int m_sieve_capacity = 0;

    public void AssertState() {
      if( m_bitmap == null)
        throw new InvalidOperationException( LocalizedString.Get( "uninitialized_object") );

		}

    /// <summary>
    /// Create an empty list with capacity of 1,000.
    /// </summary>
    public Primes()
    {
      EnsureCapacity( 1000);
    }
    public Primes( int capacity)
    {
			if( capacity < 2)
        throw new ArgumentOutOfRangeException( "capacity", LocalizedString.Get( "invalid_parameter") );

      EnsureCapacity( capacity);
    }

		/// <summary>
		/// Ensures that the list is big enough to hold the prime numbers up to
		/// a given number.
		/// </summary>
		private void EnsureCapacity(int n)
		{
			if(n > m_sieve_capacity)
			{
				// One bit per odd number, index x / 2, rounded up to whole 64-bit blocks. For n =
				// 1000 that is 500 bits, rounded to 512. A set bit marks a composite.
				m_bitmap = new BitArray( ((n + 1) / 2 % 64 == 0 ? (n + 1) / 2 / 64 : (n + 1) / 2 / 64 + 1) * 64);
				// The sieve is only ever grown. A larger n replaces the whole bitmap and sieves it
				// again from scratch.
				m_sieve_capacity = n;
				// sieve
				Sieve(n);
			}
		}

		/// <summary>
		/// Implementation of Sieve of Eratosthenes to check for primality of a
		/// number.
		/// </summary>
		private void Sieve(int n)
		{
			if(n < 2)
        throw new ArgumentOutOfRangeException( "n", LocalizedString.Get( "invalid_parameter") );

      AssertState();
      // Only odd x are tried, up to sqrt(n) + 1, which is enough to mark every odd composite up to
      // n.
      for(int i = (int)Math.Sqrt(n) + 1, x = 3; x <= i; x += 2)
			{
        if( !m_bitmap.Get( x / 2) )
				{
					// A step of 2x skips the even multiples, which have no bit. Marking starts at
					// 3x because x itself is prime.
					int step = x * 2;
					for(int j = x + step; j <= n; j += step)
					{
						m_bitmap.Set( j / 2, true);
					}
				}
			}
		}

		/// <summary>
		/// Check if a number is prime.
		/// </summary>
		/// <param name="candidate">the number to check for primality.</param>
		/// <returns>true if candidate is prime.</returns>
		public bool IsPrime(int candidate)
		{
			if(candidate < 0)
        throw new EltaNexException( LocalizedString.Get("invalid_parameter") );

      // This may grow and re-sieve the table, so a large candidate costs a full rebuild.
      EnsureCapacity(candidate);
			if(candidate < 3) return candidate == 2;
			if(candidate % 2 == 0) return false;
			// For odd candidates, a clear bit means no smaller odd factor was found.
			return !m_bitmap.Get(candidate / 2);
		}

		/// <summary>
		/// Returns the smallest prime number greater than the argument.
		/// </summary>
		/// <param name="candidate">a non-prime number for which to search.</param>
		/// <returns>the smallest prime number greater than candidate.</returns>
		public int Above(int candidate)
    {
			if(candidate < 0)
        throw new EltaNexException( LocalizedString.Get( "invalid_parameter") );

      // This loop repeats until a prime is found, doubling the sieve each time the current range
      // is used up.
      for(;;)
			{
        for( int resval = candidate + 1; resval <= m_sieve_capacity; ++resval)
				{
          if( IsPrime( resval) )
            return resval;
				}
        EnsureCapacity(Math.Max(candidate * 2, m_sieve_capacity * 2));
			}
		}

		/// <summary>
		/// Returns the largest prime number that smaller than the argument.
		/// </summary>
		/// <param name="candidate">a non-prime number for which to search;
    /// unless not greater than 1, in which case 0 is returned.</param>
		/// <returns>the largest prime number smaller than candidate.</returns>
		public int Below( int candidate)
		{
			if( candidate < 0)
        throw new EltaNexException( LocalizedString.Get("invalid_parameter") );

			for(int i = candidate - 1; i > 0; --i)
				if(IsPrime(i)) return i;
			return 0;
		}
        
		/// <summary>
		/// Returns an array of prime numbers, with the smallest prime number as
		/// first element, up to and including the argument.
		/// </summary>
		public int[] GetPrimes(int n)
		{
			if(n < 0)
        throw new EltaNexException( LocalizedString.Get( "invalid_parameter") );
      
      EnsureCapacity(n);
      
      // The primes are counted first so the result array can be sized exactly. The second pass
      // then fills it in ascending order.
      int cnt = 0;
			for( int i = 0; i <= n; ++i) 
        if( IsPrime( i) ) 
          ++cnt;

			int[] res = new int[cnt];
      if(res == null)
        throw new OutOfMemoryException( LocalizedString.Get( "can_not_create_object") );
      
      cnt = 0;
			for( int i = 0; i <= n; ++i)
        if( IsPrime( i)) 
          res[cnt++] = i;

			return res;
		}
	}
}
