/*
 * Turns Flash back on in Internet Explorer by writing a compatibility flag under a LocalMachine
 * key.
 */
using System;
using Microsoft.Win32;

namespace SCleaner.Cleaning
{
    public class EnableFlash : CleanTask
    {
        protected override void DoTask()
        {
            // Same key as DisableFlash; writing "0" here reverses the "1" written there.
            CallCleanEvent(CleanTaskInfo.FlashEnable);
            RegistryKey regkey = null;
            // A missing key makes OpenSubKey return null, and SetValue then throws out of DoTask.
            regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\ActiveX Compatibility\{D27CDB6E-AE6D-11cf-96B8-444553540000}", true);
            regkey.SetValue("Compatibility Flags", "0");
            regkey.Close();
        }
    }
}
