/// <summary>
/// An AlertPopup subclass that adds no members or behaviour.
/// </summary>
public class InvalidCredentialsPopup : AlertPopup {
}
