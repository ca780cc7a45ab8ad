// The kind of the signed-in user: a guest keeps projects on this device, a registered user on the server,
// a viewer only looks (no saving, no edit mode).
public enum UserType
{
    Guest,
    Registered,
    Viewer
}
