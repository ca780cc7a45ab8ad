// UserManager imports this class with `using static`; no member of it is used anywhere.
public static class SaveUserProjectStats
{
}
