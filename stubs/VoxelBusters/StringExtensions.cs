// Stand-in for Cross Platform Native Plugins' string extension GetPrintableString (callers reach it through VoxelBusters.NativePlugins): a printable form of a possibly null string.
namespace VoxelBusters.NativePlugins
{
	public static class StringExtensions
	{
		public static string GetPrintableString(this string _string) { return _string ?? "NULL"; }
	}
}
