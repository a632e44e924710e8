/*
 * Lists nearby devices found by a scan and connects to the one the user picks, sending CMDBT
 * strings through the main window's comMgr. Every time the window becomes visible a new scan
 * starts. Scan and connect each run on a background task: cancel any scan, wait one second, then
 * send the next command. AddDevice may be called from any thread; it moves itself to the UI thread
 * and skips addresses already listed. A spinning storyboard on the scan button runs from the start
 * of a scan until stopStoryboard is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Threading;


namespace Meter3349W
{
    /// <summary>
    /// ScanWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScanWindow : Window
    {

        public List<LinkSlave> listSlave = new List<LinkSlave>();
        public MainWindow mainWindow;

        /// <summary>
        /// Shared by AddStoryboard, StartStorboard and stopStoryboard, so starting and stopping act
        /// on this one instance.
        /// </summary>
        Storyboard myStoryboard = new Storyboard();

        public ScanWindow(MainWindow window)
        {
            InitializeComponent();
            AddStoryboard(btn_Scan);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(ScanForm_IsVisibleChanged);
            mainWindow = window;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void ScanForm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible counts, so hiding the window never starts a scan.
            if ((e.NewValue != e.OldValue) && ((bool)e.NewValue))
            {
                btn_Scan_Click(null, new RoutedEventArgs());
            }
        }


        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden, not closed, so the same instance can be shown again, which
            // triggers a fresh scan.
            Visibility = Visibility.Hidden;
        }

        private void Btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceList.SelectedItem != null)
            {
                LinkSlave slave = (LinkSlave)DeviceList.SelectedItem;

                // The one-second sleeps run on a background task so they don't freeze the UI. The
                // LCD animation is started through Dispatcher because those controls belong to the
                // UI thread. The order is cancel scan, wait, connect, wait, then BTWriteChar with
                // its default handle 0.
                Task.Factory.StartNew(() =>
                {                    
                    if (mainWindow.comMgr != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            mainWindow.meterLCD.lblStory.Visibility = Visibility.Visible;
                            mainWindow.meterLCD.story.Begin();
                        }));
                                                
                        string str_Connect = CMDBT.BTEstablish(slave);
                        
                        //停止扫描
                        mainWindow.comMgr.WriteData(CMDBT.BTScanCancel);

                        System.Threading.Thread.Sleep(1000);
                        //开始连接
                        mainWindow.comMgr.WriteData(str_Connect);

                        System.Threading.Thread.Sleep(1000);

                        mainWindow.comMgr.WriteData(CMDBT.BTWriteChar());
                    }
                }
               );
         
                // Hides the window right away, while the connect task is still running.
                Visibility = Visibility.Hidden;
            }


        }


        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public void AddStoryboard(UIElement uiElement)
        {
            // One turn from 0 to 360 degrees takes two seconds, and RepeatBehavior.Forever repeats
            // it until Stop.
            DoubleAnimation myDoubleAnimation = new DoubleAnimation(0, 360, new Duration(new TimeSpan(0, 0, 2)));
            myStoryboard.Children.Add(myDoubleAnimation);
            Storyboard.SetTarget(myDoubleAnimation, btn_Scan);
            // btn_Scan's RenderTransform must be a transform with an Angle property, or the
            // animation cannot find its target.
            Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath("RenderTransform.Angle"));
            myStoryboard.RepeatBehavior = RepeatBehavior.Forever;
        }

        //停止动画

        public void stopStoryboard()
        {
            // DisplayRxCmd calls this from the parse thread, and the storyboard belongs to the UI
            // thread.
            Dispatcher.Invoke(new Action(() => myStoryboard.Stop()));
        }
        public void StartStorboard()
        {
            myStoryboard.Begin();
        }

        private void DeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked, so only a selected row leads into the
            // connect path.
            if (DeviceList.SelectedIndex != -1)
            {
                Btn_Connect_Click(null, new RoutedEventArgs());
            }
        }

        public delegate void AddDeviceDelegate(LinkSlave linkSlave);
        /// <summary>
        /// The list is cleared on the UI thread before the background task starts. Devices that
        /// answer the scan arrive later through AddDevice.
        /// </summary>
        private void btn_Scan_Click(object sender, RoutedEventArgs e)
        {
            StartStorboard();
            DeviceList.Items.Clear();
            Task.Factory.StartNew(() =>
            {
                if (mainWindow.comMgr != null)
                {
                    mainWindow.comMgr.WriteData(CMDBT.BTScanCancel);
                    System.Threading.Thread.Sleep(1000);
                    mainWindow.comMgr.WriteData(CMDBT.BTScan);
                }
            }
            );

        }


        public void AddDevice(LinkSlave linkSlave)
        {
            bool isAdd = true;

            // Dispatcher.Invoke blocks the calling thread until the UI thread has run AddDevice
            // with the same device.
            if (!DeviceList.CheckAccess())
            {
                DeviceList.Dispatcher.Invoke(new AddDeviceDelegate(AddDevice), linkSlave);
            }
            else
            {
                foreach (LinkSlave item in DeviceList.Items)
                {
                    // Duplicates are found by exact string match on addrBDA. A device seen twice
                    // in one scan is listed once.
                    if (item.addrBDA == linkSlave.addrBDA)
                        isAdd = false;
                }

                if (isAdd)
                {
                    DeviceList.Items.Add(linkSlave);
                }
            }
        }




    }
}
