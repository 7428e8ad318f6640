/*
 * Loads decoration templates from a text asset at start-up, then spawns, places, saves, reloads,
 * uses and destroys decoration instances on dungeon tiles. Awake hides the prefab objects and
 * parses the definitions, so templates exist before CreateDecoration or GetDecorationOfType run.
 * CreateDecoration copies a template prefab onto a tile and records it in GameSave unless the
 * reloading flag is set. ReloadData replays saved records through the same path with that flag on.
 * Usable decorations are tracked in usableDecos and keep a save record whose wasUsed flag
 * UseDecoration sets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class DecorationMgr : MonoBehaviour {
    /// <summary>
    /// Single shared instance, set in Awake.
    /// </summary>
    public static DecorationMgr i;
    /// <summary>
    /// True only while ReloadData runs, so CreateDecoration does not add a second save record for
    /// decorations that came from the save.
    /// </summary>
    bool reloading;

    /// <summary>
    /// Prefab objects, indexed by the first number of each definition line.
    /// </summary>
    public GameObject[] decorationObjects;
    public TextAsset decorationDefinitions;
    [System.NonSerialized]
    public int decorationLayer;

    [System.NonSerialized]
    public List<DecorationTemplate> decorationTemplates = new List<DecorationTemplate>();
    [System.NonSerialized]
    public List<UsableDecoration> usableDecos = new List<UsableDecoration>();

    void Awake() {
        i = this;

        foreach (GameObject go in decorationObjects) {
            if (go != null) {
                // Prefabs stay as hidden templates that are inactive and out of raycasts;
                // CreateDecoration activates each copy and moves it to the Decorations layer.
                go.layer = LayerMask.NameToLayer("Ignore Raycast");
                Helpers.SetActive(go, false);
            }
        }

        // A bit mask, not a layer index: if Decorations were layer 9, this would be 512.
        decorationLayer = 1 << LayerMask.NameToLayer("Decorations");

        InitializeDecorationDefinitions();
    }

    void InitializeDecorationDefinitions() {
        string decoDefs = decorationDefinitions.text;
        // The split drops empty lines, so lines[i][0] below always has a character to test.
        string[] lines = decoDefs.Split(Helpers.linesSplitter, StringSplitOptions.RemoveEmptyEntries);
        int i = 0;
        int countDecorations = 0;
        int numDone = 0;
        // Skips lines beginning with '#' and reads the decoration count from the first token of
        // the first other line.
        while (true) {
            if (lines[i][0] == '#') { i++; continue; }
            if (numDone == 0) {
                string[] parts = lines[i].Split(Helpers.spaceSplitter, StringSplitOptions.RemoveEmptyEntries);
                countDecorations = int.Parse(parts[0]);
                break;
            }
            numDone++;
        }

        // Step past the count line to the first definition.
        i++;


        // Each definition is one non-comment line holding a prefab index, a DecorationType number,
        // and a name taken as the second piece of a split on Helpers.quoteSplitter. Templates are
        // added in file order, so a template's list index is the number that is saved and passed
        // as n elsewhere.
        for (int di = 0; di < countDecorations; di++) {
            DecorationTemplate dt = new DecorationTemplate();
            int numDone2 = 0;

            while (true) {
                if (lines[i][0] == '#') {
                    i++;
                    continue;
                }
                string[] parts = lines[i].Split(Helpers.spaceSplitter, StringSplitOptions.RemoveEmptyEntries);
                if (numDone2 == 0) {
                    dt.gameObject = decorationObjects[int.Parse(parts[0])];
                    dt.type = (DecorationType)int.Parse(parts[1]);
                    dt.name = lines[i].Split(Helpers.quoteSplitter, StringSplitOptions.RemoveEmptyEntries)[1];
                    break;
                }
                numDone2++;
            }

            decorationTemplates.Add(dt);
            i++;
        }
    }

    public int GetDecorationOfType(DecorationType type) {
        // Picks uniformly among templates of the type, because integer Random.Range excludes its
        // upper bound and so any match can be chosen. Returns that template's list index, or -1
        // when none match.
        List<DecorationTemplate> dts = decorationTemplates.FindAll((dt) => { return dt.type == type; });
        if (dts.Count == 0) return -1;
        DecorationTemplate selected = dts[UnityEngine.Random.Range(0, dts.Count)];
        return decorationTemplates.IndexOf(selected);
    }

    void ReloadDecoration(int n, Tile t, GameSaveDataUsableDecoration saveData) {
        // saveData is null for plain decorations and is only read for usable types.
        GameObject d = CreateDecoration(n, t);
        // Only non-Unusable, non-Torch types get a UsableDecoration. This test must match the one
        // in CreateDecoration, or GetComponent returns null.
        if (decorationTemplates[n].type != DecorationType.Unusable && decorationTemplates[n].type != DecorationType.Torch) {
            UsableDecoration ud = d.GetComponent<UsableDecoration>();
            ud.saveData = saveData;
        }
    }

    public GameObject CreateDecoration(int n, Tile t) {
        // Returns null without spawning or saving when the tile is missing or marked noDecoArea.
        if (t == null || t.noDecoArea) return null;

        DecorationTemplate dt = decorationTemplates[n];
        
        GameObject d = (GameObject)Instantiate(dt.gameObject);
        Helpers.SetActive(d, true);
        d.name = dt.name;
        

        // Gives 0 to 3 quarter turns about the vertical axis; torches overwrite this with a wall
        // direction.
        int randomRotationMultiplier = UnityEngine.Random.Range(0, 4);

        if (dt.type != DecorationType.Unusable && dt.type != DecorationType.Torch) {
            // We need to add UsableDecoration only for a selected group of decorations that can be "used" (we set wasUsed state):
            UsableDecoration ud = d.AddComponent<UsableDecoration>();
            ud.template = dt;

            SetOnTile(ud, t);

            usableDecos.Add(ud);
            Helpers.SetLayer(d, LayerMask.NameToLayer("Decorations"));

            // The tile index within the card is row-major: with a cardSize of 8, tile (3, 2) is
            // saved as 3 + 8 * 2 = 19, and ReloadData looks it up in rotatedTiles.
            if (!reloading) ud.saveData = GameSave.AddUsableDecoration(t.parentCard.position.x, t.parentCard.position.y, t.position.x + CardMgr.i.cardSize * t.position.y, n);
        }
        else {
            SetOnTile(d, t);

            // Torch: find walled neighbour:
            if (dt.type == DecorationType.Torch) {
                // Find the directions where there are walls:
                List<int> wallDirs = new List<int>();

                for (int di = 0; di < 4; di++) {
                    // Any non-Floor neighbour counts as a wall, and its direction index, 0 to 3,
                    // becomes the number of 90 degree turns.
                    if (t.neighbours[di] != null && t.neighbours[di].type != TileType.Floor) {
                        wallDirs.Add(di);
                    }
                }

                // Select random wall direction to turn the torch to:
                randomRotationMultiplier = wallDirs[UnityEngine.Random.Range(0, wallDirs.Count)];
            }

            Helpers.SetLayer(d, LayerMask.NameToLayer("Decorations"));

            if (!reloading) GameSave.AddDecoration(t.parentCard.position.x, t.parentCard.position.y, t.position.x + CardMgr.i.cardSize * t.position.y, n);
        }

        // Rotate decoration to a random direction:
        d.transform.eulerAngles += new Vector3(0f, randomRotationMultiplier * 90f, 0f);

        return d;
    }

    /// <summary>
    /// Stops iTween animations on the object before destroying it.
    /// </summary>
    public void RemoveDecoration(UsableDecoration ud) {
        usableDecos.Remove(ud);
        iTween.Stop(ud.gameObject);
        Destroy(ud.gameObject);
    }

    /// <summary>
    /// Clears the saved lists, but only usable decorations are destroyed here. Unusable decorations
    /// and torches are not tracked in usableDecos.
    /// </summary>
    public void DestroyAllDecorations() {
        GameSave.data.decorations.Clear();
        GameSave.data.usableDecorations.Clear();

        foreach (UsableDecoration ud in usableDecos) {
            iTween.Stop(ud.gameObject);
            Destroy(ud.gameObject);
        }

        usableDecos.Clear();
    }

    /// <summary>
    /// Links decoration and tile both ways and parents the decoration to the tile's card, so it
    /// moves with the card.
    /// </summary>
    public void SetOnTile(UsableDecoration ud, Tile t) {
        ud.parentTile = t;
        t.hasDecoration = true;
        t.usableDecoration = ud;
        ud.transform.parent = t.parentCard.transform;
        ud.transform.position = t.worldPos;
    }

    /// <summary>
    /// Untracked variant for plain decorations and torches: it only marks the tile as occupied and
    /// places the object.
    /// </summary>
    public void SetOnTile(GameObject go, Tile t) {
        t.hasDecoration = true;
        go.transform.parent = t.parentCard.transform;
        go.transform.position = t.worldPos;
    }

    public void UseDecoration(UsableDecoration ud, Creature c) {
        // success picks the use sound or the error sound at the end.
        bool success = true;
        switch (ud.template.type) {
            case DecorationType.FountainHealth:
                success = c.ChangeHealth(5, "\"I'm already in good health!\"");
                break;
            case DecorationType.FountainMana:
                success = c.ChangeMana(5);
                break;

            case DecorationType.Chest:
                // Can this be used (did it open previously?)
                if (!ud.saveData.wasUsed) {
                    // Gives 1 to 3 items normally, or 1 to 9 in 2.5% of openings.
                    int countItems = UnityEngine.Random.Range(1, 4);
                    if (UnityEngine.Random.value < 0.025f) { // Special item chance.
                        countItems = UnityEngine.Random.Range(1, 10);
                    }

                    // Counts down from countItems to 0, so it makes countItems + 1 attempts: a
                    // roll of 3 tries four times. An attempt that finds no free floor neighbour
                    // makes nothing.
                    for (int i = countItems; i >= 0; i--) {
                        Tile t = ud.parentTile.GetRandomFloorNeighbour(false);
                        if (t != null) {
                            ItemMgr.i.CreateRandomItem(t, GameSave.data.dungeonLevel);
                        }
                    }

                    // Instead of getting items one in a special chance, we get a monster in a special chance:
                    if (UnityEngine.Random.value < 0.05f) { // Special monster chance.
                        countItems = 10; // Note that countItems is a magic number for a special chest (countItems >= 6 prints "woah!" message)
                        Tile t = ud.parentTile.GetRandomFloorNeighbour(true);
                        if (t != null) {
                            Creature monster = CreatureMgr.i.CreateRandomCreature(t, GameSave.data.dungeonLevel);
                            if (monster != null) {
                                monster.SetHostile(true);
                            }
                        }
                    }

                    // Reached by a special item roll of 6 to 9, or when the monster roll sets 10.
                    if (countItems >= 6) {
                        c.Message("Woah!", -1);
                    }
                }
                else {
                    c.Message("Empty!", 0);
                    success = false;
                }
                break;
            case DecorationType.Ladder:
                GameMgr.i.NextLevel();
                break;
            case DecorationType.End:
                GameMgr.i.StopMusic();
                GUIMgr.i.gameWon = 1;
                GUIMgr.i.Enable(true);
                // Only the Full version keeps its state after the win screen.
                if (GameMgr.i.version != Version.Full) {
                    GameMgr.i.ResetEverything();
                }
                break;

            case DecorationType.FoodTable: // Eating food from a table.
                // success stays true only if Feed actually raised full; otherwise the error sound
                // plays.
                if (c.saveData.full < 99) {
                    int lastFull = c.saveData.full;
                    c.Feed(25);
                    success = lastFull != c.saveData.full;
                }
                else {
                    success = false;
                }
                break;
        }

        // Set for every type, whatever the outcome; for a chest this makes the next use report
        // Empty!.
        ud.saveData.wasUsed = true;

        if (success) {
            SoundMgr.i.Play_DecorationUse((int)ud.template.type);
        }
        else {
            SoundMgr.i.Play_Error();
        }
    }

    public void ReloadData() {
        reloading = true; // Because CreateDecoration saves decoration again if we are not reloading.
        // Reload decorations:
        foreach (GameSaveDataDecoration d in GameSave.data.decorations) {
            // Each card is looked up by its saved grid position, and the tile by the saved
            // row-major index.
            Card c = CardMgr.i.cards[new Position(d.cardX, d.cardY)];
            ReloadDecoration(d.index, c.rotatedTiles[d.tile], null);
        }

        // Reload usable decos:
        foreach (GameSaveDataUsableDecoration d in GameSave.data.usableDecorations) {
            Card c = CardMgr.i.cards[new Position(d.cardX, d.cardY)];
            // Passing the saved record lets the reloaded decoration keep its wasUsed flag.
            ReloadDecoration(d.index, c.rotatedTiles[d.tile], d);
        }
        reloading = false;
    }
}
