namespace SCleaner.Cleaning
{
    /// <summary>
    /// The steps the cleaning tasks report through CleanEvent.
    /// </summary>
    public enum CleanTaskInfo
    {
        CookiesIE,
        CookiesOpera,
        CookiesMozilla,
        CookiesChrome,
        FlashDisable,
        FlashEnable,
        FormSuggestDisable,
        FormSuggestEnable,
        Junk
    }

    public delegate void CleanEventHandler(CleanTaskInfo task);
}
