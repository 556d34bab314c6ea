/*
 * Stores a list of equipment items under one category as a Unity asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerEquipmentList : ScriptableObject{
	public PlayerEquipment.Category category;
	public List<PlayerEquipment> equipmentList;
}
