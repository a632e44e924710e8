/*
 * A WPF user control that shows one decoded meter reading. UpdataLCD copies the value, mode texts
 * and indicator flags from a MeterData into labels, then sets the GearUnit, UnitType and IsNewData
 * dependency properties. A change of GearUnit finds the hosting MainWindow and resets its
 * sampling. It unchecks the sampling button, clears the first graph curve, sets the Y range back
 * to -1..1 and empties the shared ObsCollect. The constructor fetches the imgStory storyboard for
 * callers to run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Meter3349W;

namespace Meter3349W
{
    /// <summary>
    /// MeterLCD.xaml 的交互逻辑
    /// </summary>
    public partial class MeterLCD : UserControl
    {
        public Storyboard story;
        public MeterLCD()
        {
            InitializeComponent();
            // FindResource throws if the key is absent. The as cast leaves story null if the
            // resource is not a Storyboard.
            story = this.FindResource("imgStory") as Storyboard;          
        }

        #region ---------------依赖项声明

        public bool IsConnect
        {
            get { return (bool)GetValue(IsConnectProperty); }
            set { SetValue(IsConnectProperty, value); }
        }

        /// <summary>
        /// UpdataLCD sets this to true after each reading, and nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool IsNewData
        {
            get { return (bool)GetValue(IsNewDataProperty); }
            set { SetValue(IsNewDataProperty, value); }
        }

        public string UnitType
        {
            get { return (string)GetValue(UnitTypeProperty); }
            set
            { SetValue(UnitTypeProperty, value); }
            
        }
        /// <summary>
        /// UnitType changes need no side effect, so this callback does nothing.
        /// </summary>
        private static void UnitTypeCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
        }

        public string GearUnit
        {
            get { return (string)GetValue(GearUnitProperty); }

            set
            {
                SetValue(GearUnitProperty, value);
                
            }
           
           
        }
        private static void GearUnitCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                MeterLCD mLCD = d as MeterLCD;
               
                MainWindow mw=null;
                // Climbs parent by parent until a MainWindow or the root is reached. The control
                // must sit inside a MainWindow's visual tree, or mw is null and the next line
                // throws.
                var parent = VisualTreeHelper.GetParent(mLCD);
                while (!(parent is MainWindow || parent == null))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                mw = parent as MainWindow;
                mw.btnSampling.IsChecked = false;
                if (mw.zedControl != null)
                {
                    // Points recorded in the old unit are dropped and the Y axis returns to -1..1,
                    // so the graph restarts for the new unit. At least one curve must exist.
                    mw.zedControl.GraphPane.CurveList[0].Clear();
                    mw.zedControl.GraphPane.YAxis.Scale.Min = -1;
                    mw.zedControl.GraphPane.YAxis.Scale.Max = 1;                    
                }
                // ObsCollect is static, so this clears the list shared by the whole window class.
                MainWindow.ObsCollect.Clear();                              
            }
          
        }
     
        #endregion

        #region ---------------常规方法
        /// <summary>
        /// Bindings and styles use these registered fields directly, not the wrappers above. The
        /// defaults are false for the flags and an empty string for the units.
        /// </summary>
        public static readonly DependencyProperty IsConnectProperty =
        DependencyProperty.Register("IsConnect", typeof(bool), typeof(MeterLCD), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsNewDataProperty =
        DependencyProperty.Register("IsNewData", typeof(bool), typeof(MeterLCD), new UIPropertyMetadata(false));


        public static readonly DependencyProperty UnitTypeProperty =
        DependencyProperty.Register("UnitType", typeof(string), typeof(MeterLCD),
        new PropertyMetadata("", UnitTypeCallBack));

        public static readonly DependencyProperty GearUnitProperty =
        DependencyProperty.Register("GearUnit", typeof(string), typeof(MeterLCD),
        new PropertyMetadata("", GearUnitCallBack));

        /// <summary>
        /// Indicators switch between Visible and Hidden, not Collapsed, so each label keeps its
        /// space and the display does not shift as flags toggle.
        /// </summary>
        public void UpdataLCD(DT_965Analysis.MeterData data)
        {
            lblMainValue.Content = data.DataValue;
            if (data.Auto)
                lblAuto.Visibility = Visibility.Visible;
            else
                lblAuto.Visibility = Visibility.Hidden;
            if (data.IsREL)
            {
                lblRel.Visibility = Visibility.Visible;
            }
            else
            {
                lblRel.Visibility = Visibility.Hidden;
            }
            if (data.IsBeep)
            {
                lblBeep.Visibility = Visibility.Visible;
            }
            else
            {
                lblBeep.Visibility = Visibility.Hidden;
            }
            // The continuity indicator follows the continuity stall instead of a separate flag.
            if (data.stall == DT_965Analysis.Stalls.Rotary_RSD_F4_CON)
            {
                lblDio.Visibility = Visibility.Visible;
            }
            else
            {
                lblDio.Visibility = Visibility.Hidden;
            }
            if (data.LOZ)
            {
                lblLoz.Visibility = Visibility.Visible;
            }
            else
            {
                lblLoz.Visibility = Visibility.Hidden;
            }
            if (data.Hold)
                lblHold.Visibility = Visibility.Visible;
            else
                lblHold.Visibility = Visibility.Hidden;
            // GearUnit is set before IsNewData, so a unit change resets the graph and list before
            // this reading is flagged as new. UnitType is UnitSecond joined to Unit, and only a
            // change in Unit triggers the reset. A change in UnitSecond alone leaves the graph as
            // it is.
            GearUnit = data.Unit;          
            UnitType = data.UnitSecond + data.Unit;
            lblDCAC.Content = data.ACorDC;         
            lblMaxMin.Content = data.MaxandMin;
            IsNewData = true;
        }
        #endregion
    }
}
