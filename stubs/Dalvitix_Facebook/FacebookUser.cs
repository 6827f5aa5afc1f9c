// Stand-in for the Dalvitix Facebook library: a Facebook user as the game keeps it in its friend data.
namespace Dalvitix_Facebook.Utils
{
	public class FacebookUser
	{
		public string Id { get; private set; }
		public string Name { get; private set; }
		public string PictureUrl { get; private set; }

		public FacebookUser(string id, string name, string pictureUrl)
		{
			Id = id;
			Name = name;
			PictureUrl = pictureUrl;
		}
	}
}
