/*
 * Turns on Internet Explorer form and password suggestion settings for the current user and sets
 * DisableDomainCreds to "0" under the machine's Lsa key. Each registry write sits in its own try
 * block, so one failure does not stop the rest. After all five run, the last exception caught, if
 * any, is rethrown.
 */
using System;
using Microsoft.Win32;

namespace SCleaner.Cleaning
{
    public class EnableFormSuggest : CleanTask
    {
        protected override void DoTask()
        {
            CallCleanEvent(CleanTaskInfo.FormSuggestEnable);
            RegistryKey regkey = null;
            // Holds only the most recent failure; earlier ones are overwritten.
            Exception ex = null;

            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                regkey.SetValue("FormSuggest Passwords", "yes");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                regkey.SetValue("Use FormSuggest", "yes");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                regkey.SetValue("Use FormSuggest", "1");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                regkey.SetValue("Use FormSuggest", "1");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                // Writing under HKEY_LOCAL_MACHINE needs administrative rights; without them only
                // this step fails and its exception is the one rethrown below.
                regkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa", true);
                regkey.SetValue("DisableDomainCreds", "0");
                regkey.Close();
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
