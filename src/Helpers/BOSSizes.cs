/*
 * Converts between integer sizes and their positions in a fixed ascending table of 26 entries;
 * either lookup returns null for a size not in the table or an index outside 0..25, e.g. 16 maps
 * to 10 and index 25 to 72.
 */
using System;

namespace KIWIMonitor.Helpers
{
    public class BOSSizes
    {
        public static readonly int[] Sizes = { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32, 34, 36, 40, 44, 48, 54, 72 };

        public static Int32? GetIndexBySize(int size)
        {
            Int32? index = null;
            int i = 0;
            // Stops at the first match, so a size that falls between entries, such as 15, yields
            // null.
            while ((index == null) && (i < Sizes.Length))
            {
                if (size == Sizes[i])
                {
                    index = i;
                }
                ++i;
            }
            return index;
        }



        public static Int32? GetSizeByIndex(int index)
        {
            Int32? size = null;
            if ((index >= 0) && (index < Sizes.Length))
            {
                size = Sizes[index];
            }
            return size;
        }

        
    }
}
