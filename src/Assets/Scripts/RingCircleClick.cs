using UnityEngine;

public class RingCircleClick : MonoBehaviour 
{
    public int winIndex = 0;
    Color[] colors = new Color[]
    {
        new Color(1, 0, 0), // red
        new Color(1, 0, 1), // magenta
        new Color(0, 0, 1), // blue
        new Color(0, 1, 1), // cyan
        new Color(0, 1, 0), // green
        new Color(1, 1, 0), // yellow
    };
    int colorIndex = -1;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	    
	}

    void OnMouseDown()
    {
        colorIndex = (colorIndex + 1) % 6;
        renderer.material.color = colors[colorIndex];
        Debug.Log("Color index: " + colorIndex);
    }
}
