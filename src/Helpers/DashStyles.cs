/*
 * Keeps a fixed table of dash/gap pairs and converts between a row's index and a WPF
 * DoubleCollection holding that row. Dashes builds fresh collections on every read,
 * GetIndexByDashStyle finds the first row matching a two-value collection, and GetDashStyleByIndex
 * returns one row or null.
 */
using System.Windows.Media;

namespace KIWIMonitor.Helpers
{
	public class DashStyles
	{
		/// <summary>
		/// Each row is dash then gap; Length counts all ten elements, hence Length / 2 for the five
		/// rows.
		/// </summary>
		static readonly int[,] dashes = new int[,] 
		{ 
            {100,0},
			{1,2},
			{1,3},
			{1,4},
			{2,3}			
		};

	    public static DoubleCollection[] Dashes
	    {
            get
            {
                var res = new DoubleCollection[dashes.Length / 2];
                for (var i = 0; i < dashes.Length / 2; i++)
                {
                    res[i] = new DoubleCollection();
                    res[i].Add(dashes[i, 0]);
                    res[i].Add(dashes[i, 1]);
                }
                return res;
            }
        }

        public static int? GetIndexByDashStyle(DoubleCollection dashStyle)
	    {
            int? res = null;
            var i = 0;
            if (dashStyle != null && dashStyle.Count == 2)
                while (!res.HasValue && i < dashes.Length / 2)
                {
                    // Values are truncated to int before comparing, so {1.9, 2.0} matches row 1.
                    if ((int)dashStyle[0] == dashes[i, 0] && (int)dashStyle[1] == dashes[i, 1])
                        res = i;
                    i++;
                }
	        return res;
	    }

        public static DoubleCollection GetDashStyleByIndex(int index)
        {
            DoubleCollection res = null;
            if (index >= 0 && index < dashes.Length / 2)
            {
                res = new DoubleCollection();
                res.Add(dashes[index, 0]);
                res.Add(dashes[index, 1]);
            }
            return res;
        }
	}
}
