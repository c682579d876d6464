// Stand-in for Prime31's Facebook plugin (FacebookCombo, FacebookAndroid, FacebookManager, Facebook graph calls): no session ever opens; logins, dialogs and graph calls fail.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum FacebookSessionLoginBehavior { SSOWithFallback, SSOOnly, SuppressSSO }

	public class FacebookManager : AbstractManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> shareDialogSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		internal static P31Error Unavailable(string what)
		{
			return new P31Error { message = "LoginCancelled: Facebook is not available (" + what + ")", domain = "Facebook", code = 1, userInfo = new Dictionary<string, object>() };
		}

		internal static void LoginFailed() { Later(() => { if (loginFailedEvent != null) loginFailedEvent(Unavailable("login")); }); }
		internal static void ShareFailed(string what) { Later(() => { if (shareDialogFailedEvent != null) shareDialogFailedEvent(Unavailable(what)); }); }
	}

	public static class FacebookAndroid
	{
		/// <summary>
		/// The behavior is ignored here; Prime31's FacebookAndroid passes it to the Facebook SDK
		/// for the logins that follow.
		/// </summary>
		public static void setSessionLoginBehavior(FacebookSessionLoginBehavior behavior) { }
	}

	public static class FacebookCombo
	{
		public static void init() { }
		public static bool isSessionValid() { return false; }
		public static void login() { FacebookManager.LoginFailed(); }
		public static void logout() { }
		public static void showFacebookShareDialog(Dictionary<string, object> parameters) { FacebookManager.ShareFailed("share dialog"); }
		public static void showAppInviteDialog(string appLinkUrl, string previewImageUrl) { FacebookManager.ShareFailed("app invite"); }
	}

	public class FacebookMeResult { public string id; }
	public class FacebookFriend { public string id; }
	public class FacebookFriendsResult { public List<FacebookFriend> data = new List<FacebookFriend>(); }

	/// <summary>Graph calls: without a session each answers with an error (or no picture).</summary>
	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();

		public void getMe(Action<string, FacebookMeResult> completionHandler) { AbstractManager.Later(() => { if (completionHandler != null) completionHandler("no valid session", null); }); }
		public void getFriends(Action<string, FacebookFriendsResult> completionHandler) { AbstractManager.Later(() => { if (completionHandler != null) completionHandler("no valid session", null); }); }
		public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler) { AbstractManager.Later(() => { if (completionHandler != null) completionHandler(null); }); }
	}

	public static class GoogleCloudMessaging
	{
		/// <summary>The messaging service is absent, so no registration id ever arrives.</summary>
		public static void register(string gcmSenderId) { }
	}

	public class GoogleCloudMessagingManager : AbstractManager
	{
		public static event Action<string> registrationSucceededEvent;
	}
}
