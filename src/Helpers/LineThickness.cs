/*
 * Lists line thicknesses 1 to 8 and converts between a thickness and its index in that list.
 */
namespace KIWIMonitor.Helpers
{
    public class LineThickness
    {
        public static readonly double[] Thickness = new [] { 1.0, 2.0, 3.0, 4.0, 5.0, 6.0, 7.0, 8.0 };
      
        public static int? GetIndexByThickness(double thickness)
        {
            int? res = null;
            var i = 0;
            while (!res.HasValue && i < Thickness.Length)
            {
                // Needs an exact match: 3.0 gives 2, 2.5 gives null.
                if (thickness == Thickness[i])
                    res = i;
                i++;
            }
            return res;
        }

        public static double? GetThicknessByIndex(int index)
        {
            double? res = null;
            // Indices outside 0 to 7 give null.
            if (index >= 0 && index < Thickness.Length)
                res = Thickness[index];
            return res;
        }
    }
}
