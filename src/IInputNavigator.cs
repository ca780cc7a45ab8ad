// A keyboard (Tab) navigator of a form; UserProfileUIManager keeps them by navigatorID and enables one at a time.
public interface IInputNavigator
{
    string navigatorID { get; }
    void SetNavigatorID();
    void ResetNavigatorID();
    void EnableNavigator();
    void DisableNavigator();
}
