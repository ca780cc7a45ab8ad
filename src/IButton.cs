// A uGUI button registered by its GameObject name in UserProfileUIManager.UIButtonsDictionary.
using System;
using UnityEngine.UI;

public interface IButton
{
    string buttonKeyIButton { get; set; }
    Button buttonIButton { get; set; }
    void NewListenerAdded(Action methodToCall);
}
