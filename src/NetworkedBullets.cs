/*
 * Component whose Start and Update methods are both empty.
 */
using UnityEngine;

public class NetworkedBullets : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
