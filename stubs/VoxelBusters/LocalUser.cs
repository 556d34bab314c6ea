// Stand-in for VoxelBusters.NativePlugins.LocalUser (Cross Platform Native Plugins): the device's player, the user GAME_SERVICES_USER names (default "local-player"); sign-in and sign-out succeed.
using System;

namespace VoxelBusters.NativePlugins
{
	public class LocalUser
	{
		public string Identifier { get { string user = Environment.GetEnvironmentVariable("GAME_SERVICES_USER"); return string.IsNullOrEmpty(user) ? "local-player" : user; } }
		public string Name { get; } = "Player";
		public bool IsAuthenticated { get; private set; }

		public void Authenticate(Action<bool, string> _onCompletion)
		{
			IsAuthenticated = true;
			_onCompletion?.Invoke(true, null);
		}

		public void SignOut(Action<bool, string> _onCompletion)
		{
			IsAuthenticated = false;
			_onCompletion?.Invoke(true, null);
		}

		public override string ToString() { return "[LocalUser: Identifier=" + Identifier + ", Name=" + Name + ", IsAuthenticated=" + IsAuthenticated + "]"; }
	}
}
