using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tab of the create mode's objects (or the terrain brushes).
/// </summary>
public class WorkshopObjectList : ScriptableObject
{
    public List<WorkshopObject> objectList = new List<WorkshopObject>();
}
