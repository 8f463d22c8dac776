namespace DormeFen.NNTP
{
	/// <summary>
	/// NewsAuthentication の認証方式
	/// </summary>
	public enum AuthenticationType
	{
		None,
		Plain,
		Simple,
		Generic
	}
}
