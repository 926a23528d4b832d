/*
 * Holds fixed lookup tables for settings and drawing options. Each table has a pair of linear
 * searches, one from a value to its array position and one from a position back to its value. Text
 * lookups use exact, case-sensitive equality and return the first match. Unmatched values and
 * out-of-range indexes give null, except in GetBaudRateIndex, which gives 0, and ColorABGRToIndex,
 * which falls back to 1. Because the results are positions, inserting or reordering entries
 * changes the index every value maps to. Colors also turns color text into a palette position by
 * comparing red, green and blue components.
 */
using System;
using System.IO.Ports;

namespace KIWIMonitor.Helpers
{
    /// <summary>
    /// Choices for the serial and protocol settings. ParityList holds two flags and ParityListExt
    /// three entries, so index 2 exists only in ParityListExt.
    /// </summary>
    public class ComSettings
    {
        public static readonly String[] ProtocolList = new String[] { "Modbus RTU", "AGAVE (WEB)", "Modbus TCP" };
        public static readonly int[] BaudRatesList = new int[] { 4800, 9600, 14400, 19200, 38400, 57600, 115200};
        public static readonly int[] StopBitsList = new int[] { 1, 2 };
        public static readonly String[] AbsentPresentList = new String[] {"Отсутствует", "Присутствует"};
        public static readonly bool[] ParityList = new bool[] { false, true };
        public static readonly String[] ParityListExt = new String[] { "None - Нет", "Even - Чет", "Odd - Нечет" };
        /// <summary>
        /// Compares the decimal text of value with each protocol name and returns the first equal
        /// position.
        /// </summary>
        public static Int32? GetIndexByProtocol(int value)
        {
            Int32? index = null;
            int i = 0;
            while ((index == null) && (i < ProtocolList.Length))
            {
                if (value.ToString() == ProtocolList[i].ToString())
                {
                    index = i;
                }
                ++i;
            }
            return index;
        }

        /// <summary>
        /// Comparing decimal text of ints is the same as numeric equality: 19200 gives 3, and a
        /// rate not in the list, such as 12345, gives null.
        /// </summary>
        public static Int32? GetIndexByBaudRate(int value)
        {
            Int32? index = null;
            int i = 0;
            while ((index == null) && (i < BaudRatesList.Length))
            {
                if (value.ToString() == BaudRatesList[i].ToString())
                {
                    index = i;
                }
                ++i;
            }
            return index;
        }

        
        /// <summary>
        /// Returns the rate stored at index, so 6 gives 115200. An out-of-range index gives 0
        /// rather than null, so 0 marks an invalid index.
        /// </summary>
        public static int GetBaudRateIndex(int index)
        {
            int baudRate = 0;
            if ((index >= 0) && (index < BaudRatesList.Length))
            {
                baudRate = BaudRatesList[index];
            }
            return baudRate;
        }

        




    }

    public class UnitIntervalArch
    {
        public static readonly String[] Units = new String[] { "секунды", "минуты", "часы", "дни"};

        /// <summary>
        /// Has no explicit null guard, but unit == Units[i] is false for null, so null input
        /// returns null.
        /// </summary>
        public static Int32? GetIndexByUnit(string unit)
        {
            Int32? index = null;
            int i = 0;
            while ((index == null) && (i < Units.Length))
            {
                if (unit == Units[i])
                {
                    index = i;
                }
                ++i;
            }
            return index;
        }



        /// <summary>
        /// Null when index is outside 0..3.
        /// </summary>
        public static String GetUnitByIndex(int index)
        {
            String unit = null;
            if ((index >= 0) && (index < Units.Length))
            {
                unit = Units[index];
            }
            return unit;
        }

        

    }

    public class RegTypes
    {
        /// <summary>
        /// The entry at index 4 ends with a space, so a lookup must include that trailing space to
        /// match it.
        /// </summary>
        public static readonly String[] ListRegTypes = new String[] { "int16", "int32", "float32 (Little-Endian byte swap A-B-C-D)", 
                                                                     "int64", "float32 (Big-Endian C-D-A-B) ", "float32 (Big-Endian byte swap D-C-B-A)", "float32 (Little-Endian B-A-D-C)"};
        /// <summary>
        /// Returns null for null input; otherwise returns the first entry whose text equals str
        /// exactly.
        /// </summary>
        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListRegTypes.Length))
                {
                    if (str.ToString() == ListRegTypes[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        /// <summary>
        /// Inverse of GetIndexByString; null outside 0..6.
        /// </summary>
        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListRegTypes.Length))
            {
                str = ListRegTypes[index];
            }
            return str;
        }

        
    }

    /// <summary>
    /// Shape names indexed 0..3, converted in both directions; unknown names and out-of-range
    /// indexes give null.
    /// </summary>
    public class ShapesTypes
    {
        public static readonly String[] ShapeTypes = new String[] { "Прямоугольник", "Прямоугольник закругл.", "Круг", "Эллипс" };
        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ShapeTypes.Length))
                {
                    if (str.ToString() == ShapeTypes[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ShapeTypes.Length))
            {
                str = ShapeTypes[index];
            }
            return str;
        }


    }

    public class LineStartTypes
    {
        /// <summary>
        /// Line start styles indexed 0..3, searched and returned the same way as the other tables.
        /// </summary>
        public static readonly String[] ListLineStartTypes = new String[] { "Обычный", "Стрелка", "Узел", "Двойная стрелка" };

        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListLineStartTypes.Length))
                {
                    if (str.ToString() == ListLineStartTypes[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListLineStartTypes.Length))
            {
                str = ListLineStartTypes[index];
            }
            return str;
        }
        

    }

    public class TsTrueAct
    {
        /// <summary>
        /// Two display actions at 0 and 1; any other index makes GetStringByIndex return null.
        /// </summary>
        public static readonly String[] ListActs = new String[] { "Гореть", "Мигать" };
        
        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListActs.Length))
                {
                    if (str.ToString() == ListActs[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListActs.Length))
            {
                str = ListActs[index];
            }
            return str;
        }


    }

    public class Directions
    {
        /// <summary>
        /// Two orientation names at 0 and 1, converted with the same exact-text search.
        /// </summary>
        public static readonly String[] ListDirections = new String[] { "Горизонтальный", "Вертикальный" };

        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListDirections.Length))
                {
                    if (str.ToString() == ListDirections[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListDirections.Length))
            {
                str = ListDirections[index];
            }
            return str;
        }


    }

    public class YesNo
    {
        /// <summary>
        /// The index doubles as a flag: the first entry is 0 and the second is 1, so
        /// GetIndexByString turns the text into 0 or 1.
        /// </summary>
        public static readonly String[] ListYesNo = new String[] { "Нет", "Да" };

        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListYesNo.Length))
                {
                    if (str.ToString() == ListYesNo[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListYesNo.Length))
            {
                str = ListYesNo[index];
            }
            return str;
        }


    }

    public class Rotates
    {
        /// <summary>
        /// Angles are stored as text in 90-degree steps, so index times 90 equals the angle: index
        /// 2 gives "180" and GetIndexByString("270") gives 3. Other numeric forms, such as "90.0",
        /// do not match.
        /// </summary>
        public static readonly String[] ListRotates = new String[] { "0", "90", "180", "270" };

        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListRotates.Length))
                {
                    if (str.ToString() == ListRotates[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListRotates.Length))
            {
                str = ListRotates[index];
            }
            return str;
        }


    }

    public class Windings
    {
        /// <summary>
        /// Winding connection names indexed 0..3, with the same exact-text lookup.
        /// </summary>
        public static readonly String[] ListWindings = new String[] { "Треугольник", "Разомкнутый треугольник", "Звезда", "Звезда с выводом нейтрали" };
        public static Int32? GetIndexByString(string str)
        {
            Int32? index = null;
            int i = 0;
            if (str != null)
            {
                while ((index == null) && (i < ListWindings.Length))
                {
                    if (str.ToString() == ListWindings[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        public static String GetStringByIndex(int index)
        {
            String str = null;
            if ((index >= 0) && (index < ListWindings.Length))
            {
                str = ListWindings[index];
            }
            return str;
        }


    }

    public class Colors
    {
        /// <summary>
        /// Palette of 17 brushes, indexed 0..16. ColorABGRToIndex requires full opacity, so it
        /// never matches the transparent brush at index 0.
        /// </summary>
        public static readonly System.Windows.Media.Brush[] BrushColors = new  System.Windows.Media.Brush[] {System.Windows.Media.Brushes.Transparent, 
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)0, (byte)180, (byte)200)),     // Аквамарин
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)130, (byte)100, (byte)50)),       // Темно коричневый
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)100, (byte)0, (byte)100)),        // Темно фиолетовый
            System.Windows.Media.Brushes.Black, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)192, (byte)192, (byte)192)),
                                                                       System.Windows.Media.Brushes.White, System.Windows.Media.Brushes.Aqua, System.Windows.Media.Brushes.Blue, System.Windows.Media.Brushes.Red, 
                                                                       System.Windows.Media.Brushes.Green,  System.Windows.Media.Brushes.Yellow, System.Windows.Media.Brushes.Lime, 
                                                                       new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)255, (byte)192, (byte)0)),   // Желтое золото
                                                                       new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)129, (byte)199, (byte)132)),   // Болотисто зеленый
                                                                       new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)229, (byte)115, (byte)115)),   // Бледно красный
                                                                       new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)238, (byte)238, (byte)238)),   // Бело дымчатый
                                                                       };

        /// <summary>
        /// Turns color text into a palette index. Text containing $ or # has those marks removed
        /// and is read as hex pairs in blue, green, red order, with an optional leading alpha pair
        /// when there are eight digits. The names clLime and clBlack are recognized, and any other
        /// text is treated as white. The first opaque palette entry with the same red, green and
        /// blue wins, otherwise 1 is returned. So $0000FF gives R 255, G 0, B 0, which is Red at
        /// index 9, clLime gives 12 and an unknown name gives White at 6.
        /// </summary>
        public static int ColorABGRToIndex(string value)
        {
            byte B = 0;
            byte G = 0;
            byte R = 0;

            string val = value;
            if(val.IndexOf("$") >= 0)
            {
                string colorValue = val.Replace("$", "");
                byte i = 0;
                string hexDigits = val.Replace("$", "");
                // Fewer than six hex digits make Substring throw, and non-hex digits make
                // Convert.ToByte throw; neither exception is caught here. The parsed alpha takes
                // no part in the palette match.
                byte A = System.Convert.ToByte("ff", 16);
                if (hexDigits.Length == 8)
                {
                    A = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                    i += 2;
                }
                B = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                i += 2;
                G = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                i += 2;
                R = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                System.Windows.Media.Brush backcolor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, R, G, B));
                
            }
            else if (val.IndexOf("#") >= 0)
            {
                string colorValue = val.Replace("#", "");
                byte i = 0;
                string hexDigits = val.Replace("#", "");
                byte A = System.Convert.ToByte("ff", 16);
                if (hexDigits.Length == 8)
                {
                    A = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                    i += 2;
                }
                B = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                i += 2;
                G = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                i += 2;
                R = System.Convert.ToByte(hexDigits.Substring(i, 2), 16);
                System.Windows.Media.Brush backcolor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, R, G, B));
                
            }
            else
                switch (val)
                {
                    case "clLime":
                        R = 0;
                        G = 255;
                        B = 0;
                        System.Windows.Media.Brush backcolor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, R, G, B));

                        break;
                    case "clBlack":
                        R = 0;
                        G = 0;
                        B = 0;
                        backcolor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, R, G, B));

                        break;

                    default:
                        R = 255;
                        G = 255;
                        B = 255;
                        backcolor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)0, (byte)0, (byte)0));

                        break;

                }

            // проверка цветов
            for (int i = 0; i < BrushColors.Length; i++)
            {
                // Each entry is read back as a SolidColorBrush. Every current palette entry is
                // one, so the cast holds, but a brush of another type would make it throw.
                System.Windows.Shapes.Ellipse tmpBr = new System.Windows.Shapes.Ellipse();

                tmpBr.Fill = BrushColors[i];
                System.Windows.Media.Color c = ((System.Windows.Media.SolidColorBrush)tmpBr.Fill).Color;
                // проверим цвет светодиода
                if ((c.A == 255) & (R == c.R) & (G == c.G) & (B == c.B))
                {
                    return i;
                }
            }

            // Fallback when no palette entry matches, as for $808080, whose grey is not in the
            // palette.
            return 1;
        }


        /// <summary>
        /// Compares brush text, which for a SolidColorBrush is its color in #AARRGGBB form. Any
        /// brush of the same color matches, not only the same object, and null gives null.
        /// </summary>
        public static Int32? GetIndexByBrush(System.Windows.Media.Brush brush)
        {
            Int32? index = null;
            int i = 0;
            if (brush != null)
            {
                while ((index == null) && (i < BrushColors.Length))
                {
                    if (brush.ToString() == BrushColors[i].ToString())
                    {
                        index = i;
                    }
                    ++i;
                }
            }
            return index;
        }



        /// <summary>
        /// Null outside 0..16.
        /// </summary>
        public static System.Windows.Media.Brush GetBrushByIndex(int index)
        {
            System.Windows.Media.Brush c = null;
            if ((index >= 0) && (index < BrushColors.Length))
            {
                c = BrushColors[index];
            }
            return c;
        }


    }
}
