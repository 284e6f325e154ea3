/*
 * Extends the date picker with gray placeholder text and a MinDate/MaxDate limit on picked dates.
 * After the template is applied and its inner text box has loaded, a TextBlock bound to Watermark
 * is placed into that box's watermark content host. Each selection change is compared with
 * previousDate, which is the last accepted date. A date outside the limits is replaced by that
 * previous date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace HomeBox2Client { 
  public class DatePickerWithWatermark : DatePicker {
    //ウォーターマーク用Property
    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.Register("Watermark", typeof(string), typeof(DatePickerWithWatermark), new PropertyMetadata(""));

    public string Watermark {
      get { return (string)GetValue(WatermarkProperty); }
      set { SetValue(WatermarkProperty, value); }
    }

    //テンプレートへ要素追加
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();

      if (!(GetTemplateChild("PART_TextBox") is DatePickerTextBox box))
        return;
      // The inner box's own template parts can be searched only after it has loaded, so the lookup
      // waits for Loaded. If no PART_Watermark content control is found, nothing is changed.
      box.Loaded += (_, __) => {
        if (!(box.Template.FindName("PART_Watermark", box) is ContentControl container))
          return;

        var watermarkTextBlock = new TextBlock { Foreground = Brushes.Gray };
        container.Content = watermarkTextBlock;

        // Binding with this control as Source keeps the shown text in step with later Watermark
        // changes.
        var watermarkBinding = new Binding(nameof(Watermark)) { Source = this };
        watermarkTextBlock.SetBinding(TextBlock.TextProperty, watermarkBinding);
      };
    }

    public static readonly DependencyProperty MinDateProperty =
        DependencyProperty.Register("MinDate", typeof(DateTime?), typeof(DatePickerWithWatermark));
    public static readonly DependencyProperty MaxDateProperty =
        DependencyProperty.Register("MaxDate", typeof(DateTime?), typeof(DatePickerWithWatermark));

    public DateTime? MinDate {
      get { return (DateTime?)GetValue(MinDateProperty); }
      set { SetValue(MinDateProperty, value); }
    }
    public DateTime? MaxDate {
      get { return (DateTime?)GetValue(MaxDateProperty); }
      set { SetValue(MaxDateProperty, value); }
    }

    /// <summary>
    /// Holds the last date that passed the limit checks. It is null until a first date is selected,
    /// so that first date is stored unchecked.
    /// </summary>
    private DateTime? previousDate;

    protected override void OnSelectedDateChanged(SelectionChangedEventArgs e) {
      // スーパークラスの event handler を実行して SelectedDate プロパティを変更する
      base.OnSelectedDateChanged(e);

      // 変更後の { あるいは 変更が無くても } DatePickerの日付を e から取出す
      if (e.AddedItems.Count == 0) {
        // DatePickerの入力エリアがクリアされたとき
        return;
      }
      if (!(e.AddedItems[0] is DateTime currentDate)) {
        // 日付が入っていない or 入力された日付が解釈不能の場合
        //  => 日付の妥当性の検証はバリデーションの責任分野なので見逃す
        //     処理を終了し入力の変更が可能になる
        return;
      }
      if (this.previousDate is DateTime assumedDate) {
        if (assumedDate == currentDate) {
          // 入力された日付が以前から変更ない場合 => 処理を終了する
          return;
        }
        if (MinDate is DateTime minDate) {
          if (currentDate < minDate) {
            // Restoring the date runs this method again with the previous date as the new value.
            // That value equals assumedDate, so the second run returns at once. Example: with 10
            // Jan stored and MinDate 5 Jan, picking 1 Jan sets the picker back to 10 Jan.
            this.SelectedDate = this.previousDate;
            e.Handled = true;
            return;
          }
        }
        if (MaxDate is DateTime maxDate) {
          if (currentDate > maxDate) {
            this.SelectedDate = this.previousDate;
            e.Handled = true;
            return;
          }
        }
      }

      //初回はPreviousDateがnullなので、ここに飛んできて以下が定義される。
      this.previousDate = currentDate;
    }
  }
}
