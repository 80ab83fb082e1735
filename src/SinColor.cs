/*
 * Each frame, tints every Text and Image on this GameObject with a color that swings between
 * colorA and colorB; ChangeColors replaces both endpoints.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinColor : MonoBehaviour
{
	[SerializeField]
	private Color colorA;
	[SerializeField]
	private Color colorB;
	[SerializeField]
	private float speed;

	void Update()
	{
		foreach(Text t in GetComponents<Text>())
			t.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1f) * 0.5f);

		foreach(Image i in GetComponents<Image>())
			i.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1f) * 0.5f);
	}

	public void ChangeColors(Color a, Color b)
	{
		colorA = a;
		colorB = b;
	}
}
