/*
 * Handles Enter pressed inside a TextBox of the editor. Focus first moves to the next control, and
 * then the text is parsed as a number with either separator. The number is checked against
 * 0..99.99, or 0.01..99.99 when the tooltip contains "0,01". An invalid entry pulls focus back
 * only when the tooltip carries a particular range text.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KIWIMonitor.Controls
{
    /// <summary>
    /// Interaction logic for DiagramEntityPropertyEditor.xaml
    /// </summary>
    public partial class DiagramEntityPropertyEditor : UserControl
    {
        public DiagramEntityPropertyEditor()
        {
            InitializeComponent();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                var textBox = e.OriginalSource as TextBox;
                var ctrl = e.OriginalSource as Control;
                if (ctrl == null || textBox == null)
                    return;
                var text = textBox.Text;

                double min = 0.0; 
                double max = 99.99; 
                                     
                // The tooltip text is the only source of the raised lower bound.
                if (textBox.ToolTip != null && textBox.ToolTip.ToString().Contains("0,01"))
                    min = 0.01;
                           
                // Moving focus first lets a valid entry advance; an invalid one may be refocused
                // below.
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                double result = 0;
                // For example, "12,5" passes as 12.5, while "150" exceeds the maximum and "0"
                // fails when the minimum is 0.01.
                if ((!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    || (result < min) || (result > max))
                {
                    if (textBox.ToolTip != null && textBox.ToolTip.ToString().Contains("Область допустимых значений: 0"))
                        ctrl.Focus();
                }
            }
        }
    }
}
