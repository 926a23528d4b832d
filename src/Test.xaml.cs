/*
 * Code-behind for a WPF page; the constructor only loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace KIWIMonitor
{
	public partial class Test: Page
	{
		public Test()
		{
			InitializeComponent();
		}
	}
}
