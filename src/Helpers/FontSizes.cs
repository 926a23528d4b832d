/*
 * Lists the offered font sizes in ascending order and converts between a size and its index in
 * that list.
 */
namespace KIWIMonitor.Helpers
{
    public class FontSizes
    {
        public static readonly double[] Sizes = new[] { 5.0, 6.0, 7.0, 8.0, 9.0, 10.0, 11.0, 12.0, 13.0, 14.0, 16.0, 18.0, 20.0, 22.0, 24.0, 26.0, 28.0, 30.0, 32.0, 34.0, 36.0, 40.0, 44.0, 48.0, 54.0, 72.0 };
      
        public static int? GetIndexBySize(double size)
        {
            int? res = null;
            var i = 0;
            while (!res.HasValue && i < Sizes.Length)
            {
                // Exact double equality: 12.0 gives index 7, 12.5 gives null.
                if (size == Sizes[i])
                    res = i;
                i++;
            }
            return res;
        }

        public static double? GetSizeByIndex(int index)
        {
            double? res = null;
            // Indices outside 0 to 25 give null.
            if (index >= 0 && index < Sizes.Length)
                res = Sizes[index];
            return res;
        }
    }
}
