using UnityEngine;

/// <summary>
/// Every server request goes through here: with a connection, the ServerManager method of that
/// name is called with the arguments (showing the loading popup when asked); without one, the
/// no-internet popup is shown when asked, and a sign-in sync at start-up still starts the game.
/// </summary>
public class InternetChecker : MonoBehaviour
{
    static InternetChecker instance;
    public static InternetChecker Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<InternetChecker>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public bool Reachable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void CheckInternetAndExecuteOnServer(string method, bool showLoading = true)
    {
        CheckInternetAndExecuteOnServer(method, new object[0], showLoading);
    }

    public void CheckInternetAndExecuteOnServer(string method, string arg)
    {
        CheckInternetAndExecuteOnServer(method, new object[] { arg }, true);
    }

    public void CheckInternetAndExecuteOnServer(string method, object[] args, bool showLoading = true)
    {
        if (!Reachable())
        {
            if (showLoading)
                ScreenPopup.Instance.ShowPopupOk("Message", "NoInternetConnection");

            if (method == "SyncAccountOnServer" && !ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenOptions))
                LoadingManager.Instance.OnCompleteSyncAccountOnServer();
            return;
        }

        if (showLoading)
            ScreenPopup.Instance.ShowPopupLoading("Message", "Loading");

        ServerManager.Instance.loadingShown = showLoading;
        typeof(ServerManager).GetMethod(method).Invoke(ServerManager.Instance, args);
    }
}
