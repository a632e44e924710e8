/*
 * Runs the main window of a meter reader that talks to a device over a serial port: the device
 * discovers a remote meter, links to it and forwards its readings. Received bytes go through
 * RxDataHandler into commParser on the UI thread, and the ProcessRxProc thread pulls whole frames
 * out and hands each one to DisplayRxCmd. DisplayRxCmd decodes the payload by cmdOpcode and
 * eventOpcode, then raises connect and disconnect notices, adds scan results to scanWindow, or
 * passes value bytes to dt_965dataAnalysis, whose DataChange redraws meterLCD and sets IsPrasing.
 * A SamplingTimer tick copies each new LCD reading into ObsCollect and the ZedGraph curve, keeping
 * the two in step. Sampling mode shortens or lengthens that timer and writes the list to a file
 * when it stops. USB plug events reopen or release the port, and ReconnectTimer resends link
 * requests after a disconnect.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Management;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Diagnostics;
using ZedGraph;
using System.Threading;
using System.Timers;
using System.IO;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Linq;
using Meter3349;
using System.Data;
using DT_965Analysis;

namespace Meter3349W
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared between threads: RxDataHandler enqueues raw bytes on the UI thread, and the
        /// ProcessRxProc thread polls GetDataSize and ParseData to take out whole frames.
        /// </summary>
        CommParser commParser = new CommParser();
        /// <summary>
        /// Each Unload call reads at the shared index, moves it forward and sets dataErr on
        /// failure. The decoders in this window therefore have to read fields in exactly the order
        /// the frame lays them out.
        /// </summary>
        DataUtils dataUtils = new DataUtils();
        /// <summary>
        /// Stays null until a matching port is found in Window_ContentRendered or usbInsert, and
        /// usbRemove sets it back to null. Every caller checks for null and for IsOpen before
        /// writing.
        /// </summary>
        public ComManager comMgr;
        private ComManager.FP_ReceiveDataInd ReceiveDataInd;
        public delegate void DisplayMsgDelegate(MsgType msgType, string msg);
        /// <summary>
        /// Set only in Window_Closing. It ends the ProcessRxProc loop, stops DisplayRxCmd being
        /// called for frames parsed after that point, and makes SamplingTimer ticks do nothing.
        /// </summary>
        public bool formClosing = false;
        /// <summary>
        /// Created once and kept for the life of the window. usbInsert starts a new thread only
        /// while this is still null, so a replugged port reuses the running loop.
        /// </summary>
        public Thread processRxProc;
        public ZedGraphControl zedControl;
        public static ListView listView;
        /// <summary>
        /// Holds the window bounds saved before btn_Max_Click fills the work area, so the next
        /// click can restore them.
        /// </summary>
        public Rect rcnormal = new Rect();
        /// <summary>
        /// True while the window is at its saved normal size. btn_Max_Click flips it on every call.
        /// </summary>
        public bool MaxNormalFlag = true;
        /// <summary>
        /// When true, DisplayRxCmd passes its decoded text to DisplayMsg as an Info message.
        /// DisplayMsg only shows Error messages.
        /// </summary>
        public bool IsDebug = true;
        /// <summary>
        /// Set by OnConnectionNotify. Cleared by OnDisconnectionNotify, usbRemove and
        /// Window_Closing. Sampling, the sampling button and ReconnectTimer all check it first.
        /// </summary>
        public bool IsConnect = false;
        /// <summary>
        /// True only between a confirmed btnSampling_Checked and the next btnSampling_Unchecked.
        /// The tick uses it to end a run once SamplingStopTime has passed.
        /// </summary>
        public bool IsCanSampling = false;
        /// <summary>
        /// Set when the analyzer reports a reading and cleared on disconnect. The sampling tick
        /// records nothing until it is set, and ReconnectTimer stops polling once it is set.
        /// </summary>
        public bool IsPrasing = false;
        /// <summary>
        /// The file chosen in btnSampling_Checked. btnSampling_Unchecked writes the run to this
        /// path.
        /// </summary>
        public string FileSavePath = "";
        /// <summary>
        /// The dialog's FilterIndex, which counts from 1 in filter-string order: 1 is xlsx, 2 is
        /// csv and 3 is txt. btnSampling_Unchecked maps it to the same exporters in that order.
        /// </summary>
        public int FileSaveType = 0;
        /// <summary>
        /// Set to the start time plus the configured total time. Each tick that finds the clock
        /// past this value unchecks btnSampling.
        /// </summary>
        public DateTime SamplingStopTime = DateTime.Now;
        /// <summary>
        /// Static and bound to lstView. Rows are numbered Count+1 when added, so row No n pairs
        /// with the curve point at x = n-1. zedGraphControl_PointValueEvent depends on that pairing
        /// to find a row.
        /// </summary>
        public static ObservableCollection<ListData> ObsCollect = new ObservableCollection<ListData>();
        /// <summary>
        /// Holds the last connected device. ReconnectTimer relinks to its bDA while that is
        /// non-null, and Window_Closing sets bDA to null so no relink happens during shutdown.
        /// </summary>
        public ConnectInfo connectInfo = new ConnectInfo();
        public ScanWindow scanWindow;
        private USBMonitor myUsb = new USBMonitor();
        /// <summary>
        /// Compared against the lowercased Dependent text of USB events in USBEventHandler, so it
        /// must stay lowercase to match.
        /// </summary>
        private string StrPIDVID = "vid_0451&pid_16aa";
        /// <summary>
        /// Fed value bytes by MeterRxDataHandler. It raises DataChange, which refreshes the LCD.
        /// </summary>
        private DT_965Analysis.DT_965Analysis dt_965dataAnalysis;

        /// <summary>
        /// Reset to Idle by several command-status events in DisplayRxCmd.
        /// </summary>
        public DiscoverConnectStatus discoverConnectStatus = DiscoverConnectStatus.Idle;
        /// <summary>
        /// A DispatcherTimer, so Tick runs on the UI thread. It is started only by
        /// OnDisconnectionNotify, ticks every 5 s, and stops itself once data is parsed again.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer ReconnectTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a pool thread. That is why
        /// SamplingTimer_Elapsed hands all control access to the Dispatcher.
        /// </summary>
        public System.Timers.Timer SamplingTimer = new System.Timers.Timer();

        /// <summary>
        /// Wires the list, USB watcher, timers, graph and analyzer. ZedGraphInit runs before
        /// SamplingTimer starts, which matters because every tick uses CurveList[0]. Early ticks
        /// are harmless because nothing is recorded until IsConnect and IsPrasing are both true.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            listView = this.lstView;
            scanWindow = new ScanWindow(this);

            //加入USB监视   
            myUsb.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 1));
            logWrite("myUsb串口注册！");
            zedControl = this.zedControl1;
            cbo_COM.Items.Add("Not Found");
            lstView.ItemsSource = ObsCollect;
            // The Elapsed handler is attached before Start, so no tick is missed. The 1000 ms
            // interval set below is the default that btnSampling_Unchecked restores.
            this.SamplingTimer.Elapsed += new ElapsedEventHandler(SamplingTimer_Elapsed);
            this.ReconnectTimer.Interval= new TimeSpan(0, 0, 5);
            this.ReconnectTimer.Tick += new EventHandler(ReconnectTimer_Tick);
            ZedGraphInit(this.zedControl1);
            logWrite("ZedGraphInit");
            this.SamplingTimer.AutoReset = true;
            this.SamplingTimer.Interval = 1000;
            this.SamplingTimer.Start();
            this.dt_965dataAnalysis = new DT_965Analysis.DT_965Analysis();
            // DataChange is the only route by which parsed meter data reaches the LCD and sets
            // IsPrasing.
            dt_965dataAnalysis.DataChange += new DT_965Analysis.DT_965Analysis.DataChangeDelegate(dt_965dataAnalysis_DataChange);
        }

        /// <summary>
        /// May be raised on the ProcessRxProc thread, because MeterRxDataHandler is called from
        /// DisplayRxCmd. IsPrasing is set at once, while the LCD update is queued to the UI thread
        /// with BeginInvoke so the parser does not wait.
        /// </summary>
        private void dt_965dataAnalysis_DataChange(MeterData data)
        {
            IsPrasing = true;
            
            this.Dispatcher.BeginInvoke(new System.Action(() => { meterLCD.UpdataLCD(data); }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Records at most one reading per tick. Off the UI thread it only checks flags, then
        /// queues the real work. On the UI thread it takes the LCD text, appends a list row,
        /// rescales the value to one unit per gear, plots it and widens the Y range when needed.
        /// </summary>
        private void SamplingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (formClosing == false)
            {
                if (IsConnect == true && IsPrasing == true)
                {
                    // BeginInvoke does not wait, so a slow UI does not block the timer thread. The
                    // IsNewData check below runs on the UI thread, where meterLCD updates it.
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {

                        if (meterLCD.IsNewData)
                        {
                            try
                            {
                                // Unchecking the button here fires btnSampling_Unchecked right
                                // away. That saves the file and sets the interval back to 1 s, and
                                // the current reading is still handled by the rest of this block.
                                if (IsCanSampling == true)
                                {
                                    if (DateTime.Now > SamplingStopTime)
                                    {
                                        btnSampling.IsChecked = false;
                                    }
                                }
                                ListData data = new ListData();
                                // Numbered from the current count: with 4 rows, the new row
                                // becomes "5". The point plotted below gets x = 4, which keeps No
                                // and x one apart.
                                data.No = (ObsCollect.Count + 1).ToString();
                                data.Value = meterLCD.lblMainValue.Content.ToString();
                                // Joins the main unit label and the DC/AC label, for example "V"
                                // followed by the mode label.
                                data.Unit = meterLCD.lblMainUnit.Content.ToString() + meterLCD.lblDCAC.Content.ToString();
                                data.Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                ObsCollect.Add(data);
                                // The list scrolls to the newest row only while the mouse is not
                                // captured inside it, so a user dragging the scrollbar is not
                                // pulled back to the end.
                                if (lstView.Items.Count != 0 && !lstView.IsMouseCaptureWithin)
                                {
                                    lstView.ScrollIntoView(lstView.Items[lstView.Items.Count - 1]);
                                }
                                // Defaults the legend to the LCD unit. The gear switches below
                                // overwrite it with the unit the value is converted to.
                                zedControl1.GraphPane.CurveList[0].Label.Text = meterLCD.lblMainUnit.Content.ToString();
                                float value = 0.0f;
                                // Display text containing "L" has no number to plot. The value is
                                // set to 2147483648f, which sends it to the int.MaxValue branch
                                // below, and the legend still gets the gear's base unit.
                                if (data.Value.Contains("L"))
                                {
                                    value = 2147483648f;
                                    switch (meterLCD.GearUnit)
                                    {
                                        case "V":
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "mV";
                                            break;
                                        case "A":
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "uA";
                                            break;
                                        case "Ω":
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "Ω";
                                            break;
                                        case "HZ":
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "HZ";
                                            break;
                                        case "F":
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "nF";
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    // If parsing fails, TryParse leaves value at 0, so an
                                    // unreadable reading is plotted as zero.
                                    float.TryParse(data.Value, out value);
                                    // Converts every reading of a gear to one unit so that points
                                    // on the curve can be compared. V becomes mV, A becomes uA, Ω
                                    // stays Ω, HZ stays Hz and F becomes nF. A UnitType not listed
                                    // leaves the number as it is.
                                    switch (meterLCD.GearUnit)
                                    {
                                        case "V":
                                            switch (meterLCD.UnitType)
                                            {
                                                case "V":

                                                    // For example, "1.234" in unit "V" becomes 1234 mV,
                                                    // and "2.5" in "KV" below becomes 2,500,000 mV.
                                                    value = value * 1000f;

                                                    break;
                                                case "KV":

                                                    value = value * 1000f * 1000f;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "mV";
                                            break;
                                        case "A":
                                            switch (meterLCD.UnitType)
                                            {
                                                case "mA":

                                                    // For example, "12.5" in mA becomes 12500 uA, and
                                                    // "1.2" in A becomes 1,200,000 uA.
                                                    value = value * 1000f;
                                                    break;
                                                case "A":

                                                    value = value * 1000f * 1000f;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "uA";
                                            break;
                                        case "Ω":
                                            switch (meterLCD.UnitType)
                                            {
                                                case "KΩ":

                                                    // For example, "4.7" in KΩ becomes 4700 Ω, and "1.5"
                                                    // in MΩ becomes 1,500,000 Ω.
                                                    value = value * 1000f;
                                                    break;
                                                case "MΩ":

                                                    value = value * 1000f * 1000f;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "Ω";
                                            break;
                                        case "HZ":
                                            switch (meterLCD.UnitType)
                                            {
                                                case "KHZ":

                                                    // For example, "50" in KHZ becomes 50000 Hz.
                                                    value = value * 1000f;
                                                    break;
                                                case "MHZ":

                                                    value = value * 1000f * 1000f;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "HZ";
                                            break;
                                        case "F":
                                            switch (meterLCD.UnitType)
                                            {
                                                // Capacitance is scaled to nF: 470 pF becomes 0.47,
                                                // 2.2 µF becomes 2200, and 1 mF becomes 1,000,000.
                                                case "pF":
                                                    value = value / 1000f;
                                                    break;
                                                case "µF":
                                                    value = value * 1000f;
                                                    break;
                                                case "mF":
                                                    value = value * 1000f * 1000f;
                                                    break;
                                                case "F":
                                                    value = value * 1000f * 1000f * 1000f;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            zedControl1.GraphPane.CurveList[0].Label.Text = "nF";
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                // Cleared before plotting, so an exception in the graph code does
                                // not log the same reading again on the next tick. An exception
                                // before this line leaves the flag set, and the reading is
                                // retried.
                                meterLCD.IsNewData = false;
                                // x is the number of points already plotted, so points sit at 0,
                                // 1, 2 and so on, one below the row No added above.
                                double x = zedControl1.GraphPane.CurveList[0].Points.Count;
                                bool IsAddPoint = true;
                                // Values at or beyond ±2^31 are plotted at int.MaxValue or
                                // int.MinValue and skip the range update, so one out-of-range
                                // reading does not stretch the Y axis.
                                if (value >= 2147483648f)
                                {
                                    zedControl1.GraphPane.CurveList[0].AddPoint(x, int.MaxValue);
                                    IsAddPoint = false;
                                }
                                if (value <= -2147483648f)
                                {
                                    zedControl1.GraphPane.CurveList[0].AddPoint(x, int.MinValue);
                                    IsAddPoint = false;
                                }
                                if (IsAddPoint)
                                {
                                    zedControl1.GraphPane.CurveList[0].AddPoint(x, value);
                                    // The range only grows. It starts at -1 to 1, so Max stays
                                    // positive and Min stays negative, and the 1.1 factor always
                                    // pads outward. For example, a reading of 5 makes Max 5.5; a
                                    // later 5.2 leaves it alone; a reading of -3 makes Min -3.3.
                                    double Max = Math.Max(zedControl1.GraphPane.YAxis.Scale.Max, value);
                                    if (Max != zedControl1.GraphPane.YAxis.Scale.Max)
                                    {
                                        zedControl1.GraphPane.YAxis.Scale.Max = Max * 1.1;
                                    }
                                    double Min = Math.Min(zedControl1.GraphPane.YAxis.Scale.Min, value);
                                    if (Min != zedControl1.GraphPane.YAxis.Scale.Min)
                                    {
                                        zedControl1.GraphPane.YAxis.Scale.Min = Min * 1.1;
                                    }
                                }
                                // AxisChange recalculates the scale from the new limits, and
                                // Refresh redraws the control.
                                zedControl1.AxisChange();
                                zedControl1.Refresh();
                            }
                            catch
                            {

                            }
                        }
                    }));
                }

            }
        }

        /// <summary>
        /// Sets up the one curve the rest of the window uses: a WinForms context menu, hover text,
        /// a dark colour scheme and CurveList[0] with Tag 1. It must run before any sampling tick,
        /// because the tick, btnSampling_Checked and the hover handler all index CurveList[0].
        /// </summary>
        public void ZedGraphInit(ZedGraphControl zedGraphControl)
        {
            System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();          
            menu.MenuItems.Add("SaveAs");
            menu.MenuItems.Add("RestoreScale");
            // Both items go to saveImg, which chooses its action from the clicked item's Text, so
            // renaming an item also means changing the case label there.
            menu.MenuItems[0].Click += new EventHandler(saveImg);
            menu.MenuItems[1].Click += new EventHandler(saveImg);
            zedGraphControl.ContextMenu = menu;
            // IsShowPointValues makes ZedGraph call this handler on hover. The returned string
            // becomes the tooltip.
            zedGraphControl.PointValueEvent+=new ZedGraphControl.PointValueHandler(zedGraphControl_PointValueEvent);
            zedGraphControl.IsShowPointValues = true;
            System.Drawing.Color AxisColor = System.Drawing.Color.FromArgb(94, 97, 104);
            System.Drawing.Color BackColor = System.Drawing.Color.FromArgb(27, 27, 27);
            PointPairList list0 = new PointPairList();
            PointPairList list1 = new PointPairList();
            PointPairList list2 = new PointPairList();
            // The Y range starts at -1 to 1. SamplingTimer_Elapsed only widens it from there.
            zedGraphControl.GraphPane.YAxis.Scale.Max = 1;
            zedGraphControl.GraphPane.YAxis.Scale.Min = -1;
            zedGraphControl.GraphPane.Legend.IsVisible = true;
            zedGraphControl.GraphPane.Legend.IsShowLegendSymbols = true;
            zedGraphControl.GraphPane.Fill = new ZedGraph.Fill(BackColor);
            zedGraphControl.GraphPane.Legend.FontSpec.FontColor = System.Drawing.Color.FromArgb(200, 200, 200);
            zedGraphControl.GraphPane.Legend.Fill = new ZedGraph.Fill(BackColor);
            zedGraphControl.GraphPane.Legend.Border.Color = BackColor;
            zedGraphControl.GraphPane.Border.Color = System.Drawing.Color.FromArgb(60,60,60);
            GraphPane myPane = zedGraphControl.GraphPane;
            myPane.Chart.Fill.IsVisible = false;
            myPane.Chart.Border.IsVisible = false;
    
            myPane.XAxis.Title.Text ="";  //横坐标标题
            myPane.XAxis.Title.FontSpec.Size = 26;  //设置坐标标题的大小
            myPane.XAxis.Title.FontSpec.IsAntiAlias = true;  //设置标题有无锯齿
            myPane.XAxis.Title.FontSpec.IsBold = false; //是否粗体
            myPane.XAxis.Scale.FontSpec.Size = 24;  //默认坐标数的字体
            myPane.XAxis.Scale.FontSpec.FontColor = AxisColor;  //默认坐标数的字体
  
            myPane.XAxis.MajorGrid.IsVisible = false;
            myPane.XAxis.MajorTic.Color = AxisColor;  //间隔条的颜色
            myPane.XAxis.MajorGrid.Color = AxisColor;  //间隔条的颜色

            myPane.XAxis.MajorTic.IsInside = true;  //间隔条内侧
            myPane.XAxis.MajorTic.IsOutside = false;  //间隔条外侧
            myPane.XAxis.MajorTic.IsOpposite = false; //区分两个方向上的刻度线
            myPane.XAxis.MinorGrid.IsVisible = false;  //无次间隔条显示
            myPane.XAxis.MinorTic.IsInside = false;  //次间隔条内侧
            myPane.XAxis.MinorTic.IsOutside = false;  //次间隔条外侧
            myPane.XAxis.MinorTic.IsOpposite = false; //区分两个方向上的刻度线
            myPane.YAxis.MinorGrid.IsVisible = false;
            myPane.YAxis.MinorTic.IsInside = false;
            myPane.YAxis.MinorTic.IsOutside = false;
            myPane.YAxis.MinorTic.IsOpposite = false;
            myPane.YAxis.MajorTic.IsOpposite = false;
            myPane.YAxis.MajorTic.IsInside = true;
            myPane.YAxis.MajorTic.IsOutside = false;
            myPane.YAxis.Title.Text = "";
            myPane.YAxis.Scale.FontSpec.Size = 24;
            myPane.YAxis.MajorGrid.IsVisible = false;
            myPane.YAxis.MajorGrid.IsZeroLine = false;
            
            myPane.YAxis.MajorGrid.Color = AxisColor;
            myPane.YAxis.MajorTic.Color = AxisColor;
            myPane.YAxis.Title.FontSpec.Size = 26;
            myPane.YAxis.Title.FontSpec.IsAntiAlias = true;
            myPane.YAxis.Title.FontSpec.FontColor = AxisColor;
            myPane.YAxis.Scale.FontSpec.FontColor = AxisColor;
            myPane.XAxis.Scale.Min = 0;
            myPane.Title.Text = "";
           // "V" is only the starting legend text. Each sampling tick overwrites it with the unit
           // of the plotted values.
           LineItem l0 = zedGraphControl.GraphPane.AddCurve("V", list0, System.Drawing.Color.FromArgb(196, 250, 10), SymbolType.Circle);  //增加一条曲线
            l0.Symbol.Size = 2;
            l0.Symbol.Fill = new Fill(System.Drawing.Color.FromArgb(196, 250, 10));
            zedGraphControl.GraphPane.CurveList[0].Label.IsVisible = true;
            // The hover handler builds text only for Tag 1. Any other tag gives an empty tooltip.
            zedGraphControl.GraphPane.CurveList[0].Tag = 1;//设置tag用于区分曲线类型
            myPane.XAxis.Color = AxisColor;
            myPane.YAxis.Color = AxisColor;
            myPane.Border.IsVisible = true;
            zedGraphControl.AxisChange();  //计算
            zedGraphControl.Refresh();   //图形刷新
        }

  

        /// <summary>
        /// Looks up the clicked MenuItem's Text and runs the matching ZedGraph action. SaveAs is
        /// given ".png", and RestoreScale undoes every zoom step on the pane.
        /// </summary>
        private void saveImg(object sender, EventArgs e)
        { 
            string menuType = (sender as System.Windows.Forms.MenuItem).Text;
            switch (menuType)
            {
                case "SaveAs":
                    zedControl.SaveAs(".png");
                    break;
                case "print":
                    zedControl.DoPrintPreview();
                    break;
                case "zoomOut":
                    zedControl.ZoomOut(zedControl.GraphPane);
                    break;
                case "zoomAllOut":
                    zedControl.ZoomOutAll(zedControl.GraphPane);
                    break;
                case "RestoreScale":
                    zedControl.ZoomOutAll(zedControl.GraphPane);
                    break;
            }
        }

        /// <summary>
        /// Turns a hovered point back into its list row: the point at X = 4 matches row No "5". The
        /// text shows number, value with unit, and time. Bar curves and tags other than 1 return an
        /// empty string.
        /// </summary>
        static string zedGraphControl_PointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            string str = "";
            if (!curve.IsBar)
            {
                ListData data = ObsCollect.First(o => o.No == ((int)curve[iPt].X + 1).ToString());
                int index = (int)curve.Tag;
                switch (index)
                {
                    case 1:
                        str = "No.:" + data.No + "\r\n" + data.Value + " " + data.Unit + "\r\n" + data.Time;
                        break;
                    default:
                        break;
                }
            }
            return str;
        }

        /// <summary>
        /// Runs every 5 s after a disconnect. While unlinked with a known address, it sends a link
        /// request for that address, holds the UI thread for one second, then sends BTWriteChar(0).
        /// Once linked but with no parsed data, it resends BTWriteChar(0) on each tick. Once data
        /// is parsed, it stops itself.
        /// </summary>
        private void ReconnectTimer_Tick(object sender, EventArgs e)
        {
            if (IsConnect == false && connectInfo.bDA != null)
            {
                LinkSlave linkSlave = new LinkSlave();
                linkSlave.addrBDA = connectInfo.bDA;
                if (comMgr != null)
                {
                    if (comMgr.comPort.IsOpen)
                    {
                        comMgr.WriteData(CMDBT.BTEstablish(linkSlave));
                        System.Threading.Thread.Sleep(1000);
                        comMgr.WriteData(CMDBT.BTWriteChar(0));
                    }
                }
            }
            if (IsConnect)
            {
                if (IsPrasing == false)
                {
                    if (comMgr != null)
                    {
                        if (comMgr.comPort.IsOpen)
                        {
                            comMgr.WriteData(CMDBT.BTWriteChar(0));   //请求满档数据
                        }
                    }
                }
                else
                {
                    ReconnectTimer.Stop();
                }
            }
        }
        /// <summary>
        /// When called off the UI thread, it runs itself again on the UI thread with a blocking
        /// Invoke and returns true whatever that inner call returns. On the UI thread, a message
        /// carrying received data is decoded. A message with only outgoing data returns false.
        /// </summary>
        private bool HandleRxTxMessage(RxTxMgrData rxTxMgrData)
        {
            bool ret = true;
            if (!this.CheckAccess())
            {
                try
                {
                    this.Dispatcher.Invoke(new HandleRxTxMessageDelegate(HandleRxTxMessage), rxTxMgrData);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                return ret;
            }

            if (!formClosing)
            {
                if (rxTxMgrData.rxDataIn != null)
                {
                    DisplayRxCmd(rxTxMgrData.rxDataIn, true);
                }
                else if (rxTxMgrData.txDataOut != null)
                {
                    string msg = string.Format("Attempt To Send Empty Message Detected\nRequest Ignored\n");
                    return false;
                }
            }
            return ret;
        }
        public delegate bool HandleRxTxMessageDelegate(RxTxMgrData rxTxMgrData);

        private delegate void DisplayRxCmdDelegate(RxDataIn rxDataIn, bool displayBytes);

        private delegate void RxDataHandlerDelegate(byte[] data, uint length);
        /// <summary>
        /// Acts as comMgr's receive callback. The blocking Invoke makes the sending thread wait
        /// until its bytes are queued on the UI thread, so chunks are enqueued one at a time and in
        /// arrival order.
        /// </summary>
        internal void RxDataHandler(byte[] data, uint length)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new RxDataHandlerDelegate(RxDataHandler), data, length);
            }
            else
            {
                commParser.EnQueueData(data);
            }
        }

        /// <summary>
        /// The parser loop, which runs until formClosing is set. With an empty queue it sleeps 10
        /// ms. When a full frame parses, it is copied into an RxDataIn and decoded. The ref locals
        /// are then reset to their start values so a field the next parse leaves unset does not
        /// carry over.
        /// </summary>
        private void ProcessRxProc()
        {
            byte type = 0x00;
            ushort cmdOpcode = 0xffff;
            ushort eventOpcode = 0xffff;
            byte length = 0x00;
            byte[] data = null;

            while (!formClosing)
            {

                if (commParser.GetDataSize() != 0)
                {
                    if (commParser.ParseData(ref type, ref cmdOpcode, ref eventOpcode, ref length, ref data))
                    {
                        // Checked again after parsing, so no frame is handed to UI-bound decoding
                        // once closing has begun.
                        if (formClosing)
                        {
                            break;
                        }
                        RxDataIn rxDataIn = new RxDataIn();
                        rxDataIn.type = type;
                        rxDataIn.cmdOpcode = cmdOpcode;
                        rxDataIn.eventOpcode = eventOpcode;
                        rxDataIn.length = length;
                        rxDataIn.data = data;

                        RxTxMgrData rxTxMgrData = new RxTxMgrData();
                        rxTxMgrData.rxDataIn = rxDataIn;
                        // DisplayRxCmd runs here on the parser thread. Everything it triggers that
                        // touches the UI goes through Dispatcher.Invoke or BeginInvoke.
                        if (rxTxMgrData.rxDataIn != null)
                        {
                            DisplayRxCmd(rxTxMgrData.rxDataIn, true);
                        }

                        type = 0x00;
                        cmdOpcode = 0xffff;
                        eventOpcode = 0xffff;
                        length = 0x00;
                        data = null;
                    }
                }   

                else
                {
                    Thread.Sleep(10);
                    continue;
                }
            }
        }

        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally, so the main window waits until the scan dialog closes.
            scanWindow.Owner = this;
            scanWindow.ShowDialog();
        }

        /// <summary>
        /// Sends two link-terminate commands one second apart, with handle values 65534 and then 0,
        /// blocking the UI thread between them. Window_Closing also calls it with a null sender.
        /// </summary>
        private void btnEnd_Click(object sender, RoutedEventArgs e)
        {
            if (comMgr != null)
            {
                if (comMgr.comPort.IsOpen)
                {
                    comMgr.WriteData(CMDBT.BTTerminateLink(65534));
                    System.Threading.Thread.Sleep(1000);
                    comMgr.WriteData(CMDBT.BTTerminateLink(0));
                }
            }
        }

        #region 最小化，最大化，关闭

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles between filling the work area and the bounds saved in rcnormal, and switches the
        /// button's style resource to match the new state.
        /// </summary>
        private void btn_Max_Click(object sender, RoutedEventArgs e)
        {
            if (MaxNormalFlag)
            {
                rcnormal = new Rect(Left, Top, Width, Height);
                Top = 0;
                Left = 0;
                Width = SystemParameters.WorkArea.Width;
                Height = SystemParameters.WorkArea.Height;
                btn_Max.SetResourceReference(StyleProperty, "maxButton");
                MaxNormalFlag = false;
            }
            else
            {
                Left = rcnormal.Left;
                Top = rcnormal.Top;
                Width = rcnormal.Width;
                Height = rcnormal.Height;
                btn_Max.SetResourceReference(StyleProperty, "normalButton");
                MaxNormalFlag = true;
            }
        }

        private void btn_Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btn_Set_Click(object sender, RoutedEventArgs e)
        {
            SettingWindow set = new SettingWindow();
            set.Owner = this;
            set.ShowDialog();
        }   

        /// <summary>
        /// The title label works as a drag handle. A double click on it toggles maximise through
        /// btn_Max_Click.
        /// </summary>
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btn_Max_Click(null, new RoutedEventArgs());
        }
        #endregion

        /// <summary>
        /// Only Error messages appear, as a message box. Info messages are accepted and dropped.
        /// comMgr also reports through this method as its DisplayMsgCallback.
        /// </summary>
        private void DisplayMsg(MsgType msgType, string msg)
        {
            if (msgType == MsgType.Error)
            {
                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Called from DisplayRxCmd on the parser thread. The blocking Invoke formats the six
        /// address bytes in reverse order as colon text in addrBDA, then adds the device to the
        /// scan window.
        /// </summary>
        public void AddSlaveDevice(LinkSlave linkSlave)
        {
            this.Dispatcher.Invoke(new System.Action(() => 
            {
                bool dataErr0 = false;
                byte[] addr0 = new byte[6];
                string strtemp0 = "";
                int index0 = 0;
                
                // direction false puts the last received byte first, so bytes 11 22 33 44 55 66
                // become "66:55:44:33:22:11".
                strtemp0 = UnloadDeviceAddr(linkSlave.slaveBDA, ref addr0, ref index0, false, ref dataErr0);

                linkSlave.addrBDA = strtemp0;
                if (this.scanWindow != null)
                {

                    scanWindow.AddDevice(linkSlave);  
                }
            }));         
        }

        private delegate void USBMonitorBeginInvokeDelegate();
        /// <summary>
        /// Runs on the UI thread and blocks the parser until it finishes. It clears both link
        /// flags, shows the LCD's waiting animation, unchecks sampling (which saves an active run),
        /// and starts ReconnectTimer. connectInfo is left alone, so the timer relinks to the last
        /// connected address.
        /// </summary>
        private void OnDisconnectionNotify(ConnectInfo tmpDisconnectInfo)
        {
            this.Dispatcher.Invoke(new System.Action(() => {  //处理异步线程委托的元素
                IsConnect = false;
                IsPrasing = false;
                meterLCD.IsConnect = false;
                meterLCD.lblStory.Visibility = Visibility.Visible;
                meterLCD.story.Begin();
                btnSampling.IsChecked = false;
                ReconnectTimer.Start();
                string ConnectMessage = "Device Disconnected!  BDAddr = " + tmpDisconnectInfo.bDA;
                DisplayMsg(MsgType.Info, ConnectMessage);   
            }));
        }

        /// <summary>
        /// Stores the new link info so ReconnectTimer can relink later, then hides the LCD's
        /// waiting animation. IsPrasing stays false until the analyzer reports data.
        /// </summary>
        private void OnConnectionNotify(ConnectInfo tmpConnectInfo)
        {
            this.Dispatcher.Invoke(new System.Action(() =>  { 
                connectInfo = tmpConnectInfo;
                IsConnect = true;
                meterLCD.IsConnect = true;
               meterLCD.story.Stop();
               meterLCD.lblStory.Visibility = Visibility.Hidden;
                string ConnectMessage = "Device Connected!  BDAddr = " + connectInfo.bDA;
                DisplayMsg(MsgType.Info, ConnectMessage);
            }));
        }

        /// <summary>
        /// Reads a 16-bit handle and then an 8-bit length, appending each to msg only when msg is
        /// not null. It returns that length, which stays 0 if the read fails before reaching it.
        /// DisplayRxCmd treats 0 as "no value follows".
        /// </summary>
        public byte UnloadAttMsgHeader(ref byte[] data, ref int index, ref string msg, ref bool dataErr)
        {
            ushort connHandle = 0;
            byte pduLen = 0;

            try
            {
                connHandle = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                if (msg != null)
                {
                    msg += string.Format(" ConnHandle\t: 0x{0:X4} ({1:D})\n", connHandle, connHandle);
                }
                pduLen = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                if (msg != null)
                {
                    msg += string.Format(" PduLen\t\t: 0x{0:X2} ({1:D})\n", pduLen, pduLen);
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("UnloadAttMsgHeader Failed\nMessage Data Transfer Issue.\n\n{0}\n", ex.Message);
                dataErr = true;
            }

            return pduLen;
        }

        /// <summary>
        /// Reads the 16-bit handle at index and appends it to msg only when the read succeeded. The
        /// index advances either way, as far as Unload16Bits moved it.
        /// </summary>
        public ushort AddHandle(byte[] data, ref int index, ref bool dataErr, ref string msg)
        {
            ushort uHandle = 0;

            //Handle (uint16): attribute handle
            uHandle = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
            if (!dataErr)
            {
                msg += string.Format(" Handle\t\t: 0x{0:X4} ({1:D})\n", uHandle, uHandle);
            }

            return uHandle;
        }
        /// <summary>
        /// Formats a whole array from the start. Bytes 0A FF 01 give "0A:FF:01", and an empty array
        /// gives "".
        /// </summary>
        public string UnloadColonData(byte[] data, bool limitLen)
        {
            bool dataErr = false;
            int index = 0;

            return UnloadColonData(data, ref index, data.Length, ref dataErr, limitLen);
        }
        /// <summary>
        /// Same as the five-argument form with limitLen true. That flag is not read when the text
        /// is built.
        /// </summary>
        public string UnloadColonData(byte[] data, ref int index, int numBytes, ref bool dataErr)
        {
            return UnloadColonData(data, ref index, numBytes, ref dataErr, true);
        }

        /// <summary>
        /// Writes numBytes bytes from index as two-digit hex joined by colons, with no colon after
        /// the last byte. It stops at the first read error, and numBytes 0 or less returns "".
        /// </summary>
        public string UnloadColonData(byte[] data, ref int index, int numBytes, ref bool dataErr, bool limitLen)
        {
            string str = string.Empty;
            byte num = 0;

            dataErr = false;
            try
            {
                for (int i = 0; i < numBytes && dataErr == false; i++)
                {
                    dataUtils.Unload8Bits(data, ref index, ref num, ref dataErr);
                    if (i != numBytes - 1)
                    {
                        str += string.Format("{0:X2}:", num);
                    }
                    else
                    {
                        str += string.Format("{0:X2}", num);
                    }
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("Unload Colon Data Failed\nMessage Data Transfer Issue.\n\n{0}\n", ex.Message);
                dataErr = true;
            }

            return str;
        }



        /// <summary>
        /// Reads six bytes into addr in received order and builds colon hex text. direction true
        /// keeps that order, and false builds it reversed: 11 22 33 44 55 66 gives
        /// "66:55:44:33:22:11". A read error returns the text built so far.
        /// </summary>
        public string UnloadDeviceAddr(byte[] data, ref byte[] addr, ref int index, bool direction, ref bool dataErr)
        {
            string str = string.Empty;
            byte num1 = 0;

            dataErr = false;
            try
            {
                for (int i = 0; i < 6 && dataErr == false; i++)
                {
                    dataUtils.Unload8Bits(data, ref index, ref num1, ref dataErr);
                    if (dataErr == true)
                    {
                        return str;
                    }

                    addr[i] = num1;
                    if (direction)
                    {
                        if (i != 5)
                        {
                            str += string.Format("{0:X2}:", num1);
                        }
                        else
                        {
                            str += string.Format("{0:X2}", num1);
                        }
                    }
                    else
                    {
                        if (i != 0)
                        {
                            str = string.Format("{0:X2}:", num1) + str;
                        }
                        else
                        {
                            str = string.Format("{0:X2}", num1) + str;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("Unload Device Address Failed\nMessage Data Transfer Issue.\n\n{0}\n", ex.Message);
                dataErr = true;
            }
            return str;
        }



        /// <summary>
        /// The only way value bytes reach the analyzer, which raises DataChange when a reading is
        /// ready.
        /// </summary>
        private void MeterRxDataHandler(byte[] Recivedata, uint length)
        {
            dt_965dataAnalysis.addByte(Recivedata); 

        }


        /// <summary>
        /// Decodes one parsed frame into msg text and acts on the events it finds. All reads share
        /// one index, so each case must read fields in frame order and stop at the first dataErr.
        /// The actions are connect and disconnect notices, scan results, and meter bytes sent to
        /// the analyzer.
        /// </summary>
        private void DisplayRxCmd(RxDataIn rxDataIn, bool displayBytes)
        {

            byte type = rxDataIn.type;
            ushort cmdOpcode = rxDataIn.cmdOpcode;
            ushort eventOpcode = rxDataIn.eventOpcode;
            byte length = rxDataIn.length;
            byte[] data = rxDataIn.data;
            string msg = string.Empty;
            string errMsg = string.Empty;
            byte[] addr = new byte[6];
            uint i = 0;

            // For type 0x04 the opcode is labelled EventCode and printed with two digits.
            // Otherwise it is labelled OpCode with four digits.
            if (type == 0x04)
            {
                msg += string.Format("-Type\t\t: 0x{0:X2} ({1})\n-EventCode\t: 0x{2:X2} ({3})\n-Data Length\t: 0x{4:X2} ({5:D}) bytes(s)\n",
                            type, type,
                            cmdOpcode, cmdOpcode,
                            length, length);
            }
            else
            {
                msg += string.Format("-Type\t\t: 0x{0:X2} ({1})\n-OpCode\t\t: 0x{2:X4} ({3})\n-Data Length\t: 0x{4:X2} ({5:D}) bytes(s)\n",
                            type, type,
                            cmdOpcode, cmdOpcode,
                            length, length);
            }

            int index = 0;
            byte bVal = 0;
            ushort dVal = 0;
            uint dLongVal = 0;
            string strValue = string.Empty;
            string strtemp = string.Empty;
            bool dataErr = false;
            ushort groupCode;
            switch (cmdOpcode)
            {
                // Reads a packet-count byte and a 16-bit value, then reads further bytes for the
                // values listed below. Only 0x1405 adds fields (handle and RSSI) to msg.
                case 0x000E:
                    // Reads the packet count into bVal.
                    dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                    if (!(dataErr))
                    {
                        msg += string.Format(" Packets\t\t: 0x{0:X2} ({1:D})\n", bVal, bVal);
                        dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);

                        if (!dataErr)
                        {
                            switch (dVal)
                            {
                                case 0x2010:
                                case 0x2011:
                                case 0x2012:
                                    dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                    break;
                                case 0x1405:
                                    dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                    if (!dataErr)
                                    {
                                        AddHandle(data, ref index, ref dataErr, ref msg);
                                        if (!dataErr)
                                        {
                                            dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                            if (!dataErr)
                                            {
                                                msg += string.Format(" RSSI\t\t: 0x{0:X2} ({1:D})\n", bVal, bVal);
                                            }
                                        }
                                    }
                                    break;
                                case 0xFC0E:
                                case 0xFC0F:
                                case 0xFC10:
                                    dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                    break;
                            }
                        }
                    }
                    break;
                case 0x0013:
                    // A 5-byte payload is one count byte plus two 16-bit fields (1 + 2 + 2). Any
                    // other length is skipped rather than read past its end.
                    if (length == 5) //the data length must be 5 bytes
                    {
                        dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                        if (dataErr)
                        {
                            break;
                        }
                        msg += string.Format(" NumOfHandles\t: 0x{0:X2} ({1:D})\n", bVal, bVal);
                        dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            break;
                        }
                        //计数包数/////
                        dataUtils.Unload16Bits(data, ref index, ref dVal, ref dataErr, false);
                        if (dataErr)
                        {
                            break;
                        }
                        msg += string.Format(" PktsCompleted\t: 0x{0:X4} ({1:D})\n", dVal, dVal);

                    }
                    break;

                case 0x00FF:
                    // Takes bits 7 to 9 of eventOpcode. For example, 0x0605 & 0x380 is 0x200, and
                    // shifting right by 7 gives group 4.
                    groupCode = (UInt16)(eventOpcode & 0x380);
                    groupCode = (UInt16)(groupCode >> 7); //Divide by 128 to get indicated group value
                    byte eventStatus = 0;
                    // The first payload byte of every event is a status. The connect and
                    // disconnect cases below act only when it is 0x00.
                    eventStatus = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                    if (dataErr)
                    {
                        break;
                    }
                    strValue = string.Empty;

                    switch (eventOpcode)
                    {
                        case 0x051B://读取
                            #region

                            // A zero header length or a read error skips the value. Otherwise the
                            // handle is read, and the rest of the value is copied out before
                            // UnloadColonData moves index past it.
                            if (UnloadAttMsgHeader(ref data, ref index, ref msg, ref dataErr) != 0 && !dataErr)
                            {
                                AddHandle(data, ref index, ref dataErr, ref msg);
                                if (!dataErr)
                                {
                                    // Byte count is length - 3 - index + 1. With length 10 and
                                    // index 6 after status, handle, length and handle, that gives
                                    // 2 bytes starting at data[6].
                                    byte[] datatemp1 = new Byte[length - 3 - index + 1];
                                    for (i = 0; i < datatemp1.Length; i++)
                                    {
                                        datatemp1[i] = data[index + i];
                                    }
                                    MeterRxDataHandler(datatemp1, (uint)datatemp1.Length); 
                                    msg += string.Format(" Value\t\t: {0:S}\n", UnloadColonData(data, ref index, length - 3 - index + 1, ref dataErr));
                                }
                            }
                            #endregion
                            break;
                        case 0x0600://初始化完成
                            #region
                            // Reads the six-byte address at the current index. The text lands in
                            // strtemp and is not added to msg.
                            strtemp = UnloadDeviceAddr(data, ref addr, ref index, false, ref dataErr);
                            #endregion
                            break;
                        case 0x0601://返回扫描信息
                            #region
                            // Any status other than 0x00 or 0x30 builds an error text. The device
                            // count is still read either way.
                            if (eventStatus != 0x00 && eventStatus != 0x30)
                            {
                                errMsg = string.Format("GAP_DeviceDiscoveryDone Failed.\n{0}\n", strValue);
                            }
                            byte devs = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                            if (!dataErr)
                            {
                                msg += string.Format(" NumDevs\t: 0x{0:X2} ({1:D})\n", devs, devs);
                                if (devs > 0)
                                {
                                    // Each record is an event-type byte, an address-type byte and
                                    // a six-byte address, read in that order. The loop ends early
                                    // at the first read error.
                                    for (i = 0; i < devs && !dataErr; i++)
                                    {
                                        LinkSlave linkSlave = new LinkSlave();
                                        msg += string.Format(" Device #{0:D}\n", i);

                                        byte eventType = dataUtils.Unload8Bits(data, ref index, ref dataErr);

                                        byte addrType = dataUtils.Unload8Bits(data, ref index, ref dataErr);

                                        // C# evaluates arguments left to right, so addrType has
                                        // already been read before UnloadDeviceAddr reads the
                                        // address that follows it.
                                        msg += string.Format(" AddrType\t: 0x{0:X2} ({1})\n", addrType, string.Format(" Addr\t\t: {0:S}\n", UnloadDeviceAddr(data, ref addr, ref index, false, ref dataErr)));
                                   
                                        linkSlave.slaveBDA = addr;
                                        linkSlave.addrBDA = "";
                                        linkSlave.addrType = (GAP_AddrType)addrType;
                                    }   

                                    // The scan window's animation is stopped only when every
                                    // record was read without error.
                                    if (!dataErr)
                                    {
                                        scanWindow.stopStoryboard();
                                    }
                                }

                            }
                            #endregion
                            break;
                        case 0x0605://连接信息
                            #region
                            // Reads the address type, address and handle. OnConnectionNotify is
                            // called once those three are read with status 0x00, before the timing
                            // fields, so a frame cut short after the handle still links.
                            bVal = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                            if (!dataErr)
                            {
                                strtemp = UnloadDeviceAddr(data, ref addr, ref index, false, ref dataErr);
                                if (!dataErr)
                                {
                                    msg += string.Format(" DevAddr\t\t: {0:S}\n", strtemp);
                                    dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                    if (!dataErr)
                                    {
                                        msg += string.Format(" ConnHandle\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                        if (eventStatus == 0x00)
                                        {
                                            ConnectInfo tmpConnectInfo = new ConnectInfo();
                                            tmpConnectInfo.handle = dVal;
                                            tmpConnectInfo.addrType = bVal;
                                            tmpConnectInfo.bDA = strtemp;
                                            OnConnectionNotify(tmpConnectInfo);
                                        }
                                        // The remaining fields, interval, latency, timeout and
                                        // clock accuracy, are only added to msg.
                                        dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                        if (!dataErr)
                                        {
                                            msg += string.Format(" ConnInterval\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                            dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                            if (!dataErr)
                                            {
                                                msg += string.Format(" ConnLatency\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                                dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                                if (!dataErr)
                                                {
                                                    msg += string.Format(" ConnTimeout\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                                    bVal = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                                                    if (!dataErr)
                                                    {
                                                        msg += string.Format(" ClockAccuracy\t: 0x{0:X2} ({1:D})\n", bVal, bVal); //PPM
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;
                        case 0x0606://断开连接
                            #region
                            // A disconnect carries only a handle and one more byte. The fixed
                            // address text set below does not overwrite connectInfo, so the
                            // earlier address stays available for relinking.
                            dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                            if (!dataErr)
                            {
                                msg += string.Format(" ConnHandle\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                if (!dataErr)
                                {
                                    if (eventStatus == 0x00)
                                    {
                                        ConnectInfo tmpDisconnectInfo = new ConnectInfo();
                                        tmpDisconnectInfo.handle = dVal;
                                        tmpDisconnectInfo.bDA = "00:00:00:00:00:00";
                                        tmpDisconnectInfo.addrType = 0;
                                        OnDisconnectionNotify(tmpDisconnectInfo);
                                    }
                                }
                            }
                            #endregion
                            break;
                        case 0x0607://连接参数变化
                            #region
                            // The first 16-bit field is read only to move index to the interval,
                            // latency and timeout fields that follow.
                            dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                            if (!dataErr)
                            {

                                dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                if (!dataErr) //Connection interval used on this connection. Units of 1.25ms
                                {
                                    msg += string.Format(" ConnInterval\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                    dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                    if (!dataErr) //Connection slave latency used on this connection. Number of connection events
                                    {
                                        msg += string.Format(" ConnLatency\t: 0x{0:X4} ({1:D})\n", dVal, dVal);

                                        dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                                        if (!dataErr) //Connection supervision timeout. Units of 10ms
                                        {
                                            msg += string.Format(" ConnTimeout\t: 0x{0:X4} ({1:D})\n", dVal, dVal);
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;

                        case 0x060D://扫描搜索信息
                            #region
                            // A scan report is handled only when its first byte is 0x00. It is
                            // followed by address type, six-byte address, RSSI, a data length and
                            // that many data bytes.
                            byte bpairState = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                            if (!dataErr)
                            {
                                if (bpairState == 0x00)
                                {
                                    byte pairstate = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                                    if (!dataErr)
                                    {
                                        msg += string.Format(" AddrType\t: 0x{0:X2} ({1:S})\n", pairstate, string.Format(" Addr\t\t: {0:S}\n", UnloadDeviceAddr(data, ref addr, ref index, false, ref dataErr)));
                                        if (!dataErr)
                                        {
                                            byte rssi = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                                            if (!dataErr)
                                            {
                                                msg += string.Format(" Rssi\t\t: 0x{0:X2} ({1:D})\n", rssi, rssi); //RSSI

                                                byte datalen = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                                                if (!dataErr)
                                                {
                                                    msg += string.Format(" DataLength\t: 0x{0:X2} ({1:D})\n", datalen, datalen);
                                                    if (datalen != 0)
                                                    {

                                                        string Data = UnloadColonData(data, ref index, datalen, ref dataErr);
                                                        msg += string.Format(" Data\t\t: {0:S}\n", Data);
                                                        if (!dataErr && (bpairState == 0x00 || bpairState == 0x04))
                                                        {
                                                            try
                                                            {
                                                                // The data is split back into hex fields. With more
                                                                // than nine fields and field 8 equal to "09" or
                                                                // "08", fields 9 onward are read as a name. Each
                                                                // field is parsed as hex, so "41" gives 65, and
                                                                // passed to Common.Chr.
                                                                string[] strsplit = Data.Split(':');
                                                                if (strsplit.Length > 9)
                                                                {
                                                                    if (strsplit[8] == "09" || strsplit[8] == "08")
                                                                    {
                                                                        StringBuilder bleName = new StringBuilder();
                                                                        for (i = 9; i < strsplit.Length; ++i)
                                                                        {
                                                                            string tmpStr = Common.Chr(Convert.ToInt32(strsplit[i], 16));
                                                                            bleName.Append(tmpStr);
                                                                        }
                                                                        LinkSlave linkSlave = new LinkSlave();
                                                                        linkSlave.slaveBDA = addr;
                                                                        linkSlave.addrBDA = "";
                                                                        linkSlave.bleName = bleName.ToString();
                                                                        linkSlave.addrType = (GAP_AddrType)pairstate;
                                                                        // Found devices go to the scan window through
                                                                        // AddSlaveDevice, which blocks this thread until the
                                                                        // UI has added them. A bad field throws and is
                                                                        // caught, dropping only this device.
                                                                        AddSlaveDevice(linkSlave);
                                                                    }
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            #endregion
                            break;

                        case 0x060E://配对完成
                            #region
                            // Reads one 16-bit field and adds nothing to msg.
                            dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                            #endregion
                            break;
                        case 0x060F://配对请求
                            #region
                            // Reads a 16-bit field and four single bytes in frame order. Only the
                            // fifth read is added to msg, and one more byte is read after it.
                            dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                            if (!dataErr)
                            {
                                dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                if (!dataErr)
                                {
                                    dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                    if (!dataErr)
                                    {
                                        dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                        if (!dataErr)
                                        {
                                            bVal = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                                            if (!dataErr)
                                            {
                                                msg += string.Format(" MaxEncKeySiz\t: 0x{0:X4} ({1:D})\n", bVal, bVal);
                                                dataUtils.Unload8Bits(data, ref index, ref bVal, ref dataErr);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;
                        case 0x067F:
                            #region
                            // A command-status event carries the 16-bit opcode it answers and a
                            // data length, then the handling depends on that opcode.
                            dVal = dataUtils.Unload16Bits(data, ref index, ref dataErr, false);
                            if (!dataErr)
                            {
                                msg += string.Format(" OpCode\t\t: 0x{0:X4} ({1})\n", dVal, dVal);
                                bVal = dataUtils.Unload8Bits(data, ref index, ref dataErr);
                                if (!dataErr)
                                {
                                    msg += string.Format(" DataLength\t: 0x{0:X2} ({1:D})\n", bVal, bVal);
                                    switch (dVal)
                                    {
                                        case 0xFE04:
                                            // For 0xFE04, discoverConnectStatus goes back to Idle
                                            // only when the status is not 0x00. The three cases
                                            // after it reset it whatever the status.
                                            if (eventStatus != 0x00)
                                            {
                                                errMsg = string.Format("GAP_DeviceDiscoveryRequest Failed.\n{0}\n", strValue);
                                                discoverConnectStatus = DiscoverConnectStatus.Idle;
                                            }
                                            break;
                                        case 0xFE05:
                                            if (eventStatus != 0x00)
                                            {
                                                errMsg = string.Format("GAP_DeviceDiscoveryCancel Failed.\n{0}\n", strValue);
                                            }
                                            discoverConnectStatus = DiscoverConnectStatus.Idle;
                                            break;

                                        case 0xFE09:
                                            if (eventStatus != 0x00)
                                            {
                                                errMsg = string.Format("GAP_EstablishLinkRequest Failed.\n{0}\n", strValue);
                                            }
                                            discoverConnectStatus = DiscoverConnectStatus.Idle;
                                            break;
                                        case 0xFE0A:
                                            if (eventStatus != 0x00)
                                            {
                                                errMsg = string.Format("GAP_TerminateLinkRequest Failed.\n{0}\n", strValue);
                                            }
                                            discoverConnectStatus = DiscoverConnectStatus.Idle;
                                            break;
                                        case 0xFE81:

                                            // Only for 0xFE81 are the bVal data bytes read and
                                            // appended as colon hex.
                                            if (bVal != 0)
                                            {
                                                msg += string.Format(" nvData\t\t: {0:S}\n", UnloadColonData(data, ref index, bVal, ref dataErr));
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;

                                }

                            }
                            break;
                            #endregion
                    }
                    break;
            }

            // Sent as Info, so DisplayMsg does not show it.
            if (IsDebug)
                DisplayMsg(MsgType.Info, "DisplayRxCmd:" + msg);

            if (displayBytes)
            {
                string strTmp = string.Empty;
                // The header is printed as type, low opcode byte and length. For 0x0013 and 0x00FF
                // the eventOpcode's low and high bytes follow, so 04, FF, 0A with event 0x0605
                // gives "04 FF 0A 05 06 ".
                strTmp = string.Format("{0:X2} {1:X2} {2:X2} ", type, cmdOpcode & 0x00ff, length);

                switch (cmdOpcode)
                {
                    case 0x0013:
                    case 0x00ff:
                        strTmp = string.Format("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} ", type, cmdOpcode & 0x00ff, length, eventOpcode & 0x00ff, eventOpcode >> 8 & 0x00ff);
                        break;
                }

                // Counts from 5 header bytes plus one for each payload byte.
                uint totalBytes = 5;
                foreach (byte bTmp in data)
                {
                    strTmp += string.Format("{0:X2} ", bTmp);
                    totalBytes++;
                }
            }

        }

        /// <summary>
        /// The order matters. The timers stop and the USB watch is removed first. Unchecking
        /// sampling saves any active run; if it was active, Unchecked restarts SamplingTimer, but
        /// setting formClosing next makes those ticks do nothing. Clearing bDA stops relinking, and
        /// btnEnd_Click then sends the terminate commands.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            scanWindow.Close();
            this.ReconnectTimer.Stop();
            this.SamplingTimer.Stop();
            //去掉USB监视
            myUsb.RemoveUSBEventWatcher();
            btnSampling.IsChecked = false;
            formClosing = true;
            IsConnect = false;
            connectInfo.bDA = null;
            btnEnd_Click(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Starts a timed recording run, but only while linked and only after a file is chosen;
        /// otherwise the button unchecks itself. With IsCanSampling still false, that unchecking
        /// does nothing. The run's interval and length come from four config entries.
        /// </summary>
        private void btnSampling_Checked(object sender, RoutedEventArgs e)
        {
            if (IsConnect)
            {
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Filter = "*.xlsx|*.xlsx|*.csv|*.csv|*.txt|*.txt";
                sfd.FileName = "Record" + System.DateTime.Now.ToString("yyyyMMddHHmm");
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileSavePath = sfd.FileName;
                    FileSaveType = sfd.FilterIndex;
                    //清空
                    ObsCollect.Clear();
                    zedControl1.GraphPane.CurveList[0].Clear();
                    // Stopped before the interval changes, so the new interval counts from the
                    // Start below.
                    this.SamplingTimer.Stop();
                    xmlConfig xml = new xmlConfig();
                    string SamplingRateMin = xml.ReadConfig("SamplingRateMin");
                    string SamplingRateSec = xml.ReadConfig("SamplingRateSec");
                    string SamplingTimeH = xml.ReadConfig("SamplingTimeH");
                    string SamplingTimeMin = xml.ReadConfig("SamplingTimeMin");
                    // Config H "1" and Min "30" give a 1:30:00 run. Rate Min "0" and Sec "5" give
                    // a 5000 ms tick.
                    TimeSpan TotalSampTime = new TimeSpan(Convert.ToInt32(SamplingTimeH), Convert.ToInt32(SamplingTimeMin), 0);
                    TimeSpan SamplTimer = new TimeSpan(0, Convert.ToInt32(SamplingRateMin), Convert.ToInt32(SamplingRateSec));
                    SamplingStopTime = System.DateTime.Now.Add(TotalSampTime);
                    IsCanSampling = true;
                    this.SamplingTimer.Interval = SamplTimer.TotalMilliseconds;
                    this.SamplingTimer.Start();
                }
                else
                {
                    btnSampling.IsChecked = false;
                }

            }
            else
            {
                btnSampling.IsChecked = false;
            }
        }

        /// <summary>
        /// Acts only at the end of an active run: it writes ObsCollect to the chosen file in the
        /// chosen format, then returns the timer to 1 s. A FileSaveType outside 1 to 3 writes
        /// nothing and leaves saved true.
        /// </summary>
        private void btnSampling_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsCanSampling == true)
            {
                IsCanSampling = false;
                this.SamplingTimer.Stop();
                ModelHandler<ListData> modelHanderListData = new ModelHandler<ListData>();
                DataTable tableListData = modelHanderListData.FillDataTable(ObsCollect.ToList<ListData>());
                bool saved = true;
                switch (FileSaveType)
                {
                    case 1:
                        saved = NPOIHelper.ExportDTtoExcel(tableListData, null, FileSavePath);
                        break;
                    case 2:
                        saved = CsvHelper.dt2csv(tableListData, FileSavePath);
                        break;
                    case 3:
                        saved = TxtHelper.dt2txt(tableListData, FileSavePath);
                        break;
                }
                // The list keeps the readings, so they can still be saved with Export.
                if (!saved)
                    DisplayMsg(MsgType.Error, string.Format("Save {0} Failed!", FileSavePath));
                
                this.SamplingTimer.Interval = 1000;
                this.SamplingTimer.Start();
            }
        }

        /// <summary>
        /// Exports the current list at any time, with the dialog's FilterIndex picking the format
        /// the same way as a sampling run.
        /// </summary>
        private void btnxls_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "*.xlsx|*.xlsx|*.csv|*.csv|*.txt|*.txt";
           sfd.FileName = "Record" + System.DateTime.Now.ToString("yyyyMMddHHmm");
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ModelHandler<ListData> modelHanderListData = new ModelHandler<ListData>();
                DataTable tableListData = modelHanderListData.FillDataTable(ObsCollect.ToList<ListData>());
                bool saved = true;
                switch (sfd.FilterIndex)
                {
                    case 1:
                        saved = NPOIHelper.ExportDTtoExcel(tableListData, null, sfd.FileName);
                        break;
                    case 2:
                        saved = CsvHelper.dt2csv(tableListData, sfd.FileName);
                        break;
                    case 3:
                        saved = TxtHelper.dt2txt(tableListData, sfd.FileName);
                        break;
                }
                if (!saved)
                    DisplayMsg(MsgType.Error, string.Format("Save {0} Failed!", sfd.FileName));
            }
        }

        /// <summary>
        /// Runs on the WMI event thread. Each arriving or removed device whose lowercased Dependent
        /// text contains StrPIDVID and "usb" queues one usbInsert or usbRemove on the UI thread.
        /// Several matching entries therefore queue several calls.
        /// </summary>
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            //检测到COM口的变化   
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
            {
                System.Diagnostics.Debug.WriteLine("插入");
                USBControllerDevice[] myArray = USBMonitor.WhoUSBControllerDevice(e);
                for (int i = 0; i < myArray.Length; i++)
                {
                    USBControllerDevice device = myArray[i];
                    if (device.Dependent.ToLower().Contains(StrPIDVID) && device.Dependent.ToLower().Contains("usb"))
                    {
                        Dispatcher.BeginInvoke(new USBMonitorBeginInvokeDelegate(usbInsert));
                    }
                }
            }

            if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
            {
                USBControllerDevice[] myArray = USBMonitor.WhoUSBControllerDevice(e);
                for (int i = 0; i < myArray.Length; i++)
                {
                    USBControllerDevice device = myArray[i];
                    if (device.Dependent.ToLower().Contains(StrPIDVID) && device.Dependent.ToLower().Contains("usb"))
                    {
                        Dispatcher.BeginInvoke(new USBMonitorBeginInvokeDelegate(usbRemove));
                    }
                }
            }
        }

        /// <summary>
        /// Closes a port without leaving work for later threads. Finalizers of the port and stream
        /// are suppressed so they do not run after this, and the stream's event loop is ended
        /// before closing. Stream and port close in separate try blocks, so the port still closes
        /// if the stream throws.
        /// </summary>
        private static void SafeDisconnect(SerialPort port, Stream internalSerialStream)
        {
            GC.SuppressFinalize(port);
            GC.SuppressFinalize(internalSerialStream);
            ShutdownEventLoopHandler(internalSerialStream);

            try
            {
                internalSerialStream.Close();
            }
            catch (Exception ex)
            {
            }

            try
            {
                port.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reaches the stream's event loop through private fields found by reflection and returns
        /// quietly if any of them is missing. It sets the loop's end flag, then keeps setting its
        /// wait handle and waiting up to 2 s at a time until the loop signals that it ended.
        /// </summary>
        private static void ShutdownEventLoopHandler(Stream internalSerialStream)
        {
            try
            {
                var fieldInfo = internalSerialStream.GetType().GetField("eventRunner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (fieldInfo == null)
                {
                    return;
                }

                var eventRunner = fieldInfo.GetValue(internalSerialStream);
                var type = eventRunner.GetType();
                var endEventLoop = type.GetField("endEventLoop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var eventLoopEndedSignal = type.GetField("eventLoopEndedSignal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var waitCommEventWaitHandle = type.GetField("waitCommEventWaitHandle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (endEventLoop == null || eventLoopEndedSignal == null || waitCommEventWaitHandle == null)
                {
                    return;
                }

                var eventLoopEnded = (WaitHandle)eventLoopEndedSignal.GetValue(eventRunner);
                var waitCommEventWaitHandleValue = (ManualResetEvent)waitCommEventWaitHandle.GetValue(eventRunner);
                endEventLoop.SetValue(eventRunner, true);
                do
                {
                    waitCommEventWaitHandleValue.Set();
                }
                while (!eventLoopEnded.WaitOne(2000));
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rebuilds the port list and opens the first matching port. When no ProcessRxProc thread
        /// was started yet, it starts one as Window_ContentRendered does; that thread runs until the
        /// window closes, so a replug reuses it.
        /// </summary>
        private void usbInsert()
        {
            Debug.WriteLine("-----------------usbInsert----------------------------");
            // A second call for one insertion keeps the port that is already open.
            if (comMgr != null && comMgr.comPort.IsOpen)
                return;
            // Index 0 is always the "Not Found" entry, so the first matching port added below
            // lands at index 1.
            cbo_COM.SelectedIndex = 0;
            // 取得系统可用串口名称数组   
            string[] ports = SerialPort.GetPortNames();
            // Only system ports that also appear in this list are offered, which keeps other
            // serial devices out of the box.
            List<string> ComPortList = Common.ComPortNames("0451", "16AA");
            if (ports.Length != 0)
            {
                foreach (string port in ports)
                {
                    if (ComPortList.Contains(port))
                    {
                        cbo_COM.Items.Add(port);
                    }
                }

                if (cbo_COM.Items.Count > 1)
                {
                    cbo_COM.SelectedIndex = 1;
                    string str = cbo_COM.SelectedItem.ToString();
                    comMgr = new ComManager(str);
                    comMgr.CurrentTransmissionType = ComManager.TransmissionType.Hex;
                    ReceiveDataInd = new ComManager.FP_ReceiveDataInd(RxDataHandler);
                    comMgr.DisplayMsgCallback = new DisplayMsgDelegate(DisplayMsg);
                    comMgr.DisplayMsgCallback = new DisplayMsgDelegate(DisplayMsg);
                    // The receive callback is attached only after the port opens, and BTInit is
                    // written right after. A port that fails to open leaves comMgr set but closed.
                    if (comMgr.OpenPort())
                    {
                        comMgr.fp_RxDataInd = ReceiveDataInd;
                        DisplayMsg(MsgType.Info, string.Format("Open {0} Succed!", str));
                        comMgr.WriteData(CMDBT.BTInit);
                        if (processRxProc == null)
                        {
                            processRxProc = new Thread(new ThreadStart(ProcessRxProc));
                            processRxProc.Name = "ProcessRxProcThread";
                            processRxProc.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the link down, closes an open port through SafeDisconnect and drops comMgr. The
        /// parser thread keeps running on an empty queue. OnDisconnectionNotify is not called, so
        /// ReconnectTimer is not started and IsPrasing is left as it was.
        /// </summary>
        private void usbRemove()
        {
            Debug.WriteLine("-----------------usbRemove----------------------------");
            IsConnect = false;
            if (comMgr != null && comMgr.comPort != null)
            {
                if (comMgr.comPort.IsOpen)
                {
                    SafeDisconnect(comMgr.comPort, comMgr.comPort.BaseStream);
                }
            }
            comMgr = null;
            try
            {
                // The combo box is rebuilt with only "Not Found", so the next usbInsert adds ports
                // starting at index 1.
                cbo_COM.Items.Clear();
                cbo_COM.Items.Add("Not Found");
                cbo_COM.SelectedIndex = 0;
            }
            catch (Exception ex)
            {

            }
        }

        public void logWrite(string msg)
        {
        }
        /// <summary>
        /// Opens the first matching port at startup in the same way as usbInsert. It always creates
        /// the parser thread, then busy-waits until that thread reports alive.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {

            cbo_COM.SelectedIndex = 0;
            // 取得系统可用串口名称数组   
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                logWrite("PortName:" + port);
            }

            List<string> ComPortList = Common.ComPortNames("0451", "16AA");
            foreach (string port in ComPortList)
            {
                logWrite("ComPortNames:" + port);
            }
            logWrite("ComPortNames: END");

            if (ports.Length != 0)
            {
                foreach (string port in ports)
                {
                    if (ComPortList.Contains(port))
                    {
                        cbo_COM.Items.Add(port);
                    }
                }

                if (cbo_COM.Items.Count > 1)
                {
                    cbo_COM.SelectedIndex = 1;
                    string str = cbo_COM.SelectedItem.ToString();
                    logWrite("PortName:-----" + str);
                    comMgr = new ComManager(str);
                    comMgr.CurrentTransmissionType = ComManager.TransmissionType.Hex;
                    ReceiveDataInd = new ComManager.FP_ReceiveDataInd(RxDataHandler);
                    comMgr.DisplayMsgCallback = new DisplayMsgDelegate(DisplayMsg);//注册回调函数
                    comMgr.DisplayMsgCallback = new DisplayMsgDelegate(DisplayMsg);
                    logWrite("comMgr函数注册");
                    if (comMgr.OpenPort())
                    {
                        logWrite("串口打开成功");
                        comMgr.fp_RxDataInd = ReceiveDataInd;
                        DisplayMsg(MsgType.Info, string.Format("Open {0} Succed!", str));
                        comMgr.WriteData(CMDBT.BTInit);
                        processRxProc = new Thread(new ThreadStart(ProcessRxProc));
                        processRxProc.Name = "ProcessRxProcThread";
           
                        processRxProc.Start();
                        while (!processRxProc.IsAlive) ;
                        logWrite("ProcessRxProcThread 启动成功");
                    }
                
                }
            }
        }

        private void btn_Help_Click(object sender, RoutedEventArgs e)
        {
            // Looks for help.pdf next to the running executable and opens it with the shell's
            // default handler. If the file is missing, nothing happens.
            string filepath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\help.pdf";
            if (File.Exists(filepath))
            {
                Process.Start(filepath);
            }
            
        }
      
}

}
