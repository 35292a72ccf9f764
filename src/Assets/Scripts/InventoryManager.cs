/*
 * Lays out the inventory panel and its slots for the current screen height, keeps the registered
 * items, and holds a fixed array of slots plus separate flags and slots for the controller and
 * journal. Each Update keeps the inventory camera aligned, handles clicks and drags on the panel,
 * advances every registered item, and then lets an unconsumed click pick up the first item that
 * allows it. Awake must run before Update, and items must be registered before Load so that saved
 * names can be matched. Every change to the slot contents is saved through the chapter.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryManager {
	/// <summary>
	/// Below this screen height, scale is Screen.height / 1036 instead of fitting the full texture
	/// height. For example, a 720-pixel screen gives a scale of about 0.695.
	/// </summary>
	const float minInventoryTextureCropHeight = 1036;
	
	Texture2D inventoryTexture;
	Rect inventoryRegion;
	/// <summary>
	/// Slot positions and sizes are given in unscaled texture pixels and converted to screen space
	/// in Awake.
	/// </summary>
	Vector2 topSlotPosition = new Vector2(40, 645);
	float scale = 1;
	float slotStep = 121;
	Vector2 slotSize = new Vector2(91, 88);
	public Rect controllerSlot = new Rect(38, 331, 92, 92);
	public Rect journalSlot = new Rect(38, 490, 92, 92);
	Vector2 leftTop = Vector2.zero;
	List<InventoryItem> registeredInventoryItems = new List<InventoryItem>();
	/// <summary>
	/// A null entry is an empty slot; Add fills the lowest empty index.
	/// </summary>
	InventoryItem[] inventory = new InventoryItem[Constants.MaxNumberInventoryItems];
	Dictionary<InventoryItemId, InventoryItem> inventoryItemsById = new Dictionary<InventoryItemId, InventoryItem>();
	bool dragging = false;
	Vector2 draggingOffset = Vector2.zero;
	int draggingIndex = -1;
	Color backgroundFade = new Color(0, 0, 0, 0.7f);
	GameObject inventoryCameraObject;
	Camera inventoryCamera;
	Chapter chapter;
	bool controllerInInventory = false;
	InventoryItem controllerInventoryItem;
	public bool journalInInventory = false;
	public InventoryItem journalInventoryItem;
	FadeTexture inventoryIconFade;
	Vector2 startDraggingPosition;
	
	/// <summary>
	/// Set while the controller or journal is open, so that presses no longer start drags or open
	/// them again.
	/// </summary>
	bool screenLocked = false;
	
	static public InventoryManager instance;
		
	public InventoryManager(Chapter _chapter) {
		chapter = _chapter;
	}

	public void Awake() {
		CreateCamera();
		
		inventoryTexture = Resources.Load<Texture2D>("InventoryPanel");
		if(Screen.height < minInventoryTextureCropHeight) {
			scale = Screen.height / minInventoryTextureCropHeight;
		}
		else {
			scale = (float) Screen.height / inventoryTexture.height;
		}
		float leftTop_height = inventoryTexture.height * scale;
		float leftTop_width = inventoryTexture.width * scale;
		// Centers the panel vertically; leftTop.x stays 0, so the panel sits at the left edge.
		leftTop.y = (Screen.height - leftTop_height) / 2;
		inventoryRegion = new Rect(leftTop.x, leftTop.y, leftTop_width, leftTop_height);
	
		// Scale first, then offset. For example, with scale 0.5 and leftTop (0, 40),
		// topSlotPosition becomes (20, 362.5).
		topSlotPosition *= scale;
		topSlotPosition += leftTop;
		slotStep *= scale;
		slotSize *= scale;
		
		journalSlot.position *= scale;
		journalSlot.size *= scale;
		journalSlot.position += leftTop;
		controllerSlot.position *= scale;
		controllerSlot.size *= scale;
		controllerSlot.position += leftTop;

		AddDebugItems();	
	}
		
	/// <summary>
	/// Drag handling runs before pick-up, so a press it consumes never also picks up an item from
	/// the scene.
	/// </summary>
	public void Update() {
		UpdateInventoryCameraTransform();	
		
		CheckDragFromInventory();
		
		for(int i = 0; i < registeredInventoryItems.Count; ++i)
			registeredInventoryItems[i].Update();
		
		if(!IM.InputConsumed && IM.downThisFrame && IM.ClickedObject != null) {
			// add the first registered item that can be picked up
			for(int i = 0; i < registeredInventoryItems.Count; ++i) {
				if(registeredInventoryItems[i].CanPickUp()) {
		    		// Sets the inventory camera's viewport to the full screen.
		    		inventoryCamera.rect = new Rect(0, 0, 1, 1);
		    		IM.InputConsumed = true;
					Add(registeredInventoryItems[i]);
					break;
				}
			}
		}
	}
			
	public void OnGUI_Border() {
		GUI.DrawTexture(inventoryRegion, inventoryTexture, ScaleMode.ScaleToFit, true);
	}
		
	/// <summary>
	/// Controller and journal are drawn first, then the slots, with the enlarged icon fade on top.
	/// </summary>
	public void OnGUI_Items() {
		if(controllerInInventory) {
			controllerInventoryItem.OnGUI();
		}

		if(journalInInventory) {
			journalInventoryItem.OnGUI();
		}

		for(int i = 0; i < Constants.MaxNumberInventoryItems; ++i) {
			if(inventory[i] != null)
				inventory[i].OnGUI();
		}
			
		if(inventoryIconFade != null)
			inventoryIconFade.OnGUI();
	}

	/// <summary>
	/// Items with id None stay in the list but are not added to the dictionary. A repeated id
	/// replaces the earlier dictionary entry, while the list keeps both.
	/// </summary>
	public void Register(InventoryItem inventoryItem) {
		registeredInventoryItems.Add(inventoryItem);
		if(inventoryItem.inventoryItemId != InventoryItemId.None)
			inventoryItemsById[inventoryItem.inventoryItemId] = inventoryItem;
	}
	
	/// <summary>
	/// Turns the collider back on first, then adds the item normally.
	/// </summary>
	public void DebugAdd(InventoryItem inventoryItem) {
		if(inventoryItem.colliderGameObject != null) {
			inventoryItem.colliderGameObject.collider.enabled = true;
		}
		Add(inventoryItem);
	}
	
	// add an item
	public void Add(InventoryItem inventoryItem) {
		if(inventoryItem == controllerInventoryItem) {
			controllerInventoryItem.FlyIn();
			controllerInInventory = true;
			chapter.SaveGameState();
		}
		else if(inventoryItem == journalInventoryItem) {
			journalInventoryItem.FlyIn();
			journalInInventory = true;
			chapter.SaveGameState();
		}
		else {		
			for(int i = 0; i < Constants.MaxNumberInventoryItems; ++i) {
				if(inventory[i] == null) {
					inventoryItem.SetGuiRect(InventoryItemRect(i));
					inventory[i] = inventoryItem;
					inventory[i].FlyIn();
					chapter.SaveGameState();
					break;
				}
			}
		}
	}
	
	// remove an item
	public void Remove(int itemIndex) {
		inventory[itemIndex] = null;
		chapter.SaveGameState();
	}

	/// <summary>
	/// One key per slot holds the id name, or the transform path when the id is None, or an empty
	/// string for an empty slot.
	/// </summary>
	public void Save() {
		SavedGame.Set("ControllerInInventory", controllerInInventory);
		SavedGame.Set("JournalInInventory", journalInInventory);
		for(int i = 0; i < Constants.MaxNumberInventoryItems; ++i) {
			if(inventory[i] == null)
				SavedGame.Set("InventoryGameObject" + i, string.Empty);
			else {
				string key = "InventoryGameObject" + i;
				string value;
				if(inventory[i].inventoryItemId != InventoryItemId.None)
					value = inventory[i].inventoryItemId.ToString();
				else
					value = Utilities.GetPath(inventory[i].gameObject.transform);
				SavedGame.Set(key, value);
			}
		}
	}
	
	public void Load() {
		// The OR keeps a flag that is already true in memory even when the save says false.
		controllerInInventory = SavedGame.Get("ControllerInInventory", false) || controllerInInventory;
		if(controllerInInventory) {
			PutControllerInInventory();
		}
	
		journalInInventory = SavedGame.Get("JournalInInventory", false) || journalInInventory;
		if(journalInInventory) {
			if(journalInventoryItem == null) { // for best practices style, journal should have an ID and have been registered before we load
				journalInventoryItem = new InventoryItem(InventoryItemId.Journal, null, Journal.icon);
				journalInventoryItem.iconSmall = Journal.iconSmall;
			}
			journalInventoryItem.SetGuiRect(journalSlot);
			journalInventoryItem.LoadIntoInventory();
		}
		
		for(int i = 0; i < Constants.MaxNumberInventoryItems; ++i) {
			string gameObjectName = SavedGame.Get("InventoryGameObject" + i, string.Empty);
			// A saved name that matches no registered item leaves the slot empty.
			inventory[i] = GetRegisteredInventoryItem(gameObjectName);
			if(inventory[i] != null) {
				inventory[i].SetGuiRect(InventoryItemRect(i));
				inventory[i].LoadIntoInventory();
			}
		}
	}
	
	/// <summary>
	/// Clears the slots and flags, then writes the empty state to the save.
	/// </summary>
	public void Reset() {
		controllerInInventory = false;
		journalInInventory = false;
		for(int i = 0; i < Constants.MaxNumberInventoryItems; ++i) {
			inventory[i] = null;
		}
		Save(); 
	}
	
	/// <summary>
	/// Returns the first registered item whose id name, or transform path when the id is None,
	/// equals the saved string; an empty string returns null.
	/// </summary>
	InventoryItem GetRegisteredInventoryItem(string gameObjectName) {
		if(gameObjectName == string.Empty)
			return null;
			
		for(int i = 0; i < registeredInventoryItems.Count; ++i) {
			string compareName;
			if(registeredInventoryItems[i].inventoryItemId != InventoryItemId.None)
				compareName = registeredInventoryItems[i].inventoryItemId.ToString();
			else
				compareName = Utilities.GetPath(registeredInventoryItems[i].gameObject.transform);
			
			if(compareName == gameObjectName)
				return registeredInventoryItems[i];
		}
		
		return null;
	}
			
	void AddDebugItems() {
	}
	
	/// <summary>
	/// Branch order matters. While the enlarged icon is available, a press fades it out; while it
	/// is still drawing, input is swallowed. Otherwise a press may open the controller or journal
	/// or start a drag from a slot, holding the press moves the icon, and releasing it tries the
	/// drop.
	/// </summary>
	void CheckDragFromInventory() {
		if(IM.GetInputConsumed(this))
			return;

		if(inventoryIconFade != null && inventoryIconFade.available && IM.downThisFrame) {
			inventoryIconFade.SetBackgroundRange(backgroundFade, Color.clear);
			inventoryIconFade.FadeOutDone = InventoryIconFadeOutDone;
			inventoryIconFade.Start(FadeType.FadeOut);
			IM.InputConsumed = true;
		}
		else if(inventoryIconFade != null && inventoryIconFade.drawing) {
			IM.InputConsumed = true;
		}
		else if(!screenLocked && IM.downThisFrame) {
			if(inventoryRegion.Contains(IM.guiPosition))
	    		IM.InputConsumed = true;

			if(controllerInInventory && controllerInventoryItem.homeGuiRect.Contains(IM.guiPosition)) {
				Controller.ShowController();				
			}
			else if(journalInInventory && journalInventoryItem.homeGuiRect.Contains(IM.guiPosition)) {
				Journal.ShowJournal();
			}
			else {
				for(int i = 0; i < Constants.MaxNumberInventoryItems; ++i) {
					if(inventory[i] == null)
						continue;
					
					if(inventory[i].homeGuiRect.Contains(IM.guiPosition)) {
						dragging = true;
						draggingIndex = i;
						// The offset keeps the icon at the same position relative to the pointer
						// while it is dragged.
						draggingOffset = IM.guiPosition - inventory[i].homeGuiRect.position;
						startDraggingPosition = IM.guiPosition;
						break;
					}
				}
			}
		}
		else if(dragging && !IM.upThisFrame) {
			IM.InputConsumed = true;
			inventory[draggingIndex].currentGuiRect.position = IM.guiPosition - draggingOffset;
		}
		else if(dragging && IM.upThisFrame) {
			IM.InputConsumed = true;
			dragging = false;
			// A successful drop frees the slot. On failure CanDrop has already sent the icon
			// flying home.
			if(inventory[draggingIndex].CanDrop()) {
				Remove(draggingIndex);
			} 
			else {
				// A release within 1% of Constants.screenHypot from the press counts as a tap, and
				// opens the enlarged icon modally.
				if(Vector2.Distance(IM.guiPosition, startDraggingPosition) < Constants.screenHypot * 0.01f) {
					IM.SetModal(true, this);
					inventoryIconFade = new FadeTexture(inventory[draggingIndex].icon, 0.25f, inventory[draggingIndex].iconLargeRect);
					inventoryIconFade.SetBackgroundRange(Color.clear, backgroundFade);
					inventoryIconFade.Start(FadeType.FadeIn);
				}
			}
		}
	}
	/// <summary>
	/// Runs once the enlarged icon has faded out, and releases the modal lock taken when it opened.
	/// </summary>
	void InventoryIconFadeOutDone(FadeTexture fadeTexture) {
		inventoryIconFade.Stop();
		IM.SetModal(false, this);
	}

	/// <summary>
	/// Slots stack downward from topSlotPosition. Unscaled, slot 2 has y = 645 + 2 * 121 = 887.
	/// </summary>
	Rect InventoryItemRect(int itemIndex) {
		return new Rect(topSlotPosition.x, topSlotPosition.y + slotStep * itemIndex, slotSize.x, slotSize.y);
	}
	
	// make a camera that renders only the inventory layer on top of the main camera
	void CreateCamera() {		
		// Removes the dragged-object layer from the main camera so only the inventory camera draws
		// it. Clearing only depth keeps the main camera's image underneath.
		Camera.main.cullingMask &= ~(1 << Constants.DraggedObjectLayer);
		
		inventoryCameraObject = new GameObject();
		inventoryCameraObject.name = "Inventory Camera";
		inventoryCamera = inventoryCameraObject.AddComponent<Camera>();
		inventoryCamera.depth = 0;
		inventoryCamera.clearFlags = CameraClearFlags.Depth;
		inventoryCamera.cullingMask = (1 << Constants.DraggedObjectLayer);
	}

	/// <summary>
	/// Copies the main camera's pose and near plane every frame, so dragged objects line up with
	/// the scene.
	/// </summary>
	void UpdateInventoryCameraTransform() {
		inventoryCameraObject.transform.position = Camera.main.transform.position;
		inventoryCameraObject.transform.rotation = Camera.main.transform.rotation;
		inventoryCamera.nearClipPlane = Camera.main.nearClipPlane;
	}
	
	/// <summary>
	/// Also registers the item, so it takes part in Update and pick-up like any other item.
	/// </summary>
	public void RegisterController(InventoryItem _controller) {
		controllerInventoryItem = _controller;
		controllerInventoryItem.SetGuiRect(controllerSlot);
		Register(controllerInventoryItem);
	}
	
	public void RegisterJournal(InventoryItem _journal) {
		journalInventoryItem = _journal;
		journalInventoryItem.SetGuiRect(journalSlot);
		Register(journalInventoryItem);
	}
	
	/// <summary>
	/// The controller and journal open and close methods lock or unlock the screen and hide or show
	/// the icon. Closing sets drawIcon to true whatever the item's state is.
	/// </summary>
	public void OpenController() {
		screenLocked = true;
		controllerInventoryItem.drawIcon = false;
	}
	
	public void CloseController() {
		screenLocked = false;
		controllerInventoryItem.drawIcon = true;
	}
	
	public void OpenJournal() {
		screenLocked = true;
		journalInventoryItem.drawIcon = false;
	}
	
	public void CloseJournal() {
		screenLocked = false;
		journalInventoryItem.drawIcon = true;
	}
	
	/// <summary>
	/// Builds an item with no game object when no controller was registered, then restores it into
	/// its slot without a flight.
	/// </summary>
	public void PutControllerInInventory() {
		controllerInInventory = true;
		if(controllerInventoryItem == null) {
			controllerInventoryItem = new InventoryItem(InventoryItemId.Controller, null, Controller.icon);
			controllerInventoryItem.iconSmall = Controller.iconSmall;
		}
		controllerInventoryItem.SetGuiRect(controllerSlot);
		controllerInventoryItem.LoadIntoInventory();		
	}
	
	public void PutJournalInInventory() {
		journalInInventory = true;
		if(journalInventoryItem == null) {
			journalInventoryItem = new InventoryItem(InventoryItemId.Journal, null, Journal.icon);
			journalInventoryItem.iconSmall = Journal.iconSmall;
		}
		journalInventoryItem.SetGuiRect(journalSlot);
		journalInventoryItem.LoadIntoInventory();		
	}
	
	/// <summary>
	/// Returns null for ids that were never registered, including None.
	/// </summary>
	public InventoryItem GetInventoryItem(InventoryItemId inventoryItemId) {
		if(inventoryItemsById.ContainsKey(inventoryItemId)) {
			return inventoryItemsById[inventoryItemId];
		}
		
		return null;
	}
}
