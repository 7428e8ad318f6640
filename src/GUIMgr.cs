/*
 * Draws the game's whole Unity immediate-mode overlay: main menu, load/save slots, options, help,
 * credits, start, death, win, level-up, stats and inventory screens. Each OnGUI pass checks screen
 * flags in a fixed priority order and draws only the first match, so a flag set by a button or by
 * another component (through the public fields or GUIMgr.i) takes over from the next frame. Enable
 * switches between this overlay and the fake GUI in GameMgr, and delays the actual disabling by a
 * short Invoke. Update turns mouse drags into scrolling of the inventory strip and tracks a
 * press-and-hold state, which OnInventoryGUI reads. SetResolution computes every rectangle and
 * font size from the screen size and must run before drawing; Start calls it once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIMgr : MonoBehaviour
{
	/// <summary>
	/// Singleton handle assigned in Awake, so it refers to the most recently awakened instance;
	/// other scripts reach the overlay through it.
	/// </summary>
	public static GUIMgr i = null;
	
	void Awake()
	{
		GUIMgr.i = this;
		// Turns off the GUILayout pass. Every control below is placed with an explicit Rect, so no
		// GUILayout calls are needed.
		useGUILayout = false;
	}
	
	void Start()
	{
		// Integer Random.Range excludes its upper bound, so the value is 10 to 99. It is only
		// shown as a count on the final win screen.
		nosePicking    = UnityEngine.Random.Range(10,100);
		
		// Layout is computed from the current screen size. SetResolution is public and can be
		// called again to rebuild every rect and font size.
		SetResolution(Screen.width, Screen.height);
	}
	
	/// <summary>
	/// Opens a store page that depends on GameMgr.i.version. It does nothing for version value 0 or
	/// for any version other than the two compared here.
	/// </summary>
	protected void BuyNow()
	{
		if((int)GameMgr.i.version == 0)
			return;
		
		if(GameMgr.i.version == Version.FreeNormal)
			Application.OpenURL("http://www.studio.example/projectpages/pitman/buy-pc.html");
		else if(GameMgr.i.version == Version.FreeDesura)
			Application.OpenURL("http://www.desura.com/games/pitman");
	}
	
	/// <summary>
	/// Enabling cancels a pending DisableInvoke, so a disable followed quickly by an enable leaves
	/// the overlay on. Disabling shows the fake GUI at once but turns this component off 0.01 s
	/// later, so the component is still enabled for the rest of the current GUI pass that called
	/// Enable(false).
	/// </summary>
	public void Enable(bool enable)
	{
		if(enable)
		{
			CancelInvoke("DisableInvoke");
			enabled = true;
			GameMgr.i.FakeGUI_Enable(false);
		}
		else
		{
			GameMgr.i.FakeGUI_Enable(true);
			Invoke("DisableInvoke", 0.01f);
		}
	}
	
	/// <summary>
	/// Clears the dead, help and credits flags so the next Enable(true) does not reopen those
	/// screens. load, save, options, gameWon and gameStart are left as they are.
	/// </summary>
	void DisableInvoke()
	{
		dead = 0;
		help = false;
		credits = false;
		enabled = false;
	}
	
	/// <summary>
	/// Integer Random.Range(0,6) yields 0 to 5, so each case is reachable. Case 4 depends on the
	/// version. The headline goes into deadMessage, shown on death page 1, and deadStats adds the
	/// saved statistics for page 2.
	/// </summary>
	public void DieTextPrepare()
	{
		switch(UnityEngine.Random.Range(0,6))
		{
		case 0: deadMessage = "At least this was a very heroic death!"; 
			break;
		case 1:	deadMessage = "You nearly found those artifacts - really!"; 
			break;
		case 2:	deadMessage = "Better luck next time!"; 
			break;
		case 3: deadMessage = "Oh no!"; 
			break;
		case 4:	deadMessage = (int)GameMgr.i.version == 0 ? "Must be a bug in the game, I think we fixed\nit now ... try it again!" : "Better luck next time!"; 
			break;
		case 5:	deadMessage = "I've fallen and I can't get up!"; 
			break;
		}
		
		deadStats = deadMessage + "\n\n";
		deadStats += "Until your death you ...\n";
		// Plural suffix: a count of 1 prints "1 round", while 0 or 2 print "0 rounds" or "2
		// rounds". The same rule applies to the card and creature lines.
		deadStats += "... survived " + GameSave.data.statsSurvivedRounds + " round" + (GameSave.data.statsSurvivedRounds != 1 ? "s" : string.Empty) + "!\n";
		deadStats += "... exposed " + GameSave.data.statsOpenedCards + " card" + (GameSave.data.statsOpenedCards != 1 ? "s" : string.Empty) + "!\n";
		deadStats += "... killed " + GameSave.data.statsSlainMonsters + " creature" + (GameSave.data.statsSlainMonsters != 1 ? "s" : string.Empty) + "!";
	}
	
	/// <summary>
	/// Page 1 of the death screen. OnGUI shows it only if no higher-priority flag (load/save,
	/// options, help, credits, gameWon, gameStart) is set.
	/// </summary>
	public void Die()
	{
		dead = 1;
		Enable(true);
	}
	
	/// <summary>
	/// Messages are dropped while the overlay is disabled. Each message gets its own copy of
	/// messageStyle, so changes to one message's style stay with that message.
	/// </summary>
	public void FrontShortMessage(ShortMessage sm)
	{
		if(sm == null || !enabled)
			return;

		messages.Add(new GUIMessage(new GUIStyle(messageStyle), sm));
	}
	
	/// <summary>
	/// Sets the inventory header and restarts its clear timer. Non-empty text is cleared 1.25 s
	/// later unless it is set again first. Setting it every GUI pass, as the selected-item and
	/// hover code do, keeps it visible. An empty string clears it at once with no timer.
	/// </summary>
	protected void SetInventoryNameText(string text)
	{
		inventoryNameText = text;
		CancelInvoke("RemoveInventoryNameText");
		if(text.Length > 0)
			Invoke("RemoveInventoryNameText", 1.25f);
	}
	
	void RemoveInventoryNameText()
	{
		inventoryNameText = string.Empty;
	}
	
	/// <summary>
	/// Runs only in inventory mode with a live character. Input.mousePosition has y measured from
	/// the bottom of the screen, so it is flipped to GUI coordinates before being compared with
	/// inventoryAbsoluteGroup. A fresh press inside the strip while nothing is selected starts a
	/// drag. Selecting an item or releasing the button ends it.
	/// </summary>
	void Update()
	{
		if(mode == Mode.Inventory && GameMgr.i.mainCharacter != null)
		{
			bool keyAction = Input.GetMouseButtonDown(0);
			bool keyPressed = Input.GetMouseButton(0) || keyAction;
			mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if(selectedItem == null && keyAction && inventoryAbsoluteGroup.Contains(mousePos))
			{
				oldMousePos = mousePos;
				inventoryMoving = true;
			}
			else if(selectedItem != null || !keyPressed)
				inventoryMoving = false;
			
			if(inventoryMoving)
			{
				int inventoryMaxCapacity = SkillCalculations.InventoryMax(GameMgr.i.mainCharacter.skills);
				// The delta is old minus new, so dragging left raises inventoryPosition and
				// scrolls the strip toward later slots. 35% of each frame's delta also builds up
				// momentum in inventoryMovingXFade.
				inventoryMovingX = oldMousePos.x - mousePos.x;
				inventoryMovingXFade += inventoryMovingX*0.35f;

				// The upper bound is the full strip width minus the visible width. The iPad layout
				// uses two rows, so only capacity/2 columns count (integer division). Example:
				// capacity 10, item size 80, factor 1, group width 400 gives 10*80-400 = 400.
				if(isIPad)
					inventoryPosition = Mathf.Clamp(inventoryPosition + inventoryMovingX, 0, inventoryMaxCapacity/2 * inventoryItemSize * inventoryItemSizeFactor - inventoryGroup.width);
				else
					inventoryPosition = Mathf.Clamp(inventoryPosition + inventoryMovingX, 0, inventoryMaxCapacity * inventoryItemSize * inventoryItemSizeFactor - inventoryGroup.width);
				
				// When all slots fit inside the group, the upper bound is negative and Mathf.Clamp
				// returns that negative bound. This line pulls the position back to 0.
				if(inventoryPosition < 0)
					inventoryPosition = 0;
				// Total pixels dragged during this press. Once it reaches 8, the press no longer
				// counts as a tap below. It is reset to 0 whenever no drag is active.
				inventoryMoved += (int)Mathf.Abs(inventoryMovingX);
			}
			else if(inventoryMovingXFade > 0.001f || inventoryMovingXFade < -0.001f)
			{
				int inventoryMaxCapacity = SkillCalculations.InventoryMax(GameMgr.i.mainCharacter.skills);

				if(isIPad)
					inventoryPosition = Mathf.Clamp(inventoryPosition + inventoryMovingXFade, 0, inventoryMaxCapacity/2 * inventoryItemSize * inventoryItemSizeFactor - inventoryGroup.width);
				else
					inventoryPosition = Mathf.Clamp(inventoryPosition + inventoryMovingXFade, 0, inventoryMaxCapacity * inventoryItemSize * inventoryItemSizeFactor - inventoryGroup.width);

				if(inventoryPosition < 0)
					inventoryPosition = 0;
				inventoryMoved = 0;
			}
			else
				inventoryMoved = 0;
			
			oldMousePos = mousePos;
			// Momentum decays by 35% every frame whether or not a drag is active. Example: 10,
			// then 6.5, then about 4.2.
			inventoryMovingXFade *= 0.65f;
			
			// A new press starts tap tracking with the counter at 0. While the button is held and
			// the drag stays under 8 px, the counter adds seconds. At 0.75 s the tap expires and
			// the counter becomes -1. Release or a larger drag ends it at once. OnInventoryGUI
			// accepts item clicks only while inventoryClick is true, and shows hover names after
			// 0.1 s.
			if(keyAction)
			{
				inventoryClickCounter = 0;
				inventoryClick = true;
			}
			if(inventoryClick)
			{
				if(keyPressed && inventoryMoved < 8)
				{
					inventoryClickCounter += Time.deltaTime;
					if(inventoryClickCounter >= 0.75f)
					{
						inventoryClickCounter = -1;
						inventoryClick = false;
					}
				}
				else
					inventoryClick = false;
			}
		}
	}
	
	/// <summary>
	/// Screens are tested in priority order and each one returns, so only one is drawn per pass.
	/// Queued messages are processed only when the dialog, level-up, menu, skills or inventory path
	/// is drawn.
	/// </summary>
	void OnGUI()
    {
		Creature mainCharacter = GameMgr.i.mainCharacter;
		
		if( load || save )
		{
            OnLoadSaveGUI();
            return;
		}
		
		if( options )
		{
            OnOptionsGUI();
            return;
		}
		
		if( help )
        {
       		OnHelpGUI();
            return;
		}

		if( credits )
        {
			OnCreditsGUI();
            return;
		}

		if( gameWon > 0 )
        {
			OnGameWonGUI();
            return;
        }
		
		if( gameStart )
        {
			OnGameStartGUI();
            return;
		}
		
        if( dead > 0 )
        {
			OnDeadGUI();
            return;
        }
		
		// Shows a pending text with a Close button. Closing clears the text and disables the
		// overlay unless currentTextIsRead was set. That flag is then reset, so it applies to one
		// text only.
		if(mainCharacter != null && currentText != string.Empty)
		{
			GUI.Label(dialogWindow, currentText, dialogStyle);
			GUI.BeginGroup(dialogWindow);
			if(GUI.Button(rectButtonStart, "C L O S E", buttonStyle))
			{
				currentText = string.Empty;
				if(!currentTextIsRead)
					Enable(false);
				currentTextIsRead = false;
			}
			GUI.EndGroup();
			return;
		}

		// Stays on the level-up screen while GameSave.data.levelUp is above 0. The screen consumes
		// one level per Finish.
		if(mainCharacter != null && GameSave.data.levelUp > 0)
		{
			OnLevelUpGUI(mainCharacter);
			return;
		}

		if(mode == Mode.Menu)
			OnMenuGUI(mainCharacter);
		else if(mainCharacter != null)
		{
			// Skills and inventory both need the character. Menu mode can be drawn without one.
			if(mode == Mode.Skills || mode == Mode.Inventory)
			{
				if(mode == Mode.Skills)
					OnSkillsGUI(mainCharacter);
				else if(mode == Mode.Inventory)
					OnInventoryGUI(mainCharacter);

				// These buttons use dialogWindow coordinates. The group was opened by OnSkillsGUI
				// or OnInventoryGUI, and the EndGroup below closes it.
				if( GUI.Button(rectButton[0], "O K", buttonStyle ) )
				{
					DeselectItem();
					Enable(false);
				}
				// The middle button switches between the two character screens. The else-if means
				// only one of the two labels is drawn in a pass.
				if( mode == Mode.Inventory && GUI.Button(rectButton[1], "View Stats and Skills", buttonStyle ) )
				{
					mode = Mode.Skills;
				}
				else if( mode == Mode.Skills && GUI.Button(rectButton[1], "View Inventory", buttonStyle ) )
				{
					mode = Mode.Inventory;
				}
				if( GUI.Button(rectButton[2], "M E N U", buttonStyle ) )
				{
					mode = Mode.Menu;
				}
				GUI.EndGroup();
			}
		}
		
		// GUIMessage.Update returning false means the message is finished. At most one is removed
		// per pass, and the loop breaks right after Remove because changing the list ends valid
		// enumeration.
		foreach(GUIMessage gm in messages)
		{
			if(!gm.Update())
			{
				messages.Remove(gm);
				break;
			}
		}
    }
	
	/// <summary>
	/// Slots 1 to 6 map to rectButtonMenu[0..5], and GameSave.GetDescription supplies each label.
	/// Loading resets the game before GameSave.Load. If the load fails, the load flag stays set and
	/// the slot list remains on screen. Saving writes the slot and returns to the previous screen.
	/// </summary>
	void OnLoadSaveGUI()
	{
		GUI.Label(dialogWindow, load ? "Choose a Slot to Load a Game" : "Choose a Slot To Save the Game", helpStyle);
        GUI.BeginGroup(dialogWindow);
		for(int i = 1; i <= 6; i++)
		{
			if( GUI.Button(rectButtonMenu[i-1], GameSave.GetDescription(i), buttonStyle ) )
			{
				if(load)
				{
					if(GameSave.HasSave(i))
					{
						GameMgr.i.ResetEverything();
						
						if( GameSave.Load(i) )
						{
							load = false;
							Enable(false);
							GameMgr.i.ReloadData();
						}
					}
				}
				else
				{
					GameSave.Save(i);
					save = false;
				}
			}
		}
		if( GUI.Button(rectButtonStart, "B A C K", buttonStyle ) )
		{
			load = save = false;
		}
		GUI.EndGroup();
	}
	
	/// <summary>
	/// A GUI.Toggle result differs from the current state only in the pass where it is clicked. So
	/// each comparison below reacts only to a user click, not to the state being drawn.
	/// </summary>
	void OnOptionsGUI()
	{
		GUI.Label(dialogWindow, "Options", helpStyle);
        GUI.BeginGroup(dialogWindow);
		
		// Version 0 offers "Random" (index 0) and songs 1 to 4 at rectButtonMenu[12..16]. Clicking
		// an inactive choice starts that music. Clicking the active choice turns music off. Other
		// versions offer a single on/off toggle bound to song 1.
		if((int)GameMgr.i.version == 0)
		{
			GUI.Label(rectButtonMenu[11], "Background Music: (click to change or deactivate)", window2Style);
			for(int i = 0; i < 5; i++)
			{
				bool actual = GameMgr.i.musicActive && GameMgr.i.musicChosen == i;
				if( actual !=  GUI.Toggle(rectButtonMenu[12 + i], actual, i == 0 ? "Random" : "Song "+i, buttonStyle ) )
				{
					if(!actual)
						GameMgr.i.InitMusic(i);
					else
						GameMgr.i.DisableMusic();
				}
			}
		}
		else
		{
			GUI.Label(rectButtonMenu[11], "(Get three more songs in the full game!)", window2Style);
			bool actual = GameMgr.i.musicActive && GameMgr.i.musicChosen == 1;
			if( actual !=  GUI.Toggle(rectButtonMenu[13], actual, actual ? "Music ON!" : "Music off.", buttonStyle ) )
			{
				if(!actual)
					GameMgr.i.InitMusic(1);
				else
					GameMgr.i.DisableMusic();
			}
		}
		
		bool sa = GameMgr.i.soundActive;
		if( sa !=  GUI.Toggle(rectButtonMenu[17], sa, GameMgr.i.soundActive ? "Sound Effects are ON!" : "Sound Effects are OFF.", buttonStyle ) )
			GameMgr.i.soundActive = !GameMgr.i.soundActive;
		
		// The label reflects creaturesFastMode. Each click cycles it 0 → 1 → 2 → 0.
		if( GUI.Button(rectButtonMenu[18], 
			GameMgr.i.creaturesFastMode == 0 ? "Mode 1 - ALL Characters Animated" : 
			GameMgr.i.creaturesFastMode == 1 ? "Mode 2 - Hero ONLY Animated" :
			"Mode 3 - Characters NOT Animated", buttonStyle ) )
		{
			if(++GameMgr.i.creaturesFastMode > 2)
				GameMgr.i.creaturesFastMode = 0;
		}

		// Options are written only when leaving the screen. EndGroup is called here because the
		// return skips the one at the bottom.
		if( GUI.Button(rectButtonStart, "B A C K", buttonStyle ) )
        {
			GameMgr.i.SaveOptions();
			options = false;
			GUI.EndGroup();
            return;
        }

        GUI.EndGroup();
	}
	
	/// <summary>
	/// In version 0, gameWon 1 to 3 shows that many of the three pictures side by side, and each
	/// button click adds one. Example: at 2 the button reads "..." and a click makes it 3, which
	/// shows all three pictures with "OH NO!". The next click reaches 4, the statistics page, whose
	/// button sets gameWon to 0 and starts the next level. Other versions show a full-screen
	/// picture with decline and buy buttons.
	/// </summary>
	void OnGameWonGUI()
	{
		if((int)GameMgr.i.version == 0)
		{
			if(gameWon <= 3)
			{
				GUI.Label(dialogWindow, string.Empty, dialogStyle);
				for(int i = 0; i < gameWon; i++)
					GUI.DrawTexture(rectPitmanFinal[i], finalPitman[i]);
				GUI.BeginGroup(dialogWindow);
				if( GUI.Button(rectButtonStart, gameWon < 3 ? ". . ." : "O H   N O !", buttonStyle ) )
					gameWon++;
			}
			else if(gameWon == 4)
			{
				string finalMessage = 
					"C O N G R A T U L A T I O N S!\n\n" + 
					"You exposed " + GameSave.data.statsOpenedCards + " Cards, so the Pitman could\n";
				finalMessage += "make " + GameSave.data.statsWalkedTiles + " Steps in " + 
					GameSave.data.statsSurvivedRounds + " Rounds. Over the whole\n";
				finalMessage += "game, you let him kill " + GameSave.data.statsSlainMonsters + " Evil Creatures and\n"; 
				finalMessage += "eat " + GameSave.data.statsPretzlsEaten + " Pretzls.\n";
				finalMessage += "Oh, and you picked your Nose " + nosePicking + " times.\n";
				finalMessage += "But now it is time to ...";
				GUI.Label(dialogWindow, finalMessage, helpStyle);
				GUI.BeginGroup(dialogWindow);
				if( GUI.Button(rectButtonStart, "W A K E   U P", buttonStyle ) )
				{
					gameWon = 0;
					Enable(false);
					GameMgr.i.NextLevel();
				}
			}
		}
		else
		{
			// finalPitman[1] fills the screen as a background. finalPitman[0] is drawn over it in
			// the rect that SetResolution computed for this version.
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), finalPitman[1]);
			GUI.Label(rectPitmanFinal[0], finalPitman[0]);
			GUI.BeginGroup(dialogWindow);
			// Declining keeps the overlay enabled and returns to the menu with the game reset and
			// music stopped.
			if( GUI.Button(rectButtonStartLeft, "No thanks.", buttonStyle))
			{
				Enable(true);
				gameWon = 0;
				GameMgr.i.ResetEverything();
				GameMgr.i.StopMusic();
				mode = Mode.Menu;
			}
			if( GUI.Button(rectButtonStartRight, "Yes! I want it now!", buttonStyle ) )
				BuyNow();
		}
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Starting clears gameStart, hides the overlay, and has GameMgr run LevelMessageInvoke half a
	/// second later.
	/// </summary>
	void OnGameStartGUI()
	{
		GUI.Label(dialogWindow, string.Empty, dialogStyle);
		GUI.BeginGroup(dialogWindow);
		GUI.DrawTexture(rectPitmanStart, startPitman);
		GUI.Label(rectPitmanStartText, 
			"You play a dwarf named Krumb.\n" +
			"He is just a Pitman, but last " +
			"night he dreamt of mighty " +
			"artifacts, and that he nearly " +
			"hold them in his trembling hands.\n\n" +
			"His search has begun, with you " +
			"as his guide. " +
			"Good luck!", message2Style);
		if( GUI.Button(rectButtonStart, "S T A R T   G A M E", buttonStyle ) )
		{
			gameStart = false;
			Enable(false);
			GameMgr.i.Invoke("LevelMessageInvoke", 0.5f);
		}
		GUI.EndGroup();
	}
	
	/// <summary>
	/// dead is 1 for the headline with picture and 2 for the statistics. The right-hand button
	/// switches between the two pages.
	/// </summary>
	void OnDeadGUI()
	{
		if( dead == 1 )
			GUI.Label(dialogWindow, deadMessage, deathStyle);
		else if( dead == 2 )
			GUI.Label(dialogWindow, deadStats, deathStyle);
		GUI.BeginGroup(dialogWindow);
		// This button spans from the left edge of rectButton[0] to the right edge of
		// rectButton[1], covering both left button slots.
		if( GUI.Button(new Rect(rectButton[0].x, rectButton[0].y, rectButton[1].xMax - rectButton[0].xMin, rectButton[0].height), 
			"B A C K   T O   M A I N M E N U", buttonStyle ) )
		{
			// The overlay stays enabled and the selection and death page are cleared before the
			// reset, so the next pass draws the main menu.
			Enable(true);

			selectedItem = null;
			dead = 0;

			GameMgr.i.ResetEverything();
			GameMgr.i.StopMusic();
			mode = Mode.Menu;
        }
        if( dead == 1 )
		{
            if( GUI.Button(rectButton[2], "Score", buttonStyle ) )
				dead = 2;
			GUI.DrawTexture(rectPitmanDead, deadPitman);
		}
		else if( dead == 2 && GUI.Button(rectButton[2], "Back", buttonStyle ) )
			dead = 1;
		GUI.EndGroup();
	}

	/// <summary>
	/// The page number counts across the whole topic. Example: if the first text has 3 pages, the
	/// second text's startPageNumber is 3, so its local page 1 shows as "Page 5/n".
	/// </summary>
	void OnHelpGUI()
	{
		string helpTitle = "Help";
		if(currentHelpTopic != null)
		{
			helpTitle += ": " + currentHelpTopic.name;
			if(currentHelpText != null)
				helpTitle += ", Page " + (1 + currentHelpPage + currentHelpText.startPageNumber) + "/" + currentHelpTopic.numberOfPages + " (" + currentHelpText.name + ")";
		}
		GUI.Label(dialogWindow, helpTitle, helpStyle);
		GUI.BeginGroup(dialogWindow);

		int button = 0;
		if(currentHelpTopic == null)
		{
			// Topic buttons fill rectButtonMenu[19] onward in dictionary enumeration order.
			// Clicking one opens its first text at page 0 and breaks out of the loop.
			foreach(KeyValuePair<string, HelpTopic> topic in helpTopics)
			{
				if(GUI.Button(rectButtonMenu[19 + button++], topic.Key.ToUpper(), buttonStyle))
				{
					currentHelpTopic = topic.Value;
					currentHelpText = topic.Value.helpTexts[0];
					currentHelpPage = 0;
					break;
				}
			}

			if(GUI.Button(rectButtonStart, "B A C K", buttonStyle))
				StopHelp();
		}
		else
		{
			GUI.Label(rectHelp2Screen, string.Empty, dialogStyle);
			// Screenshots are indexed by the topic's startScreenNumber plus the page within the
			// topic, so the array holds one entry per help page across all topics in load order. A
			// null entry skips the picture.
			if(helpScreenshots[currentHelpTopic.startScreenNumber + currentHelpPage + currentHelpText.startPageNumber] != null)
				GUI.DrawTexture(rectHelpScreen, helpScreenshots[currentHelpTopic.startScreenNumber + currentHelpPage + currentHelpText.startPageNumber]);
			GUI.Label(rectHelpText, currentHelpText.contents[currentHelpPage], label2Style);
			
			// Prev. Page appears when there is an earlier page in this text or a previous text.
			// From page 0 it moves to the last page of the previous text. Next Page works the same
			// way in the other direction.
			if(currentHelpPage > 0 || currentHelpText.prev != null)
			{
				if(GUI.Button(rectButton[0], "Prev. Page", buttonStyle))
				{
					if(currentHelpPage == 0)
					{
						currentHelpText = currentHelpText.prev;
						currentHelpPage = currentHelpText.contents.Length-1;
					}
					else
						currentHelpPage--;
				}
			}
			if(currentHelpPage < (currentHelpText.contents.Length-1) || currentHelpText.next != null)
			{
				if(GUI.Button(rectButton[2], "Next Page", buttonStyle))
				{
					if(currentHelpPage == (currentHelpText.contents.Length-1))
					{
						currentHelpText = currentHelpText.next;
						currentHelpPage = 0;
					}
					else
						currentHelpPage++;
				}
			}
			// Returns to the topic list. The parsed topics stay loaded until StopHelp.
			if( GUI.Button(rectButton[1], "B A C K", buttonStyle))
			{
				currentHelpTopic = null;
				currentHelpText = null;
			}
		}
		
		GUI.EndGroup();
	}

	void OnCreditsGUI()
	{
		GUI.Label(dialogWindow, "Credits", helpStyle);
		GUI.BeginGroup(dialogWindow);
		GUI.Label(rectCreditsText, 
			"ALEX EXAMPLE (Graphics, Game Design)\n" +
			"SAM SAMPLE (Game Design, Scripting)\n" +
			"Sounds are based on samples from www.freesound.org\n" +
			"Music by Chris Composer - www.music.example\nand Pat Player (thanks!)\n" +
			"Tested by Jo Tester, Kim Tester and Lee Tester", 

			label3Style );
		// Opens the studio website in the system browser.
		if( GUI.Button(rectBraravan, "WWW . STUDIO . EXAMPLE", importantStyle ) )
			Application.OpenURL("http://www.studio.example");
		if( GUI.Button(rectButtonStart, "B A C K", buttonStyle ) )
			credits = false;

		GUI.EndGroup();
	}

	/// <summary>
	/// Shows the current skill value and the points chosen on this level-up. Example: Health 30
	/// with 10 chosen gives "Health: 30 + 10". With nothing chosen only "Health: 30" is shown.
	/// </summary>
	protected string GetLevelUpDescription(string text, Skill skill)
	{
		int added = levelUpChosenSkills[(int)skill];
		return text + ": " + GameMgr.i.mainCharacter.skills[(int)skill] 
			+ (added > 0 ? " + " + added : string.Empty);
	}

	/// <summary>
	/// Same format, but the addition is fixed at 1 and appears only for the main stat currently
	/// chosen.
	/// </summary>
	protected string GetLevelUpDescriptionMain(string text, Skill skill)
	{
		int added = levelUpChosenMain == (int)skill ? 1 : 0;
		return text + ": " + GameMgr.i.mainCharacter.skills[(int)skill] 
			+ (added > 0 ? " + " + added : string.Empty);
	}

	/// <summary>
	/// A level-up needs exactly one main stat (Strength, Dexterity or Intelligence) and three
	/// sub-skill points. levelUpChosenSub counts the points spent, from 0 to 3.
	/// </summary>
	void OnLevelUpGUI(Creature mainCharacter)
	{
		GUI.Label(dialogWindow, "Level Up!", helpStyle);
        GUI.BeginGroup(dialogWindow);

		// The toggle state is recomputed each pass from levelUpChosenMain. Clicking the chosen
		// stat makes Toggle return false and nothing changes, so a choice can be moved but not
		// cleared.
		if(GUI.Toggle(levelUpButtons[0], levelUpChosenMain == (int)Skill.Str, 
			GetLevelUpDescriptionMain("Strength", Skill.Str), buttonStyle) 
				&& levelUpChosenMain != (int)Skill.Str)
		{
			levelUpChosenMain = (int)Skill.Str;
		}
		if(GUI.Toggle(levelUpButtons[1], levelUpChosenMain == (int)Skill.Dex, 
			GetLevelUpDescriptionMain("Dexterity", Skill.Dex), buttonStyle) 
				&& levelUpChosenMain != (int)Skill.Dex)
		{
			levelUpChosenMain = (int)Skill.Dex;
		}
		if(GUI.Toggle(levelUpButtons[2], levelUpChosenMain == (int)Skill.Int, 
			GetLevelUpDescriptionMain("Intelligence", Skill.Int), buttonStyle) 
				&& levelUpChosenMain != (int)Skill.Int)
		{
			levelUpChosenMain = (int)Skill.Int;
		}

		// "-" appears only when this skill has points, and "+" disappears once 3 points are spent.
		// One point adds 5 to MaxHealth, and 3 to MaxMana further down. The other skills get 1 per
		// point. Example: Health twice and Bow once gives +10 and +1, with levelUpChosenSub at 3.
		if(levelUpChosenSkills[(int)Skill.MaxHealth] > 0 && GUI.Button(levelUpWindows[0], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.MaxHealth] -= 5;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[1], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.MaxHealth] += 5;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[2], GetLevelUpDescription("Health", Skill.MaxHealth), labelStyle);

		if(levelUpChosenSkills[(int)Skill.Blade] > 0 && GUI.Button(levelUpWindows[3], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Blade]--;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[4], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Blade]++;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[5], GetLevelUpDescription("Blade", Skill.Blade), labelStyle);
		
		if(levelUpChosenSkills[(int)Skill.Blunt] > 0 && GUI.Button(levelUpWindows[6], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Blunt]--;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[7], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Blunt]++;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[8], GetLevelUpDescription("Blunt", Skill.Blunt), labelStyle);

		if(levelUpChosenSkills[(int)Skill.Bow] > 0 && GUI.Button(levelUpWindows[9], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Bow]--;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[10], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Bow]++;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[11], GetLevelUpDescription("Bow", Skill.Bow), labelStyle);

		if(levelUpChosenSkills[(int)Skill.MaxMana] > 0 && GUI.Button(levelUpWindows[12], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.MaxMana] -= 3;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[13], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.MaxMana] += 3;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[14], GetLevelUpDescription("Mana", Skill.MaxMana), labelStyle);

		if(levelUpChosenSkills[(int)Skill.Block] > 0 && GUI.Button(levelUpWindows[15], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Block]--;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[16], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Block]++;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[17], GetLevelUpDescription("Block", Skill.Block), labelStyle);

		if(levelUpChosenSkills[(int)Skill.Speed] > 0 && GUI.Button(levelUpWindows[18], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Speed]--;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[19], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Speed]++;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[20], GetLevelUpDescription("Speed", Skill.Speed), labelStyle);

		if(levelUpChosenSkills[(int)Skill.Dodge] > 0 && GUI.Button(levelUpWindows[21], "-", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Dodge]--;
			levelUpChosenSub--;
		}
		if(levelUpChosenSub < 3 && GUI.Button(levelUpWindows[22], "+", buttonStyle))
		{
			levelUpChosenSkills[(int)Skill.Dodge]++;
			levelUpChosenSub++;
		}
		GUI.Label(levelUpWindows[23], GetLevelUpDescription("Dodge", Skill.Dodge), labelStyle);


		// Finish appears only when a main stat is chosen and all 3 points are spent. It applies
		// the choices, uses up one pending level, resets the choice state for the next level, and
		// refills health and mana to the new maximums. The overlay closes only when no level-ups
		// remain.
		if(levelUpChosenMain != -1 && levelUpChosenSub == 3 && GUI.Button(rectButtonStart, "Finish", buttonStyle))
		{
			mainCharacter.skills[levelUpChosenMain]++;
			for(int i = 0; i < (int)Skill.Count; i++)
				mainCharacter.skills[i] += levelUpChosenSkills[i];
			GameSave.data.levelUp--;
			levelUpChosenMain = -1;
			levelUpChosenSub = 0;
			levelUpChosenSkills = new int[(int)Skill.Count];
			mainCharacter.saveData.health = mainCharacter.skills[(int)Skill.MaxHealth];
			mainCharacter.saveData.mana = mainCharacter.skills[(int)Skill.MaxMana];
			mainCharacter.Message("Level " + mainCharacter.saveData.level + " reached!");
			GameMgr.i.FakeGUI_UpdateHealth();
			GameMgr.i.FakeGUI_UpdateMana();
			if(GameSave.data.levelUp <= 0)
				Enable(false);
		}

		GUI.EndGroup();
	}

	/// <summary>
	/// The layout changes with state. "Start New Adventure" takes full-width slot 9 when there is
	/// no save or a game is running. Otherwise it takes half-width slot 0 beside "Continue". Load
	/// uses full-width slot 10 with no character, or slot 2 beside Save in slot 3 during a game.
	/// </summary>
	void OnMenuGUI(Creature mainCharacter)
	{
		if((int)GameMgr.i.version == 0)
			GUI.Label(dialogWindow, "P I T M A N", helpStyle);
		else
			GUI.Label(dialogWindow, "P I T M A N   ( F R E E   V E R S I O N )", helpStyle);
        GUI.BeginGroup(dialogWindow);
		GUI.Label(versionNumberRect, GameMgr.i.versionName, labelStyle);

		if( GUI.Button(rectButtonMenu[!GameSave.HasSave() || mainCharacter != null ? 9 : 0], "Start New Adventure", buttonStyle ) )
		{
			// The mode is set to inventory before the game starts, so reopening the overlay during
			// play lands on the inventory.
			mode = Mode.Inventory;
			GameMgr.i.RestartGame();
		}

		if( GameSave.HasSave() && mainCharacter == null && GUI.Button(rectButtonMenu[1], "Continue Current Game", buttonStyle ) )
		{
			mode = Mode.Inventory;
			// Continue loads with no slot number. If that fails, it starts a new game instead of
			// staying on the menu.
			if( GameSave.Load() )
			{
				Enable(false);
				GameMgr.i.ReloadData();
			}
			else
				GameMgr.i.RestartGame();
		}
		if( GUI.Button(rectButtonMenu[mainCharacter == null ? 10 : 2], "Load", buttonStyle ) )
			load = true;
		if( mainCharacter != null && GUI.Button(rectButtonMenu[3], "Save", buttonStyle ) )
			save = true;
		if( GUI.Button(rectButtonMenu[6], "Options", buttonStyle ) )
			options = true;
		if( GUI.Button(rectButtonMenu[7], "Help", buttonStyle ) )
		{
			LoadHelp();
			help = true;
		}
		if( GUI.Button(rectButtonMenu[8], "Credits", buttonStyle ) )
			credits = true;
		
		if(mainCharacter == null)
		{
			// With no game running, version 0 shows a static notice and other versions show a buy
			// button. During a game, both offer a way back, and non-zero versions also show a buy
			// button.
			if((int)GameMgr.i.version == 0)
				GUI.Label(rectButtonStart, "2011-2013 (c) Example Studio", importantStyle);
			else
			{
				if( GUI.Button(rectButtonStart, "B U Y   T H E   F U L L   G A M E   N O W !", buttonStyle ) )
					BuyNow();
			}
		}
		else
		{
			if((int)GameMgr.i.version == 0)
			{
				if( GUI.Button(rectButtonStart, "B A C K   T O   G A M E", buttonStyle ) )
					Enable(false);
			}
			else
			{
				if( GUI.Button(rectButtonStartLeft, "B A C K", buttonStyle))
					Enable(false);
				if( GUI.Button(rectButtonStartRight, "B U Y   F U L L   G A M E !", buttonStyle ) )
					BuyNow();
			}
		}
		GUI.EndGroup();
	}

	/// <summary>
	/// Texture pairs are a bar background and its fill: indices 4/5 for experience, 0/1 for health,
	/// 2/3 for mana. The fill width is the bar width times actual/max.
	/// </summary>
	void OnSkillsGUI(Creature mainCharacter)
	{
		GUI.Label(dialogWindow, "Statistics and Skills - Level " + mainCharacter.saveData.level, helpStyle);
        GUI.BeginGroup(dialogWindow);
				
		float actualValue = mainCharacter.saveData.experience;
		// The next level needs (level+1)² × 2 experience. Example: level 2 needs 3 × 3 × 2 = 18.
		float maxValue = (mainCharacter.saveData.level+1) * (mainCharacter.saveData.level+1) * 2; 
		string compoundText = "   EXP: " + (int)actualValue + "/" + (int)maxValue;
		GUI.DrawTexture(skillsWindows[0], healthAndMana[4]);
		GUI.DrawTexture(new Rect(skillsWindows[0].x, skillsWindows[0].y, skillsWindows[0].width * (actualValue / maxValue), skillsWindows[0].height), healthAndMana[5]);
		GUI.Label(skillsWindows[0], compoundText, windowStyle);

		actualValue = mainCharacter.saveData.health;
		maxValue = mainCharacter.skills[(int)Skill.MaxHealth];
		compoundText = "   Health: " + (int)actualValue + "/" + (int)maxValue;
		GUI.DrawTexture(skillsWindows[1], healthAndMana[0]);
		GUI.DrawTexture(new Rect(skillsWindows[1].x, skillsWindows[1].y, skillsWindows[1].width * (actualValue / maxValue), skillsWindows[1].height), healthAndMana[1]);
		GUI.Label(skillsWindows[1], compoundText, windowStyle);

		actualValue = mainCharacter.saveData.mana;
		maxValue = mainCharacter.skills[(int)Skill.MaxMana];
		compoundText = "   Mana: " + (int)actualValue + "/" + (int)maxValue;
		GUI.DrawTexture(skillsWindows[2], healthAndMana[2]);
		GUI.DrawTexture(new Rect(skillsWindows[2].x, skillsWindows[2].y, skillsWindows[2].width * (actualValue / maxValue), skillsWindows[2].height), healthAndMana[3]);
		GUI.Label(skillsWindows[2], compoundText, windowStyle);

		compoundText = string.Empty;
		// A counter of 0 or more marks an active effect. Effects are joined with ", " and the
		// hunger adjective always comes last.
		if(mainCharacter.saveData.poisonCounter >= 0) 
			compoundText += (compoundText.Length == 0 ? string.Empty : ", ") + "poisened";
		if(mainCharacter.saveData.magicShieldCounter >= 0) 
			compoundText += (compoundText.Length == 0 ? string.Empty : ", ") + "protected";
		if(mainCharacter.saveData.invisibilityCounter >= 0) 
			compoundText += (compoundText.Length == 0 ? string.Empty : ", ") + "invisible";
		compoundText += (compoundText.Length == 0 ? string.Empty : ", ") + mainCharacter.GetHungrynessAdjective();
		compoundText += ".";
		// The last comma becomes " and". Example: "protected, invisible, A." becomes "protected,
		// invisible and A.". A single entry has no comma and is left as it is.
		int lastIndex = compoundText.LastIndexOf(',');
		if(lastIndex >= 0)
			compoundText = compoundText.Insert(lastIndex+1, " and").Remove(lastIndex, 1);
		GUI.Label(skillsWindows[3], "You're " + compoundText, label2Style);
		
		// The two leading newlines push these lines below the status sentence drawn in the same
		// rect.
		compoundText = "\n\nHIT CHANCE: " + SkillCalculations.HitChance(mainCharacter) + "\n";
		compoundText += "MAX. ATTACK: " + SkillCalculations.MaxHitAmount(mainCharacter);
		GUI.Label(skillsWindows[3], compoundText, label2Style);
			
		compoundText = "MAIN SKILLS:\n" +
					"   Strength: " + mainCharacter.skills[(int)Skill.Str] + "\n";
		compoundText += 
					"   Dexterity: " + mainCharacter.skills[(int)Skill.Dex] + "\n" + 
					"   Intelligence: " + mainCharacter.skills[(int)Skill.Int];
		GUI.Label(skillsWindows[4], compoundText, windowStyle);
			
		compoundText = "WEAPON SKILLS:\n" +
					"   Blade: " + mainCharacter.skills[(int)Skill.Blade] + "\n";
		compoundText += 
					"   Blunt: " + mainCharacter.skills[(int)Skill.Blunt] + "\n" + 
					"   Bow: " + mainCharacter.skills[(int)Skill.Bow];
		GUI.Label(skillsWindows[5], compoundText, windowStyle);

		int mcArmourPower = mainCharacter.ArmourPower();
		compoundText = "DEFENSIVE SKILLS:\n" +
					"   Block: " + mainCharacter.skills[(int)Skill.Block] + 
					(mcArmourPower != 0 ? " (" + (mcArmourPower > 0 ? "+" : string.Empty) + mcArmourPower + ")" : string.Empty) + "\n";
		compoundText += 
					"   Speed: " + mainCharacter.skills[(int)Skill.Speed] + "\n" +
					"   Dodge: " + mainCharacter.skills[(int)Skill.Dodge];
		
		// The dodge bonus is (Dexterity + sum of armour bonusMalus) / 3, using integer division
		// that truncates toward zero. Example: Dex 7 with armour -2 gives 5/3 = 1, shown as "
		// (+1)". A result of 0 shows nothing.
		int dodgePower = mainCharacter.skills[(int)Skill.Dex];
		for(int i = 0; i < mainCharacter.currentArmour.Length; i++)
		{
			if(mainCharacter.currentArmour[i] != null)
				dodgePower += mainCharacter.currentArmour[i].bonusMalus;
		}
		dodgePower /= 3;
		
		compoundText += (dodgePower != 0 ? " (" + (dodgePower > 0 ? "+" : string.Empty) + dodgePower + ")" : string.Empty);
		GUI.Label(skillsWindows[6], compoundText, windowStyle);
	}
	
	/// <summary>
	/// The header shows the selected or hovered item's name while inventoryNameText is set, and
	/// otherwise a fixed title. The dialogWindow group opened here is closed by OnGUI.
	/// </summary>
	void OnInventoryGUI(Creature mainCharacter)
	{
		if(inventoryNameText.Length == 0)
			GUI.Label(dialogWindow, "Your Inventory", helpStyle);
		else
			GUI.Label(dialogWindow, inventoryNameText, helpStyle);

		GUI.BeginGroup(dialogWindow);
		GUI.Label(inventoryWindow, string.Empty, windowStyle);

		// Selected-item view: a large picture, highlighted with item3Style when equipped, and the
		// name refreshed every pass so its clear timer never fires. Use and drop are offered only
		// while the character is acting. Deselection waits until the inner group is closed.
		if(selectedItem != null)
		{
			bool deselectItem = false;
			GUI.BeginGroup(inventoryGroup);
			if(mainCharacter.HasEquipped(selectedItem))
				GUI.Label(rectItemInventory[0], string.Empty, item3Style);
			else
				GUI.Label(rectItemInventory[0], string.Empty, itemStyle);
			GUI.DrawTexture(rectItemInventory[1], ItemMgr.i.textures[selectedItem.template.pictureIndex]);
			SetInventoryNameText("Selected Item: " + selectedItem.GetName(mainCharacter.skills[(int)Skill.Int]));
			
			string verb = Item.GetVerb(selectedItem.template.type);
			if(mainCharacter.HasEquipped(selectedItem))
				verb = "un" + verb;
			
			if(mainCharacter.acting && GUI.Button(rectItemInventory[2], verb, buttonStyle))
			{
				ItemMgr.i.UseItem(selectedItem, mainCharacter);
				deselectItem = true;
				GameSave.Save();
			}
			if(mainCharacter.acting && GUI.Button(rectItemInventory[3], "drop", buttonStyle))
			{
				// A tile takes a drop only while it holds fewer than 5 items. A dropped item that
				// was wielded or worn is cleared from the weapon and armour slots so the character
				// no longer refers to it.
				if(mainCharacter.parentTile.GetItemCount() < 5)
				{
					ItemMgr.i.SetOnTile(selectedItem, mainCharacter.parentTile);
					if(selectedItem == mainCharacter.currentWeapon)
						mainCharacter.currentWeapon = null; 
					for(int i = 0; i < (int)ArmourType.Count; i++)
					{
						if(selectedItem == mainCharacter.currentArmour[i])
							mainCharacter.currentArmour[i] = null;
					}
					mainCharacter.Message("Dropped " + selectedItem.GetName(mainCharacter.skills[(int)Skill.Int], true) + ".");
					SoundMgr.i.Play(SoundMgr.i.inventoryDrop);
					deselectItem = true;
					GameSave.Save();
				}
				else
				{
					mainCharacter.Message("No room!", 1);
					SoundMgr.i.Play_Error();
				}
			}
			if(GUI.Button(rectItemInventory[4], "b a c k", buttonStyle))
				deselectItem = true;
			GUI.EndGroup();
			
			if(deselectItem)
				DeselectItem();
		}
		else
		{
			List<Item> items = mainCharacter.inventory.items;
			int inventoryMax = SkillCalculations.InventoryMax(mainCharacter.skills);
			
			GUI.BeginGroup(inventoryGroup);
			// Hover position relative to the strip group, used to test slot rects that are in
			// group coordinates. Names appear only after the press has been held 0.1 s inside the
			// strip.
			Vector2 relativeMousePos = mousePos - new Vector2(inventoryAbsoluteGroup.x, inventoryAbsoluteGroup.y);
			bool counterShow = inventoryClick && inventoryClickCounter > 0.1f && inventoryAbsoluteGroup.Contains(mousePos);
			float itemSize = inventoryItemSize * inventoryItemSizeFactor;
			float ySmallMargin = isIPad ? 0 : inventoryItemSize * (1.0f - inventoryItemSizeFactor) * 0.5f;
			int i = 0;
			r.y = ySmallMargin;
			r.height = r.width = itemSize;
			rSmall.y = ySmallMargin + itemSize * iisPadding;
			rSmall.height = rSmall.width = itemSize * iisPadding2;
			if(items != null)
			{
				for(; i < items.Count; i++)
				{
					// The iPad layout has two rows: item i goes in column i/2 and row i%2.
					// Example: i = 5 goes in column 2, row 1. The desktop layout is one row with
					// column i. Every x is shifted left by inventoryPosition for scrolling.
					if(isIPad)
					{
						r.x = (i/2) * itemSize - inventoryPosition;
						r.y = (i%2) * itemSize + ySmallMargin;
						rSmall.x = (i/2) * itemSize + itemSize * iisPadding - inventoryPosition;
						rSmall.y = (i%2) * itemSize + ySmallMargin + itemSize * iisPadding;
					}
					else
					{
						r.x = i * itemSize - inventoryPosition;
						rSmall.x = i * itemSize + itemSize * iisPadding - inventoryPosition;
					}
					bool equipped = mainCharacter.HasEquipped(items[i]);
					// The toggle shows the equipped state. A click during a valid tap selects the
					// item, clears the header, and stops drawing the rest of the strip for this
					// pass.
					if(equipped != GUI.Toggle(r, equipped, (i+1).ToString(), inventoryClick ? itemStyle : item2Style) && inventoryClick)
					{
						SetInventoryNameText(string.Empty);
						selectedItem = items[i];
						break;
					}
					GUI.DrawTexture(rSmall, ItemMgr.i.textures[items[i].template.pictureIndex]);
					if(counterShow && r.Contains(relativeMousePos))
						SetInventoryNameText("Item: " + items[i].GetName(mainCharacter.skills[(int)Skill.Int]));
				}
			}
			// Continues from the first unused index up to the skill-based capacity, drawing
			// numbered empty slots.
			for(; i < inventoryMax; i++)
			{
				if(isIPad)
				{
					r.x = (i/2) * itemSize  - inventoryPosition;
					r.y = (i%2) * itemSize + ySmallMargin;
				}
				else
					r.x = i * itemSize - inventoryPosition;
				GUI.Label(r, (i+1).ToString(), itemStyle);
			}
			GUI.EndGroup();
		}
		
		// Floor items appear only on the main character's own turn while it is acting and its tile
		// has an item list.
		if(CreatureMgr.i.GetCurrentCreature() == mainCharacter && mainCharacter.parentTile.items != null && mainCharacter.acting)
		{
			GUI.Label(pickupWindow, "Items on floor:\n(tap to pick up)", window2Style);
			GUI.BeginGroup(pickupGroup);
			Vector2 relativeMousePos = mousePos - new Vector2(pickupAbsoluteGroup.x, pickupAbsoluteGroup.y);
			bool counterShow = inventoryClick && inventoryClickCounter > 0.1f && pickupAbsoluteGroup.Contains(mousePos);
			float itemSize = pickupGroup.height;
			// Up to five floor items are right-aligned. Example: a group 600 wide and 100 high
			// gives freeSpace 100, so slots sit at x = 100 to 500.
			float freeSpace = pickupGroup.width - itemSize*5;
			r.y = 0;
			r.height = r.width = itemSize;
			rSmall.y = itemSize * iisPadding;
			rSmall.height = rSmall.width = itemSize * iisPadding2;
			for(int i = 0, j = 0; i < mainCharacter.parentTile.items.Count && j < 5; i++, j++)
			{
				r.x = freeSpace + j*itemSize;
				rSmall.x = freeSpace + j*itemSize + itemSize * iisPadding;
				if(GUI.Toggle(r, false, string.Empty, inventoryClick ? itemStyle : item2Style) && inventoryClick)
				{
					// Picking up needs free inventory capacity. After a pickup the loop breaks
					// because the tile's item list has changed.
					if(mainCharacter.inventory.GetCount() < SkillCalculations.InventoryMax(mainCharacter.skills))
					{
						DeselectItem();
						mainCharacter.Message("Picked up " + mainCharacter.parentTile.items[i].GetName(mainCharacter.skills[(int)Skill.Int], true) + ".");
						ItemMgr.i.PutInInventory(mainCharacter.parentTile.items[i], mainCharacter.inventory);
						SoundMgr.i.Play(SoundMgr.i.inventoryPutIn);
						GameSave.Save();
						break;
					}
					else
					{
						mainCharacter.Message("Too heavy!", 1);
						SoundMgr.i.Play_Error();
					}
				}
				if(counterShow && r.Contains(relativeMousePos))
					SetInventoryNameText("Item: " + mainCharacter.parentTile.items[i].GetName(mainCharacter.skills[(int)Skill.Int]));
				GUI.DrawTexture(rSmall, ItemMgr.i.textures[mainCharacter.parentTile.items[i].template.pictureIndex]);
			}
			GUI.EndGroup();
		}
	}
	
	/// <summary>
	/// Clears the selection and the header text, cancelling its clear timer.
	/// </summary>
	protected void DeselectItem()
	{
		selectedItem = null;
		SetInventoryNameText(string.Empty);
	}
	
	/// <summary>
	/// Drops the parsed help, so LoadHelp rebuilds it each time Help is opened.
	/// </summary>
	void StopHelp()
	{
		currentHelpTopic = null;
		currentHelpText = null;
		currentHelpPage = 0;

		helpTopics = null;
		help = false;
	}
			
	void LoadHelp()
	{
		string helpContent = isIPad ? helpTextForIPad.text : helpText.text;
		string[] helpLines = helpContent.Split(Helpers.linesSplitter, StringSplitOptions.RemoveEmptyEntries);
		helpTopics = new Dictionary<string, HelpTopic>();
		int helpSplitNum = 0;
		string[] helpTopicsSplit = helpLines[0].Split(Helpers.pipeSplitter);
		
		foreach(string s in helpTopicsSplit)
		{
			HelpTopic ht = new HelpTopic();
			ht.name = s;
			helpTopics.Add(s, ht);
		}
		
		helpSplitNum = 1;
		int startScreenNumber = 0;
		foreach(KeyValuePair<string, HelpTopic> topic in helpTopics)
		{
			string[] helpSubTopicsSplit = helpLines[helpSplitNum].Split(Helpers.pipeSplitter);
			int count = helpSubTopicsSplit.Length;

			helpSplitNum++;
			HelpText prev = null;
			int startPageNumber = 0;
			for(int j = 0; j < count; j++)
			{
				HelpText ht = new HelpText();
				ht.name = helpSubTopicsSplit[j];
				ht.contents = new string[int.Parse(helpLines[helpSplitNum++])];
				ht.prev = prev;
				ht.startPageNumber = startPageNumber;
				// Page numbering restarts for each topic. Texts of 2 and 3 pages get start pages 0
				// and 2, and the topic has 5 pages. Screen numbering carries on across topics, so
				// the next topic starts at screen 5.
				startPageNumber += ht.contents.Length;
				
				for(int k = 0; k < ht.contents.Length; k++)
				{
					ht.contents[k] = helpLines[helpSplitNum++];
					Helpers.MakeLinesFine(ref ht.contents[k]);
				}
				topic.Value.helpTexts.Add(ht);
				
				// Links the texts of one topic into a chain for the Prev and Next page buttons.
				if(prev != null)
					prev.next = ht;
				prev = ht;
			}
			
			topic.Value.numberOfPages = startPageNumber;
			topic.Value.startScreenNumber = startScreenNumber;
			startScreenNumber += topic.Value.numberOfPages;
		}

		currentHelpTopic = null;
		currentHelpText = null;
	}
	
	/// <summary>
	/// Scales each side of the RectOffset in place and truncates to int. Example: 5 × 1.5 = 7.5
	/// becomes 7. The same object is returned.
	/// </summary>
	RectOffset ResizeOffset(RectOffset offset, float factor)
	{
		offset.left = (int)(offset.left * factor);
		offset.right = (int)(offset.right * factor);
		offset.top = (int)(offset.top * factor);
		offset.bottom = (int)(offset.bottom * factor);
		
		return offset;
	}

	void ResizeOffsets(ref GUIStyle style, float factor)
	{
		style.padding = ResizeOffset(style.padding, factor);
		style.margin = ResizeOffset(style.margin, factor);
		style.overflow = ResizeOffset(style.overflow, factor);
		style.contentOffset *= factor;
	}

	/// <summary>
	/// Scales only the nine inspector styles. The derived copies are rebuilt from them in
	/// SetResolution.
	/// </summary>
	void ResizeStylesOffsets(float factor)
	{
		ResizeOffsets(ref windowStyle, factor);
		ResizeOffsets(ref buttonStyle, factor);
		ResizeOffsets(ref itemStyle, factor);
		ResizeOffsets(ref labelStyle, factor);
		ResizeOffsets(ref infoStyle, factor);
		ResizeOffsets(ref deathStyle, factor);
		ResizeOffsets(ref dialogStyle, factor);
		ResizeOffsets(ref helpStyle, factor);
		ResizeOffsets(ref importantStyle, factor);
	}

	public void SetResolution(int w, int h)
	{
		// guiFactor is set to 1 here, so w and h stay unchanged and both differences are 0. The
		// field's default of 2.0 is replaced.
		guiFactor = 1.0f;
		int originalWidth = w;
		int originalHeight = h;
		w = (int)(w * guiFactor);
		h = (int)(h * guiFactor);
		int widthDifference = originalWidth - w;
		int heightDifference = originalHeight - h;
		
		GUIStyle fontSettingStyle = windowStyle;
		fontSettingStyle.font = itemStyle.font = infoStyle.font = labelStyle.font = buttonStyle.font = 
			GameMgr.i.fakeGUItext.font = PCSmall;
		
		// Font sizes are based on a 768-pixel height. Example: at 1080 the scale is 1.40625,
		// giving 34 → 47 and 45 → 63 after truncation.
		fontSettingStyle.fontSize = itemStyle.fontSize = infoStyle.fontSize = labelStyle.fontSize = 
			buttonStyle.fontSize = GameMgr.i.fakeGUItext.fontSize = (int)(34*(h/768f));
		
		fontSettingStyle = importantStyle;
		fontSettingStyle.font = messageStyle.font = helpStyle.font = dialogStyle.font = 
			deathStyle.font = GameMgr.i.fakeGUImessage.font = PCBig;
		fontSettingStyle.fontSize = messageStyle.fontSize = helpStyle.fontSize = dialogStyle.fontSize = 
			deathStyle.fontSize = GameMgr.i.fakeGUImessage.fontSize = (int)(45*(h/768f));
		
		GameMgr.i.FakeGUI_TextResize();
		
		// A non-positive Screen.dpi counts as the iPad layout. Otherwise the screen must be more
		// than 3.5 inches wide. Example: 2048 px at 264 dpi is about 7.8 inches, which gives true.
		if(Screen.dpi <= 0)
			isIPad = true;
		else
			isIPad = w / Screen.dpi > 3.5f;
		
		// The derived styles are copied after the fonts are set, so they inherit the new fonts and
		// sizes. item2Style has no pressed look, and item3Style shows the pressed background
		// permanently to mark equipped items.
		item2Style = new GUIStyle(itemStyle);
		item2Style.active.background = null;
		item2Style.onActive.background = null;
		
		item3Style = new GUIStyle(itemStyle);
		item3Style.normal.background = itemStyle.active.background;
		
		window2Style = new GUIStyle(windowStyle);
		window2Style.alignment = TextAnchor.UpperLeft;

		label2Style = new GUIStyle(labelStyle);
		label2Style.alignment = TextAnchor.UpperLeft;
		
		label3Style = new GUIStyle(labelStyle);
		label3Style.alignment = TextAnchor.UpperCenter;
		
		message2Style = new GUIStyle(messageStyle);
		message2Style.wordWrap = true;
		
		float relativeLeft, relativeTop;

		// Centres an area 970 units wide, scaled by h/768. Example: at 1920×1080, 970 × 1.40625 ≈
		// 1364, so left ≈ 278 and top = 1024 × 1.40625 × 0.08 ≈ 115. dialogWindow is then about
		// (278, 115, 1364, 850).
		relativeLeft = (w - 970f * (h / 768f)) * 0.5f; 
		relativeTop = 1024f * (h / 768f) * 0.08f;
		barHeight = 0.04f - 0.01f * (h / 768f);

		dialogWindow = new Rect(
			widthDifference/2 + relativeLeft, 
			heightDifference/2 + relativeTop, 
			w - relativeLeft*2, 
			h - relativeTop*2);
		float dialogWindowWidth = dialogWindow.width;
		float dialogWindowHeight = dialogWindow.height;
		
		float inventoryWindowSmallTop = dialogWindowHeight * 0.19f;
		float inventoryWindowSmallSidesSpacing = dialogWindowWidth * 0.03f;
		float inventoryWindowBottomHeight = dialogWindowHeight * 0.18f;
		float rectPitmanFinalFullScaling = w / 960f;
		
		// The death picture is scaled by w/960, centred horizontally, with its bottom at 82% of
		// the dialog height.
		rectPitmanDead = new Rect(
			(dialogWindowWidth - deadPitman.width * rectPitmanFinalFullScaling) * 0.5f, 
			(dialogWindowHeight * 0.82f - deadPitman.height * rectPitmanFinalFullScaling), 
			deadPitman.width * rectPitmanFinalFullScaling, 
			deadPitman.height * rectPitmanFinalFullScaling);
			
		float ratio = (float)startPitman.width / startPitman.height;
		// The start picture keeps its aspect ratio at 75% of the dialog height and sits at the
		// right. The text rect fills the space to its left.
		rectPitmanStart = new Rect(0, inventoryWindowSmallSidesSpacing*0.5f, dialogWindowHeight * 0.75f*ratio, dialogWindowHeight * 0.75f);
		rectPitmanStart.x = dialogWindowWidth - rectPitmanStart.width - inventoryWindowSmallSidesSpacing*1.0f;
		rectPitmanStartText = new Rect(inventoryWindowSmallSidesSpacing*2.0f, inventoryWindowSmallSidesSpacing*1.25f, 
			rectPitmanStart.xMin - inventoryWindowSmallSidesSpacing*1.5f, dialogWindowHeight - inventoryWindowSmallSidesSpacing*2.0f);
			
		if((int)GameMgr.i.version == 0)
		{ 
			// Version 0 uses three equal panels across the screen width, with heights taken from
			// the first picture's aspect ratio, placed just above the dialog.
			ratio = (float)finalPitman[0].width / finalPitman[0].height;
			rectPitmanFinal[0] = new Rect(inventoryWindowSmallSidesSpacing*0.25f, 0, (w - inventoryWindowSmallSidesSpacing*0.50f) / 3f, 0);
			rectPitmanFinal[0].height = rectPitmanFinal[0].width / ratio;
			rectPitmanFinal[0].y = dialogWindow.y - inventoryWindowSmallSidesSpacing;
			rectPitmanFinal[1] = new Rect(rectPitmanFinal[0].xMax, rectPitmanFinal[0].y, rectPitmanFinal[0].width, rectPitmanFinal[0].height);
			rectPitmanFinal[2] = new Rect(rectPitmanFinal[1].xMax, rectPitmanFinal[0].y, rectPitmanFinal[0].width, rectPitmanFinal[0].height);
		}
		else
		{
			if(isIPad)
				rectPitmanFinal[0] = new Rect(1, 1, w-2, h-2);
			else
			{
				// The picture is stretched past the screen edges by its excess over 960×640.
				// Example: a texture 1136 wide on a 1136-pixel screen gives sizeDiffX = 568 ×
				// 176/960 ≈ 104 on each side.
				float sizeDiffX = w*0.5f*((finalPitman[0].width-960f)/960f);
				float sizeDiffY = h*0.5f*((finalPitman[0].height-640f)/640f);
				rectPitmanFinal[0] = new Rect(-sizeDiffX, -sizeDiffY, w + 2f*sizeDiffX, h + 2f*sizeDiffY);
			}
		}
		
		inventoryWindow = new Rect(inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop, dialogWindowWidth - inventoryWindowSmallSidesSpacing, dialogWindowHeight * 0.30f);
		// The strip is the window minus its padding. inventoryAbsoluteGroup adds the dialog offset
		// so Update can test the raw mouse position against it.
		inventoryGroup = windowStyle.padding.Remove(inventoryWindow);
		inventoryAbsoluteGroup = new Rect(inventoryGroup.x + dialogWindow.x, inventoryGroup.y + dialogWindow.y, inventoryGroup.width, inventoryGroup.height);
		inventoryItemSize = inventoryGroup.height;
		inventoryItemSizeFactor = isIPad ? 0.5f : 1.0f;
		// Slot size equals the group height. The three selected-item buttons share the width left
		// after one slot, less a small gap.
		float widthButtons = ((inventoryGroup.width - inventoryItemSize) / 3) - 0.02f*inventoryItemSize;
		float heightButtons = inventoryItemSize * 0.7f;
		iisPadding = 0.08f; // inventory item's small always square-sub picture
		// The picture inside a slot covers 84% of the slot with an 8% margin on each side.
		iisPadding2 = 1.0f - (iisPadding*2.0f);
		rectItemInventory[0] = new Rect(0, 0, inventoryItemSize, inventoryItemSize);
		rectItemInventory[1] = new Rect(
			inventoryItemSize*iisPadding, 
			inventoryItemSize*iisPadding, 
			inventoryItemSize*iisPadding2, 
			inventoryItemSize*iisPadding2);
		rectItemInventory[2] = new Rect(inventoryItemSize * 1.06f, (inventoryItemSize - heightButtons) * 0.5f, widthButtons, heightButtons);
		rectItemInventory[3] = new Rect(inventoryItemSize * 1.06f + widthButtons, (inventoryItemSize - heightButtons) * 0.5f, widthButtons, heightButtons);
		rectItemInventory[4] = new Rect(inventoryItemSize * 1.06f + widthButtons*2, (inventoryItemSize - heightButtons) * 0.5f, widthButtons, heightButtons);
			
		float pickupWindowHeight = isIPad ? dialogWindowHeight*0.2f : dialogWindowHeight*0.25f;
		if(isIPad)
			pickupWindow = new Rect(inventoryWindowSmallSidesSpacing*0.5f, inventoryWindow.yMax + inventoryWindowSmallSidesSpacing*1.25f, dialogWindowWidth - inventoryWindowSmallSidesSpacing, pickupWindowHeight);
		else
			pickupWindow = new Rect(inventoryWindowSmallSidesSpacing*0.5f, inventoryWindow.yMax + inventoryWindowSmallSidesSpacing*0.35f, dialogWindowWidth - inventoryWindowSmallSidesSpacing, pickupWindowHeight);
		pickupGroup = windowStyle.padding.Remove(pickupWindow);
		pickupAbsoluteGroup = new Rect(pickupGroup.x + dialogWindow.x, pickupGroup.y + dialogWindow.y, pickupGroup.width, pickupGroup.height);

		skillsWindows[0] = new Rect(inventoryWindowSmallSidesSpacing, inventoryWindow.y + dialogWindowHeight*0.015f, dialogWindowWidth * 0.48f, dialogWindowHeight * 0.075f);
		skillsWindows[1] = new Rect(inventoryWindowSmallSidesSpacing, skillsWindows[0].yMax + dialogWindowHeight*0.015f, skillsWindows[0].width, skillsWindows[0].height);
		skillsWindows[2] = new Rect(inventoryWindowSmallSidesSpacing, skillsWindows[1].yMax + dialogWindowHeight*0.015f, skillsWindows[0].width, skillsWindows[0].height);
		// Three bars stack on the left at 48% width. The status text sits to their right, and
		// three skill columns of equal width run below.
		skillsWindows[3] = new Rect(skillsWindows[0].xMax + inventoryWindowSmallSidesSpacing*0.5f, skillsWindows[0].y, skillsWindows[0].width - inventoryWindowSmallSidesSpacing*3.5f, skillsWindows[2].yMax - skillsWindows[0].y);
		skillsWindows[4] = new Rect(inventoryWindowSmallSidesSpacing, skillsWindows[2].yMax + inventoryWindowSmallSidesSpacing*0.5f, (dialogWindowWidth - inventoryWindowSmallSidesSpacing*3) / 3f, skillsWindows[3].height);
		skillsWindows[5] = new Rect(skillsWindows[4].xMax + inventoryWindowSmallSidesSpacing*0.5f, skillsWindows[4].y, skillsWindows[4].width, skillsWindows[4].height);
		skillsWindows[6] = new Rect(skillsWindows[5].xMax + inventoryWindowSmallSidesSpacing*0.5f, skillsWindows[4].y, skillsWindows[4].width, skillsWindows[4].height);
		
		// rectButton[0] takes the left quarter and rectButton[2] mirrors it on the right.
		// rectButton[1] fills the gap between them.
		rectButton[0] = new Rect(inventoryWindowSmallSidesSpacing + dialogWindowWidth*0.000f, dialogWindowHeight - inventoryWindowBottomHeight - inventoryWindowSmallSidesSpacing, dialogWindowWidth*0.250f - inventoryWindowSmallSidesSpacing, inventoryWindowBottomHeight);
		rectButton[2] = new Rect(dialogWindowWidth - inventoryWindowSmallSidesSpacing - rectButton[0].width, rectButton[0].y, rectButton[0].width, inventoryWindowBottomHeight);
		rectButton[1] = new Rect(inventoryWindowSmallSidesSpacing*0.25f + rectButton[0].xMax, rectButton[0].y, rectButton[2].x - rectButton[0].xMax - inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowBottomHeight);

		float lvupBtnSize = dialogWindowWidth*0.100f;
		float lvupBtnSizeSub = dialogWindowHeight*0.100f;
		float lvupBtnPadding = dialogWindowHeight*0.025f;
		// This offset enlarges the "-" and "+" buttons on each side. It is negative on iPad, which
		// shrinks them.
		float lvupBtnSub0Offset = isIPad ? dialogWindowHeight*-0.0035f : dialogWindowHeight*0.007f;
		float lvupBtnSizeSubWid = (dialogWindowWidth - inventoryWindowSmallSidesSpacing*3) * 0.5f - lvupBtnSize*2.0f;
		levelUpButtons[0] = new Rect(inventoryWindowSmallSidesSpacing, inventoryWindow.y + dialogWindowHeight*0.010f, (dialogWindowWidth - inventoryWindowSmallSidesSpacing*3) / 3, dialogWindowHeight*0.13f);
		levelUpButtons[1] = new Rect(levelUpButtons[0].xMax + inventoryWindowSmallSidesSpacing*0.5f, levelUpButtons[0].y, levelUpButtons[0].width, levelUpButtons[0].height);
		levelUpButtons[2] = new Rect(levelUpButtons[1].xMax + inventoryWindowSmallSidesSpacing*0.5f, levelUpButtons[1].y, levelUpButtons[1].width, levelUpButtons[1].height);

		// Four rows per half. Each row has minus, plus and label rects at i*3 to i*3+2 on the left
		// and the same plus 12 on the right. Health, Blade, Blunt and Bow use 0 to 11, and Mana,
		// Block, Speed and Dodge use 12 to 23.
		for(int i = 0; i < 4; i++)
		{
			float yAdd = levelUpButtons[0].yMax + lvupBtnPadding + i*lvupBtnSizeSub;
			if(i > 0)
				yAdd += lvupBtnPadding;
			levelUpWindows[i*3    ] = new Rect(levelUpButtons[0].x + inventoryWindowSmallSidesSpacing * 0.50f + lvupBtnSize * 0 - lvupBtnSub0Offset, yAdd - lvupBtnSub0Offset, lvupBtnSize + lvupBtnSub0Offset + lvupBtnSub0Offset, lvupBtnSizeSub + lvupBtnSub0Offset + lvupBtnSub0Offset);
			levelUpWindows[i*3 + 1] = new Rect(levelUpButtons[0].x + inventoryWindowSmallSidesSpacing * 0.60f + lvupBtnSize * 1 - lvupBtnSub0Offset, yAdd - lvupBtnSub0Offset, lvupBtnSize + lvupBtnSub0Offset + lvupBtnSub0Offset, lvupBtnSizeSub + lvupBtnSub0Offset + lvupBtnSub0Offset);
			levelUpWindows[i*3 + 2] = new Rect(levelUpButtons[0].x + inventoryWindowSmallSidesSpacing * 0.70f + lvupBtnSize * 2, yAdd, lvupBtnSizeSubWid, lvupBtnSizeSub);
			levelUpWindows[i*3 + 0 + 12] = new Rect(dialogWindow.width*0.5f + inventoryWindowSmallSidesSpacing * 0.00f + lvupBtnSize * 0 - lvupBtnSub0Offset, yAdd - lvupBtnSub0Offset, lvupBtnSize + lvupBtnSub0Offset + lvupBtnSub0Offset, lvupBtnSizeSub + lvupBtnSub0Offset + lvupBtnSub0Offset);
			levelUpWindows[i*3 + 1 + 12] = new Rect(dialogWindow.width*0.5f + inventoryWindowSmallSidesSpacing * 0.10f + lvupBtnSize * 1 - lvupBtnSub0Offset, yAdd - lvupBtnSub0Offset, lvupBtnSize + lvupBtnSub0Offset + lvupBtnSub0Offset, lvupBtnSizeSub + lvupBtnSub0Offset + lvupBtnSub0Offset);
			levelUpWindows[i*3 + 2 + 12] = new Rect(dialogWindow.width*0.5f + inventoryWindowSmallSidesSpacing * 0.20f + lvupBtnSize * 2, yAdd, lvupBtnSizeSubWid, lvupBtnSizeSub);
		}
		
		rectButtonStart = new Rect(inventoryWindowSmallSidesSpacing * 3.0f, dialogWindowHeight - inventoryWindowBottomHeight - inventoryWindowSmallSidesSpacing, dialogWindowWidth - inventoryWindowSmallSidesSpacing * 6, inventoryWindowBottomHeight);
		rectButtonStartLeft = new Rect(inventoryWindowSmallSidesSpacing * 2.5f, rectButtonStart.y, dialogWindowWidth * 0.5f - inventoryWindowSmallSidesSpacing * 4.5f, inventoryWindowBottomHeight);
		rectButtonStartRight = new Rect(-inventoryWindowSmallSidesSpacing*1.5f + dialogWindowWidth * 0.5f, rectButtonStart.y, dialogWindowWidth * 0.5f - inventoryWindowSmallSidesSpacing * 1.5f, inventoryWindowBottomHeight);
		
		rectCreditsText = new Rect(inventoryWindowSmallSidesSpacing, inventoryWindowSmallTop, dialogWindowWidth - inventoryWindowSmallSidesSpacing*2, dialogWindowHeight - inventoryWindowSmallSidesSpacing*6);
		rectBraravan = new Rect(inventoryWindowSmallSidesSpacing, dialogWindowHeight-inventoryWindowBottomHeight*2-inventoryWindowSmallSidesSpacing*1.5f, dialogWindowWidth - inventoryWindowSmallSidesSpacing*2, inventoryWindowBottomHeight);
		versionNumberRect = new Rect(inventoryWindowSmallSidesSpacing, dialogWindowHeight-inventoryWindowBottomHeight*0.60f-inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowBottomHeight, inventoryWindowBottomHeight*0.6f);
		
		rectHelpScreen = new Rect(inventoryWindowSmallSidesSpacing*0.95f, inventoryWindowSmallTop, 1, (dialogWindowHeight * 0.7f - inventoryWindowSmallSidesSpacing * 3) * 0.95f);
		// The help picture's width follows the first screenshot's aspect ratio. rectHelp2Screen
		// frames it with 3 pixels on each side.
		rectHelpScreen.width = (float)helpScreenshots[0].width / helpScreenshots[0].height * rectHelpScreen.height;
		rectHelpText = new Rect(rectHelpScreen.xMax + inventoryWindowSmallSidesSpacing * 0.8f, rectHelpScreen.y, dialogWindowWidth-rectHelpScreen.xMax - inventoryWindowSmallSidesSpacing * 1.95f, rectHelpScreen.height);
		rectHelp2Screen = new Rect(rectHelpScreen.x-3, rectHelpScreen.y-3, rectHelpScreen.width+6, rectHelpScreen.height+6);
		
		// The row height is redefined as 13% of the screen height for the menu grid below. The
		// bottom buttons above were already built with the earlier value.
		inventoryWindowBottomHeight = h * 0.13f;
		float inventoryWindowBottomHeightPlusSpace = inventoryWindowBottomHeight + inventoryWindowSmallSidesSpacing*0.5f;
		// Menu grid: 0 to 5 are two columns over three rows, 6 to 8 are thirds on the third row,
		// and 9 and 10 are full-width rows. 11 to 18 belong to options and 19 to 22 are the help
		// topic buttons.
		rectButtonMenu[ 0] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0, (dialogWindowWidth - inventoryWindowSmallSidesSpacing*2.5f)*0.5f, inventoryWindowBottomHeight);
		rectButtonMenu[ 1] = new Rect(rectButtonMenu[ 0].xMax + inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0, rectButtonMenu[ 0].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 2] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*1, rectButtonMenu[ 0].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 3] = new Rect(rectButtonMenu[ 0].xMax + inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*1, rectButtonMenu[ 0].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 4] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*2, rectButtonMenu[ 0].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 5] = new Rect(rectButtonMenu[ 0].xMax + inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*2, rectButtonMenu[ 0].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 6] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*2, (dialogWindowWidth - inventoryWindowSmallSidesSpacing*3)/3, inventoryWindowBottomHeight);
		rectButtonMenu[ 7] = new Rect(rectButtonMenu[ 6].xMax + inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*2, rectButtonMenu[ 6].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 8] = new Rect(rectButtonMenu[ 7].xMax + inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*2, rectButtonMenu[ 7].width, inventoryWindowBottomHeight);
		rectButtonMenu[ 9] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0, dialogWindowWidth - inventoryWindowSmallSidesSpacing*2, inventoryWindowBottomHeight);
		rectButtonMenu[10] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*1, rectButtonMenu[ 9].width, inventoryWindowBottomHeight);
		rectButtonMenu[11] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*-0.15f, rectButtonMenu[ 9].width, inventoryWindowBottomHeight*1.75f);
		rectButtonMenu[12] = new Rect(inventoryWindowSmallSidesSpacing*1.2f + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f, (dialogWindowWidth - inventoryWindowSmallSidesSpacing*3)/5 - 1, inventoryWindowBottomHeight);
		rectButtonMenu[13] = new Rect(rectButtonMenu[12].xMax + inventoryWindowSmallSidesSpacing*0.2f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f, rectButtonMenu[12].width, inventoryWindowBottomHeight);
		rectButtonMenu[14] = new Rect(rectButtonMenu[13].xMax + inventoryWindowSmallSidesSpacing*0.2f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f, rectButtonMenu[13].width, inventoryWindowBottomHeight);
		rectButtonMenu[15] = new Rect(rectButtonMenu[14].xMax + inventoryWindowSmallSidesSpacing*0.2f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f, rectButtonMenu[14].width, inventoryWindowBottomHeight);
		rectButtonMenu[16] = new Rect(rectButtonMenu[15].xMax + inventoryWindowSmallSidesSpacing*0.2f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f, rectButtonMenu[15].width, inventoryWindowBottomHeight);
		rectButtonMenu[17] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*1.25f, rectButtonMenu[9].width, inventoryWindowBottomHeight);
		rectButtonMenu[18] = new Rect(inventoryWindowSmallSidesSpacing*1 + 0, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*2.15f, rectButtonMenu[9].width, inventoryWindowBottomHeight);
		rectButtonMenu[19] = new Rect(inventoryWindowSmallSidesSpacing*1, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f - inventoryWindowBottomHeight*0.4f, (dialogWindowWidth - inventoryWindowSmallSidesSpacing*2.5f)*0.5f, inventoryWindowBottomHeight*1.4f);
		rectButtonMenu[20] = new Rect(rectButtonMenu[19].xMax + inventoryWindowSmallSidesSpacing*0.5f, 
			inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*0.35f - inventoryWindowBottomHeight*0.4f, rectButtonMenu[19].width, inventoryWindowBottomHeight*1.4f);
		rectButtonMenu[21] = new Rect(inventoryWindowSmallSidesSpacing*1, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*1.35f, rectButtonMenu[19].width, inventoryWindowBottomHeight*1.4f);
		rectButtonMenu[22] = new Rect(rectButtonMenu[19].xMax + inventoryWindowSmallSidesSpacing*0.5f, inventoryWindowSmallTop + inventoryWindowBottomHeightPlusSpace*1.35f, rectButtonMenu[19].width, inventoryWindowBottomHeight*1.4f);
	}
	
	/// <summary>
	/// Win screen stage. 0 means not shown, and version 0 steps through 1 to 4.
	/// </summary>
	[NonSerialized]
	public int gameWon;
	[NonSerialized]
	public bool gameStart;
	[NonSerialized]
	public bool help;
	[NonSerialized]
	public bool credits;
	/// <summary>
	/// Death screen page. 0 means not shown, 1 is the headline and 2 is the statistics.
	/// </summary>
	[NonSerialized]
	public int dead;
	[NonSerialized]
	public bool load;
	[NonSerialized]
	public bool save;
	[NonSerialized]
	public bool options;
	
	public Font iPhoneNormalSmall;
	public Font iPhoneNormalBig;
	public Font iPhoneRetinaSmall;
	public Font iPhoneRetinaBig;
	public Font PCSmall;
	public Font PCBig;
	
	public Item selectedItem;
	
	public GUIStyle windowStyle;
	private GUIStyle window2Style;
	public GUIStyle buttonStyle;
	public GUIStyle itemStyle;
	private GUIStyle item2Style;
	private GUIStyle item3Style;
	public GUIStyle labelStyle;
	private GUIStyle label2Style;
	private GUIStyle label3Style;
	public GUIStyle infoStyle;
	public GUIStyle deathStyle;
	public GUIStyle dialogStyle;
	public GUIStyle helpStyle;
	public GUIStyle importantStyle;
	public GUIStyle messageStyle;
	private GUIStyle message2Style;
	
	private Rect inventoryWindow;
	private Rect inventoryGroup;
	private Rect inventoryAbsoluteGroup;
	private Rect pickupWindow;
	private Rect pickupGroup;
	private Rect pickupAbsoluteGroup;
	private Rect dialogWindow;
	private float inventoryItemSize;
	/// <summary>
	/// Scroll offset of the inventory strip in pixels, kept between 0 and the strip's overflow.
	/// </summary>
	[NonSerialized]
	public float inventoryPosition;
	/// <summary>
	/// When set, closing the current text leaves the overlay enabled. It is reset after each close.
	/// </summary>
	[NonSerialized]
	public bool currentTextIsRead;
	/// <summary>
	/// Sub-skill points spent on the current level-up, from 0 to 3.
	/// </summary>
	private int levelUpChosenSub;
	[NonSerialized]
	public Mode mode;
	
	public TextAsset helpText;
	public TextAsset helpTextForIPad;
	public Texture2D[] helpScreenshots;
	/// <summary>
	/// Null until LoadHelp runs and again after StopHelp.
	/// </summary>
	private Dictionary<string, HelpTopic> helpTopics;
	private HelpTopic currentHelpTopic;
	private HelpText currentHelpText;
	private int currentHelpPage;
	
	public Texture2D deadPitman;
	public Texture2D startPitman;
	public Texture2D[] finalPitman;
	
	/// <summary>
	/// Mouse position in GUI coordinates, updated only in inventory mode.
	/// </summary>
	private Vector2 mousePos;
	private Vector2 oldMousePos;
	private bool inventoryMoving;
	/// <summary>
	/// Pixels dragged during the current press. 8 or more cancels the tap.
	/// </summary>
	private int inventoryMoved;
	private bool inventoryClick;
	private float inventoryMovingX;
	private float inventoryMovingXFade;
	
	private Rect rectButtonStart;
	private Rect rectButtonStartLeft;
	private Rect rectButtonStartRight;
	private Rect rectCreditsText;
	private Rect rectHelpScreen;
	private Rect rectHelp2Screen;
	private Rect rectHelpText;
	private Rect versionNumberRect;
	private Rect rectPitmanDead;
	private Rect rectPitmanStart;
	private Rect rectPitmanStartText;
	private Rect rectBraravan;
	
	[NonSerialized]
	public bool isIPad;
	private float iisPadding;
	private float iisPadding2;
	[NonSerialized]
	public float barHeight;
	/// <summary>
	/// The inspector value is replaced with 1 in SetResolution.
	/// </summary>
	public float guiFactor = 2.0f;
	
	public Texture2D[] healthAndMana = new Texture2D[4];
	private Rect[] skillsWindows = new Rect[7];
	private float inventoryItemSizeFactor = 1.0f;
	
	[NonSerialized]
	public string currentText = string.Empty;
	
	/// <summary>
	/// -1 means no main stat is chosen yet.
	/// </summary>
	private int levelUpChosenMain = -1;
	/// <summary>
	/// Chosen additions per Skill index. Health and mana entries hold scaled amounts of 5 or 3 per
	/// point.
	/// </summary>
	private int[] levelUpChosenSkills = new int[(int)Skill.Count];
	
	private List<GUIMessage> messages = new List<GUIMessage>();
	
	private int nosePicking = 4;
	
	private string deadMessage = string.Empty;
	private string deadStats = string.Empty;
	/// <summary>
	/// Seconds the current tap has been held. -1 after it expires at 0.75 s.
	/// </summary>
	private float inventoryClickCounter = -1;
	private string inventoryNameText = string.Empty;
	
	private Rect[] rectButton = new Rect[3];
	private Rect[] levelUpButtons = new Rect[3];
	/// <summary>
	/// Eight sub-skills with three rects each.
	/// </summary>
	private Rect[] levelUpWindows = new Rect[4*6];
	private Rect[] rectButtonMenu = new Rect[23];
	private Rect[] rectPitmanFinal = new Rect[3];
	private Rect[] rectItemInventory = new Rect[5];
	
	/// <summary>
	/// Scratch rects reused for every slot in each pass. Their position and size are rewritten
	/// before each use.
	/// </summary>
	private Rect r = new Rect(0, 0, 1, 1);
	private Rect rSmall = new Rect(0, 0, 1, 1);
}
