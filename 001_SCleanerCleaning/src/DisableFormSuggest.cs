using System;
using Microsoft.Win32;

namespace SCleaner.Cleaning
{
    public class DisableFormSuggest : CleanTask
    {
        protected override void DoTask()
        {
            // Mirror of EnableFormSuggest with the opposite values; every write is tried before
            // the last error is rethrown.
            CallCleanEvent(CleanTaskInfo.FormSuggestDisable);
            RegistryKey regkey = null;
            Exception ex = null;

            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                regkey.SetValue("FormSuggest Passwords", "no");
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                regkey.SetValue("Use FormSuggest", "no");
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                regkey.SetValue("Use FormSuggest", "0");
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                regkey.SetValue("Use FormSuggest", "0");
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                // Writes 0 under LocalMachine, which needs administrator rights like the other
                // writes to that hive.
                regkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa", true);
                regkey.SetValue("DisableDomainCreds", "0");
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (ex != null)
                throw ex;
        }
    }
}
