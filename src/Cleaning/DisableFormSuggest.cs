/*
 * Switches off Internet Explorer's saved form and password suggestions for the current user and
 * sets the domain-credentials flag under LocalMachine, each as a separate registry write wrapped
 * in its own try block, so a missing key or denied access in one write still lets the rest run.
 */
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
            // Each catch overwrites this, so only the most recent failure survives and earlier
            // ones are lost.
            Exception ex = null;

            try
            {
                // OpenSubKey returns null when the key is missing, so SetValue then throws
                // NullReferenceException, which is recorded like any other failure.
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                regkey.SetValue("FormSuggest Passwords", "no");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                regkey.SetValue("Use FormSuggest", "no");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                regkey.SetValue("Use FormSuggest", "0");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            // Same key and value as the block above, so this write changes nothing once that one
            // has succeeded.
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                regkey.SetValue("Use FormSuggest", "0");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }
            try
            {
                // Writes 1 under LocalMachine, so Windows keeps no domain credentials; this needs
                // administrator rights like the other writes to that hive.
                regkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa", true);
                regkey.SetValue("DisableDomainCreds", "1");
                regkey.Close();
            }
            catch (Exception e)
            {
                ex = e;
            }

            // When every write succeeds, ex stays null and the method returns normally.
            if (ex != null)
                throw ex;
        }
    }
}
