/*
 * Names three diagram actions with explicit values 0, 1 and 2.
 */
namespace KIWIMonitor.ViewModels
{
	public enum DiagramActionType
	{
		Add = 0x0,
		Delete = 0x01,
		Properties = 0x02
	}
}
