/*
 * Contract for a community platform: setup, teardown, a session token and a game id.
 */
namespace MelbeVik.API
{
	internal interface ICommunityAPI
	{
		string CommunityID { get; }
		bool PreGraphicsInit();
		void Free();
		string GetSessionToken();
		string GetUserGameId();
	}
}
