/*
 * Once at start, snaps the object's local x to the world x of the screen's left edge, plus margin.
 */
using UnityEngine;

public class Align : MonoBehaviour
{
    public float margin = 0f;
    void Start()
    {
        Camera c = Camera.main;
        Vector3 xy = c.ScreenToWorldPoint(Vector3.zero);
        Vector3 pos = transform.localPosition;
        pos.x = xy.x + margin;
        transform.localPosition = pos;
    }
}
