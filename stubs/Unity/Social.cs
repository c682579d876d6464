// Stands in for the Unity engine: Social and UnityEngine.SocialPlatforms (a local platform whose user is not signed in).

namespace UnityEngine
{
	using System;
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static ISocialPlatform s_Active;
		/// <summary>
		/// The default is always the Local platform, created on first read; Unity picks Game Center
		/// on iOS and Local elsewhere.
		/// </summary>
		public static ISocialPlatform Active { get { return s_Active ?? (s_Active = new SocialPlatforms.Local()); } set { s_Active = value; } }
		public static ILocalUser localUser { get { return Active.localUser; } }
	}
}

namespace UnityEngine.SocialPlatforms
{
	using System;
	using UnityEngine.SocialPlatforms;
	using Object = UnityEngine.Object;

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ShowAchievementsUI();
	}

	public class UserProfile : IUserProfile
	{
		protected string m_UserName = "Uninitialized", m_ID = "0";
		public string userName { get { return m_UserName; } }
		public string id { get { return m_ID; } }
		public Texture2D image { get { return null; } }
	}

	// With no platform service, sign-in fails and the friend list stays empty.
	public class LocalUser : UserProfile, ILocalUser
	{
		IUserProfile[] m_Friends = new IUserProfile[0];
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
		public IUserProfile[] friends { get { return m_Friends; } }
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }
	}

	public class Local : ISocialPlatform
	{
		readonly LocalUser m_User = new LocalUser();
		public ILocalUser localUser { get { return m_User; } }
		public void ShowAchievementsUI() { }
		public override string ToString() { return "UnityEngine.SocialPlatforms.Local"; }
	}
}
