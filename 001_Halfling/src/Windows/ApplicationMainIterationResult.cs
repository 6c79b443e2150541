/*
 * Result of one application main iteration, carrying only a suggested sleep time.
 */
using Halfling.Timing;

namespace Halfling.Windows
{
	public struct ApplicationMainIterationResult
	{
		public Time SuggestedSleepTime;

		/// <summary>
		/// Calling this without an argument leaves the sleep time at default(Time).
		/// </summary>
		public ApplicationMainIterationResult(Time suggestedSleepTime = default(Time))
		{
			SuggestedSleepTime = suggestedSleepTime;
		}
	}
}
