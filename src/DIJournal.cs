using UnityEngine;

//This class is the API into the new journal

public static class Journal
{

	public enum JournalPage
	{
		Fluff1,
		Fluff2,
		Fluff3,
		Fluff4,
		Fluff5,
		Map,
		RuzzlePuzzle,
		ButtonPyramid,
		PneumaticGem,
		CombinationLock,
		FourKey,
		RuzzleHack,
		EightButton,
		RoverCam,
		ObeliskSlats,
		JournalKey
	}

	const float animationPeriod = 0.5f;

	//These probably won't last until release, but they're useful right now
	public static Texture2D icon;
	public static Texture2D iconSmall;

	static Rect closeIconUnscaledRect = new Rect (1790, 100, 100, 100);

	static zK_PageTurnPlayback journalApi;
	static float startAnimationTime;
	static Vector2 inventoryPosition;
	static Texture2D closeIconTexture;
	static Texture2D lockIconTexture;
	static Texture2D unlockIconTexture;

	static Icon closeIcon;
	static Icon lockIcon;
	static Icon unlockIcon;
	
	static Rect closeIconRect;
	static Rect lockIconRect;

	static bool awake = false;

	public static JournalState journalState = JournalState.Closed;
	static bool draggingPage = false;
	public static bool showCloseIcon = true;

	public static StateChangeDelegate StateChange = null;
	public delegate void StateChangeDelegate(JournalState _journalState);

	public static PageChangeDelegate PageChange = null;
	public delegate void PageChangeDelegate(int oldPage, int newPage);

	static int lastAllowedPage = 0;

	static Rect lockIconUnscaledRect = new Rect(1660, 1250, 100, 100);
	static bool cheater = false;

	public enum JournalState
	{
		Closed,
		Opening,
		Open,
		Closing
	}


	public static void Awake()
	{
		journalState = JournalState.Closed;

		//Load resources
		icon = Resources.Load<Texture2D>("InventoryIcons/Journal4");
		iconSmall = Resources.Load<Texture2D>("InventoryIcons/Journal4_small");

		//Get journal api
		journalApi = Camera.main.GetComponent<zK_PageTurnPlayback>();

		// Without the component, awake stays false and Update and OnGUI do nothing.
		if(journalApi == null)
		{
			Debug.Log("Couldn't find component 'zK_PageTurnPlayback' on Main Camera");
			return;
		}

		// Existing subscribers are dropped here, so handlers must be added after Awake.
		StateChange = null;
		PageChange = null;

		closeIconRect = Utilities.AdjustForScreenRes(closeIconUnscaledRect);
		closeIconTexture = Resources.Load<Texture2D>("From Designer/Icons/X/x, red");
		closeIcon = new Icon(closeIconTexture, closeIconRect);

		lockIconRect = Utilities.AdjustForScreenRes(lockIconUnscaledRect);
		lockIconTexture = Resources.Load<Texture2D>("From Designer/Icons/Lock/lock, red");
		unlockIconTexture = Resources.Load<Texture2D>("From Designer/Icons/Unlock/unlock, red");
		lockIcon = new Icon(lockIconTexture, lockIconRect);
		unlockIcon = new Icon(unlockIconTexture, lockIconRect);

		//This is a little odd, but since the inventory is an overlay graphic, the journal needs to know where the inventory is
		inventoryPosition = InventoryManager.instance.journalSlot.position + InventoryManager.instance.journalSlot.size/2;

		awake = true;
	}

	public static void ShowJournal()
	{
		// Calls made while the journal is animating are ignored.
		if(journalState != JournalState.Closed)
			return;

		startAnimationTime = TimeHelper.time;
		SetState(JournalState.Opening);

		journalApi.Activate();

		//Set the sheet to be animating in
		journalApi.SetNormalizedViewport(new Rect(0,0,0,0));

		InventoryManager.instance.OpenJournal();
	}

	public static void HideJournal()
	{
		if(journalState != JournalState.Open)
			return;

		startAnimationTime = TimeHelper.time;
		SetState(JournalState.Closing);
	}

	//Adds animation when opening/closing journal
	static void UpdateShowHide()
	{
		//Animate journal opening
		if(journalState == JournalState.Opening)
		{
			// t is not clamped and passes 1 on the last frame. The clamp keeps the viewport inside
			// 0..1, and the state changes once 0.5 seconds have passed. At 0.25 seconds, t is 0.5.
			float t = (TimeHelper.time - startAnimationTime)/animationPeriod;
			AnimateJournal(Mathf.Clamp01(Functions.EaseInOut(t)));
			if(t>=1)
				SetState(JournalState.Open);
		}
		//Animate journal closing
		else if(journalState == JournalState.Closing)
		{
			float t = (TimeHelper.time - startAnimationTime)/animationPeriod;
			// Uses 1-t so closing plays the opening animation backwards.
			AnimateJournal(Mathf.Clamp01(Functions.EaseInOut(1-t)));
			if(t>=1)
			{
				SetState(JournalState.Closed);
				// Deactivated only after the viewport has shrunk back to the inventory slot.
				journalApi.Deactivate();
				InventoryManager.instance.CloseJournal();
			}
		}
	}

	//Zooms journal into the proper position for inventory to the full screen
	static void AnimateJournal(float fraction)
	{
		// Fraction 0 is a zero-size viewport at the inventory slot and 1 is the full screen. Y is
		// flipped because GUI y grows downward. For example, a slot centre at (1800, 100) on
		// 1920x1080 with fraction 0.5 gives x 0.469 and y 0.454.
		float x = inventoryPosition.x/Screen.width * (1-fraction);
		float y = (Screen.height-inventoryPosition.y)/Screen.height * (1-fraction);
		journalApi.SetNormalizedViewport(new Rect(x,y,fraction,fraction));
	}

	//Journal update. Call once a frame after all input code has run
	public static void Update()
	{
		if(!awake)
			return;

		UpdateShowHide();

		// The close icon takes precedence, so the lock icon is not checked in the same frame.
		if(showCloseIcon && closeIcon.Update())
		{
			HideJournal();
		}
		//If we're in debug mode, unlock all pages
		else if(Constants.isDebugBuild && lockIcon.Update())
		{
			// Debug toggle that unlocks every sheet. Turning it off puts back the stored limit.
			cheater = !cheater;
			if(cheater)
				journalApi.SetLastSheetThatCanBeTurned(journalApi.numPages-1);
			else
				journalApi.SetLastSheetThatCanBeTurned(lastAllowedPage);
		}

		//Disable journal dragging if other code wants exclusive input rights
		if(IM.GetInputConsumed(journalApi))
			return;

		// A drag can only start while fully Open, and every drag branch claims the input for this
		// frame.
		if(journalState == JournalState.Open && IM.downThisFrame)
		{
			IM.InputConsumed = true;
			draggingPage = true;
		}
		else if (draggingPage && IM.upThisFrame)
		{
			IM.InputConsumed = true;
			draggingPage = false;
			// PageChange fires only when releasing the drag left the journal on a different page.
			int prev = journalApi.mostRecentPage;
			journalApi.Touch_UpThisFrame();

			int curr = journalApi.mostRecentPage;
			if (prev != curr && PageChange != null)
				PageChange(prev, curr);
		}
		else if (draggingPage)
		{
			IM.InputConsumed = true;
			journalApi.Touch_StillDown((IM.deltaGuiPositionTotalScaled.x));
		}
	}

	public static void OnGUI()
	{
		if(!awake)
			return;
		
		if(journalState == JournalState.Open)
		{
			if(showCloseIcon)
				closeIcon.OnGUI();

			//If cheating, show unlocked icon; draw lock if page is locked
			if(cheater)
				unlockIcon.OnGUI();
			else if(journalApi.mostRecentPage == lastAllowedPage && lastAllowedPage != (journalApi.numPages-1))
				lockIcon.OnGUI();

		}
	}

	public static void Load()
	{
		// Need to attempt to do Start on journal because Load can be called before Start in some cases(i.e. on Pneumatic Door Puzzle play)
		if (journalApi != null)
		{
			journalApi.DoStart(); 
		}

		//Don't bother if the api can't be found
		if(journalApi == null)
			return;

		// A saved Opening state comes back fully Open and a saved Closing state comes back Closed,
		// so no animation is resumed.
		journalState = (JournalState)SavedGame.Get("JournalState", (int)JournalState.Closed);

		//If saved closing, just close it
		if (journalState == JournalState.Closing)
			journalState = JournalState.Closed;
		else if(journalState == JournalState.Opening || journalState == JournalState.Open)
		{
			//Because this is called before Awake, we need to set modal state appropriately here
			SetModal(true);

			journalState = JournalState.Open;
			journalApi.Activate();
			journalApi.SetNormalizedViewport(new Rect(0,0,1,1));
			InventoryManager.instance.OpenJournal();
		}

		//Needed to explicitly set the journal page to overwrite state
		int journalPage = SavedGame.Get("JournalPage", -1);
		journalApi.Init (journalPage);
		
		lastAllowedPage = SavedGame.Get("LastAllowedJournalPage", (int)JournalPage.Fluff5);
		//Clamp
		lastAllowedPage = Mathf.Max(lastAllowedPage, journalPage);
		journalApi.SetLastSheetThatCanBeTurned (lastAllowedPage);
	}

	public static void Save()
	{
		SavedGame.Set("JournalState", (int)journalState);
		SavedGame.Set("LastAllowedJournalPage", lastAllowedPage);
		if(journalApi != null)
			SavedGame.Set("JournalPage", journalApi.mostRecentPage);
	}

	public static void Reset()
	{
		journalState = JournalState.Closed;

		SavedGame.DeleteKey("JournalState");
		SavedGame.DeleteKey("JournalPage");
		SavedGame.DeleteKey("LastAllowedJournalPage");
	}

	static void SetState(JournalState _journalState)
	{
		journalState = _journalState;

		// Input stays modal through the whole closing animation and is released only once the
		// journal is Closed.
		if(journalState == JournalState.Opening)
			SetModal(true);
		else if(journalState == JournalState.Closed)
			SetModal(false);

		if(StateChange != null)
			StateChange(journalState);
	}

	public static int GetNumPages()
	{
		return journalApi.numPages;
	}

	public static int GetLastAllowedPage()
	{
		return journalApi.idxLastSheet;
	}

	public static void SetLastAllowedPage(JournalPage _lastAllowedPage)
	{
		// Can lower the limit, unlike SetPageAllowed. Both store one less than the enum value.
		lastAllowedPage = (int)_lastAllowedPage - 1;
		journalApi.SetLastSheetThatCanBeTurned (lastAllowedPage);
	}

	//Only ever raises the last allowed page, never lowers it
	public static void SetPageAllowed(JournalPage pageAllowed)
	{
		lastAllowedPage = Mathf.Max((int)pageAllowed - 1, lastAllowedPage);
		journalApi.SetLastSheetThatCanBeTurned(lastAllowedPage);
	}

	static void SetModal(bool modal)
	{
		IM.SetModal(modal, journalApi);
		if(modal)
		{
			IM.AddModalOwner(journalApi, closeIcon);
			IM.AddModalOwner(journalApi, lockIcon);
		}
	}
}
