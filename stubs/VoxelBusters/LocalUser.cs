// Stand-in for VoxelBusters.NativePlugins.LocalUser (Cross Platform Native Plugins): the device's player; sign-in and sign-out succeed.
using System;

namespace VoxelBusters.NativePlugins
{
	public class LocalUser
	{
		public string Identifier { get; } = "local-player";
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
