/*
 * Holds an inspector-assigned Animator array, reachable through a lazily found static Instance.
 */
using UnityEngine;

public class CharacterManager : MonoBehaviour 
{
	public Animator[] animators;
	static CharacterManager instance;

    public static CharacterManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<CharacterManager>();
            }

            return instance;
        }
    }
}
