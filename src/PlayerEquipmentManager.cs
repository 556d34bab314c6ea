/*
 * Holds the equipment catalog, the player's equipment inventory and what is currently worn,
 * applies changes to GameManager's player, and saves and restores both through SaveManager as
 * pipe-separated strings. equipmentLists is indexed by the integer value of
 * PlayerEquipment.Category, which GetEquipmentById and the load path rely on. The worn set is
 * saved as seven fields in the order shirt, pants, shoes, three accessory slots, mount, and
 * LoadEquipments reads them back by those positions, so the two methods must change together. A
 * PlayerEquipment with id -1 acts as an empty placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class PlayerEquipmentManager : MonoBehaviour
{
	/// <summary>
	/// Needs one list per Category, placed at that Category's numeric value.
	/// </summary>
	public PlayerEquipmentList[] equipmentLists;
	/// <summary>
	/// Can hold the same item more than once, because AddEquipmentToInventory does not deduplicate;
	/// GetQtyEquipmentOwned counts the copies.
	/// </summary>
	public List<PlayerEquipment> inventoryPlayerEquipments;

	public PlayerEquipment equipedShirt;
	public PlayerEquipment equipedPants;
	public PlayerEquipment equipedShoes;

	//A character can have 3 accessories equipped
	public PlayerEquipment[] equippedAccessories = new PlayerEquipment[3];
	public PlayerEquipment equipedMount;

	private static PlayerEquipmentManager instance;

	public static PlayerEquipmentManager Instance { 
		get {
			if (instance == null)
			{
				instance = FindObjectOfType<PlayerEquipmentManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		instance = this;
	}

	public static int[] tierPricesInCoins = new int[9]{ 20, 30, 35, 40, 50, 50, 50, 50, 50 };
	public static int[] tierPricesInGems = new int[9]{ 10, 20, 30, 40, 50, 50, 50, 50, 50 };

	public PlayerEquipment GetEquipmentById(PlayerEquipment.Category category, int itemId)
	{
		// Returns null if no item in that category has the id; a category whose int value is past
		// the end of equipmentLists throws.
		return equipmentLists[(int)category].equipmentList.Find(it => it.id == itemId);
	}

	public int GetQtyEquipmentOwned(PlayerEquipment playerEquipment)
	{
		return inventoryPlayerEquipments.FindAll(x => x.category == playerEquipment.category && x.id == playerEquipment.id).Count;
	}

	public void AddEquipmentToInventory(PlayerEquipment equipment)
	{
		inventoryPlayerEquipments.Add(equipment);
	}

	public bool IsEquipmentOwned(PlayerEquipment equipment)
	{
		return inventoryPlayerEquipments.Contains(equipment);
	}

	public bool IsEquipmentOwned(PlayerEquipment.Category category, int itemId)
	{
		// Looks up the catalog entry for the id and checks the inventory for it with the list's
		// equality check, rather than comparing ids as GetQtyEquipmentOwned does.
		return inventoryPlayerEquipments.Contains(equipmentLists[(int)category].equipmentList.Find(it => it.id == itemId));
	}

	public void EquipEquipment(PlayerEquipment equipment, int accessorySlot = -1)
	{
		// Null and id -1 placeholders are ignored, so passing them never clears a slot;
		// DesequipEquipment does that.
		if (equipment == null || equipment.id == -1)
		{
			return;
		}
		switch (equipment.category)
		{
			case PlayerEquipment.Category.Shirt:
				equipedShirt = equipment;
				GameManager.Instance.player.SetShirt(equipment);
				break;
			case PlayerEquipment.Category.Pants:
				equipedPants = equipment;
				GameManager.Instance.player.SetPants(equipment);
				break;
			case PlayerEquipment.Category.Shoes:
				equipedShoes = equipment;
				GameManager.Instance.player.SetShoes(equipment);
				break;
			case PlayerEquipment.Category.Accessory:
				// Requires accessorySlot from 0 to 2; the default -1 is outside the three-slot
				// array.
				equippedAccessories[accessorySlot] = equipment;
				GameManager.Instance.player.EquipAccessory(equipment);
				break;
			case PlayerEquipment.Category.Mount:
				equipedMount = equipment;
				break;
		}
	}

	public void DesequipEquipment(PlayerEquipment.Category category, int slotIndex = -1)
	{
		switch (category)
		{
			case PlayerEquipment.Category.Shirt:
				equipedShirt = null;
				GameManager.Instance.player.RemoveShirt();
				break;
			case PlayerEquipment.Category.Pants:
				equipedPants = null;
				GameManager.Instance.player.RemovePants();
				break;
			case PlayerEquipment.Category.Shoes:
				equipedShoes = null;
				GameManager.Instance.player.RemoveShoes();
				break;
			case PlayerEquipment.Category.Accessory:
				// The removed accessory is read before its slot is cleared so the player can be
				// told which one to take off.
				PlayerEquipment cloth = equippedAccessories[slotIndex];
				equippedAccessories[slotIndex] = null;
				GameManager.Instance.player.RemoveAccessory(cloth);
				break;
			case PlayerEquipment.Category.Mount:
				equipedMount = null;
				break;
		}
	}

	public void SaveEquipments()
	{
		// equipments currently in player
		var equipmentIds = new System.Text.StringBuilder();
		// Shirt, pants and shoes write their id when it is 0 or more, while accessories and mount
		// below write only ids above 0; a null or placeholder writes an empty field.
		equipmentIds.Append((equipedShirt != null ? (equipedShirt.id >= 0 ? equipedShirt.id.ToString() : string.Empty) : string.Empty)).Append("|");
		equipmentIds.Append((equipedPants != null ? (equipedPants.id >= 0 ? equipedPants.id.ToString() : string.Empty) : string.Empty)).Append("|");
		equipmentIds.Append((equipedShoes != null ? (equipedShoes.id >= 0 ? equipedShoes.id.ToString() : string.Empty) : string.Empty)).Append("|");

        //Ajeita o equipamentos para ter no máximo 3 já com os espaços vazios no fim
        List<PlayerEquipment> equippedList = new List<PlayerEquipment>();
        for (int i = 0; i < 3; i++)
        {
            // Compacts accessories: only slots with an id above 0 are kept, moved to the front in
            // order, and the rest are filled with id -1 placeholders. For example, [null, A(4),
            // B(9)] becomes [A, B, -1] and is written as 4|9| followed by an empty field. This
            // rewrites equippedAccessories itself, not just the saved text.
            if (equippedAccessories[i] != null && (equippedAccessories[i].id > 0))
            {
                equippedList.Add(equippedAccessories[i]);
            }
        }
        for (int i = 0; i < 3; i++)
        {
            if (equippedList.Count > i)
            {
                equippedAccessories[i] = equippedList[i];
            }
            else
            {
                equippedAccessories[i] = new PlayerEquipment(-1);
            }
        }
        equipmentIds.Append((equippedAccessories[0] != null ? (equippedAccessories[0].id > 0 ? equippedAccessories[0].id.ToString() : string.Empty) : string.Empty)).Append("|");
		equipmentIds.Append((equippedAccessories[1] != null ? (equippedAccessories[1].id > 0 ? equippedAccessories[1].id.ToString() : string.Empty) : string.Empty)).Append("|");
		equipmentIds.Append((equippedAccessories[2] != null ? (equippedAccessories[2].id > 0 ? equippedAccessories[2].id.ToString() : string.Empty) : string.Empty)).Append("|");
		equipmentIds.Append((equipedMount != null ? (equipedMount.id > 0 ? equipedMount.id.ToString() : string.Empty) : string.Empty));
		SaveManager.Instance.EquipmentsEquipped = equipmentIds.ToString();

		// inventory
		equipmentIds = new System.Text.StringBuilder();
		foreach (var itemEquipment in inventoryPlayerEquipments)
		{
			// Each inventory entry is the category number and id joined by a comma, then a pipe,
			// for example 2,5|.
			equipmentIds.Append(string.Format("{0},{1}", (int)itemEquipment.category, itemEquipment.id));
			equipmentIds.Append("|");
		}
		SaveManager.Instance.EquipmentInventory = equipmentIds.ToString();
	}

	public void LoadEquipments()
	{
		string equippedEquipments = SaveManager.Instance.EquipmentsEquipped;
		// Attributes are reset before anything is re-equipped, and the four single slots start as
		// id -1 placeholders in case nothing was saved.
		GameManager.Instance.player.ResetAttributes();
		equipedShirt = new PlayerEquipment(-1);
		equipedShoes = new PlayerEquipment(-1);
		equipedPants = new PlayerEquipment(-1);
		equipedMount = new PlayerEquipment(-1);
		if (!string.IsNullOrEmpty(equippedEquipments))
		{
			// Expects at least seven fields as written by SaveEquipments; an empty field becomes
			// null rather than a placeholder, and an id missing from the catalog also gives null.
			var ids = equippedEquipments.Split('|');
			//Atualiza as roupas do personagem atraves dos ids agora estão encapsulados nos setters
			equipedShirt = ids[0] != string.Empty ? GetEquipmentById(PlayerEquipment.Category.Shirt, int.Parse(ids[0])) : null;
			equipedPants = ids[1] != string.Empty ? GetEquipmentById(PlayerEquipment.Category.Pants, int.Parse(ids[1])) : null;
			equipedShoes = ids[2] != string.Empty ? GetEquipmentById(PlayerEquipment.Category.Shoes, int.Parse(ids[2])) : null;
			for (int i = 3; i < 6; i++)
			{
				// An empty field leaves that accessory slot as it was; only non-empty fields
				// overwrite a slot and equip it on the player.
				if (ids[i] != string.Empty)
				{
					equippedAccessories[i - 3] = GetEquipmentById(PlayerEquipment.Category.Accessory, int.Parse(ids[i]));
					GameManager.Instance.player.EquipAccessory(equippedAccessories[i - 3]);
				}
			}
			equipedMount = ids[6] != string.Empty ? GetEquipmentById(PlayerEquipment.Category.Mount, int.Parse(ids[6])) : null;

			if (equipedShirt != null && equipedShirt.id != -1)
			{
				GameManager.Instance.player.SetShirt(equipedShirt);
			}
			if (equipedPants != null && equipedPants.id != -1)
			{
				GameManager.Instance.player.SetPants(equipedPants);
			}
			if (equipedShoes != null && equipedShoes.id != -1)
			{
				GameManager.Instance.player.SetShoes(equipedShoes);
			}
			// A saved mount is entered through a coroutine on the player; without one, the player
			// leaves any mount it is currently on.
			if (equipedMount != null && equipedMount.id != -1)
			{
				GameManager.Instance.player.StartCoroutine(GameManager.Instance.player.EnterMount(equipedMount));
			}
			else
			{
				if (GameManager.Instance.player.mountEnabled) GameManager.Instance.player.StartCoroutine(GameManager.Instance.player.LeaveMount());
			}
		}
		else
		{
			// With no saved worn set, the three clothing pieces are removed from the player while
			// the fields keep their -1 placeholders.
			GameManager.Instance.player.RemoveShirt();
			GameManager.Instance.player.RemovePants();
			GameManager.Instance.player.RemoveShoes();
		}

		// inventory
		string inventoryIds = SaveManager.Instance.EquipmentInventory;
		inventoryPlayerEquipments.Clear();
		if (!string.IsNullOrEmpty(inventoryIds))
		{
			var ids = inventoryIds.Split('|');
			foreach (var idStr in ids)
			{
				// The trailing pipe leaves an empty last piece, which stops the loop; for
				// 0,3|4,12| the entries are category 0 id 3 and category 4 id 12.
				var types = idStr.Split(',');
				if (string.IsNullOrEmpty(idStr))
				{
					break;
				}
				else
				{
					inventoryPlayerEquipments.Add(GetEquipmentById((PlayerEquipment.Category)(int.Parse(types[0].ToString())), int.Parse(types[1].ToString())));
				}
			}
		}

		GameManager.Instance.player.ResetAnimators();
	}

	public bool HaveMagnetEquipped()
	{
		for (int i = 0; i < 3; i++)
		{
			if (equippedAccessories[i] != null && equippedAccessories[i].accessoryType == PlayerEquipment.AccessoryType.Magnet)
			{
				return true;
			}
		}
		return false;
	}

	public int GetTotalAccessoriesHP()
	{
		int totalHP = 0;
		for (int i = 0; i < 3; i++)
		{
			if (equippedAccessories[i] != null && equippedAccessories[i].accessoryType == PlayerEquipment.AccessoryType.Health)
			{
				totalHP += equippedAccessories[i].health;
			}
		}
		// Sums health from health-type accessories and caps it at 3; two accessories worth 2 each
		// give 4, which is returned as 3.
		return Mathf.Clamp(totalHP, 0, 3);
	}
}
