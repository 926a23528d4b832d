/*
 * Names five editor states. With no explicit values they are numbered 0 to 4 in declaration order,
 * so reordering them changes their numeric values.
 */
using System;
using System.Windows;

using KIWIMonitor.Modbus;
using System.Windows.Controls;

namespace KIWIMonitor
{
	//***********************************************************************************************
	// Enum:	EditorMode
	//***********************************************************************************************
	public enum EditorMode
	{
		SelectionMode,
		RectangleDrawingMode,
		LineDrawingMode,
		TextDrawingMode,
		PasteMode
	}
}
