/*
 * Holds NNTP credentials and, on DoAuthentication, sends AUTHINFO commands through a given client,
 * reading one reply after each send.
 */
namespace DormeFen.NNTP
{
	using System;
	
	[ Serializable ]
	public sealed class NewsAuthentication
	{
		string UserName, Password, Challenge;
		AuthenticationType AuthType;

		/// <summary>
		/// With empty credentials and type None, DoAuthentication sends nothing.
		/// </summary>
		public NewsAuthentication()
		{
			UserName  = "";
			Password  = "";
			Challenge = "";
			AuthType  = AuthenticationType.None;
		}

		public NewsAuthentication( string user, string pass, AuthenticationType atype)
		{
			UserName  = user;
			Password  = pass;
			Challenge = "";
			AuthType  = atype;
		}

		public string ChallengeString 
		{
			set {
				Challenge = value;
			}
		}
	

		/// <summary>
		/// None and Generic send nothing; Plain and Simple each send two commands and gather the
		/// replies into a local string that is not returned.
		/// </summary>
		public void DoAuthentication( NNTPClient client )
		{

			switch ( AuthType ) {
				case AuthenticationType.None:
					break;

				case AuthenticationType.Plain:
					string returnMessage="";

					// USER must come before PASS, and each reply is read before the next command
					// is sent.
					returnMessage += client.sendMessage( "AUTHINFO USER " + UserName  );	
					returnMessage += client.getMessage();


					returnMessage += client.sendMessage( "AUTHINFO PASS " + Password  );	
					returnMessage += client.getMessage();
					break;

				case AuthenticationType.Simple:
					string returnMessage2="";

					returnMessage2 += client.sendMessage( "AUTHINFO SIMPLE" );	
					returnMessage2 += client.getMessage();

					// Name and password share one line, split by a space, so a space inside either
					// would shift the fields.
					returnMessage2 += client.sendMessage( UserName + " " + Password  );	
					returnMessage2 += client.getMessage();
					break;

				case AuthenticationType.Generic:
					break;
			}

			return;	
		}

	}
}
