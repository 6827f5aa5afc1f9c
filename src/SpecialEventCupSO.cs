/*
 * Asset holding a cup type name, its 3D cup prefabs, a UI cup prefab, and a start position and
 * direction for tokens; it can look up the prefab that matches a cup type.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[CreateAssetMenu(fileName = "SpecialEventCup", menuName = "SpecialEventCup", order = 2000)]
public class SpecialEventCupSO : ScriptableObject {
	public string CupType;
	public List<Cup3D> CupPrefabs;
	public CupSprite CupUIPrefab;

	public Vector3 tokensStartPos;
	public Vector3 tokensStartDirection;

	public override string ToString() {
		StringBuilder result = new StringBuilder();
		result.Append(CupType);
		result.Append(": ");
		result.Append(CupPrefabs.Count);
		return result.ToString();
	}

	public Cup3D GetCupPrefabByCupType(SpecialEventCup cupType) {
		// A linear scan returns the first prefab whose CupType matches, or null when none does, so
		// callers must check the result.
		foreach (var cup in CupPrefabs) {
			if (cup.CupType == cupType) {
				return cup;
			}
		}
		return null;
	}
}
