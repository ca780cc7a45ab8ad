// One hint or error text of the registration forms in both UI languages (filled in the inspector).
using System;

[Serializable]
public class LocalizedErrorMessage
{
    public string english;
    public string turkish;

    public string GetMessageWithcurrentLanguage(CurrentLanguage language)
    {
        return language == CurrentLanguage.Turkish ? turkish : english;
    }
}
