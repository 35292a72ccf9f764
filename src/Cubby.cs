/*
 * Places a puzzle object on a two-index grid from the pose captured at construction: the X index
 * turns it about a fixed pivot on the world up axis in 20-degree steps, and the Y index raises its
 * local height in equal steps. The indices are saved per puzzle through SavedGame, and Load
 * restores and applies them, while Reset only deletes the keys.
 */
using UnityEngine;

public class Cubby {

	public Puzzle puzzle;
	public GameObject gameObject;
	
	public Vector3 cubbyStartingPositionWorld;
	public Vector3 cubbyStartingPositionLocal;
	public Vector3 cubbyStartingRotationLocal;
	Vector3 pointToRotateAround;

	public int cubbyX = 1;
	public int cubbyY = 1;

	public Cubby(Puzzle _puzzle, GameObject _gameObject, Vector3 _pointToRotateAround)
	{
		puzzle = _puzzle;
		gameObject = _gameObject;
		pointToRotateAround = _pointToRotateAround;

		cubbyStartingPositionWorld = gameObject.transform.position;
		cubbyStartingPositionLocal = gameObject.transform.localPosition;
		cubbyStartingRotationLocal = gameObject.transform.localEulerAngles;
	}

	public void Save()
	{
		SavedGame.Set(puzzle, "cubbyX", cubbyX);
		SavedGame.Set(puzzle, "cubbyY", cubbyY);
	}

	public void Load()
	{
		cubbyX = SavedGame.Get(puzzle, "cubbyX", cubbyX);
		cubbyY = SavedGame.Get(puzzle, "cubbyY", cubbyY);

		// Index 1 is the starting pose; for example cubbyX 3 and cubbyY 2 give 40 degrees and
		// 0.413608 up.
		UpdateCubbyPosition((cubbyX-1) * 20.0f, (cubbyY-1) * 0.413608f);
	}

	public void Reset()
	{
		SavedGame.DeleteKey (puzzle, "cubbyX");
		SavedGame.DeleteKey (puzzle, "cubbyY");
	}

	public void SetCubbyPosition(int _cubbyX, int _cubbyY)
	{
		cubbyX = _cubbyX;
		cubbyY = _cubbyY;

		UpdateCubbyPosition((cubbyX-1) * 20.0f, (cubbyY-1) * 0.413608f);
	}

	public void UpdateCubbyPosition(float degreesToRotate, float distanceToTranslate){ // Rotates around the Y axis and translates along the local Y axis
		Vector3 pos = gameObject.transform.position;
		// The pivot and the restored start position both take the current height, so turning about
		// the up axis never changes height.
		pointToRotateAround.y = pos.y;
		Vector3 cubbyPos = cubbyStartingPositionWorld;
		cubbyPos.y = pos.y;
		// Going back to the starting position and rotation first keeps each call absolute, so
		// repeated calls do not add up.
		gameObject.transform.position = cubbyPos;
		gameObject.transform.localEulerAngles = cubbyStartingRotationLocal;

		gameObject.transform.RotateAround(pointToRotateAround, Vector3.up, degreesToRotate);

		Vector3 cubbyPosLocal = gameObject.transform.localPosition;
		// The final height is the starting local Y plus the offset, replacing the height kept
		// during rotation.
		cubbyPosLocal.y = cubbyStartingPositionLocal.y + distanceToTranslate;
		gameObject.transform.localPosition = cubbyPosLocal;
	}

}
