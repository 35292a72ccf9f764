/*
 * Lays out a hexagonal board of five rows (4, 5, 6, 5, 4 cells), cloning a template tile for each
 * cell, then searches for a path that enters row 2, column 0 through edge 3 and leaves past the
 * end of row 2. Each tile type lists which pairs of its six edges a line joins. Rotated shifts
 * those edges by the cell's stored rotation, GetNewTile steps to a neighbouring cell, and
 * RouteExists follows lines recursively, recording the tiles it visits. Permute rotates cells
 * looking for a different path, and Log advances one cell's rotation and prints the table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tsuro : MonoBehaviour 
{
    /// <summary>
    /// This is the count of templates named Tile0 to Tile9 that Start hides, matching the ten
    /// entries in lines.
    /// </summary>
    const float numTiles = 10;
    const float zInc = 0.85f;
    /// <summary>
    /// Gives the tile type of each cell, which indexes lines and the Tile templates. Row 2 is the
    /// widest, and GetNewTile's column shifts depend on that shape.
    /// </summary>
    int[][] board = new int[][]
    {
        new int[]{5, 3, 4, 5},
        new int[]{2, 3, 1, 4, 0},
        new int[]{3, 5, 3, 2, 2, 3},
        new int[]{8, 4, 2, 3, 4},
        new int[]{1, 4, 9, 2},
    };
    bool[][] route = new bool[][]
    {
        new bool[]{ false, true, true, true },
        new bool[]{ false, true, false, true, false },
        new bool[]{ true, false, true, true, true, true },
        new bool[]{ true, true, false, true, true },
        new bool[]{ true, false, false, true },
    };
    /// <summary>
    /// For each tile type, lists pairs of edges 0 to 5 joined by a line. Tile 7 has no lines, so
    /// RouteExists returns false at it.
    /// </summary>
    int[][][] lines = new int[][][]
    {
         new int[][] { new int[] {0, 1}, new int[] {2, 3}, new int[] {4, 5} }, // Tile 0
         new int[][] { new int[] {1, 4}, new int[] {2, 3}, new int[] {5, 0} }, // Tile 1
         new int[][] { new int[] {2, 3} }, // Tile 2
         new int[][] { new int[] {1, 3} }, // Tile 3
         new int[][] { new int[] {0, 3} }, // Tile 4
         new int[][] { new int[] {1, 3}, new int[] {5, 0} }, // Tile 5
         new int[][] { new int[] {0, 1}, new int[] {2, 3} }, // Tile 6
         new int[0][], // Tile 7
         new int[][] { new int[] {0, 3}, new int[] {4, 5} }, // Tile 8
         new int[][] { new int[] {1, 3}, new int[] {4, 0} }, // Tile 9
    };
    /// <summary>
    /// Marks cells that a running Permute holds, so nested Permute calls do not rotate them.
    /// </summary>
    bool[][] locked = new bool[][]
    {
        new bool[4],
        new bool[5],
        new bool[6],
        new bool[5],
        new bool[4],
    };
    GameObject[][] tiles = new GameObject[][]
    {
        new GameObject[4],
        new GameObject[5],
        new GameObject[6],
        new GameObject[5],
        new GameObject[4],
    };
    /// <summary>
    /// Filled by Start with the tiles of the first route, start tile first. Permute compares new
    /// routes against it.
    /// </summary>
    List<GameObject> correctRoute = new List<GameObject>();

	// Use this for initialization
	void Start () 
    {
        for (int i = 0; i < board.Length; i++)
        {
            // Row 0 sits at z = 2 and row 4 at 2 - 3.4 = -1.4. x centres each row, so row 2 spans
            // -2.5 to 2.5.
            float z = (board.Length - 1) / 2.0f - i * zInc;
            for (int j = 0; j < board[i].Length; j++)
            {
                float x = -(board[i].Length - 1) / 2.0f + j;
                // Every tile is placed at rotation 0. Only Permute sets a transform from
                // correctRotations.
                GameObject tile = PlaceTile(board[i][j], x, z, route[i][j], 0);
                tile.name = "Tile_" + i + "_" + j;
                rowDict[tile] = i;
                colDict[tile] = j;
                tiles[i][j] = tile;
            }
        }
        // The templates are hidden only after cloning, because GameObject.Find does not return
        // inactive objects.
        for (int i = 0; i < numTiles; i++)
        {
            GameObject.Find("Tile" + i).SetActive(false);
        }

        // An incoming direction of 0 means the path must enter this tile through edge
        // Counterpart(0) = 3.
        if (RouteExists(0, 2, 0, correctRoute))
        {
            Debug.Log("Primary route exists!");
        }
        else
        {
            Debug.Log("Primary route does not exist!");
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    GameObject PlaceTile(int type, float x, float z, bool good, int startingRotation)
    {
        GameObject template = GameObject.Find("Tile" + type);
        return (GameObject)Instantiate(template, new Vector3(x, 0, z),
            Quaternion.AngleAxis(startingRotation, Vector3.up));
    }

    /// <summary>
    /// Record the row and column of each tile passed to Log, in call order.
    /// </summary>
    public static List<int> rowLog = new List<int>();
    public static List<int> colLog = new List<int>();
    /// <summary>
    /// These map each placed tile to its cell. Log throws KeyNotFoundException for any object that
    /// Start did not place.
    /// </summary>
    static Dictionary<GameObject, int> colDict = new Dictionary<GameObject, int>();
    static Dictionary<GameObject, int> rowDict = new Dictionary<GameObject, int>();

    /// <summary>
    /// Advances the cell's stored rotation by 60 degrees, so 300 wraps to 0. It then logs the whole
    /// table as a C# initializer laid out like correctRotations. The tile's transform is not
    /// changed.
    /// </summary>
    public static void Log(GameObject go)
    {
        correctRotations[rowDict[go]][colDict[go]] = (correctRotations[rowDict[go]][colDict[go]] + 60) % 360;

        string printString = "static int[][] correctRotations = new int[][] {\n";
        for (int i = 0; i < correctRotations.Length; i++)
        {
            if (i != 0)
            {
                printString += "\t, ";
            }
            else
            {
                printString += "\t  "; // 2 spaces
            }
            printString += "new int[] {";
            for (int j = 0; j < correctRotations[i].Length; j++)
            {
                if (j != 0)
                {
                    printString += ", ";
                }
                printString += correctRotations[i][j];
            }
            printString += "}\n";
        }
        printString += "};\n";

        rowLog.Add(rowDict[go]);
        colLog.Add(colDict[go]);
        Debug.Log(printString);
    }

    /// <summary>
    /// Appends the tile, then looks for a line with one end on the edge facing back along the path.
    /// It follows the other end into the next cell, stopping at the first such line.
    /// </summary>
    bool RouteExists(int incomingDirection, int currentRow, int currentCol, List<GameObject> currentRoute)
    {
        // Update route
        currentRoute.Add(tiles[currentRow][currentCol]);

        // See if there is a connection
        bool exists = false;
        for (int i = 0; i < lines[board[currentRow][currentCol]].Length; i++)
        {
            int newRow = 0;
            int newCol = 0;
            // Converts the line's tile edges into board directions for this cell's rotation.
            int end1 = Rotated(currentRow, currentCol, lines[board[currentRow][currentCol]][i][0]);
            int end2 = Rotated(currentRow, currentCol, lines[board[currentRow][currentCol]][i][1]);
            if (end1 == Counterpart(incomingDirection) && GetNewTile(end2, currentRow, currentCol, ref newRow, ref newCol))
            {
                exists = RouteExists(end2, newRow, newCol, currentRoute);
                break;
            }
            else if (end2 == Counterpart(incomingDirection) && GetNewTile(end1, currentRow, currentCol, ref newRow, ref newCol))
            {
                exists = RouteExists(end1, newRow, newCol, currentRoute);
                break;
            }
            else if (newRow == 2 && newCol == 6)
            {
                exists = true;
                break;
            }
        }

        // Undo route here
        if (!exists)
        {
            currentRoute.RemoveAt(currentRoute.Count - 1);
        }
        return exists;
    }

    /// <summary>
    /// Steps to the neighbour in a direction: 0 is column + 1, 3 is column - 1, 1 and 2 go up a
    /// row, and 4 and 5 go down. Rows shrink away from row 2, so the column shifts on only one side
    /// of it. For example, direction 1 from (3, 2) gives (2, 3), but from (1, 2) it gives (0, 2).
    /// The method returns whether that cell exists.
    /// </summary>
    bool GetNewTile(int outgoingDirection, int currentRow, int currentCol, ref int newRow, ref int newCol)
    {
        newRow = currentRow;
        newCol = currentCol;
        if (outgoingDirection == 0)
        {
            newCol += 1;
            return newCol < board[newRow].Length;
        }
        else if (outgoingDirection == 1)
        {
            if (currentRow > 2)
            {
                newCol += 1;
            }
            newRow -= 1;
            return newRow >= 0 && newCol < board[newRow].Length;
        }
        else if (outgoingDirection == 2)
        {
            if (currentRow <= 2)
            {
                newCol -= 1;
            }
            newRow -= 1;
            return newCol >= 0 && newRow >= 0;
        }
        else if (outgoingDirection == 3)
        {
            newCol -= 1;
            return newCol >= 0;
        }
        else if (outgoingDirection == 4)
        {
            if (currentRow >= 2)
            {
                newCol -= 1;
            }
            newRow += 1;
            return newCol >= 0 && newRow < board.Length;
        }
        else if (outgoingDirection == 5)
        {
            if (currentRow < 2)
            {
                newCol += 1;
            }
            newRow += 1;
            return newRow < board.Length && newCol < board[newRow].Length;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Holds each cell's rotation in degrees, in multiples of 60, with the same shape as board. Log
    /// and Permute both change it.
    /// </summary>
    static int[][] correctRotations = new int[][] {
      new int[] {0, 180, 0, 120}
        , new int[] {0, 120, 0, 120, 0}
        , new int[] {240, 0, 300, 120, 300, 180}
        , new int[] {60, 120, 0, 120, 120}
        , new int[] {60, 0, 0, 60}
    };

    /// <summary>
    /// Shifts the edge back by one step per 60 degrees and wraps once. At 120 degrees, edge 1
    /// becomes 5 and edge 4 becomes 2. One wrap suffices because a cell never turns more than 5
    /// steps.
    /// </summary>
    int Rotated(int row, int col, int direction)
    {
        direction -= correctRotations[row][col] / 60;
        if (direction < 0)
        {
            direction += 6;
        }
        return direction;
    }

    /// <summary>
    /// Returns the opposite edge, pairing 0 with 3, 1 with 4 and 2 with 5. Leaving through 1 means
    /// entering the neighbour through 4.
    /// </summary>
    int Counterpart(int direction)
    {
        return (direction + 3) % 6;
    }

    IEnumerator Permute(int row, int col, string breadcrumb)
    {
        string newBreadcrumb = breadcrumb + row + "/" + col + " ";

        // Iterate over all possible angle combos and recursively calling for all neighbors that it has not yet visited
        int currentRotation = correctRotations[row][col] / 60;
        // A cell an outer Permute already holds is not rotated, but it is still checked and still
        // starts neighbour searches.
        bool previouslyLocked = locked[row][col];
        locked[row][col] = true;
        // Six 60-degree steps return the cell to the rotation it started with.
        for (int i = 0; i < 6; i++)
        {
            if (!previouslyLocked)
            {
                currentRotation = (currentRotation + 1) % 6;

                correctRotations[row][col] = (correctRotations[row][col] + 60) % 360;

                // Final rotation sets the angle
                tiles[row][col].transform.rotation = Quaternion.AngleAxis(correctRotations[row][col], Vector3.up);
            }

            // Check at that point if the new match differs from my current set
            List<GameObject> currentRoute = new List<GameObject>();
            // A route counts as an alternative unless it has exactly correctRoute's tiles in the
            // same order.
            if (RouteExists(0, 2, 0, currentRoute) && CorrectDiffersFromCurrent(currentRoute))
            {
                Debug.Log("Alternative route with same tiles exists: ");
                PrintRoute(currentRoute);
                yield break;
            }

            // Waits one frame before starting the neighbour searches.
            yield return null;

            // Starts one coroutine for each neighbour on the board. These run alongside each other
            // and share correctRotations and locked.
            for (int j = 0; j < 6; j++)
            {
                // Find the neighbor in the direction indexed by j
                int newRow = 0;
                int newCol = 0;
                if (GetNewTile(j, row, col, ref newRow, ref newCol))
                {
                    StartCoroutine(Permute(newRow, newCol, newBreadcrumb));
                }
            }
        }
        // Restores the lock state this call found.
        locked[row][col] = previouslyLocked;
        yield return null;
    }

    /// <summary>
    /// Compares the tiles by object reference and by position in the route.
    /// </summary>
    private bool CorrectDiffersFromCurrent(List<GameObject> currentRoute)
    {
        if (correctRoute.Count != currentRoute.Count)
        {
            return true; // Not identical routes
        }

        for (int i = 0; i < correctRoute.Count; i++)
        {
            if (currentRoute[i] != correctRoute[i])
            {
                return true; // Not identical routes
            }
        }

        return false;
    }

    private void PrintRoute(List<GameObject> currentRoute)
    {
        Debug.Log("Printing current route with " + currentRoute.Count + " tiles");
        for (int i = 0; i < currentRoute.Count; i++)
        {
            Debug.Log(currentRoute[i].name);
        }
    }
}
