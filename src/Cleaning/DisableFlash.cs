/*
 * Writes the string "1" to the Compatibility Flags value of one Internet Explorer ActiveX
 * compatibility key under HKEY_LOCAL_MACHINE; failures propagate to StartTask's caller.
 */
using System;
using Microsoft.Win32;

namespace SCleaner.Cleaning
{
    public class DisableFlash : CleanTask
    {
        protected override void DoTask()
        {
            CallCleanEvent(CleanTaskInfo.FlashDisable);
            RegistryKey regkey = null;
            regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\ActiveX Compatibility\{D27CDB6E-AE6D-11cf-96B8-444553540000}", true);
            regkey.SetValue("Compatibility Flags", "1");
            regkey.Close();
        }
    }
}
