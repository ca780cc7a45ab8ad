// The languages the old UI is written in (LocalizationManager.GetStringWithCurrentLanguage takes English, Turkish).
public enum CurrentLanguage
{
    English,
    Turkish
}
