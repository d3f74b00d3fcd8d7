/*
 * Tracks the chosen language in the list and applies it on continue. Start maps each child item by
 * language and selects either the profile's language or, when unset, the device default. That
 * item's broadcast can then update _curSelectedLanguage through OnLanguageItemClicked.
 */
using UnityEngine;
using System.Collections.Generic;
using EB.Sequence;

public class SelectLanguageUI : MonoBehaviour
{
    private EB.Language _curSelectedLanguage = EB.Language.ENGLISH_US;
    private Dictionary<EB.Language, LanguageItem> _languageItemList = new Dictionary<EB.Language, LanguageItem>();

    void Start()
    {
        LanguageItem[] liArray = gameObject.GetComponentsInChildren<LanguageItem>();
        foreach (LanguageItem li in liArray)
        {
            // An item that shares a language overwrites the earlier one. The indexer below throws
            // if no item exists for the starting language.
            _languageItemList[li._language] = li;
        }

        EB.Language language = (Profile.Instance.Language == EB.Language.UNSELECTED) ? EB.Version.GetDefaultLanguageFromLanguageCode() : Profile.Instance.Language;
        
        _languageItemList[language].Select();
    }

    private void OnContinue()
    {
        // A change reloads localisation and NameDB. A first-ever choice fires the sequence event,
        // while changing an existing language closes all screens and reloads the main scene.
        if (Profile.Instance.Language != _curSelectedLanguage)
        {
            EB.Language prevLanguage = Profile.Instance.Language;
            Profile.Instance.Language = _curSelectedLanguage;
            EB.Localizer.Clear();
            EB.Localizer.LoadAllFromResources(_curSelectedLanguage, true);

            NameDB.Initialize();

            if (prevLanguage == EB.Language.UNSELECTED)
            {
                EB.Sequence.Component.Activate(this.gameObject, "OnLanguageSelected", typeof(SequenceEvent_GameEvent));
            }
            else
            {
                ScreenManager.Instance.CloseAllScreens();
                Setup.Instance.LoadMainScene();
            }
        }
        else
        {
            // When the choice is unchanged, fire the event and close the top screen only if an
            // OptionsUI screen exists.
            EB.Sequence.Component.Activate(this.gameObject, "OnLanguageSelected", typeof(SequenceEvent_GameEvent));

            if (ScreenManager.Instance.GetScreen("OptionsUI") != null)
            {
                ScreenManager.Instance.CloseScreen();
            }
        }
    }

    private void OnBackClicked()
    {
        ScreenManager.Instance.CloseScreen();
    }

    private void OnLanguageItemClicked(EB.Language selectedLanguage)
    {
        EB.Debug.Log("New Language Selected: " + selectedLanguage);
        _curSelectedLanguage = selectedLanguage;
    }
}
