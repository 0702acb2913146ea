/*
 * Flies in a straight line from its spawn point to where the target stood at Start, rotated to
 * face it, without homing. Arriving without a hit calls Done(false), which destroys it. Touching
 * the intended target hands the hit to that unit's OnAttacked, and a true result calls Done(true).
 */
using UnityEngine;

public class Projectile : MonoBehaviour {
    public GameObject target;
    public Unit attacker;
    public Unit.AttackAttributes attackAttributes;
    public float speed = 4f;
    public bool destroyOnHit = true;

    protected Vector3 posToGo;
    protected Vector3 posLine;

    protected virtual void Start() {
        posToGo = target.transform.localPosition;
        FaceTo(posToGo);
        posToGo.z -= 0.001f; // lower than target's
        posLine = transform.localPosition;
        // posLine keeps a fixed z, so MoveTowards advances only in x and y. Move writes y into z
        // for display until arrival.
        posLine.z = posToGo.z;
    }

    void Update() {
        if (Move()) {
            Done(false);
        }
    }

    public virtual void Done(bool hit) {
        if (!hit || destroyOnHit) {
            Destroy(gameObject);
        }
    }

    protected virtual void FaceTo(Vector3 lp) {
        Vector3 diff = lp - transform.localPosition;
        if (diff != Vector3.zero) {
            float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
    }

    /// <summary>
    /// @return true if arrived; false if moving
    /// </summary>
    protected virtual bool Move() {
        posLine = Vector3.MoveTowards(posLine, posToGo, Time.deltaTime * speed);
        if (posLine == posToGo) {
            transform.localPosition = posToGo;
            return true;
        }
        Vector3 lp = posLine;
        lp.z = lp.y;
        transform.localPosition = lp;
        return false;
    }

    void OnTriggerEnter2D(Collider2D other) {
        Unit unit = other.GetComponent<Unit>();
        if (unit != null && target == unit.gameObject) {
            // clear
            target = null;
            if (unit.OnAttacked(attacker, this)) {
                Done(true);
            }
        }
    }
}
