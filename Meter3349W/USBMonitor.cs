/*
 * Watches WMI for Win32_USBControllerDevice instances appearing and disappearing, with one watcher
 * for each, and passes every event to the caller's handler; WhoUSBControllerDevice then pulls the
 * device path out of the event. AddUSBEventWatcher starts both watchers and RemoveUSBEventWatcher
 * stops and disposes them.
 */
using System;
using System.Management;

namespace Meter3349W
{
    /// <summary>
    /// The USB device an event names: Dependent is its device path, such as
    /// "...USB\\VID_0451&amp;PID_16AA\\...".
    /// </summary>
    public class USBControllerDevice
    {
        public string Dependent;
    }

    /// <summary>
    /// USB插拔监视 (WMI): watches Win32_USBControllerDevice instances being created and deleted.
    /// </summary>
    public class USBMonitor
    {
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        public void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            insertWatcher = StartWatcher("__InstanceCreationEvent", usbInsertHandler, withinInterval);
            removeWatcher = StartWatcher("__InstanceDeletionEvent", usbRemoveHandler, withinInterval);
        }

        private static ManagementEventWatcher StartWatcher(string eventClass, EventArrivedEventHandler handler, TimeSpan withinInterval)
        {
            // The WITHIN interval is how often WMI polls for these instance events, so a plug or
            // unplug can be reported up to that long after it happens.
            WqlEventQuery query = new WqlEventQuery(eventClass, withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'");
            ManagementEventWatcher watcher = new ManagementEventWatcher(query);
            // The handler is attached before Start so no event arrives unhandled.
            watcher.EventArrived += handler;
            watcher.Start();
            return watcher;
        }

        public void RemoveUSBEventWatcher()
        {
            // Null watchers are skipped, so calling this before AddUSBEventWatcher or a second
            // time does nothing.
            foreach (ManagementEventWatcher watcher in new ManagementEventWatcher[] { insertWatcher, removeWatcher })
            {
                if (watcher != null)
                {
                    watcher.Stop();
                    watcher.Dispose();
                }
            }
            insertWatcher = null;
            removeWatcher = null;
        }

        /// <summary>
        /// The event's target instance; an event without one gives an empty array, never null.
        /// </summary>
        public static USBControllerDevice[] WhoUSBControllerDevice(EventArrivedEventArgs e)
        {
            // TargetInstance is the Win32_USBControllerDevice object that was created or deleted.
            ManagementBaseObject target = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (target == null || target["Dependent"] == null)
            {
                return new USBControllerDevice[0];
            }
            USBControllerDevice device = new USBControllerDevice();
            device.Dependent = target["Dependent"].ToString();
            return new USBControllerDevice[] { device };
        }
    }
}
