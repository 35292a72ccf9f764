/*
 * Drags three colored plugs between three boards. Every plug carries this component, and each copy
 * holds references to all plugs, boards and destinations and reads the other plugs' currentBoard
 * and available fields. Pressing a plug applies color rules for plugs that share its board and may
 * pop a lower-colored plug out as a secondary. Dragging follows the mouse on the z = 0 plane and
 * turns the plug opaque within 1.2 units of a destination. Releasing near one places the plug
 * beside it, updates pegs and success markers and checks for a win; otherwise the plug returns.
 */
using UnityEngine;

public class PlugDragNDrop : MonoBehaviour {
	public GameObject destination;
	public GameObject currentBoard;
	public bool available;
	
	private Vector3 startPosition;
	private bool dragging=false;
	private bool nearTarget=false;
	public GameObject[] destinations=new GameObject[3];
	/// <summary>
	/// Set by OnMouseDrag and read by OnMouseUp only while nearTarget is true.
	/// </summary>
	private int nearTargetIndex=-1;
	
	public GameObject[] plugs=new GameObject[3];
	public GameObject[] boards=new GameObject[3];
	
	enum Colors{
		RED,
		BLUE,
		YELLOW,
	};
	
	/// <summary>
	/// Also the loop bound in OnMouseUp: red (0) affects no other plug, blue (1) affects red, and
	/// yellow (2) affects red and blue.
	/// </summary>
	private int draggingColor;
	/// <summary>
	/// -1 means there is no secondary; OnMouseUp resets it after every release.
	/// </summary>
	private int secondaryIndex=-1;
	
	void Start () {
	
	}
	
	void Update () {
	}
	
	void OnMouseDown(){
		if(gameObject==plugs[(int)Colors.RED]){ // if mouseowner is red plug
			draggingColor=(int)Colors.RED;
			if(plugs[(int)Colors.BLUE].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard) || plugs[(int)Colors.YELLOW].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard)){ // if current blue/yellow plug is on the same board
				// Returning before dragging is set leaves OnMouseDrag and OnMouseUp with nothing
				// to move.
				return;	// we cannot select this plug
			}
		}else if(gameObject==plugs[(int)Colors.BLUE]){ // if mouseowner is blue plug
			draggingColor=(int)Colors.BLUE;
			if(plugs[(int)Colors.YELLOW].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard)){ // if yellow is already on the same board
				return;
			}
			if(plugs[(int)Colors.RED].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard)){ // if red is already on the same board
				Debug.Log("Emphasizing blue plug");
				secondaryIndex=(int)Colors.RED;
				ShowSecondary();
			}
		}else if(gameObject==plugs[(int)Colors.YELLOW]){ // if mouseowner is yellow plug
			draggingColor=(int)Colors.YELLOW;
			if(plugs[(int)Colors.BLUE].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard)){ // if blue is already on the same board
				secondaryIndex=(int)Colors.BLUE;
				ShowSecondary();
			}else if(plugs[(int)Colors.RED].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard)){ // if red is already on the same board
				secondaryIndex=(int)Colors.RED;
				ShowSecondary();
			}		
		}
		startPosition=transform.position;
		dragging=true;
		MakeTransparent(gameObject);
	}
	
	void OnMouseDrag(){
		if(dragging){
			Vector3 pos=Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// Keeps the plug at z = 0 whatever depth the camera conversion returns.
			pos.z=0;
			gameObject.transform.position=pos;

			bool nt=false;
			for(var i=0;i<3;i++){
				float dist=Vector3.Distance(gameObject.transform.position,destinations[i].transform.position);
				if(dist<1.2f){
					// Destinations whose x is exactly 0 are never treated as targets.
					if(destinations[i].transform.position.x!=0){
						nt=true;
						nearTargetIndex=i;
						break;
					}
				}
			}
			// Opacity changes only when the near-target state flips.
			if(!nearTarget && nt){
				MakeOpaque(gameObject);
			}else if(nearTarget && !nt){
				MakeTransparent(gameObject);
			}
			nearTarget=nt;			
		}
	}
	
	void OnMouseUp(){
		if(dragging && nearTarget){ // if the plug needs to change its location
			destination=destinations[nearTargetIndex];
			Vector3 pos=destination.transform.position;
			// The plug sits one unit along +x from the destination.
			pos.x=pos.x+1;
			transform.position=pos;

			// currentBoard still holds the old board here, so pegs for lower plugs that are
			// elsewhere are shown on the board being left.
			for(var i=0;i<draggingColor;i++){
				if(plugs[i].GetComponent<PlugDragNDrop>().currentBoard!=(currentBoard)){
					ShowPeg(currentBoard.GetComponent<PlugData>().pegs[i]);
				}
			}
			
			currentBoard=boards[nearTargetIndex];
			
			// for yellow, final one, light the indicator
			if(currentBoard==boards[2]){
				// Any plug that lands on boards[2] lights its own marker, for example Success1 for
				// blue; landing on another board dims it.
				MakeOpaque(GameObject.Find("Success"+draggingColor));
			}else{
				MakeTransparent(GameObject.Find("Success"+draggingColor));
			}
				
			// win condition
			bool youWin=true;
			// A win needs all three plugs on boards[2].
			for(var p=0;p<3;p++){
				if(plugs[p].GetComponent<PlugDragNDrop>().currentBoard!=boards[2]){
					Debug.Log("Plug "+p+" is not on the right board");
					youWin=false;
					break;
				}
			}
			if(youWin){
				GameObject.Find("YouWin").GetComponent<GUIText>().enabled=true;
				Debug.Log("You win!");
			}
			
			
			// On the new board, pegs are hidden for lower plugs that are popped out or elsewhere,
			// and a popped-out plug already on this board moves back 0.5 units and loses
			// available.
			for(var i=0;i<draggingColor;i++){
				if(plugs[i].GetComponent<PlugDragNDrop>().available || plugs[i].GetComponent<PlugDragNDrop>().currentBoard!=(currentBoard)){ 
					HidePeg(currentBoard.GetComponent<PlugData>().pegs[i]);
				}
				if(plugs[i].GetComponent<PlugDragNDrop>().currentBoard==(currentBoard) && plugs[i].GetComponent<PlugDragNDrop>().available){
					HidePeg(currentBoard.GetComponent<PlugData>().pegs[i]);
					PopOut(plugs[i],-0.5f);
					MakeTransparent(plugs[i]);
					plugs[i].GetComponent<PlugDragNDrop>().available=false;
				}
			}
			
			
		}else if(dragging){
			// With no target, the plug returns, regains full opacity and has its secondary put
			// back.
			transform.position=startPosition;
			MakeOpaque(gameObject);
			HideSecondary();
		}
		dragging=false;
		nearTarget=false;
		secondaryIndex=-1;
	}
	
	private void MakeTransparent(GameObject go){
		Color c=go.renderer.material.color;
		c.a=0.3f;
		go.renderer.material.color=c;
	}
	
	private void MakeOpaque(GameObject go){
		Color c=go.renderer.material.color;
		c.a=1;
		go.renderer.material.color=c;		
	}
	//moves in plus direction by amount number
	private void PopOut(GameObject go,float amount){
		Vector3 pos=go.transform.position;
		pos.x=pos.x+amount;
		go.transform.position=pos;
	}

	private void HidePeg(GameObject go){
		Vector3 pos=go.transform.position;
		// Hidden pegs sit at their parent's x; ShowPeg puts them one unit further along +x.
		pos.x=go.transform.parent.transform.position.x;
		go.transform.position=pos;
	}

	private void ShowPeg(GameObject go){
		Vector3 pos=go.transform.position;
		pos.x=go.transform.parent.transform.position.x+1;
		go.transform.position=pos;
	}
	
	private void ShowSecondary(){
		if(secondaryIndex!=-1){
			MakeOpaque(plugs[secondaryIndex]);
			PopOut(plugs[secondaryIndex],0.5f);
			ShowPeg(currentBoard.GetComponent<PlugData>().pegs[secondaryIndex]);
			// available marks a popped-out plug so that the next release can push it back.
			plugs[secondaryIndex].GetComponent<PlugDragNDrop>().available=true;
		}
	}
	
	private void HideSecondary(){
		if(secondaryIndex!=-1){
			MakeTransparent(plugs[secondaryIndex]);
			PopOut(plugs[secondaryIndex],-0.5f);
			HidePeg(currentBoard.GetComponent<PlugData>().pegs[secondaryIndex]);
			plugs[secondaryIndex].GetComponent<PlugDragNDrop>().available=false;
		}
	}
}
