/*
 * A component with empty Start and Update methods; it does no work.
 */
using UnityEngine;

public class Log : MonoBehaviour 
{    	
	void Start ()
	{
	}
	
	void Update () 
	{
    }
}
