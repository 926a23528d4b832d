/*
 * Carries an optional desired size and a content type, both freely settable.
 */
using System;
using System.Windows;

namespace KIWIMonitor.Helpers
{
    public class DragObject
    {
        public Size? DesiredSize { get; set; }
        public Type ContentType { get; set; }
    }
}
