// Stand-in for DOTween Pro's DOTweenAnimation component (an inspector-set tween); the game only holds a reference to one.
using UnityEngine;

namespace DG.Tweening
{
	public class DOTweenAnimation : MonoBehaviour { }
}
