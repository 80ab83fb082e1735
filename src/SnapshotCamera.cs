/*
 * After this camera renders, has the high-score snapshot copy its render texture.
 */
using UnityEngine;

public class SnapshotCamera : MonoBehaviour 
{
	[SerializeField]
	private HighScoreSnapshot highScoreSnapshot;

	void OnPostRender()
	{
		highScoreSnapshot.ProcessSnapshot();
	}
}
