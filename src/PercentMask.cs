/*
 * Resizes the rect's width to a fraction of its starting width, with the height fixed at 40; for
 * example, 0.5 halves it.
 */
using UnityEngine;

public class PercentMask : MonoBehaviour {
    private const float HEIGHT = 40f;

    private RectTransform me;
    private float width;

    void Start() {
        me = transform as RectTransform;
        width = me.rect.width;
    }

    public void SetValue(float f) {
        me.sizeDelta = new Vector2(width * f, HEIGHT);
    }
}
