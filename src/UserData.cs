using System;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// The part of the save kept on the server. It travels as text, one "field=value" a line; an
/// upload holds only the lines that changed since the last server copy.
/// </summary>
[Serializable]
public class UserData
{
    public int coins;
    public int gems;
    public int worldId;
    public int stageId;
    public string hardStageIds = "";
    public string skippedStages = "";
    public string equipmentsEquipped = "";
    public string equipmentInventory = "";
    public int accessorySlots;
    public int currentAvatar;
    public string avatarInventory = "";
    public string housePlacedItems = "";
    public string houseInventory = "";
    public bool workshopUnlocked;
    public bool infinityEnergy;
    public string lastSaveDate = "";

    static FieldInfo[] Fields { get { return typeof(UserData).GetFields(); } }

    /// <summary>
    /// With fromServer, an empty text means the server holds no copy yet and gives null.
    /// </summary>
    public static UserData ParseUserData(string rawData, bool fromServer)
    {
        if (fromServer && string.IsNullOrEmpty(rawData))
            return null;

        UserData data = new UserData();
        foreach (string line in (rawData ?? "").Split('\n'))
        {
            int i = line.IndexOf('=');
            FieldInfo field = i > 0 ? typeof(UserData).GetField(line.Substring(0, i)) : null;
            if (field != null)
                field.SetValue(data, Convert.ChangeType(line.Substring(i + 1), field.FieldType));
        }
        return data;
    }

    public static string GetStringModifiedUserData(UserData serverData, UserData localData)
    {
        StringBuilder sb = new StringBuilder();
        foreach (FieldInfo field in Fields.Where(f => serverData == null || !Equals(f.GetValue(serverData), f.GetValue(localData))))
            sb.Append(field.Name).Append('=').Append(field.GetValue(localData)).Append('\n');
        return sb.ToString();
    }

    /// <summary>
    /// The server copy as it is once the local changes are uploaded: a copy of the local data.
    /// </summary>
    public static UserData GetModifiedUserData(UserData serverData, UserData localData)
    {
        return ParseUserData(GetStringModifiedUserData(null, localData), false);
    }

    /// <summary>
    /// The save date alone does not count as a change.
    /// </summary>
    public static bool LocalDataChanged(UserData serverData, UserData localData)
    {
        return serverData == null || Fields.Any(f => f.Name != "lastSaveDate" && !Equals(f.GetValue(serverData), f.GetValue(localData)));
    }
}
