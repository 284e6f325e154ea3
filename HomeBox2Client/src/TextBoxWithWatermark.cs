/*
 * Adds placeholder text to a text box. The template's PART_WwatermarkHost TextBlock shows the
 * Watermark value, and IsWatermarkVisibled, which only this class can set, switches that block's
 * visibility. Gaining focus hides the placeholder, and losing focus shows it again only when Text
 * is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace HomeBox2Client
{
    internal class TextBoxWithWatermark : TextBox
    {
        //ウォーターマーク用Property
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(TextBoxWithWatermark));

        public static readonly DependencyProperty IsWatermarkVisibledProperty =
            DependencyProperty.Register("IsWatermarkVisibled", typeof(bool), typeof(TextBoxWithWatermark), new PropertyMetadata(true, onIsWatermarkVisibledChanged));

        private TextBlock textBlock;

        public string Watermark
        {
            get { return (string)this.GetValue(WatermarkProperty); }
            set { this.SetValue(WatermarkProperty, value); }
        }

        public bool IsWatermarkVisibled
        {
            get { return (bool)this.GetValue(IsWatermarkVisibledProperty); }
            private set { this.SetValue(IsWatermarkVisibledProperty, value); }
        }

        private static void onIsWatermarkVisibledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var target = sender as TextBoxWithWatermark;
            // The callback can fire before OnApplyTemplate has found the TextBlock. In that case
            // the change is ignored, and the block keeps the visibility its template gives it.
            if (target.textBlock == null)
            {
                return;
            }
            target.textBlock.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        //テンプレートへ要素追加
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must hold a TextBlock with this exact name for the binding below to be
            // set.
            this.textBlock = this.GetTemplateChild("PART_WwatermarkHost") as TextBlock;
            this.textBlock.SetBinding(TextBlock.TextProperty, new Binding("Watermark") { Source = this });
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            IsWatermarkVisibled = false;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Visibility changes only on focus events, so text set from code while the box is
            // unfocused leaves the watermark as it was.
            IsWatermarkVisibled = string.IsNullOrEmpty(Text);
        }
    }
}
