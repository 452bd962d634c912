/*
 * Static hub for one int event. Subscribers attach to OnSampleUpdatedHandler, onUpdateSample
 * invokes them when any exist, and ResetEvents removes them all.
 */
using UnityEngine;

public static class EventDispatcher {
	public delegate void OnAttributeUpdatedDelegate(int new_value);
	public static OnAttributeUpdatedDelegate OnSampleUpdatedHandler;

	public static void ResetEvents() {
		OnSampleUpdatedHandler = null;
	}
	
	public static void onUpdateSample(int new_sample_value){
		if(OnSampleUpdatedHandler != null){
			OnSampleUpdatedHandler(new_sample_value);
		}
	}
}
