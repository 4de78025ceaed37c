/// <summary>
/// Where a social sign-in stands.
/// </summary>
public enum LoginStatus
{
	NotLoggedIn,
	LoggingIn,
	LoggedIn,
	Failed
}
