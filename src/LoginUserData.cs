/// <summary>
/// The signed-in account's id, name and e-mail, filled by PlayerSave.SetUserData.
/// </summary>
public struct LoginUserData
{
	public string userID;

	public string displayName;

	public string email;
}
