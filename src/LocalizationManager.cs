// The old UI's language: texts are picked by currentLanguage, and OnLanguageChanged tells the form hints to
// redo their text when the language control calls ChangeLanguage. The choice is kept in PlayerPrefs.
using System;
using UnityEngine;

public class LocalizationManager : SingletonMonoBehaviour<LocalizationManager>
{
    private const string LanguageKey = "Language";

    public CurrentLanguage currentLanguage = CurrentLanguage.English;
    public event Action<CurrentLanguage> OnLanguageChanged;

    protected override void Awake()
    {
        base.Awake();
        if (PlayerPrefs.HasKey(LanguageKey))
        {
            currentLanguage = (CurrentLanguage)PlayerPrefs.GetInt(LanguageKey);
        }
    }

    public void ChangeLanguage(CurrentLanguage language)
    {
        currentLanguage = language;
        PlayerPrefs.SetInt(LanguageKey, (int)language);
        OnLanguageChanged?.Invoke(language);
    }

    public string GetStringWithCurrentLanguage(string english, string turkish)
    {
        return currentLanguage == CurrentLanguage.Turkish ? turkish : english;
    }
}
