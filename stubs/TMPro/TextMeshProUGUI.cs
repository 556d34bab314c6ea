// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro): UI text; all state is in TMP_Text.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text { }
}
