/*
 * Keeps the application to one running instance. Run creates a named mutex; if the name already
 * exists, it brings another instance's main window to the front and asks this application to shut
 * down. The mutex object stays in a static field for the life of the process, so the name stays
 * open for later launches.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace PrebootManager
{
    public class SingleInstance
    {
        private static Mutex mutex;

        const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern int SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern int IsIconic(IntPtr hWnd);

        private static IntPtr GetCurrentInstanceWindowHandle()
        {
            IntPtr hWnd = IntPtr.Zero;
            Process process = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(process.ProcessName);

            foreach (Process _process in processes)
            {
                // Matches processes by name and skips this one. The first other instance with a
                // main window is chosen, and IntPtr.Zero is returned if none has a window.
                if (_process.Id != process.Id &&
                        _process.MainWindowHandle != IntPtr.Zero)
                {
                    hWnd = _process.MainWindowHandle;
                    break;
                }
            }
            return hWnd;
        }

        private static void SwitchToCurrentInstance()
        {
            IntPtr hWnd = GetCurrentInstanceWindowHandle();

            if (hWnd != IntPtr.Zero)
            {
                //Restore window if minimised
                if (IsIconic(hWnd) != 0)
                {
                    ShowWindow(hWnd, SW_RESTORE);
                }

                // Set foreground window.
                SetForegroundWindow(hWnd);
            }
        }

        public static bool Run()
        {
            // If we can't get a mutex
            if (IsAlreadyRunning())
            {
                // Switch user to the previous instance
                SwitchToCurrentInstance();

                // Shut down application.
                Application.Current.Shutdown();
                // The false return tells the caller that this instance is closing.
                return false;
            }
            return true;
        }
		
        private static bool IsAlreadyRunning()
        {
            Boolean onlyInstance = false;

            // onlyInstance is true only when this call created the mutex. Ownership is then
            // released at once, but the open handle keeps the named mutex in existence, so a later
            // launch gets false.
            mutex = new Mutex(true, @"DallaTro", out onlyInstance);
            if (onlyInstance)
            {
                mutex.ReleaseMutex();
            }

            return !onlyInstance;
        }
    }
}
