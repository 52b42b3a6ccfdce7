/*
 * Two public callbacks: one sets this object active or inactive from StayActive, and the other
 * sends MethodName to CallingObject when CallExternal is set.
 */
using UnityEngine;

public class UIAnimationEvent : MonoBehaviour {

	public bool StayActive;
	
	public bool CallExternal;
	
	public GameObject CallingObject;
	public string MethodName;
	
	public void OnUIAnimationEvent(){
		gameObject.SetActive(StayActive);
	}
	
	public void CallObject(){
		if(!CallExternal){ return; }
		CallingObject.SendMessage(MethodName);
	}
}
