// A registration form field that RegistrationValidation checks before registering and clears afterwards.
public interface IValidatables
{
    bool isValid { get; set; }
    bool IsValid();
    void ResetValidatable();
}
