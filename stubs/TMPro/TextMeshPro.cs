// Stand-in for TMPro.TextMeshPro (TextMeshPro): world-space text; all state is in TMP_Text.
namespace TMPro
{
	public class TextMeshPro : TMP_Text { }
}
