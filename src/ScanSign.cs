/*
 * Shows an empty mark, a "?" in one colour for available, or a "!" in another for found. Awake
 * caches the Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScanSign : MonoBehaviour {
    private Text txt;

    void Awake() {
        txt = GetComponent<Text>();
    }

    public void Reset() {
        txt.text = string.Empty;
    }

    public void SetAvailable() {
        txt.text = "?";
        txt.color = new Color(19f / 255, 130f / 255, 255f / 255);
    }

    public void SetFound() {
        txt.text = "!";
        txt.color = new Color(0f, 165f / 255, 0f);
    }
}
