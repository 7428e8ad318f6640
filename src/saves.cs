/*
 * Keeps the game state in one static record and turns it to and from a space-separated text string
 * stored in Unity PlayerPrefs, and also holds small shared helpers. Gameplay code changes
 * GameSave.data through the Add and Remove methods, often keeping the returned sub-record to
 * update it later. CreateText writes the whole record, with each card, decoration, usable
 * decoration, creature and item appending its own fields. ReadText splits the string and moves one
 * shared cursor through the same order. The rest of the file holds a grid Position struct, A*
 * pathfinding with Node, weighted random picks, mesh UV and vertex helpers, and an item template.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The in-memory save record. A dungeonLevel below zero makes GameSave.Save skip the autosave, and
/// GameSave.Reset restores the -1 and 0 defaults for the run fields.
/// </summary>
public class GameSaveData {
  /// <summary>
  /// Set only by ReadText, as the stored tag minus 8400. GameSaveDataItem.ReadText reads it from
  /// GameSave.data to decide whether a condition token follows.
  /// </summary>
  public int version = -1;
  public int dungeonLevel = -1;
  public int dungeonCards = -1;
  public int levelUp = 0;
  public float cameraRotation;
  public float cameraZoomFactor;
  public bool cameraIsLocked = true;
  /// <summary>
  /// Has no initializer, and CreateText reads its Count, so it must be assigned before the first
  /// save; ReadText assigns it. mainCharacterSkills has the same requirement.
  /// </summary>
  public List<int> storyContentLeft;
  public int foodTableCard = 10;
  public List<GameSaveDataCard> cards = new List<GameSaveDataCard>();
  public List<GameSaveDataDecoration> decorations = new List<GameSaveDataDecoration>();
  public List<GameSaveDataUsableDecoration> usableDecorations = new List<GameSaveDataUsableDecoration>();
  public int creatureIndex = -1;
  public List<GameSaveDataCreature> creatures = new List<GameSaveDataCreature>();
  public List<GameSaveDataItem> items = new List<GameSaveDataItem>();
  public int[] mainCharacterSkills;
  public int statsOpenedCards;
  public int statsWalkedTiles;
  public int statsSurvivedRounds;
  public int statsSlainMonsters;
  public int statsPretzlsEaten;

  /// <summary>
  /// Written as the tag 8400 + VERSION, so the current format starts with "8409".
  /// </summary>
  const int VERSION = 9;

  public string CreateText() {
    // creatureIndex is taken from CreatureMgr when saving rather than kept current during play.
    creatureIndex = CreatureMgr.i.GetCurrentIndex();
    // Format: a version tag of 8400 + VERSION, then space-separated fields,
    // each list preceded by its count. ReadText must consume fields in exactly this order. Camera
    // floats are stored as integer hundredths, so 1.237 is written as 123 and read back as 1.23.
    string s = (8400 + VERSION) + " " + dungeonLevel + " " + dungeonCards + " " + levelUp + " " + (int)(cameraRotation * 100f) + " " + (int)(cameraZoomFactor * 100f) + " " + (cameraIsLocked ? "1 " : "0 ") + foodTableCard + " " + storyContentLeft.Count + " ";
    foreach(int i in storyContentLeft) s += i + " ";
    s += cards.Count + " ";
    // Each nested CreateText ends its record with a space, so the count and the records join with
    // no extra separators and the whole string ends in a trailing space.
    foreach(GameSaveDataCard c in cards) s += c.CreateText();
    s += decorations.Count + " ";
    foreach(GameSaveDataDecoration d in decorations) s += d.CreateText();
    s += usableDecorations.Count + " ";
    foreach(GameSaveDataUsableDecoration d in usableDecorations) s += d.CreateText();
    s += creatureIndex + " ";
    s += creatures.Count + " ";
    foreach(GameSaveDataCreature c in creatures) s += c.CreateText();
    s += items.Count + " ";
    foreach(GameSaveDataItem i in items) s += i.CreateText();
    s += mainCharacterSkills.Length + " ";
    foreach(int i in mainCharacterSkills) s += i + " ";
    s += statsOpenedCards + " " + statsWalkedTiles + " " + statsSurvivedRounds + " " + statsSlainMonsters + " " + statsPretzlsEaten + " ";
    return s;
  }

  /// <summary>
  /// Returns false only for a save newer than VERSION. A truncated or non-numeric token makes
  /// int.Parse or the array index throw instead. Every list is replaced by a new one, so
  /// sub-records returned earlier by GameSave.AddCreature or AddItem are no longer the ones in
  /// data.
  /// </summary>
  public bool ReadText(ref string whole) {
    // Because of the trailing space, Split yields one empty final element, and the optional stats
    // check relies on that.
    string[] parts = whole.Split(Helpers.spaceSplitter);

    int i = 0;
    // For example, "8409" gives version 9, and "8408" gives 8, which still loads after the
    // warning.
    version = int.Parse(parts[i++]) - 8400;
    if(version < VERSION) {
      Debug.LogWarning("old version of save file, beware!");
    } else if(version > VERSION) {
      Debug.LogError("too new version of save file!");
      return false;
    }

    dungeonLevel = int.Parse(parts[i++]);
    dungeonCards = int.Parse(parts[i++]);
    levelUp = int.Parse(parts[i++]);
    cameraRotation = int.Parse(parts[i++]) / 100f;
    cameraZoomFactor = int.Parse(parts[i++]) / 100f;
    // Booleans are stored as "1" or "0", and any other token reads as false.
    cameraIsLocked = parts[i++] == "1";
    // The food table card token exists only in version 9. For older files the field keeps whatever
    // value it already had.
    if(version == 9) foodTableCard = int.Parse(parts[i++]);

    // Each list is preceded by its count n, which also sets the capacity of the new list.
    int n = int.Parse(parts[i++]);
    storyContentLeft = new List<int>(n);
    for(int j = 0; j < n; j++) storyContentLeft.Add(int.Parse(parts[i++]));

    n = int.Parse(parts[i++]);
    cards = new List<GameSaveDataCard>(n);
    // The nested ReadText moves the shared cursor i by ref and returns itself, so the parsed
    // record goes straight into Add.
    for(int j = 0; j < n; j++) cards.Add(new GameSaveDataCard().ReadText(ref parts, ref i));

    n = int.Parse(parts[i++]);
    decorations = new List<GameSaveDataDecoration>(n);
    for(int j = 0; j < n; j++) decorations.Add(new GameSaveDataDecoration().ReadText(ref parts, ref i));

    n = int.Parse(parts[i++]);
    usableDecorations = new List<GameSaveDataUsableDecoration>(n);
    for(int j = 0; j < n; j++) usableDecorations.Add(new GameSaveDataUsableDecoration().ReadText(ref parts, ref i));

    // creatureIndex sits before the creature count, matching the order CreateText writes.
    creatureIndex = int.Parse(parts[i++]);
    n = int.Parse(parts[i++]);
    creatures = new List<GameSaveDataCreature>(n);
    for(int j = 0; j < n; j++) creatures.Add(new GameSaveDataCreature().ReadText(ref parts, ref i));

    n = int.Parse(parts[i++]);
    items = new List<GameSaveDataItem>(n);
    for(int j = 0; j < n; j++) items.Add(new GameSaveDataItem().ReadText(ref parts, ref i));

    // The skills array length comes from the token just before its entries.
    mainCharacterSkills = new int[int.Parse(parts[i++])];
    for(int j = 0; j < mainCharacterSkills.Length; j++) mainCharacterSkills[j] = int.Parse(parts[i++]);

    // The five stats are optional. With stats there are five tokens plus the empty trailing
    // element left. Without them only the empty element remains, so Length == i + 1, the block is
    // skipped, and the stats keep their previous values.
    if(parts.Length > i + 1) {
      statsOpenedCards = int.Parse(parts[i++]);
      statsWalkedTiles = int.Parse(parts[i++]);
      statsSurvivedRounds = int.Parse(parts[i++]);
      statsSlainMonsters = int.Parse(parts[i++]);
      statsPretzlsEaten = int.Parse(parts[i++]);
    }

    return true;
  }
}

/// <summary>
/// Static front end that changes GameSave.data in place and stores it under the PlayerPrefs key
/// "save" (autosave) or "save" + slot number.
/// </summary>
public class GameSave {
  public static GameSaveData data = new GameSaveData();

  /// <summary>
  /// Does not check for an existing card at the same x and y, so duplicates can be added.
  /// </summary>
  public static void AddCard(int x, int y, int index, int rotation) {
    data.cards.Add(new GameSaveDataCard(x, y, index, rotation));
  }

  public static void SetCardRotation(int x, int y, int rotation) {
    // Updates only the first card found at that position, and does nothing if there is none.
    var result = data.cards.Find(gsdc => x == gsdc.x && y == gsdc.y);
    if(result != null) result.rotation = rotation;
  }

  public static void AddDecoration(int cX, int cY, int t, int index) {
    data.decorations.Add(new GameSaveDataDecoration(cX, cY, t, index));
  }

  /// <summary>
  /// Returns the same instance that sits in the list, so setting wasUsed on it shows up in the next
  /// save.
  /// </summary>
  public static GameSaveDataUsableDecoration AddUsableDecoration(int cX, int cY, int t, int index) {
    var gsdud = new GameSaveDataUsableDecoration(cX, cY, t, index);
    data.usableDecorations.Add(gsdud);
    return gsdud;
  }
  
  /// <summary>
  /// Removes the first card at x,y and every decoration and usable decoration tied to that card
  /// position. Creatures and items are left alone. If no card matches, the decorations are kept
  /// too.
  /// </summary>
  public static void RemoveCard(int x, int y) {
    var result = data.cards.Find(c => c.x == x && c.y == y);
    if(result != null) {
      data.cards.Remove(result);
      // FindAll builds a separate list first, so removing from data.decorations does not change
      // the collection being looped over.
      var decs = data.decorations.FindAll(d => d.cardX == x && d.cardY == y);
      foreach(var d in decs) data.decorations.Remove(d);
      var udecs = data.usableDecorations.FindAll(ud => ud.cardX == x && ud.cardY == y);
      foreach(var ud in udecs) data.usableDecorations.Remove(ud);
    }
  }

  public static GameSaveDataCreature AddCreature(int cX, int cY, int t, int index) {
    var gsdc = new GameSaveDataCreature(cX, cY, t, index);
    data.creatures.Add(gsdc);
    return gsdc;
  }

  /// <summary>
  /// The class defines no Equals, so Remove compares references and removes only the exact instance
  /// AddCreature returned.
  /// </summary>
  public static void RemoveCreature(GameSaveDataCreature gsdc) {
    data.creatures.Remove(gsdc);
  }

  public static GameSaveDataItem AddItem(int index) {
    var gsdi = new GameSaveDataItem(index);
    data.items.Add(gsdi);
    return gsdi;
  }

  public static void RemoveItem(GameSaveDataItem gsdi) {
    data.items.Remove(gsdi);
  }

  /// <summary>
  /// Deletes only the autosave key, not numbered slots. Camera values, storyContentLeft,
  /// foodTableCard and mainCharacterSkills are left as they are.
  /// </summary>
  public static void Reset() {
    PlayerPrefs.DeleteKey("save");
    data.dungeonLevel = -1;
    data.dungeonCards = -1;
    data.levelUp = 0;
    data.creatureIndex = -1;
    data.cards.Clear();
    data.decorations.Clear();
    data.usableDecorations.Clear();
    data.creatures.Clear();
    data.items.Clear();
    data.statsOpenedCards = 0;
    data.statsWalkedTiles = 0;
    data.statsSurvivedRounds = 0;
    data.statsSlainMonsters = 0;
    data.statsPretzlsEaten = 0;
  }

  public static void Save() {
        // Skips autosaving when no dungeon is set or when the card or creature manager is empty,
        // so a half-built level is never saved.
        if(data.dungeonLevel < 0 || CardMgr.i.cards.Count == 0 || CreatureMgr.i.creatures.Count == 0) return;
    PlayerPrefs.SetString("save", data.CreateText());
  }

  /// <summary>
  /// Slot saves have no guard. The description reads creatures[0].level, so at least one creature
  /// is needed; an example description is "3. Dungeon, 12 Cards, Level 5".
  /// </summary>
  public static void Save(int i) {
    PlayerPrefs.SetString("save" + i, data.CreateText());
    PlayerPrefs.SetString("saveDesc" + i, data.dungeonLevel + ". Dungeon, " + data.dungeonCards + " Cards, Level " + data.creatures[0].level);
  }

  /// <summary>
  /// Returns false when the key is missing or ReadText rejects the version. The result is read
  /// straight into the shared GameSave.data.
  /// </summary>
  public static bool Load() {
    if(!HasSave()) return false;
    var s = PlayerPrefs.GetString("save");
    return data.ReadText(ref s);
  }

  public static bool Load(int i) {
    if(!HasSave(i)) return false;
    var s = PlayerPrefs.GetString("save" + i);
    return data.ReadText(ref s);
  }

  public static bool HasSave() {
    return PlayerPrefs.HasKey("save");
  }

  public static bool HasSave(int i) {
    return PlayerPrefs.HasKey("save" + i);
  }

  /// <summary>
  /// An empty slot shows "---" instead of a stored description.
  /// </summary>
  public static string GetDescription(int i) {
    if(!HasSave(i)) return "---";
    return PlayerPrefs.GetString("saveDesc" + i);
  }
}


public class GameSaveDataCard {
  public int x;
  public int y;
  public int index;
  public int rotation;

  /// <summary>
  /// Parameterless constructor used by GameSaveData.ReadText before its ReadText fills the fields.
  /// </summary>
  public GameSaveDataCard() { }
  public GameSaveDataCard(int x, int y, int index, int rotation) {
    this.x = x;
    this.y = y;
    this.index = index;
    this.rotation = rotation;
  }

  public string CreateText() {
    return "" + x + " " + y + " " + index + " " + rotation + " ";
  }

  /// <summary>
  /// Reads exactly the four tokens CreateText writes, in the same order.
  /// </summary>
  public GameSaveDataCard ReadText(ref string[] parts, ref int i) {
    x = int.Parse(parts[i++]);
    y = int.Parse(parts[i++]);
    index = int.Parse(parts[i++]);
    rotation = int.Parse(parts[i++]);

    return this;
  }
}

public class GameSaveDataDecoration {
  public int cardX;
  public int cardY;
  public int tile;
  public int index;

  public GameSaveDataDecoration() { }
  public GameSaveDataDecoration(int cardX, int cardY, int tile, int index) {
    this.cardX = cardX;
    this.cardY = cardY;
    this.tile = tile;
    this.index = index;
  }

  public string CreateText() {
    return "" + cardX + " " + cardY + " " + tile + " " + index + " ";
  }

  public GameSaveDataDecoration ReadText(ref string[] parts, ref int i) {
    cardX = int.Parse(parts[i++]);
    cardY = int.Parse(parts[i++]);
    tile = int.Parse(parts[i++]);
    index = int.Parse(parts[i++]);
    return this;
  }
}

/// <summary>
/// Like a decoration, but with a fifth token for whether it was used.
/// </summary>
public class GameSaveDataUsableDecoration {
  public int cardX;
  public int cardY;
  public int tile;
  public int index;
  public bool wasUsed;

  public GameSaveDataUsableDecoration() { }
  public GameSaveDataUsableDecoration(int cardX, int cardY, int tile, int index) {
    this.cardX = cardX;
    this.cardY = cardY;
    this.tile = tile;
    this.index = index;
    wasUsed = false;
  }

  public string CreateText() {
    // " 1 " or " 0 " supplies the separator on both sides of the flag.
    return "" + cardX + " " + cardY + " " + tile + " " + index + (wasUsed ? " 1 " : " 0 ");
  }

  public GameSaveDataUsableDecoration ReadText(ref string[] parts, ref int i) {
    cardX = int.Parse(parts[i++]);
    cardY = int.Parse(parts[i++]);
    tile = int.Parse(parts[i++]);
    index = int.Parse(parts[i++]);
    wasUsed = parts[i++] == "1";
    return this;
  }
}

[Serializable]
public class GameSaveDataCreature {
  public int cardX;
  public int cardY;
  public int tile;

  public int index;
  public int level = 1;
  public int startLevel = -1;
  public int randomSeed = -1;
  public bool isControlledByPlayer = false;
  public bool hostile = true;
  public int experience = 0;
  public int health = -1;
  public int mana = -1;
  public int full = 100;
  public int poisonCounter = -1;
  public int poisonImpact = 0;
  public int magicShieldCounter = -1;
  public int magicShieldImpact = -1;
  public int invisibilityCounter = -1;
  public int invisibilityImpact = -1;
  public int lightCounter = -1;
  public int storyIndex = -1;

  public GameSaveDataCreature() { }
  public GameSaveDataCreature(int cardX, int cardY, int tile, int index) {
    this.cardX = cardX;
    this.cardY = cardY;
    this.tile = tile;
    this.index = index;
  }

  public string CreateText() {
    // Writes 21 tokens. The first flag string has no trailing space and the second has one, so the
    // two flags stay separated. ReadText below takes the same 21 tokens in the same order.
    return cardX + " " + cardY + " " + tile + " " + index + " " + level + " " + startLevel + " " + randomSeed + (isControlledByPlayer ? " 1" : " 0") + (hostile ? " 1 " : " 0 ") + experience + " " + health + " " + mana + " " + full + " " + poisonCounter + " " + poisonImpact + " " + 
                                        magicShieldCounter + " " + magicShieldImpact + " " +
                                        invisibilityCounter + " " + invisibilityImpact + " " +
                                        lightCounter + " " +
                                        storyIndex + " "; 
  }

  public GameSaveDataCreature ReadText(ref string[] parts, ref int i) {
    cardX = int.Parse(parts[i++]);
    cardY = int.Parse(parts[i++]);
    tile = int.Parse(parts[i++]);
    index = int.Parse(parts[i++]);
    level = int.Parse(parts[i++]);
    startLevel = int.Parse(parts[i++]);
    randomSeed = int.Parse(parts[i++]);
    isControlledByPlayer = parts[i++] == "1";
    hostile = parts[i++] == "1";
    experience = int.Parse(parts[i++]);
    health = int.Parse(parts[i++]);
    mana = int.Parse(parts[i++]);
    full = int.Parse(parts[i++]);
    poisonCounter = int.Parse(parts[i++]);
    poisonImpact = int.Parse(parts[i++]);
    magicShieldCounter = int.Parse(parts[i++]);
    magicShieldImpact = int.Parse(parts[i++]);
    invisibilityCounter = int.Parse(parts[i++]);
    invisibilityImpact = int.Parse(parts[i++]);
    lightCounter = int.Parse(parts[i++]);
    storyIndex = int.Parse(parts[i++]);
    return this;
  }
}

public class GameSaveDataItem {
  public int cardX;
  public int cardY;
  public bool inCreature;
  public bool equipped;
  public int tile = -1;

  public int index = -1;
  public int startLevel = -1;
  public int randomSeed = -1;
  public int condition = -1;
  public int storyIndex = -1;

  public GameSaveDataItem() { }
  public GameSaveDataItem(int index) {
    this.index = index;
  }
  
  /// <summary>
  /// Stores the tile as one row-major number, x + cardSize * y. With cardSize 5 and tile position
  /// (2,3) this gives 17.
  /// </summary>
  public void UpdateTile(Tile t) {
    cardX = t.parentCard.position.x;
    cardY = t.parentCard.position.y;
    tile = t.position.x + CardMgr.i.cardSize * t.position.y;
  }

  public string CreateText() {
    // storyIndex is written before condition, and ReadText reads them in that order.
    return cardX + " " + cardY + " " + tile + " " + index + (inCreature ? " 1" : " 0") + (equipped ? " 1 " : " 0 ") + startLevel + " " + randomSeed + " " + storyIndex + " " + condition + " "; 
  }

  public GameSaveDataItem ReadText(ref string[] parts, ref int i) {
    cardX = int.Parse(parts[i++]);
    cardY = int.Parse(parts[i++]);
    tile = int.Parse(parts[i++]);
    index = int.Parse(parts[i++]);
    inCreature = parts[i++] == "1";
    equipped = parts[i++] == "1";
    startLevel = int.Parse(parts[i++]);
    randomSeed = int.Parse(parts[i++]);
    storyIndex = int.Parse(parts[i++]);
    // Depends on GameSave.data.version, which GameSaveData.ReadText sets at its start when reading
    // into GameSave.data. Older files have no condition token, so condition stays at its default.
    if(GameSave.data.version == 9) condition = int.Parse(parts[i++]);

    return this;
  }
}

public struct Position {
    public int x;
    public int y;

    public Position(int x, int y) {
        this.x = x;
        this.y = y;
    }

    public static Position zero = new Position(0, 0);

    public void Set(int x, int y) {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Straight-line distance truncated to int. (0,0) to (3,4) gives 5, and (0,0) to (1,1) gives
    /// 1.414, which becomes 1.
    /// </summary>
    public static int GetDistance(Position a, Position b) {
        float dX = a.x - b.x;
        float dY = a.y - b.y;
        return (int)Mathf.Sqrt(dX * dX + dY * dY);
    }

    /// <summary>
    /// Squared distance with no square root, for comparing distances without floats. (0,0) to (3,4)
    /// gives 25.
    /// </summary>
    public static int GetSqrDistance(Position a, Position b) {
        int dX = a.x - b.x;
        int dY = a.y - b.y;
        return dX * dX + dY * dY;
    }

    /// <summary>
    /// Grid steps without diagonals. FindPath uses this as its heuristic.
    /// </summary>
    public static int GetManhattanDistance(Position a, Position b) {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
    }

    /// <summary>
    /// Squares the Manhattan distance, so (0,0) to (3,4) gives 7, then 49.
    /// </summary>
    public static int GetSqrManhattanDistance(Position a, Position b) {
        int d = GetManhattanDistance(a, b);
        return d * d;
    }

    /// <summary>
    /// A non-Position argument makes the cast throw, and the catch turns that into false. A null
    /// argument is handled the same way.
    /// </summary>
    public override bool Equals(System.Object o) {
        try {
            Position p = (Position)o;
            return this == p;
        } catch {
            return false;
        }
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    public override string ToString() {
        return "" + x + ", " + y;
    }

    public static bool operator ==(Position a, Position b) {
        if(a.x == b.x && a.y == b.y) return true;
        return false;
    }

    public static bool operator !=(Position a, Position b) {
        if(a.x != b.x || a.y != b.y) return true;
        return false;
    }

    public static Position operator +(Position a, Position b) {
        return new Position(a.x + b.x, a.y + b.y);
    }

    public static Position operator *(Position p, int i) {
        return new Position(p.x * i, p.y * i);
    }
}

/// <summary>
/// A* search node. G counts steps from the start, H is the Manhattan estimate to the goal, F = G +
/// H, and parent links rebuild the path.
/// </summary>
public class Node {
    public Node parent;
    public Tile tile;
    public int F;
    public int G;
    public int H;

    public Node(Tile tile) {
        this.tile = tile;
    }

    public Node(Tile tile, Node parent, int F, int G, int H) {
        this.tile = tile;
        this.parent = parent;
        this.F = F;
        this.G = G;
        this.H = H;
    }
}

class Helpers {
    public static string[] linesSplitter = { "\n" };
    /// <summary>
    /// Includes tab and carriage return, so lines with Windows line endings still split into clean
    /// tokens.
    /// </summary>
    public static char[] spaceSplitter = { ' ', '\t', '\r' };
    public static string[] quoteSplitter = { "\"" };
    public static char[] pipeSplitter = { '|' };

    public static void SetActive(GameObject go, bool active, bool hierarchy = false) {
        go.SetActive(active);
    }

    /// <summary>
    /// Expects the cumulative array from NormalizeProbabilites and returns the first index whose
    /// value is above rand. For [0.25, 0.5, 1] and rand 0.3 it returns 1. If rand is not below any
    /// entry, it returns Length.
    /// </summary>
    public static int GetRandomIndex(float[] probabilites) {
        float rand = UnityEngine.Random.value;

        int i = 0;
        for(; i < probabilites.Length; i++) {
            if(rand < probabilites[i]) break;
        }

        return i;
    }

    /// <summary>
    /// Turns weights into a cumulative distribution. [1,1,2] has sum 4, gives [0.25,0.25,0.5], then
    /// [0.25,0.5,1]. An empty array throws when the last element is set.
    /// </summary>
    public static float[] NormalizeProbabilites(int[] probabilities) { 
        float sum = 0;
        float[] converted = new float[probabilities.Length];

        for(int i = 0; i < probabilities.Length; i++) {
            sum += probabilities[i];
        }

        for(int i = 0; i < probabilities.Length; i++) {
            converted[i] = probabilities[i] / sum;
        }

        for(int i = 1; i < probabilities.Length; i++) {
            converted[i] += converted[i - 1];
        }

        // Make sure we don't have any rounding errors
        converted[probabilities.Length - 1] = 1f;

        return converted;
    }

    /// <summary>
    /// A* over the tile grid with four neighbours and a cost of 1 per step. On success path runs
    /// from A to B, both included. It returns false when the open list empties, and path is then
    /// null.
    /// </summary>
    public static bool FindPath(Tile A, Tile B, out Tile[] path, bool lastMayBeOccupied, bool flying) {
        path = null;
        List<Node> open = new List<Node>();
        List<Node> closed = new List<Node>();
        Node current = null;
        open.Add(new Node(A));
        while(true) {
            if(open.Count == 0) {
                return false;
            }

            // open is kept sorted by ascending F, so element 0 is the cheapest node to expand.
            current = open[0];
            open.Remove(current);
            closed.Add(current);

            if(current.tile == B) {
                // Found solution, create path

                int length = 0;
                // Counts nodes along the parent chain. For A to X to B the loop moves B to X to A
                // to null, giving length 3.
                var tmp = current;
                do {
                    tmp = tmp.parent;
                    length++;
                } while(tmp != null);

                path = new Tile[length];
                // Fills the array from the end, so path[0] is A and the last element is B.
                for(int i = 0; i < length; i++) {
                    path[length - i - 1] = current.tile;
                    current = current.parent;
                }
                return true;
            }

            int g = current.G + 1;

            for(int i = 0; i < 4; i++) {
                Tile nt = current.tile.neighbours[i];
                // With lastMayBeOccupied, the goal tile skips the type and occupancy checks, so a
                // path can end on an occupied tile.
                if(nt == B && lastMayBeOccupied) {
                    // ok
                } else {
                    // Walkers may only step on Floor tiles. Fliers may use any type except Wall.
                    // Both skip occupied tiles and missing neighbours.
                    if(nt == null || (!flying && nt.type != TileType.Floor) || (flying && nt.type == TileType.Wall) || nt.IsOccupied()) {
                        continue;
                    }
                }

                // A tile in the closed list has already been expanded and is not reopened.
                if(closed.Find(n => n.tile == nt) != null) continue;

                // If the tile is already open and this route is shorter, the node takes the new G,
                // F and parent, and the list is sorted again to keep the order.
                var k = open.Find(n => n.tile == nt);
                if(k != null) {
                    if(g < k.G) {
                        k.G = g;
                        k.F = g + k.H;
                        k.parent = current;

                        open.Sort((a, b) => a.F - b.F);
                    }
                } else {
                    // H for a new node is the Manhattan distance between absolute grid positions,
                    // so it can span card borders.
                    int h = Position.GetManhattanDistance(nt.absPosition, B.absPosition);
                    int f = g + h;
                    Node n = new Node(nt, current, f, g, h);
                    open.Add(n);

                    open.Sort((a, b) => a.F - b.F);
                }
            }
        }
    }

    /// <summary>
    /// Sets the layer on every descendant depth-first, then on the object itself.
    /// </summary>
    public static void SetLayer(GameObject go, int layer) {
        for(int i = 0; i < go.transform.childCount; i++) {
            GameObject child = go.transform.GetChild(i).gameObject;
            SetLayer(child, layer);
        }
        go.layer = layer;
    }

    /// <summary>
    /// Climbs to the topmost parent and destroys it, which takes the whole hierarchy with it.
    /// </summary>
    public static void DestroyRoot(Transform t) {
        if(t.parent != null) DestroyRoot(t.parent);
        else UnityEngine.Object.Destroy(t.gameObject);
    }

    /// <summary>
    /// Turns '|' into line breaks. MakeLinesFine also indents each new line with a tab.
    /// </summary>
    public static void MakeLines(ref string text) {
        text = text.Replace("|", "\n");
    }

    public static void MakeLinesFine(ref string text) {
        text = text.Replace("|", "\n\t");
    }

    /// <summary>
    /// Mesh-building helpers that each append four entries per quad, in an order the caller's
    /// triangle indices must match.
    /// </summary>
    public static class Cards {
        /// <summary>
        /// Corner order is (xMax,yMax), (xMax,yMin), (xMin,yMin), (xMin,yMax).
        /// </summary>
        public static void AddUVs(ref List<Vector2> uv, Rect r) {
            uv.Add(new Vector2(r.xMax, r.yMax));
            uv.Add(new Vector2(r.xMax, r.yMin));
            uv.Add(new Vector2(r.xMin, r.yMin));
            uv.Add(new Vector2(r.xMin, r.yMax));
        }

        public static void AddRandomUVs(ref List<Vector2> uv, Rect r0, Rect r1, Rect r2, Rect r3) {
            // The integer Range excludes 10 and gives 0 to 9. That picks r0 50%, r1 30%, r2 10%
            // and r3 10% of the time.
            int i = UnityEngine.Random.Range(0, 10);
            if(i < 5) AddUVs(ref uv, r0);
            else if(i < 8) AddUVs(ref uv, r1);
            else if(i == 8) AddUVs(ref uv, r2);
            else if(i == 9) AddUVs(ref uv, r3);
        }

        /// <summary>
        /// Same weights as the overload above, and rs needs at least four entries.
        /// </summary>
        public static void AddRandomUVs(ref List<Vector2> uv, ref Rect[] rs) {
            int i = UnityEngine.Random.Range(0, 10);
            if(i < 5) AddUVs(ref uv, rs[0]);
            else if(i < 8) AddUVs(ref uv, rs[1]);
            else if(i == 8) AddUVs(ref uv, rs[2]);
            else if(i == 9) AddUVs(ref uv, rs[3]);
        }

        /// <summary>
        /// axis chooses which coordinate is fixed at val, and the rect gives the other two. The y
        /// and z cases follow the AddUVs corner order, the x case starts at (xMax,yMin), and an
        /// unknown axis adds nothing.
        /// </summary>
        public static void AddVertices(ref List<Vector3> verts, string axis, float val, Rect r) {
            switch (axis) {
                case "x":
                    verts.Add(new Vector3(val, r.xMax, r.yMin));
                    verts.Add(new Vector3(val, r.xMin, r.yMin));
                    verts.Add(new Vector3(val, r.xMin, r.yMax));
                    verts.Add(new Vector3(val, r.xMax, r.yMax));
                    break;
                case "y":
                    verts.Add(new Vector3(r.xMax, val, r.yMax));
                    verts.Add(new Vector3(r.xMax, val, r.yMin));
                    verts.Add(new Vector3(r.xMin, val, r.yMin));
                    verts.Add(new Vector3(r.xMin, val, r.yMax));
                    break;
                case "z":
                    verts.Add(new Vector3(r.xMax, r.yMax, val));
                    verts.Add(new Vector3(r.xMax, r.yMin, val));
                    verts.Add(new Vector3(r.xMin, r.yMin, val));
                    verts.Add(new Vector3(r.xMin, r.yMax, val));
                    break;
            }
        }
    }
}

/// <summary>
/// Template fields for an item kind. The weapon, armour and magic fields default to each enum's
/// Count member, and startCondition defaults to -1 unless set.
/// </summary>
public class ItemTemplate {
    public string name;
    public ItemType type;
    public WeaponType weaponType = WeaponType.Count;
    public ArmourType armourType = ArmourType.Count;
    public MagicEffect magicEffect = MagicEffect.Count;
    public int pictureIndex;
    public int impact;
    public int bonusMalus;
    public int startCondition = -1;
    public bool isDistanceWeapon = false;
}
