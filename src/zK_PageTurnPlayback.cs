using UnityEngine;

// Page turning for the journal. Sits on the Main Camera; the Journal drives it.
public class zK_PageTurnPlayback : MonoBehaviour
{
	// pages in the journal
	public int numPages = System.Enum.GetValues(typeof(Journal.JournalPage)).Length;
	// page that is open
	public int mostRecentPage;
	// last sheet that can be turned to
	public int idxLastSheet;

	// fraction of the screen width the drag has to cover to turn a page
	const float turnThreshold = 0.25f;

	Texture2D[] pageTextures;
	bool started = false;
	bool activated = false;
	Rect normalizedViewport = new Rect(0, 0, 1, 1);
	float dragDeltaX = 0;

	void Start()
	{
		DoStart();
	}

	// May be called before Start (Journal.Load), so only the first call does the work
	public void DoStart()
	{
		if(started)
		{
			return;
		}
		started = true;

		pageTextures = new Texture2D[numPages];
		for(int i = 0; i < numPages; i++)
		{
			pageTextures[i] = Resources.Load<Texture2D>("Journal/Page" + i);
		}
		idxLastSheet = numPages - 1;
	}

	// Open the journal at a page; -1 is the first page
	public void Init(int journalPage)
	{
		DoStart();
		mostRecentPage = Mathf.Clamp(journalPage, 0, numPages - 1);
		dragDeltaX = 0;
	}

	public void Activate()
	{
		activated = true;
	}

	public void Deactivate()
	{
		activated = false;
		dragDeltaX = 0;
	}

	// Where the journal is drawn, in normalized screen coordinates (origin bottom left)
	public void SetNormalizedViewport(Rect viewport)
	{
		normalizedViewport = viewport;
	}

	public void SetLastSheetThatCanBeTurned(int sheet)
	{
		idxLastSheet = Mathf.Clamp(sheet, 0, numPages - 1);
	}

	// deltaX: horizontal drag so far, as a fraction of the screen width; negative turns forward
	public void Touch_StillDown(float deltaX)
	{
		dragDeltaX = deltaX;
	}

	public void Touch_UpThisFrame()
	{
		if(dragDeltaX <= -turnThreshold && mostRecentPage < idxLastSheet)
		{
			mostRecentPage++;
		}
		else if(dragDeltaX >= turnThreshold && mostRecentPage > 0)
		{
			mostRecentPage--;
		}
		dragDeltaX = 0;
	}

	void OnGUI()
	{
		if(!activated || pageTextures == null || normalizedViewport.width <= 0 || normalizedViewport.height <= 0)
		{
			return;
		}

		Rect pageRect = new Rect(
			normalizedViewport.x * Screen.width,
			(1 - normalizedViewport.y - normalizedViewport.height) * Screen.height,
			normalizedViewport.width * Screen.width,
			normalizedViewport.height * Screen.height);

		GUI.DrawTexture(pageRect, pageTextures[Mathf.Clamp(mostRecentPage, 0, numPages - 1)]);
	}
}
