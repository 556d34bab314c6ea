// Stand-in for UnityEngine.QualitySettings (Unity engine): quality levels change nothing here (nothing is drawn).
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static void SetQualityLevel(int index) { }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }
}
