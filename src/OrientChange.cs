/*
 * Turns an integer code into one of four native status-bar calls linked into the iOS player,
 * logging every request and skipping the call on other platforms.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class OrientChange : MonoBehaviour {

	[DllImport ("__Internal")]
  	private static extern void _statusBarLandscapeLeft();
  	[DllImport ("__Internal")]
    private static extern void _statusBarLandscapeRight();
    [DllImport ("__Internal")]
	private static extern void _statusBarPortrait();
	[DllImport ("__Internal")]
	private static extern void _statusBarPortraitUpsideDown();

	public static void changeStatusBarOrient(int spin) {
		Debug.Log("CHANGE ORIENT: " + spin);
		if (Application.platform == RuntimePlatform.IPhonePlayer) {	
			// Codes 0 through 3 each select one native call; any other value, negative ones
			// included, is logged but changes nothing.
			switch(spin) {
				case 0:
				_statusBarPortrait();
				break;
		    	case 1:
				_statusBarLandscapeRight();
				break;
		    	case 2:
				_statusBarPortraitUpsideDown();
				break;
		    	case 3:
				_statusBarLandscapeLeft();
				break;
			}
		}
	}
}
