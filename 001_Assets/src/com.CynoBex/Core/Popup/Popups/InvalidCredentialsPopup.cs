/// <summary>Tells that the account's credentials were refused.</summary>
public class InvalidCredentialsPopup : AlertPopup {
}
