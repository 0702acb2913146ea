using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Small builders for scene objects. UI objects get a RectTransform and a position in screen
/// pixels (their parents sit at the origin with scale 1); world objects are in world units.
/// </summary>
public static class Make
{
	public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
	{
		return Place(new GameObject(name), parent, x, y);
	}

	public static GameObject Ui(string name, Transform parent, float x, float y, float w = 160f, float h = 50f)
	{
		GameObject go = Place(new GameObject(name, typeof(RectTransform)), parent, x, y);
		((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
		return go;
	}

	public static Text Text(string name, Transform parent, float x, float y, string text = "")
	{
		Text t = Ui(name, parent, x, y, 400f, 50f).AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static Button Button(string name, Transform parent, float x, float y, UnityAction onClick = null)
	{
		GameObject go = Ui(name, parent, x, y);
		go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		if (onClick != null) {
			b.onClick.AddListener(onClick);
		}
		return b;
	}

	public static GameObject Inactive(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	static GameObject Place(GameObject go, Transform parent, float x, float y)
	{
		if (parent != null) {
			go.transform.SetParent(parent, false);
		}
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}
}
