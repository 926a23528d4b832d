using System.Collections.Generic;

namespace KIWIMonitor.Helpers
{
    // Interface to enable LINQ recursive query:
	public interface ILinqTree<T>
	{
		/// <summary>
		/// Implementations return an empty sequence for leaves, never null.
		/// </summary>
		IEnumerable<T> Children( );
		/// <summary>
		/// Null at the root ends upward walks.
		/// </summary>
		T Parent { get; }
	}
}
