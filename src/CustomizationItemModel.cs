/*
 * Links an item to its GameObject and to position offsets that apply relative to a given group or
 * item.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizationItemModel
{
    public GameObject GOReference;

    public List<OffsetDefinition> offsets;

    public class OffsetDefinition
    {
        public CustomizationItemGroup referenceGroup;
        public CustomizationItemData referenceItem;
        public Vector3 offset;
    }
}
