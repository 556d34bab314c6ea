/*
 * Keeps the player's account identity (numeric id and username) cached in PlayerPrefs: it loads
 * them in Awake and writes them back on every property set. Sign-up and saving both go through
 * InternetChecker's server calls. A save is sent only once the account has an id, and only when
 * the local save differs from the last parsed server copy; otherwise the save attempt triggers a
 * sign-up instead.
 */
using UnityEngine;

public class AccountManager : MonoBehaviour
{
	static AccountManager instance;

    public UserData currentUserDataOnServer;
    public string rawUserData;

    int userId;
    string username;

    public System.DateTime registerDate;

    public static AccountManager Instance
    {
        get
        {
            // Falls back to a scene search when Instance is read before Awake has assigned the
            // field.
            if (instance == null)
            {
                instance = FindObjectOfType<AccountManager>();
            }

            return instance;
        }
    }

	void Awake () 
	{
		instance = this;

        // GetInt yields 0 when the key is absent, so a fresh install starts without an account,
        // which AlreadySignup relies on.
        userId = PlayerPrefs.GetInt("UserId");
        username = PlayerPrefs.GetString("Username");
	}

    public void TrySignupUser()
    {
        if(!AlreadySignup)
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("CreateUser", new object[] { "" }, false);
        }
    }

    public int UserId
    {
        get
        {
            return userId;
        }
        set
        {
            userId = value;
            PlayerPrefs.SetInt("UserId" , userId);
        }
    }

    public string UserIdBase36
    {
        get
        {
            // Left-pads the encoding toward four characters: a two-character result gets "00" and
            // a three-character result gets "0"; other lengths pass through unchanged.
            var id = new System.Text.StringBuilder(Base36.Encode(userId));

            if (id.Length == 2)
            {
                id.Insert(0, "00");
            }

            else if (id.Length == 3)
            {
                id.Insert(0, "0");
            }

            return id.ToString();
        }
    }

    public bool AlreadySignup
    {
        get
        {
            return UserId > 0;
        }
    }

    public bool UsernameAlreadySet
    {
        get
        {
            return PlayerPrefs.GetInt("UsernameAlreadySet") == 1;
        }
        set
        {
            PlayerPrefs.SetInt("UsernameAlreadySet", value ? 1 : 0);
        }
    }

    public bool AlreadyAskedToSetUsername
    {
        get
        {
            return PlayerPrefs.GetInt("AlreadyAskedToSetUsername") == 1;
        }
        set
        {
            PlayerPrefs.SetInt("AlreadyAskedToSetUsername", value ? 1 : 0);
        }
    }

    public string Username
    {
        get
        {
            return username;
        }
        set
        {
            username = value;
            PlayerPrefs.SetString("Username" , username);
        }
    }

    public void CreateAccount(int id, string username)
    {
        UserId = id;
        Username = username;
    }

    public void ParseDataFromServer()
    {
        // Parses whatever rawUserData holds at call time; the result is the baseline that
        // LocalDataChanged and the modified-data methods compare the local save against.
        currentUserDataOnServer = UserData.ParseUserData(rawUserData, true);
    }

    public string GetStringModifiedUserData()
    {
        return UserData.GetStringModifiedUserData(currentUserDataOnServer , SaveManager.Instance.GetLocalSaveUserData());
    }

    public UserData GetModifiedUserData()
    {
        return UserData.GetModifiedUserData(currentUserDataOnServer , SaveManager.Instance.GetLocalSaveUserData());
    }

    public void TrySaveGameOnServer()
    {
        if (!InternetChecker.Instance.Reachable())
        {
            print("TRYING SAVE GAME (NO INTERNET CONNECTION)");
            return;
        }

        print("TRYING SAVE GAME...");

        // Without an id the call turns into a sign-up attempt, so nothing is saved on this
        // attempt.
        if (AlreadySignup)
        {
            if (UserData.LocalDataChanged(currentUserDataOnServer, SaveManager.Instance.GetLocalSaveUserData()))
            {
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("SaveUserData", false);
            }
        }

        else
        {
            TrySignupUser();
        }
    }

}
