using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace KIWIMonitor.Helpers
{
    /// <summary>
    /// Общие вспомогательные методы: разбор адресов, разделитель дробной части, журнал программы,
    /// поиск элементов в визуальном дереве.
    /// </summary>
    public static class Utils
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// "0x0137" или "137" даёт 0x137; текст, который не является шестнадцатеричным числом,
        /// оставляет текущее значение.
        /// </summary>
        public static int CheckHex(this string text, int current)
        {
            if (text == null) return current;
            string s = text.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
            return int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int v) ? v : current;
        }

        /// <summary>
        /// Положение курсора мыши на экране в единицах WPF (для окон Left/Top).
        /// </summary>
        public static void BindingToCursorCoordinate(out double x, out double y)
        {
            Window w = Application.Current.MainWindow;
            Point p = w.PointToScreen(Mouse.GetPosition(w));
            PresentationSource source = PresentationSource.FromVisual(w);
            if (source != null && source.CompositionTarget != null)
                p = source.CompositionTarget.TransformFromDevice.Transform(p);
            x = p.X;
            y = p.Y;
        }

        /// <summary>
        /// Десятичный разделитель текущих региональных настроек.
        /// </summary>
        public static string GetSeparator()
        {
            return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        /// <summary>
        /// Заменяет точку и запятую на разделитель текущих региональных настроек.
        /// </summary>
        public static string ReplaceSeparator(string value)
        {
            if (value == null) return null;
            string separator = GetSeparator();
            return value.Replace(".", separator).Replace(",", separator);
        }

        /// <summary>
        /// Добавляет строку с отметкой времени в журнал программы
        /// (Мои документы\KIWI-Monitor\KIWIMonitor.log).
        /// </summary>
        public static void AddLogRecord(string text)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "KIWI-Monitor");
            lock (logLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "KIWIMonitor.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }

        /// <summary>
        /// Первый потомок типа T в визуальном дереве, или null.
        /// </summary>
        public static T GetFirstChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            return GetChildrens<T>(parent).FirstOrDefault();
        }

        /// <summary>
        /// Все потомки типа T в визуальном дереве (в глубину).
        /// </summary>
        public static IEnumerable<T> GetChildrens<T>(DependencyObject parent) where T : DependencyObject
        {
            return Descendants(parent).OfType<T>();
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject item)
        {
            foreach (DependencyObject child in new VisualTreeAdapter(item).Children())
            {
                yield return child;
                foreach (DependencyObject d in Descendants(child))
                    yield return d;
            }
        }
    }
}
