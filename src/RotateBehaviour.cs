using UnityEngine;

public class RotateBehaviour : MonoBehaviour {

	public Vector3 RotationAmount;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// RotationAmount is degrees per second; scaling by deltaTime keeps speed frame-rate
		// independent.
		transform.Rotate (RotationAmount*Time.deltaTime);
	}
}
