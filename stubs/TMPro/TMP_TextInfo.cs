// Stand-in for TMPro.TMP_TextInfo (TextMeshPro): the laid-out character count, filled by TMP_Text.ForceMeshUpdate.
namespace TMPro
{
	[System.Serializable]
	public class TMP_TextInfo
	{
		public int characterCount;
	}
}
