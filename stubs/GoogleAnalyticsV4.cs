// Stand-in for the Google Analytics v4 Unity plug-in (GoogleAnalyticsV4 component on the "GAv4"
// object): LogEvent writes the event to the log instead of sending it. The title creates the
// object once and the Game scene finds it by name, so it keeps itself across scene loads.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("GoogleAnalyticsV4|LogEvent category=" + eventCategory + " action=" + eventAction + " label=" + eventLabel + " value=" + value);
	}
}
