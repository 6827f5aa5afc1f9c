/*
 * A component with no behaviour that holds a list of materials for other code to read.
 */
using UnityEngine;
using System.Collections.Generic;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class MaterialHolder: MonoBehaviour
{
	public List<Material> Materials;
}
