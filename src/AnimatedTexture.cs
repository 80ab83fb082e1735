using UnityEngine;

/// <summary>
/// Steps through a grid of sprite frames at framesPerSecond and also scrolls horizontally over
/// time.
/// </summary>
public class AnimatedTexture : MonoBehaviour
{
    [SerializeField]
	private Transform scaleObject;
	[SerializeField]
	private int uvAnimationTileX = 2; //Here you can place the number of columns of your sheet.
    [SerializeField]
    private int uvAnimationTileY = 2; //Here you can place the number of rows of your sheet.
    [SerializeField]
    private float scrollSpeed = 1f;

	private float framesPerSecond = 30f; //Just set the speed of the animation.

	void Update()
	{
        int frame = (int)(Time.time * framesPerSecond);
        // With a 2x2 sheet the frames cycle 0..3. Frame 3 has u index 1 and v index 1.
        frame = frame % (uvAnimationTileX * uvAnimationTileY);
        Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        float scale = scaleObject.transform.localScale.x;
        int uIndex = frame % uvAnimationTileX;
        int vIndex = frame / uvAnimationTileX;

        // V is counted from the top, so frame 0 has an offset y of 1 - 0.5 = 0.5 on a 2-row sheet.
        Vector2 offset = new Vector2(uIndex * size.x + Time.time * scrollSpeed, 1.0f - size.y - vIndex * size.y);

        // Horizontal tiling follows the x scale of scaleObject, so the texture repeats rather than
        // stretching.
        Vector2 scaleOffset = new Vector2(size.x * scale, size.y);

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", scaleOffset);
    }
}
