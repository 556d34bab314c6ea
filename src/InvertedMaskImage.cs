using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class InvertedMaskImage: Image
{
	/// <summary>
	/// Sets _StencilComp to NotEqual every time the material is fetched, overriding the comparison of
	/// the base material.
	/// </summary>
	public override Material materialForRendering
	{
		get{
			var material = base.materialForRendering;
			material.SetInt("_StencilComp", (int) CompareFunction.NotEqual);

			return material;
		}
	}
}
