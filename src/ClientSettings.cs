/*
 * When the singleton initialises, sets Unity's target frame rate to 0 and turns off vertical sync.
 */
using UnityEngine;

public class ClientSettings : Singleton {

	public ClientSettings() { }

	public override void Init()
	{
		Application.targetFrameRate = 0;
		QualitySettings.vSyncCount = 0;
	}
}
