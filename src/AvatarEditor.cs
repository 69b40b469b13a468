/*
 * Component whose Start and Update are empty, so it does nothing at run time.
 */
using UnityEngine;


public class AvatarEditor : MonoBehaviour
{
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
