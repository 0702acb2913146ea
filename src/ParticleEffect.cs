/*
 * Plays the ParticleSystem, cached in Start, when the effect's Play is called.
 */
using UnityEngine;

public class ParticleEffect : AttackEffect {
    private ParticleSystem ps;

    void Start() {
        ps = GetComponent<ParticleSystem>();
    }

    public override void Play() {
        ps.Play();
    }
}
