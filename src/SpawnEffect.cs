/*
 * Spawns a burst of copies of an effect prefab when it starts, each randomly offset and tilted by
 * a small amount, parented to this object and destroyed after a fixed time.
 */
using UnityEngine;

public class SpawnEffect : AttackEffect {
    public Transform preEffect;

    public int numSpawn = 1;

    public float duration = 0.5f;

    public float posRange = 0.05f;

    public float rotRange = 0.01f;

    void Start() {
        Play();
    }

    public override void Play() {
        for (int i=0; i<numSpawn; i++) {
            Vector3 pos = transform.position;
            pos.x += Random.Range(-posRange, posRange);
            pos.y += Random.Range(-posRange, posRange);
            Transform copy = Instantiate(preEffect, pos, transform.rotation);
            copy.SetParent(transform);
            copy.Rotate(new Vector3(0.0f, 0.0f, Random.Range(-rotRange, rotRange)));
            Destroy(copy.gameObject, duration);
        }
    }
}
