/*
 * Nests the SignalType enum in a static class; its values run 0 to 6.
 */
namespace KIWIMonitor.Helpers
{
	public static class SignalTypes
	{
		public enum SignalType
		{
			Internal,
			BI,
			FLOS,
			BFDOS,
			BIS,
			BOS,
			Unknown
		}
	}
}
