/*
 * Frees physical memory in one pass. It reads total and available RAM, asks Windows to run idle
 * tasks and trims each process's working set. It then allocates string blocks until their combined
 * size reaches the available-bytes figure, releases them, and flushes the DNS cache. Progress goes
 * out through CleanMemoryEvent, each report followed by Application.DoEvents. The byte counts live
 * in instance fields shared by OptimizeAndCleanMemory and the helpers, so GetRAMInfo and
 * GetTotalRAM must run before GetMemoryStatus, and Stop's flag is checked by the fill loop, the
 * release loop and GetMemoryStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SCleaner.Helper;

namespace SCleaner.Cleaning
{
    public class CleanMemory
    {
        /// <summary>
        /// Arguments are whole megabytes: total RAM, free RAM, bytes filled so far and bytes
        /// released so far, the last two divided by 1024 twice and truncated.
        /// </summary>
        public delegate void CleanMemoryEventHandler(int TotalMemoryMB, int FreeMemoryMB, int OptimizedMemoryMB, int CleanedMemoryMB);
        public event CleanMemoryEventHandler CleanMemoryEvent;
        protected void CallCleanMemoryEvent(int TotalMemoryMB, int FreeMemoryMB, int OptimizedMemoryMB, int CleanedMemoryMB)
        {
            if (CleanMemoryEvent != null)
                CleanMemoryEvent(TotalMemoryMB, FreeMemoryMB, OptimizedMemoryMB, CleanedMemoryMB);
        }

        /// <summary>
        /// _dblTotalMemory and _dblAvailableMemory hold megabytes set by GetMemoryStatus;
        /// _dblAvailableBytes and _dbltotal hold raw byte counts; _dblOptimizedMemory and
        /// _dblCleanedMemory accumulate bytes in the fill and release loops.
        /// </summary>
        private double _dblTotalMemory;
        private double _dblCleanedMemory;
        private double _dblOptimizedMemory;
        private double _dblAvailableBytes;
        private double _dbltotal = 0;
        private double _dblAvailableMemory;
        /// <summary>
        /// Set by Stop and never cleared, so after one Stop every later run on this instance skips
        /// the fill and release work.
        /// </summary>
        private bool _bBreak = false;

        /// <summary>
        /// Replaced on each run by 32 pages, e.g. 4096-byte pages give 131072 bytes per block.
        /// </summary>
        private int BLOCK_SIZE = 65536;

        /// <summary>
        /// Sequential layout matches the Win32 SYSTEM_INFO structure so GetSystemInfo can fill it
        /// in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_INFO 
        {
            public uint dwOemId;
            public uint dwPageSize;
            public UIntPtr lpMinimumApplicationAddress;
            public UIntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public uint dwProcessorLevel;
            public uint dwProcessorRevision;
        }

        /// <summary>
        /// Passing -1 for both sizes asks Windows to remove as many pages as possible from that
        /// process's working set.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int SetProcessWorkingSetSize
            (IntPtr hProcess,int dwMinimumWorkingSetSize, 
            int dwMaximumWorkingSetSize);

        [DllImport("kernel32")]
        private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

        public void Stop()
        {
            _bBreak = true;
        }

        public void OptimizeAndCleanMemory(NotifyIcon notifyIcon)
        {
            SYSTEM_INFO SI = new SYSTEM_INFO();
            GetSystemInfo(ref SI);
            if ((SI.dwPageSize >= 0))
            {
                BLOCK_SIZE = (int)SI.dwPageSize;
                BLOCK_SIZE *= 32;
            }
            // Only a 32-bit process on 64-bit Windows shows the balloon; the cleaning runs in
            // every case.
            if (SystemEnvironment.Is64BitOperatingSystem() == true)
            {
                if (!SystemEnvironment.Is64BitProcess())
                {
                    if (notifyIcon != null)
                    {
                        notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                        notifyIcon.BalloonTipTitle = SCleanerController.txt.s(0);
                        notifyIcon.BalloonTipText = SCleanerController.txt.s(13);
                        notifyIcon.ShowBalloonTip(30000);
                    }
                }
            }

            try
            {
                // Both byte counts are read once here; later GetMemoryStatus calls only convert
                // these same values, so the reported free figure stays fixed during the run.
                GetRAMInfo(ref _dblAvailableBytes);
                GetTotalRAM(ref _dbltotal);
                GetMemoryStatus();
                CallCleanMemoryEvent((int)_dblTotalMemory, (int)_dblAvailableMemory, (int)(_dblOptimizedMemory / 1024 / 1024), (int)(_dblCleanedMemory / 1024 / 1024));
                Application.DoEvents();

                try
                {
                    // The idle-task process is started and not waited for, and Dispose only
                    // releases the Process object; a failure to start is ignored.
                    System.Diagnostics.Process pr = new System.Diagnostics.Process();
                    pr.StartInfo.FileName = "rundll32.exe";
                    pr.StartInfo.Arguments = "advapi32.dll,ProcessIdleTasks";
                    pr.Start();
                    pr.Dispose();
                }
                catch (Exception)
                {
                }

                int i = 0;
                List<string> MemoryHolder = new List<string>();
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Opening a handle to a protected or exited process can throw; the empty catch
                    // skips that process and Dispose still runs for it.
                    Process[] processes = Process.GetProcesses();
                    foreach (Process p in processes)
                    {
                        try
                        {
                            SetProcessWorkingSetSize(p.Handle, -1, -1);
                        }
                        catch
                        {
                        }
                        p.Dispose();
                    }
                }
                int CounterInitial = 0;
                // This is used as a flag to detect, when we are low on memory
                // and should stop the initial filling of MemoryHolder.
                Boolean LowOnMemory = true;
                String InitialBlockFill = null;
                String InitialBlockFlush = null;

                // These strings are BLOCK_SIZE characters, twice the byte size of the blocks added
                // in the loop, and are created once and only assigned into slots during release.
                InitialBlockFill = new String('ÿ', BLOCK_SIZE);
                InitialBlockFlush = new String('\0', BLOCK_SIZE);
                _dblOptimizedMemory = 0.00;

                // Ends on Stop, when an allocation throws, or once the filled bytes reach the
                // available-bytes snapshot; if that snapshot is 0 after a failed counter read, one
                // block is added and the loop ends.
                while (LowOnMemory)
                {
                    if (_bBreak)
                    {
                        break;
                    }
                    GetMemoryStatus();
                    try
                    {
                        // .NET strings hold two bytes per character, so a block of BLOCK_SIZE
                        // bytes, as the counters add, is half as many characters.
                        MemoryHolder.Add(new String('ÿ', BLOCK_SIZE / sizeof(char)));
                        _dblOptimizedMemory = _dblOptimizedMemory + BLOCK_SIZE;
                        CounterInitial++;

                    }
                    catch
                    {
                        GC.Collect();
                        break;
                    }
                    if (_dblOptimizedMemory >= _dblAvailableBytes)
                    {
                        break;
                    }
                    // Reports every 32 blocks, e.g. 32 × 131072 bytes = 4 MB between updates with
                    // 4096-byte pages.
                    if (CounterInitial % 32 == 0)
                    {
                        CallCleanMemoryEvent((int)_dblTotalMemory, (int)_dblAvailableMemory, (int)(_dblOptimizedMemory / 1024 / 1024), (int)(_dblCleanedMemory / 1024 / 1024));
                        Application.DoEvents();
                    }
                }// while

                _dblCleanedMemory = 0.00;
                // Walks only the blocks actually added; after Stop the loop still counts but skips
                // every slot, so _dblCleanedMemory stops growing.
                for (i = 0; i < CounterInitial; i++)
                {
                    if (!_bBreak)
                    {
                        MemoryHolder[i] = InitialBlockFlush;
                        MemoryHolder[i] = InitialBlockFill;
                        MemoryHolder[i] = null;
                        _dblCleanedMemory = _dblCleanedMemory + BLOCK_SIZE;
                        if (i % 32 == 0)
                        {
                            CallCleanMemoryEvent((int)_dblTotalMemory, ((int)_dblAvailableMemory), (int)(_dblOptimizedMemory / 1024 / 1024), (int)(_dblCleanedMemory / 1024 / 1024));
                            Application.DoEvents();
                        }
                    }
                }
                MemoryHolder.Clear();
                MemoryHolder = null;

                GetMemoryStatus();
                CallCleanMemoryEvent((int)_dblTotalMemory, (int)_dblAvailableMemory, (int)(_dblOptimizedMemory / 1024 / 1024), (int)(_dblCleanedMemory / 1024 / 1024));
                Application.DoEvents();

                // Output is redirected but never read, and the process is not waited for.
                Process ipconfig = new Process();
                ipconfig.StartInfo.UseShellExecute = false;
                ipconfig.StartInfo.RedirectStandardOutput = true;
                ipconfig.StartInfo.FileName = "ipconfig";
                ipconfig.StartInfo.Arguments = "/flushdns";
                ipconfig.StartInfo.CreateNoWindow = true;
                ipconfig.Start();
                ipconfig.Dispose();

                GC.Collect();
            }
            catch (Exception ex)
            {
                // Any failure in the sequence above ends the run here, so the DNS flush and final
                // collection are skipped.
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace, SCleanerController.txt.s(0), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
        }

        private void GetMemoryStatus()
        {
            try
            {
                // Returns early after Stop, leaving the megabyte fields at their last values.
                if (_bBreak) return;
                double dblTotalPhysMemory = 0;
                double dblPercentRAMFreeActual = 0;

                // E.g. 8589934592 total bytes become 8192 MB.
                dblTotalPhysMemory = _dbltotal / 1024d / 1024d;
                _dblAvailableMemory = _dblAvailableBytes / 1024 / 1024;
                dblPercentRAMFreeActual = (int)Math.Floor(_dblAvailableMemory / dblTotalPhysMemory * 100);
                _dblTotalMemory = dblTotalPhysMemory;
            }
            catch (Exception)
            {
            }
        }

        private void GetTotalRAM(ref double dbltotal)
        {
            try
            {
                using (ManagementObjectSearcher ramSearcher = new ManagementObjectSearcher("SELECT totalphysicalmemory FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection ramCollection = ramSearcher.Get())
                {
                    long memSize = 0;

                    // If the query returns several rows, the last one's value wins; any WMI or
                    // parse failure leaves the total at 0.
                    foreach (ManagementObject ramObject in ramCollection)
                    {
                        memSize = long.Parse(ramObject["totalphysicalmemory"].ToString());
                    }
                    dbltotal = memSize;
                }
            }
            catch (Exception)
            {
                dbltotal = 0;
            }
        }

        public void GetRAMInfo(ref double dblAvail)
        {
            try
            {
                // Available Bytes is an instantaneous counter, so the first NextValue call already
                // gives a usable value; any failure yields 0.
                using (System.Diagnostics.PerformanceCounter availableBytesCounter = new System.Diagnostics.PerformanceCounter("Memory", "Available Bytes"))
                {
                    Int64 mem = Convert.ToInt64(availableBytesCounter.NextValue());
                    dblAvail = mem;
                }
            }
            catch
            {
                dblAvail = 0;
            }
        }
    }
}
