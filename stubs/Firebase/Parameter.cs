// Stand-in for Firebase.Analytics.Parameter (Firebase Unity SDK): an event parameter's value.
namespace Firebase.Analytics
{
	public class Parameter
	{
		public readonly object Value;

		public Parameter(string parameterName, string parameterValue) { Value = parameterValue; }
		public Parameter(string parameterName, long parameterValue) { Value = parameterValue; }
	}
}
