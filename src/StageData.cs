/*
 * Editor-creatable asset that pairs a stage's invader descriptions with its defender entries.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Stage Data", 
    order=100)]
public class StageData : ScriptableObject {
    public UnitDesc[] invaders;
    public UnitPt[] defenders;
}
