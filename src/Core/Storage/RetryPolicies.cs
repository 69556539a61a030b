namespace Pelvoto.AzureUtility.Core.Storage
{
	using System;
	using System.Threading;

	/// <summary>
	/// Runs a storage call, retrying it as the policy decides.
	/// </summary>
	/// <param name="action">Function to invoke.</param>
	public delegate void RetryPolicy( Action action );

	/// <summary>
	/// Predefined retry policies.
	/// </summary>
	public static class RetryPolicies
	{
		/// <summary>
		/// Represents no retries.
		/// </summary>
		/// <param name="action">Function to invoke.</param>
		public static void NoRetry( Action action )
		{
			try
			{
				action();
			}
			catch( Exception error )
			{
				// A wrapped InnerException is propagated and the outer exception dropped; an
				// exception without one is rethrown as it is.
				if( error.InnerException == null )
					throw;
				throw error.InnerException;
			}
		}

		/// <summary>
		/// Represents linear retry policy with the specified number of retries and fixed time interval between retries.
		/// </summary>
		/// <param name="numberOfRetries">Number of retries.</param>
		/// <param name="intervalBetweenRetries">Time interval between retries.</param>
		public static RetryPolicy RetryN( int numberOfRetries, TimeSpan intervalBetweenRetries )
		{
			// Each call returns a new delegate that captures its own count and interval.
			return ( action ) => RetryNImpl( action, numberOfRetries, intervalBetweenRetries );
		}

		/// <summary>
		/// Implements a retry policy which makes up to a specified number of retries waiting the specified time between retries.
		/// </summary>
		/// <param name="action">Function to invoke.</param>
		/// <param name="numberOfRetries">Number of retries.</param>
		/// <param name="intervalBetweenRetries">Time interval between retries.</param>
		private static void RetryNImpl( Action action, int numberOfRetries, TimeSpan intervalBetweenRetries )
		{
			// The action runs up to numberOfRetries + 1 times. For example, RetryN(3, 1s) makes at
			// most 4 attempts with 1-second sleeps between them. Sleeping blocks the calling
			// thread.
			do
			{
				try
				{
					action();
					break;
				}
				// Retry on server errors
				catch( StorageServerException )
				{
					// Server errors are rethrown as-is once retries run out. Other errors are
					// unwrapped to their InnerException, when they have one.
					if( numberOfRetries == 0 )
						throw;

					if( intervalBetweenRetries > TimeSpan.Zero )
						Thread.Sleep( intervalBetweenRetries );
				}
				catch( Exception error )
				{
					if( numberOfRetries == 0 )
					{
						if( error.InnerException == null )
							throw;
						throw error.InnerException;
					}

					if( intervalBetweenRetries > TimeSpan.Zero )
						Thread.Sleep( intervalBetweenRetries );
				}

			} while( numberOfRetries-- > 0 );
		}
	}
}
