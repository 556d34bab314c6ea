// Stand-in for VoxelBusters.Utility's string extensions (Cross Platform Native Plugins): a printable form of a possibly null string.
namespace VoxelBusters.Utility
{
	public static class StringExtensions
	{
		public static string GetPrintableString(this string _string) { return _string ?? "NULL"; }
	}
}
