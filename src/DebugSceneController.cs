/*
 * Stress-tests rendering by spawning 1000 objects as canvas images, sprite renderers or mesh
 * instances, then drifting every child each frame. Each test first destroys the children under
 * both roots, and Escape returns to the home screen.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class DebugSceneController : MonoBehaviour
{
	public GameObject Main3D;
	public GameObject MainCanvas;
	public GameObject TestObject3D;
	public GameObject TestObjectUI;

	/// <summary>
	/// Up, down, right and left; child i moves along entry i mod 4.
	/// </summary>
	private Vector3[] directions = new Vector3[] {
		new Vector3(0,1,0),
		new Vector3(0,-1,0),
		new Vector3(1,0,0),
		new Vector3(-1,0,0),
	};

	void Update ()
	{
		int count = 0;
		foreach (Transform child in Main3D.transform)
		{
			// Speed is (i mod 17)/30 units per second, so child 0 and every 17th child stay still;
			// for example, child 5 moves down at 5/30 units per second.
			child.localPosition +=
				directions[count % directions.Length] * Time.deltaTime * ((count % 17) / 30f);
			count++;
		}
		count = 0;
		foreach (Transform child in MainCanvas.transform)
		{
			// Canvas children follow the same pattern scaled by 100, in line with their ±800 by
			// ±450 spawn range against ±5 by ±3 for the 3D root.
			child.localPosition +=
				directions[count % directions.Length] * Time.deltaTime * ((count % 17) / 30f) * 100;
			count++;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			GoBack();
		}
	}

	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	public void Cleanup ()
	{
		foreach (Transform child in Main3D.transform)
		{
			Destroy(child.gameObject);
		}
		foreach (Transform child in MainCanvas.transform)
		{
			Destroy(child.gameObject);
		}
	}

	public void TestCanvas ()
	{
		Cleanup();

		// Uses the first sprite found at this resource path; First throws if none are found.
		Sprite spr = Resources.LoadAll<Sprite>("Sprites/StarCards1").First();

		for (int i = 0; i < 1000; i++)
		{
			GameObject g = new GameObject();
			g.AddComponent<CanvasRenderer>();
			g.AddComponent<Image>().sprite = spr;
			g.transform.SetParent(MainCanvas.transform, false);
			g.transform.localPosition = new Vector3(
				UnityEngine.Random.Range(-800.0f, 800f),
				UnityEngine.Random.Range(-450.0f, 450.0f),
				0f);
			g.transform.localScale = UnityEngine.Random.Range(0.2f, 2f) * Vector3.one;
			// Every image gets a fixed 220 by 332 size, varied only by the random scale of 0.2 to
			// 2.
			g.GetComponent<RectTransform>().sizeDelta = new Vector2(220, 332);
		}
	}

	public void TestSprite ()
	{
		Cleanup();

		Sprite spr = Resources.LoadAll<Sprite>("Sprites/StarCards1").First();
		for (int i = 0; i < 1000; i++)
		{
			GameObject g = new GameObject();
			g.AddComponent<SpriteRenderer>().sprite = spr;

			g.transform.SetParent(Main3D.transform, false);
			g.transform.localPosition = new Vector3(
				UnityEngine.Random.Range(-5.0f, 5f),
				UnityEngine.Random.Range(-3f, 3.0f),
				UnityEngine.Random.Range(-1.0f, 1f));
			g.transform.localScale = UnityEngine.Random.Range(0.2f, 2f) * Vector3.one;
		}
	}

	public void Test3D ()
	{
		Cleanup();

		GameObject assetObject = Resources.Load<GameObject>("Meshes/card-demo");
		for (int i = 0; i < 1000; i++)
		{
			GameObject g = (GameObject)Instantiate(assetObject);
			g.transform.SetParent(Main3D.transform, false);
			g.transform.localPosition = new Vector3(
				UnityEngine.Random.Range(-5.0f, 5f),
				UnityEngine.Random.Range(-3f, 3.0f),
				UnityEngine.Random.Range(-1.0f, 1f));
			// Multiplies the prefab's own scale rather than replacing it as the other tests do.
			g.transform.localScale *= UnityEngine.Random.Range(0.1f, 1f);
		}
	}
}
