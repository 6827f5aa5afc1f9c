/*
 * Bit flags for character, stadium and gloves filters; All combines Striker and Goalkeeper.
 */
using UnityEngine;


[System.Flags]
public enum CharacterFilterFlag
{
    None        = 0x00,
    Striker     = 0x01,
    Goalkeeper  = 0x02,
    All         = Striker | Goalkeeper,
    Stadium     = 0x04,
    Gloves      = 0x08
}
