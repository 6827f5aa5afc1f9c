/*
 * Plain data holder that pairs a main GameObject with lists of alternative, related, needed,
 * excluded and material-sharing objects; it has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterCustomizationModelInGame
{
    public GameObject GO;
    public List<GameObjectsRelation> alternativeGO;
    public List<GameObject> relatedGOs;
    public List<List<GameObject>> neededGOs;
    public List<List<GameObject>> excludedGOs;
    public List<GameObject> runtimeMaterialSharingGOs;

    public class GameObjectsRelation
    {
        public bool conditionsAreInOR;
        public List<GameObject> conditions;
        public GameObject GO;
    }
}
