/*
 * Edits four sampling settings stored through xmlConfig: they are loaded into text boxes on load
 * and written back on closing. PreviewKeyDown lets through only digits, backspace and arrows.
 * TextChanged then trims each value to a whole number from 0 to 59. It also stops both rate
 * fields, or both duration fields, from being zero at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Meter3349W
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }

        private void lblTile_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnSetClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            xmlConfig xmlc = new xmlConfig();

            txtSampleMin.Text = xmlc.ReadConfig("SamplingRateMin");//采样速率的值。

            txtSampleSec.Text = xmlc.ReadConfig("SamplingRateSec");

            txtDurationH.Text = xmlc.ReadConfig("SamplingTimeH");
            txtDurationMin.Text = xmlc.ReadConfig("SamplingTimeMin");

        lblVersion.Content = "Version: "  + System.Windows.Forms.Application.ProductVersion;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs however the window closes, including btnSetClose, so whatever is in the boxes
            // is always saved.
            xmlConfig xmlc = new xmlConfig();
            xmlc.WriteConfig("SamplingRateMin", txtSampleMin.Text);
            xmlc.WriteConfig("SamplingRateSec", txtSampleSec.Text);

            xmlc.WriteConfig("SamplingTimeH", txtDurationH.Text);
            xmlc.WriteConfig("SamplingTimeMin", txtDurationMin.Text);


            
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Removing non-digits here also cleans text that was pasted or set in code, which the
            // key filter never sees.
            textBox.Text = System.Text.RegularExpressions.Regex.Replace(textBox.Text, "[^0-9]", "");
            
          


            if (textBox.Text == "")
                textBox.Text = "0";

            int value;
            // A number too long for an int loses its last digit, as values above 59 do below;
            // the change runs this handler again.
            if (!int.TryParse(textBox.Text, out value))
            {
                // A run of digits too long for an int, such as 99999999999, has its last digit
                // dropped, and this handler runs again on the shorter text.
                textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
                return;
            }

            // Rewriting the parsed value removes leading zeros, so "05" becomes "5".
            textBox.Text = value.ToString();


            if (value > 59)
            {
                // Typing "75" leaves "7", and the assignment runs this handler again with 7.
                textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
            }

            if (value == 0)
            {
                if (IsLoaded)
                {
                    // The pair is checked only when the edited box belongs to it. If hours and
                    // minutes are both 0, minutes becomes "1"; with rate minutes 0, clearing
                    // seconds gives 0, then 1. int.Parse on the other box relies on this handler
                    // having kept it digits only.
                    if (((textBox.Name == txtDurationMin.Name) || (textBox.Name == txtDurationH.Name))
                        && int.Parse(txtDurationH.Text) == 0 && int.Parse(txtDurationMin.Text) == 0)
                    {
                        txtDurationMin.Text = "1";
                    }
                    if (
                        ((textBox.Name == txtSampleSec.Name) || (textBox.Name == txtSampleMin.Name)) 
                        && int.Parse(txtSampleMin.Text) == 0 && int.Parse(txtSampleSec.Text) == 0)
                    {
                        txtSampleSec.Text = "1";
                    }

                }
            
            }



            // Setting Text moves the caret, so it is put back at the end for typing to continue.
            textBox.SelectionStart = textBox.Text.Length;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                  e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right)
            {

                // A digit pressed with Shift, Ctrl or another modifier is blocked, so shifted
                // symbols don't get through.
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                {

                    e.Handled = true;
                }

            }
            else
            {
                // Every other key is swallowed, including Delete and Tab, so Tab cannot move focus
                // out of these boxes.
                e.Handled = true;
            }
        }
    }
}
