using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Floating numbers (the gold of a collected coin): each rises from its spot and fades out, then goes back
/// to the pool.
/// </summary>
public class FadingTextQueue : Singleton<FadingTextQueue>
{
	public float riseDistance = 1f;

	private Queue<tk2dTextMesh> pool = new Queue<tk2dTextMesh>();

	/// <summary>
	/// Shows amount at position in the font and color, at scale, fading over its last fadeTime of
	/// lifeTime seconds.
	/// </summary>
	public static void ShowText(double amount, Vector3 position, GHtk2dFont font, Color color, float scale, float fadeTime, float lifeTime)
	{
		Singleton<FadingTextQueue>.instance.Show(GHTool.ShowDoubleInShortString(amount), position, font, color, scale, fadeTime, lifeTime);
	}

	private void Show(string text, Vector3 position, GHtk2dFont font, Color color, float scale, float fadeTime, float lifeTime)
	{
		tk2dTextMesh textMesh;
		if (pool.Count > 0) {
			textMesh = pool.Dequeue();
		}
		else {
			GameObject go = new GameObject("FadingText");
			go.transform.SetParent(transform, false);
			textMesh = go.AddComponent<tk2dTextMesh>();
		}
		textMesh.gameObject.name = "FadingText" + font;
		textMesh.text = text;
		textMesh.color = color;
		textMesh.transform.localScale = Vector3.one * scale;
		textMesh.transform.localPosition = position;
		textMesh.gameObject.SetActive(true);
		StartCoroutine(RiseAndFade(textMesh, color, fadeTime, lifeTime));
	}

	private IEnumerator RiseAndFade(tk2dTextMesh textMesh, Color color, float fadeTime, float lifeTime)
	{
		Vector3 startPos = textMesh.transform.localPosition;
		float time = 0f;
		while (time < lifeTime) {
			textMesh.transform.localPosition = startPos + Vector3.up * riseDistance * (time / lifeTime);
			float fade = fadeTime > 0f ? Mathf.Clamp01((lifeTime - time) / fadeTime) : 1f;
			textMesh.color = new Color(color.r, color.g, color.b, color.a * fade);
			yield return null;
			time += Time.deltaTime;
		}
		textMesh.gameObject.SetActive(false);
		pool.Enqueue(textMesh);
	}
}
