// Stand-in for TMPro.TMP_Text (TextMeshPro): text, colour/alpha, word wrapping and visible-character count kept as state; draws nothing.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		public virtual string text { get; set; } = "";

		public float alpha
		{
			get { return color.a; }
			set { Color c = color; c.a = value; color = c; }
		}

		public bool enableWordWrapping { get; set; } = true;

		public int maxVisibleCharacters { get; set; } = 99999;

		public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

		// Lays the text out now: the character count is the text without its rich-text tags.
		public void ForceMeshUpdate()
		{
			textInfo.characterCount = Regex.Replace(text ?? "", "<[^>]*>", "").Length;
		}
	}
}
