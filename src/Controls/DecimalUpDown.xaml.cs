/*
 * A decimal spin box that holds Value within Minimum and Maximum and shows it as text in
 * PART_TextBox. Keystrokes are filtered as they are typed. The text is parsed and clamped when the
 * box loses focus, and the up and down buttons step by Increment only when the step stays in
 * range. Every change to Value passes through OnValueChanged, which either assigns a clamped value
 * (re-entering itself) or rewrites the text with DecimalPlaces fixed digits in invariant culture.
 * The watermark shows only while the box is blank and unfocused.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KIWIMonitor.Controls
{
    public partial class DecimalUpDown : UserControl
    {
        // Dependency Properties
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(DecimalUpDown),
                new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Minimum and Maximum have no change callback, so an existing Value is clamped only on its
        /// next change or edit; if Minimum exceeds Maximum, every clamp in this class yields
        /// Minimum.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(0m));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(100m));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(1m));

        /// <summary>
        /// The callback pulls values outside 0..6 back into that range before formatting.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(DecimalUpDown), new PropertyMetadata(0, OnDecimalPlacesChanged));

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(DecimalUpDown), new PropertyMetadata(string.Empty, OnWatermarkChanged));

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public DecimalUpDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UpdateTextBoxFromValue and UpdateWatermarkVisibility do nothing while their parts are
        /// null, so this call syncs them once loading is done.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateTextBoxFromValue();
            UpdateWatermarkVisibility();
        }

        // Разрешаем ввод только числовых символов и точки для десятичных чисел и знак минуса
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsMatch succeeds if any character of e.Text is a digit, comma, point or minus;
            // otherwise setting Handled swallows the input.
            var regex = new Regex("[0-9,.-]");
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            else
            {
                // Проверяем, что введён только один десятичный разделитель (точка или запятая)
                if ((e.Text == "." || e.Text == ",") && (PART_TextBox.Text.Contains(".") || PART_TextBox.Text.Contains(",")))
                {
                    e.Handled = true;
                }
                // Проверяем, что введён только один знак минус
                if (e.Text == "-" && PART_TextBox.Text.Contains("-"))
                {
                    e.Handled = true;
                }
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateWatermarkVisibility();
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            UpdateWatermarkVisibility();
            // Selecting everything lets the next keystrokes replace the shown number.
            PART_TextBox.SelectAll();
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            UpdateWatermarkVisibility();
            // Blank text restores the current Value rather than setting zero.
            if (string.IsNullOrWhiteSpace(PART_TextBox.Text))
            {
                UpdateTextBoxFromValue();
                return;
            }

            // Commas become points, so "2,5" parses as 2.5 under the invariant culture; text that
            // fails to parse reverts to Value.
            if (decimal.TryParse(PART_TextBox.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
            {
                // Out-of-range input is clamped, not rejected: with Minimum 0 and Maximum 100,
                // typing 150 sets Value to 100.
                decimal newValue = Math.Max(Minimum, Math.Min(Maximum, result));
                if (newValue != Value)
                {
                    Value = newValue;
                }
                else
                {
                    // An equal Value raises no change callback, so the text is reformatted here,
                    // for example "5.0" back to "5" with DecimalPlaces 0.
                    UpdateTextBoxFromValue();
                }
            }
            else
            {
                UpdateTextBoxFromValue();
            }
        }

        private void OnUpClick(object sender, RoutedEventArgs e)
        {
            // A step past Maximum is skipped rather than clamped: Value 98, Increment 5 and
            // Maximum 100 leave Value at 98.
            decimal newValue = Value + Increment;
            if (newValue <= Maximum)
            {
                Value = newValue;
                // The explicit refresh also covers an Increment of 0, where assigning the same
                // Value raises no callback.
                UpdateTextBoxFromValue();
            }
        }

        private void OnDownClick(object sender, RoutedEventArgs e)
        {
            decimal newValue = Value - Increment;
            // Mirrors the up step: a step below Minimum leaves Value unchanged.
            if (newValue >= Minimum)
            {
                Value = newValue;
                UpdateTextBoxFromValue();
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DecimalUpDown)d;
            var newValue = (decimal)e.NewValue;
            // Clamping happens after the value is stored; an out-of-range value is assigned again,
            // and that nested callback, now in range, writes the text.
            decimal clampedValue = Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, newValue));
            if (clampedValue != newValue)
            {
                upDown.Value = clampedValue;
            }
            else
                upDown.UpdateTextBoxFromValue();
        }

        private static void OnDecimalPlacesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DecimalUpDown)d;
            var newDecimalPlaces = (int)e.NewValue;
            // The assignment re-enters this callback with the corrected value, so -2 becomes 0 and
            // 9 becomes 6, and both calls format the text.
            if (newDecimalPlaces < 0) upDown.DecimalPlaces = 0;
            if (newDecimalPlaces > 6) upDown.DecimalPlaces = 6;
            upDown.UpdateTextBoxFromValue();
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DecimalUpDown)d;
            upDown.UpdateWatermarkVisibility();
        }

        private void UpdateTextBoxFromValue()
        {
            if (PART_TextBox != null)
            {
                // Fixed-point formatting pads or rounds to DecimalPlaces digits with a point
                // separator: 3 with 2 places gives "3.00", and 2.346 gives "2.35".
                string newText = Value.ToString($"F{DecimalPlaces}", CultureInfo.InvariantCulture);
                // The handler is detached while the text is set from code, so only the explicit
                // watermark update below runs.
                PART_TextBox.TextChanged -= OnTextChanged;
                PART_TextBox.Text = newText;
                PART_TextBox.TextChanged += OnTextChanged;
                UpdateWatermarkVisibility();
            }
        }

        private void UpdateWatermarkVisibility()
        {
            if (WatermarkTextBlock != null && PART_TextBox != null)
            {
                bool hasText = !string.IsNullOrWhiteSpace(PART_TextBox.Text);
                bool hasFocus = PART_TextBox.IsFocused;
                // The watermark is visible only when the text is blank and the box lacks focus.
                WatermarkTextBlock.Visibility = hasText || hasFocus ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
