// Stand-in for UnityEngine.WWW (Unity engine): only URL escaping, as Unity does it (spaces become '+').
namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) => System.Uri.EscapeDataString(s).Replace("%20", "+");
    }
}
