// Stand-in for Firebase.FirebaseApp (Firebase Unity SDK): the dependency check answers Available at once.
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus { Available }

	public class FirebaseApp
	{
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
