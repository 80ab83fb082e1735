/*
 * After this camera renders, has the share snapshot copy its render texture.
 */
using UnityEngine;

public class SnapshotShareCamera : MonoBehaviour 
{
	[SerializeField]
	private ShareSnapshot shareSnapshot;

	void OnPostRender()
	{
		shareSnapshot.ProcessSnapshot();
	}
}
