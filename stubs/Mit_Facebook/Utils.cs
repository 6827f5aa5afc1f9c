// Stand-in for the Mit Facebook library: its user, app request and picture helpers.
using System.Collections.Generic;

namespace Mit_Facebook.Utils
{
	public class FacebookUser : Dalvitix_Facebook.Utils.FacebookUser
	{
		public FacebookUser(string id, string name, string pictureUrl)
			: base(id, name, pictureUrl)
		{
		}
	}

	public class FacebookGiftObject
	{
		public string RequestId { get; private set; }
		public string FromUserId { get; private set; }
		public string FromUserName { get; private set; }

		public FacebookGiftObject(string requestId, string fromUserId, string fromUserName)
		{
			RequestId = requestId;
			FromUserId = fromUserId;
			FromUserName = fromUserName;
		}
	}

	public class FacebookAppRequestResponse
	{
		public List<string> invites = new List<string>();
		public List<FacebookGiftObject> gifts = new List<FacebookGiftObject>();
		public List<FacebookGiftObject> giftRequests = new List<FacebookGiftObject>();
	}

	public static class FacebookUtil
	{
		public static string GetGraphApiPictureUrl(string facebookId, int size)
		{
			return "https://graph.facebook.com/" + facebookId + "/picture?width=" + size + "&height=" + size;
		}
	}
}
