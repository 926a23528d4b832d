/*
 * Holds one toolbox entry's drawing resource name, display name, Type and editor width and height.
 * The constructor stores all five as given; private setters keep them fixed afterwards.
 */
using System;

namespace KIWIMonitor.Helpers
{
    public class ToolBoxData
    {
        public ToolBoxData(string drawingResourceName, string nameForToolBox, Type type, double widthForEditor, double heightForEditor)
        {
            DrawingResourceName = drawingResourceName;
            NameForToolBox = nameForToolBox;
            Type = type;
            WidthForEditor = widthForEditor;
            HeightForEditor = heightForEditor;
        }

        public string DrawingResourceName { get; private set; }

        public string NameForToolBox { get; private set; }

        public Type Type { get; private set; }

        public double WidthForEditor { get; private set; }

        public double HeightForEditor { get; private set; }
    }
}
