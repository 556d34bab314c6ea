/*
 * Empty component that requires an Enemy on the same GameObject.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(Enemy))]
public class EnemyPathTool : MonoBehaviour {

}
