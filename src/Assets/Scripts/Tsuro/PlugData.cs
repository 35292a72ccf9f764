using UnityEngine;

public class PlugData : MonoBehaviour 
{
    public GameObject[] pegs = new GameObject[3];

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
