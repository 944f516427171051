/*
 * Button handlers that each pass their own name to MyDebug.Log; PleaseNow and PleaseNever both
 * write 1 under the same PlayerPrefs key and save at once, while PleaseRater writes nothing.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class PleaseListener : MonoBehaviour {
	
	    // Use this for initialization
	    void Start () {
	
	    }
	
	    // Update is called once per frame
	    void Update () {
	
	    }
	
	    public void PleaseNow ()
	    {
	        MyDebug.Log("PleaseNow");
	        PlayerPrefs.SetInt("prefKeyPleaseNever", 1);
	        PlayerPrefs.Save();
	    }
	    public void PleaseRater ()
	    {
	        MyDebug.Log("PleaseRater");
	    }
	    
	    public void PleaseNever ()
	    {
	        MyDebug.Log("PleaseNever");
	        PlayerPrefs.SetInt("prefKeyPleaseNever", 1);
	        PlayerPrefs.Save();
	    }
	}
}
