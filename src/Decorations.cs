/*
 * ScriptableObject asset holding the list of floor furniture decoration items.
 */
using System.Collections.Generic;
using UnityEngine;
public class Decorations : ScriptableObject
{
    public List<DecorationItem> floorFurnitures = new List<DecorationItem>();
}
