/*
 * Lets code that is not a component run every frame: the last instance to wake is exposed
 * statically, and each Update invokes UpdateAction, then UpdateCompleteAction.
 */
using UnityEngine;

public class ProfilerBridge : MonoBehaviour
{
    public static ProfilerBridge intance;
    public System.Action UpdateAction;
    public System.Action UpdateCompleteAction;

    // Use this for initialization
    void Awake ()
    {
        intance = this;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(UpdateAction != null)
            UpdateAction.Invoke();
        if (UpdateCompleteAction != null)
            UpdateCompleteAction.Invoke();
    }
}
