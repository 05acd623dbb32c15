/*
 * Displays a label and a value as one control: three dependency properties each copy their new
 * value straight into a named inner element (label text, value text, value border height), and
 * plain properties wrap them so code and XAML can set them alike.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garvazo.Desktop.Views
{
    public partial class InfoField : UserControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(InfoField),
                new PropertyMetadata("", (d, e) =>
                {
                    ((InfoField)d).LabelText.Text = e.NewValue as string;
                }));

        /// <summary>
        /// A null value is shown as fallback text rather than an empty box.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(InfoField),
                new PropertyMetadata("", (d, e) =>
                {
                    ((InfoField)d).ValueText.Text = e.NewValue as string ?? "Не указано";
                }));

        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.Register("MinHeight", typeof(double), typeof(InfoField),
                new PropertyMetadata(36.0, (d, e) =>
                {
                    ((InfoField)d).ValueBorder.MinHeight = (double)e.NewValue;
                }));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Hides the inherited MinHeight, so a set through an InfoField reference sizes the inner
        /// value border, not the control itself.
        /// </summary>
        public new double MinHeight
        {
            get => (double)GetValue(MinHeightProperty);
            set => SetValue(MinHeightProperty, value);
        }

        public InfoField()
        {
            InitializeComponent();
        }
    }
}
