// Stand-in for UnityEngine.TextAsset (Unity engine): a text file loaded by Resources.Load.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data;
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
	}
}
