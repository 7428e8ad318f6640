/*
 * Loads a level description from a text asset, builds a procedural mesh for each card template,
 * and places cards on a grid keyed by position. ChangeToLevel picks the asset and calls
 * InitializeCardTemplates, which parses the material, heights, spawn counts, spawn weights, story
 * entries and tile rows. It then sets the UV rects that depend on the texture, so it must run
 * before CreateCard builds any mesh. CreateCard builds or reuses the template meshes lazily and
 * records each card in GameSave, except while ReloadData replays saved cards. RemoveCard and
 * PickCard run coroutines: one animates a card away and then clears its tiles, the other
 * highlights the touched card each frame and destroys or rotates it on release.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class CardMgr : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; other managers and PickCardCR reach the manager through this.
	/// </summary>
	public static CardMgr i;
	
	// PUBLIC
	public int numberOfMeshesPerTemplate = 1;
	/// <summary>
	/// Stays -1 until a level file's second data line sets the tile count per card side.
	/// </summary>
	[System.NonSerialized] public int cardSize = -1;
	[System.NonSerialized] public List<CardTemplate> cardTemplates = new List<CardTemplate>();
	/// <summary>
	/// One card per grid position: CreateCard refuses an occupied key, and DestroyCardCR frees the
	/// key as soon as removal starts.
	/// </summary>
	[System.NonSerialized] public Dictionary<Position, Card> cards = new Dictionary<Position, Card>();
	/// <summary>
	/// This and the other heights below are overwritten by the first data line of each level file
	/// and read through GetTileTemplateHeight.
	/// </summary>
	private float maxHeight = 1.7f;
	[System.NonSerialized] public float minHeight = -0.8f;
	[System.NonSerialized] public float floorHeight = 0.2f;
	private float floorStepHeight = 0.4f;
	
	// PRIVATE
	
	private bool reloading;
	
	private Transform cardContainer; // the transform of our card container object
	/// <summary>
	/// A bit mask (1 shifted by the layer index), not a layer index, so it can go straight into
	/// Physics.Raycast as in PickCardCR.
	/// </summary>
	[System.NonSerialized] public int cardLayer;
	// textures and material
	public TextAsset[] cardTemplatesData;
	/// <summary>
	/// Indexed by the first value of a level's material line.
	/// </summary>
	public Material[] materials;
	private Material currentMaterial;

	// probabilities
	private int[] probabilitiesCreaturesAbsolute;
	/// <summary>
	/// One entry per creature template in template order, produced from the integer weights by
	/// Helpers.NormalizeProbabilites.
	/// </summary>
	[System.NonSerialized] public float[] probabilitiesCreatures;
	private int[] probabilitiesDecorationsAbsolute;
	[System.NonSerialized] public float[] probabilitiesDecorations;
	
	// UV rects
	private Rect[] floorUVRects;
	/// <summary>
	/// Four quarter-width columns spanning the top half of the texture; floorUVRects are the four
	/// 0.25 squares of the bottom-left quadrant.
	/// </summary>
	private Rect[] wallUVRects;
	private Rect[] floorStepUVRects;
	/// <summary>
	/// These four rects are set in ChangeToLevel because they are inset by one texel of the current
	/// material's texture.
	/// </summary>
	private Rect blackFloorUVRect;
	private Rect abyssWallUVRect;
	private Rect abyssFloorUVRect;
	private Rect blackSubWallUVRect;
	
	// public pick card stuff
	[System.NonSerialized] public bool isPicking;
	/// <summary>
	/// The card under the first touch in the current frame; oldFocusedCard holds the previous
	/// frame's, so highlight colors change only when the focus moves.
	/// </summary>
	[System.NonSerialized] public Card focusedCard;
	[System.NonSerialized] public Card oldFocusedCard;
	
	// level data
	[System.NonSerialized] public string nameOfLevel = string.Empty;
	[System.NonSerialized] public int numOfCreaturesMin;
	[System.NonSerialized] public int numOfCreaturesMax;
	[System.NonSerialized] public int numOfDecorationsMin;
	[System.NonSerialized] public int numOfDecorationsMax;
	[System.NonSerialized] public int numOfItemsMin;
	[System.NonSerialized] public int numOfItemsMax;
	
	// story
	public struct Story
	{
		public int firstCard;
		public int firstDecoration;
		public int lastCard;
		public int lastDecoration;
		
		/// <summary>
		/// One entry per story line: the card, the NPC flag, the asset index, and the name and text
		/// cut out of the quoted part of the line.
		/// </summary>
		public class Content
		{
			public int card;
			/// <summary>
			/// True only when the value is exactly 1; any other number reads as a decoration.
			/// </summary>
			public bool isNPC;
			public int assetIndex;
			// texts
			public string name;
			public string text;
		}
		
		public Content[] contents;
	}
	/// <summary>
	/// Story is a struct, so the parser writes straight into this field; a copy would share the
	/// same contents array.
	/// </summary>
	public Story story = new Story();
	
	// METHODS
	
	void Awake()
	{
		i = this;
		// NameToLayer gives a layer index, and the shift turns it into a single-bit mask.
		cardLayer = 1<<LayerMask.NameToLayer("Level");
		
		// unity uv rects start at the bottom left!!
		floorUVRects = new Rect[]
		{
			new Rect( 0.0f, 0.25f, 0.25f, 0.25f ),
			new Rect( 0.25f, 0.25f, 0.25f, 0.25f ),
			new Rect( 0.0f, 0.0f, 0.25f, 0.25f ),
			new Rect( 0.25f, 0.0f, 0.25f, 0.25f )
		};
		wallUVRects = new Rect[]
		{
			new Rect( 0.0f, 0.5f, 0.25f, 0.5f ),
			new Rect( 0.25f, 0.5f, 0.25f, 0.5f ),
			new Rect( 0.5f, 0.5f, 0.25f, 0.5f ),
			new Rect( 0.75f, 0.5f, 0.25f, 0.5f )
		};
		floorStepUVRects = new Rect[]
		{
			new Rect( 0.5f, 6.0f/16.0f, 0.25f, 0.0625f ), // 7
			new Rect( 0.5f, 7.0f/16.0f, 0.25f, 0.0625f ), // 1
			new Rect( 0.5f, 7.0f/16.0f, 0.25f, 0.0625f ), // 1
			new Rect( 0.5f, 7.0f/16.0f, 0.25f, 0.0625f ) // 1
		};
		
		// All cards are parented here. The container itself is on Ignore Raycast, while each card
		// is put on the Level layer in CreateCard.
		cardContainer = new GameObject("_ CARDS").transform;
		cardContainer.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
	}
	
	/// <summary>
	/// Indices at or above the asset count wrap by repeated subtraction; with 3 assets, 7 becomes 4
	/// and then 1.
	/// </summary>
	public void ChangeToLevel( int i )
	{
		while( i >= cardTemplatesData.Length )
		{
			i -= cardTemplatesData.Length;
		}
		
		// initialization
		InitializeCardTemplates(cardTemplatesData[i]);
		
		// One texel in UV units. Each rect is moved in by one texel and narrowed by two, so
		// sampling stays inside its atlas region; a 512-wide texture gives s ≈ 0.00195.
		// currentMaterial must already be set by InitializeCardTemplates.
		float s = 1.0f/currentMaterial.mainTexture.width; // subpixel bullshit removing
		float sd = s*2;
		blackFloorUVRect = new Rect( 0.875f+s, 0.375f+s, 0.125f-sd, 0.125f-sd );
		abyssWallUVRect = new Rect( 0.5f+s, 0.0f, 0.25f-sd, 0.375f );
		abyssFloorUVRect = new Rect( 0.75f+s, 0.375f+s, 0.125f-sd, 0.125f-sd );
		// The background skirt under the card edges uses the same atlas region as abyss walls.
		blackSubWallUVRect = abyssWallUVRect;
	}
	
	/// <summary>
	/// Lines starting with '#' are skipped. The first other line is the level name, followed by six
	/// fixed data lines in order: material and heights with background color, sizes and counts,
	/// creature weights, decoration weights, story bounds, and story entry count. Then come that
	/// many story lines, then each template as cardSize tile rows.
	/// </summary>
	public void InitializeCardTemplates(TextAsset data)
	{
		const int CARD_MAT = 0;
		const int CARD_VALS = 1;
		const int PROBS_CREATURES = 2;
		const int PROBS_DECO = 3;
		const int STORY = 4;
		const int STORY_CNT = 5;
		
		const int CNT_CARD = 0;
		const int CNT_IS_NPC = 1;
		const int CNT_ASSET_INDEX = 2;
		
		CultureInfo ci = CultureInfo.InvariantCulture;
		
		// Sized from the creature and decoration managers' current template counts, so those
		// templates must be loaded first, and each weight line needs at least that many values.
		probabilitiesCreaturesAbsolute = new int[CreatureMgr.i.creatureTemplates.Count];
		probabilitiesDecorationsAbsolute = new int[DecorationMgr.i.decorationTemplates.Count];
		
		// Templates from the previous level are dropped together with the meshes cached on them.
		cardTemplates.Clear();
		
		// read data
		string s = data.text;
		// RemoveEmptyEntries drops blank lines, so every [0] check below has a character to read.
		string[] lines = s.Split(Helpers.linesSplitter, System.StringSplitOptions.RemoveEmptyEntries);
		int currentLine = 0;
		int n = 0;
		int m = 0;
		
		// skip first few lines
		while (lines[currentLine][0]=='#') currentLine++;
		
		// read name of level
		nameOfLevel = lines[currentLine];
		currentLine++;
		
		// go though lines
		int currentLineType = 0;
		while (true)
		{
			// ignore comments
			if (lines[currentLine][0]=='#') { currentLine++; continue; }
			
			string[] vals = lines[currentLine].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
			if (currentLineType==CARD_MAT)
			{
				currentMaterial = materials[int.Parse(vals[0])];
				maxHeight = float.Parse(vals[1], ci);
				minHeight = float.Parse(vals[2], ci);
				floorHeight = float.Parse(vals[3], ci);
				floorStepHeight = float.Parse(vals[4], ci);
				// Each component is divided by 256; for example, 128 gives 0.5 and 255 gives about
				// 0.996.
				GameMgr.i.camMain.backgroundColor = new Color( float.Parse(vals[5], ci)/256.0f, float.Parse(vals[6], ci)/256.0f, float.Parse(vals[7], ci)/256.0f );
			}
			else if (currentLineType==CARD_VALS)
			{
				cardSize = int.Parse(vals[0]);
				// Template count, kept in a local for the template loop at the end.
				n = int.Parse(vals[1]);
				numOfCreaturesMin = int.Parse(vals[2]);
				numOfCreaturesMax = int.Parse(vals[3]);
				numOfDecorationsMin = int.Parse(vals[4]);
				numOfDecorationsMax = int.Parse(vals[5]);
				numOfItemsMin = int.Parse(vals[6]);
				numOfItemsMax = int.Parse(vals[7]);
			}
			else if (currentLineType==PROBS_CREATURES)
			{
				for( int i=0; i<CreatureMgr.i.creatureTemplates.Count; i++ )
				{
					probabilitiesCreaturesAbsolute[i] = int.Parse(vals[i]);
				}
				// The integer weights stay in the absolute array, and the converted array replaces
				// probabilitiesCreatures.
				probabilitiesCreatures = Helpers.NormalizeProbabilites(probabilitiesCreaturesAbsolute);
			}
			else if (currentLineType==PROBS_DECO)
			{
				for( int i=0; i<DecorationMgr.i.decorationTemplates.Count; i++ )
				{
					probabilitiesDecorationsAbsolute[i] = int.Parse(vals[i]);
				}
				probabilitiesDecorations = Helpers.NormalizeProbabilites(probabilitiesDecorationsAbsolute);
			}
			else if (currentLineType==STORY)
			{
				story.firstCard = int.Parse(vals[0]);
				story.firstDecoration = int.Parse(vals[1]);
				story.lastCard = int.Parse(vals[2]);
				story.lastDecoration = int.Parse(vals[3]);
			}
			else if (currentLineType==STORY_CNT)
			{
				m = int.Parse(vals[0]);
				story.contents = new Story.Content[m];
				break;
			}
			
			currentLineType++;
			currentLine++;
		}
		currentLine++;
		
		for( int i=0; i<m; i++ )
		{
			story.contents[i] = new Story.Content();
			
			// The loop only skips comment lines: the first data line is parsed and then break
			// exits.
			while (true)
			{
				// ignore comments
				if (lines[currentLine][0]=='#') { currentLine++; continue; }
				
				string[] vals = lines[currentLine].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				story.contents[i].card = int.Parse(vals[CNT_CARD]);
				story.contents[i].isNPC = int.Parse(vals[CNT_IS_NPC])==1; // 0 = decoration, 1 = creature
				story.contents[i].assetIndex = int.Parse(vals[CNT_ASSET_INDEX]);
				
				// Splitting on quotes puts the numeric fields in segment 0, and segments 1 and 2
				// are taken as the name and the text.
				string[] vals2 = lines[currentLine].Split(Helpers.quoteSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				story.contents[i].name = vals2[1];
				story.contents[i].text = vals2[2];
				
				break;
			}
			currentLine++;
		}
		
		// get each card template
		for( int i=0; i<n; i++ )
		{
			CardTemplate template = new CardTemplate();
			
			// j counts tile rows only. On a comment line, continue still runs currentLine++, so
			// the line is passed without being counted. Only the first token of each row is used,
			// and rows join row-major into one string.
			for( int j=0; j<cardSize; currentLine++ )
			{
				// ignore comments
				if (lines[currentLine][0]=='#') continue;
				
				string[] vals = lines[currentLine].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				template.tiles += vals[0];
				
				j++;
			}
			
			cardTemplates.Add(template);
		}
	}
	
	/// <summary>
	/// Floor quads go into the first lists, four vertices per tile, so their indices are 0 to
	/// 4*cardSize²-1. Vertical faces and the bottom go into the second lists, numbered from l =
	/// 4*cardSize², so their indices stay valid once the lists are appended. With cardSize 5,
	/// floors use 0 to 99 and side faces start at 100.
	/// </summary>
	Mesh CreateCardMeshForTemplate(string tiles)
	{
		List<Vector3> vertices = new List<Vector3>();
	    List<Vector2> UVs = new List<Vector2>();
		List<int> triangles = new List<int>();
		List<Vector3> normals = new List<Vector3>();
		
		List<Vector3> vertices2 = new List<Vector3>();
	    List<Vector2> UVs2 = new List<Vector2>();
		List<int> triangles2 = new List<int>();
		List<Vector3> normals2 = new List<Vector3>();
		
		Mesh mesh = new Mesh();
		mesh.name = "CardTemplate";

        // A mismatch is only logged, and building continues.
        if (cardSize*cardSize!=tiles.Length)
        {
			Debug.Log("Tile Template Incorrect!");
		}
		
		int k = 0;
		int l = 4*cardSize*cardSize;
		for( int j=0; j<cardSize; j++ )
		{
			// Tiles are unit squares centered on the card origin, with row 0 at +z; for cardSize
			// 4, j=0 gives z 1.5 and j=3 gives -1.5, and i=0 gives x -1.5.
			float zz = cardSize*0.5f-j-0.5f;
			
			for( int i=0; i<cardSize; i++ )
			{
				float xx = i-cardSize*0.5f+0.5f;
				
				char t = tiles[i+j*cardSize];
				float h = GetTileTemplateHeight(t);
				
				// floor
				Helpers.Cards.AddVertices(ref vertices, "y", h, new Rect(xx-0.5f, zz-0.5f, 1, 1));
				// 'X' and 'O' use fixed atlas regions; every other tile gets a random quarter from
				// floorUVRects.
				if (t=='X')
				{
	        		Helpers.Cards.AddUVs(ref UVs, blackFloorUVRect);
				}
				else if (t=='O')
				{
	        		Helpers.Cards.AddUVs(ref UVs, abyssFloorUVRect);
				}
				else
				{
	        		Helpers.Cards.AddRandomUVs(ref UVs, ref floorUVRects);
				}
				
				// shuffle?
	        	for( int r=Random.Range(0,4); r>0; r-- )
				{
					// Each pass shifts the quad's four UVs by one corner, turning the texture 90
					// degrees; Random.Range(0,4) gives 0 to 3 passes.
					Vector2 temp = UVs[k];
		        	UVs[k] = UVs[k+1];
		        	UVs[k+1] = UVs[k+2];
		        	UVs[k+2] = UVs[k+3];
		        	UVs[k+3] = temp;
				}
				
				// Two triangles per quad, (k,k+1,k+2) and (k+2,k+3,k); the walls below use the
				// same pattern from l.
				triangles.AddRange( new int[]{ k, k+1, k+2, k+2, k+3, k } );
				normals.AddRange( new Vector3[]{ Vector3.up, Vector3.up, Vector3.up, Vector3.up } );

				k += 4;
				
				// create walls
				if (t=='X' || t==':' || t==';')
				{
					// Raised tiles (X, ';', ':') get a side face on the card edge or where the
					// neighbor is lower, spanning floorHeight to h; with maxHeight 1.7 and
					// floorHeight 0.2, an X wall is 1.5 tall.
					if (i==0 || (i>0 && GetTileTemplateHeight(tiles[i-1+j*cardSize])<h))
					{
						// Opposite faces flip the sign of the unit extent, paired with the
						// opposite normal.
						Helpers.Cards.AddVertices(ref vertices2, "x", xx-0.5f, new Rect(floorHeight, zz-0.5f, h-floorHeight, 1));
						normals2.AddRange( new Vector3[]{ Vector3.left, Vector3.left, Vector3.left, Vector3.left } );
						if (t=='X')
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref wallUVRects);
						}
						else
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref floorStepUVRects);
						}
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
					
					if (i==cardSize-1 || (i<cardSize-1 && GetTileTemplateHeight(tiles[i+1+j*cardSize])<h))
					{
						Helpers.Cards.AddVertices(ref vertices2, "x", xx+0.5f, new Rect(floorHeight, zz+0.5f, h-floorHeight, -1));
						normals2.AddRange( new Vector3[]{ Vector3.right, Vector3.right, Vector3.right, Vector3.right } );
						if (t=='X')
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref wallUVRects);
						}
						else
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref floorStepUVRects);
						}
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
					
					if (j==0 || (j>0 && GetTileTemplateHeight(tiles[i+(j-1)*cardSize])<h))
					{
						Helpers.Cards.AddVertices(ref vertices2, "z", zz+0.5f, new Rect(xx+0.5f, floorHeight, -1, h-floorHeight));
						normals2.AddRange( new Vector3[]{ Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward } );
						if (t=='X')
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref wallUVRects);
						}
						else
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref floorStepUVRects);
						}
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
					
					if (j==cardSize-1 || (j<cardSize && GetTileTemplateHeight(tiles[i+(j+1)*cardSize])<h))
					{
						Helpers.Cards.AddVertices(ref vertices2, "z", zz-0.5f, new Rect(xx-0.5f, floorHeight, 1, h-floorHeight));
						normals2.AddRange( new Vector3[]{ Vector3.back, Vector3.back, Vector3.back, Vector3.back } );
						if (t=='X')
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref wallUVRects);
						}
						else
						{
			        		Helpers.Cards.AddRandomUVs(ref UVs2, ref floorStepUVRects);
						}
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
				}
				else if (t=='O')
				{
					// Abyss tiles get faces only where a neighbor is higher, never on the card
					// edge. Each face rises from h by floorHeight-minHeight; with -0.8 and 0.2
					// that is 1.0, ending at floor level, and its normal points into the pit.
					if (i<cardSize-1 && GetTileTemplateHeight(tiles[i+1+j*cardSize])>h)
					{
						Helpers.Cards.AddVertices(ref vertices2, "x", xx+0.5f, new Rect(h, zz-0.5f, floorHeight-minHeight, 1));
						normals2.AddRange( new Vector3[]{ Vector3.left, Vector3.left, Vector3.left, Vector3.left } );
		        		Helpers.Cards.AddUVs(ref UVs2, abyssWallUVRect);
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
					
					if (i>0 && GetTileTemplateHeight(tiles[i-1+j*cardSize])>h)
					{
						Helpers.Cards.AddVertices(ref vertices2, "x", xx-0.5f, new Rect(h, zz+0.5f, floorHeight-minHeight, -1));
						normals2.AddRange( new Vector3[]{ Vector3.right, Vector3.right, Vector3.right, Vector3.right } );
		        		Helpers.Cards.AddUVs(ref UVs2, abyssWallUVRect);
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
					
					if (j<cardSize-1 && GetTileTemplateHeight(tiles[i+(j+1)*cardSize])>h)
					{
						Helpers.Cards.AddVertices(ref vertices2, "z", zz-0.5f, new Rect(xx+0.5f, h, -1, floorHeight-minHeight));
						normals2.AddRange( new Vector3[]{ Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward } );
		        		Helpers.Cards.AddUVs(ref UVs2, abyssWallUVRect);
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
					
					if (j>0 && GetTileTemplateHeight(tiles[i+(j-1)*cardSize])>h)
					{
						Helpers.Cards.AddVertices(ref vertices2, "z", zz+0.5f, new Rect(xx-0.5f, h, 1, floorHeight-minHeight));
						normals2.AddRange( new Vector3[]{ Vector3.back, Vector3.back, Vector3.back, Vector3.back } );
		        		Helpers.Cards.AddUVs(ref UVs2, abyssWallUVRect);
						triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
						l += 4;
					}
				}
				
				// background
				
				if (i==0 && t!='O')
				{
					// Border tiles that are not abyss get a skirt on their outer side from
					// minHeight up to floorHeight; together with the raised walls, this closes the
					// card's sides from the bottom to the tile top.
					Helpers.Cards.AddVertices(ref vertices2, "x", xx-0.5f, new Rect(minHeight, zz-0.5f, floorHeight-minHeight, 1));
					normals2.AddRange( new Vector3[]{ Vector3.left, Vector3.left, Vector3.left, Vector3.left } );
	        		Helpers.Cards.AddUVs(ref UVs2, blackSubWallUVRect);
					triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
					l += 4;
				}
				
				if (i==cardSize-1 && t!='O')
				{
					Helpers.Cards.AddVertices(ref vertices2, "x", xx+0.5f, new Rect(minHeight, zz+0.5f, floorHeight-minHeight, -1));
					normals2.AddRange( new Vector3[]{ Vector3.right, Vector3.right, Vector3.right, Vector3.right } );
	        		Helpers.Cards.AddUVs(ref UVs2, blackSubWallUVRect);
					triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
					l += 4;
				}
				
				if (j==0 && t!='O')
				{
					Helpers.Cards.AddVertices(ref vertices2, "z", zz+0.5f, new Rect(xx+0.5f, minHeight, -1, floorHeight-minHeight));
					normals2.AddRange( new Vector3[]{ Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward } );
	        		Helpers.Cards.AddUVs(ref UVs2, blackSubWallUVRect);
					triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
					l += 4;
				}
				
				if (j==cardSize-1 && t!='O')
				{
					Helpers.Cards.AddVertices(ref vertices2, "z", zz-0.5f, new Rect(xx-0.5f, minHeight, 1, floorHeight-minHeight));
					normals2.AddRange( new Vector3[]{ Vector3.back, Vector3.back, Vector3.back, Vector3.back } );
	        		Helpers.Cards.AddUVs(ref UVs2, blackSubWallUVRect);
					triangles2.AddRange( new int[]{ l, l+1, l+2, l+2, l+3, l } );
					l += 4;
				}
			}
		}
		
		float v = cardSize;
		
		// One downward-facing quad covers the whole card at minHeight. Its triangles use the
		// reversed order l, l+2, l+1 and l+2, l, l+3.
		Helpers.Cards.AddVertices(ref vertices2, "y", minHeight, new Rect(v*0.5f, v*0.5f, -v, -v));
        Helpers.Cards.AddUVs(ref UVs2, blackFloorUVRect);
		triangles2.AddRange( new int[]{ l, l+2, l+1, l+2, l, l+3 } );
		normals2.AddRange( new Vector3[]{ Vector3.down, Vector3.down, Vector3.down, Vector3.down } );
		l += 4;
		
		// merge
		vertices.AddRange(vertices2);
		UVs.AddRange(UVs2);
		triangles.AddRange(triangles2);
		normals.AddRange(normals2);
		
		// Vertices are assigned before triangles, because Unity checks triangle indices against
		// the current vertex count.
		mesh.vertices = vertices.ToArray();
        mesh.uv = UVs.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.normals = normals.ToArray();
		
		return mesh;
	}
	
	/// <summary>
	/// ',' and '.' map to floor height, ';' and ':' to step height, 'X' to the top and 'O' to the
	/// pit bottom; any other character gives height 0.
	/// </summary>
	public float GetTileTemplateHeight(char tile)
	{
		if (tile=='X') return maxHeight;
		else if (tile==',') return floorHeight;
		else if (tile=='.') return floorHeight;
		else if (tile==';') return floorStepHeight;
		else if (tile==':') return floorStepHeight;
		else if (tile=='O') return minHeight;
		
		return 0;
	}

	/// <summary>
	/// Returns null when the position is taken. Meshes are built lazily on the template and shared
	/// by every card that uses it.
	/// </summary>
	public Card CreateCard(int n, int x, int y, int rot)
	{		
		Position p = new Position( x, y );
		if (cards.ContainsKey(p)) return null;
		
		GameObject gameObject = new GameObject();
		gameObject.name = "Card ("+x+" "+y+")";

		Card card = gameObject.AddComponent<Card>();
		card.Initialize( p, rot, cardTemplates[n] );

		// ADD MESHFILTER COMPONENT
      	MeshFilter mf = gameObject.AddComponent<MeshFilter>();
		// The variant array is allocated on the template the first time any card uses it.
		if (card.template.meshes==null)
		{
			card.template.meshes = new Mesh[numberOfMeshesPerTemplate];
		}
		bool newMesh = false;
		
		// Every missing variant is built at once. The card that triggered the build keeps the last
		// one built, and later cards pick a random variant.
		for( int i=0; i<numberOfMeshesPerTemplate; i++ )
		{
			if (card.template.meshes[i]==null)
			{
				card.template.meshes[i] = CreateCardMeshForTemplate(card.template.tiles);
				mf.mesh = card.template.meshes[i];
				newMesh = true;
			}
		}
		
		if (newMesh==false)
		{
			// Random.Range with ints excludes the upper bound, so any index from 0 to count-1.
			mf.sharedMesh = card.template.meshes[Random.Range(0,numberOfMeshesPerTemplate)];
		}

		// ADD MESH RENDERER COMPONENT
      	MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
        mr.material = currentMaterial;

      	// ADD MESH COLLIDER COMPONENT
		MeshCollider mc = gameObject.AddComponent<MeshCollider>();
		// The collider shares the visible mesh, so raycasts in PickCardCR hit the card's actual
		// shape.
		mc.sharedMesh = mf.sharedMesh;
		
		// OTHERS
		card.gameObject.layer = LayerMask.NameToLayer("Level");
		card.transform.parent = cardContainer;
		cards[p] = card;
		
		// data add
		if (!reloading)
		{
			// While ReloadData replays saved cards, this is skipped so the save is not appended to
			// again.
			GameSave.AddCard( x, y, n, rot );
		}
		
		return card;
	}
	
	public Card CreateRandomCard(int x, int y, int rot)
	{
		int index = Random.Range(0,cardTemplates.Count);
		return CreateCard(index,x,y,rot);
	}
	
	// this removes the card from our dungeon
	public void RemoveCard(Card c)
	{
		// Started by name; the work and the waiting happen in DestroyCardCR.
		StartCoroutine( "DestroyCardCR", c );
	}
	IEnumerator DestroyCardCR(Card c)
	{
		// Moved off the Level layer first, so picking can no longer hit a card that is being
		// removed.
		c.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		
		c.UpdateNeighbours(true);
		// The position leaves the map and the save right away, before the 1.4 s animation, so a
		// new card may be placed there at once.
		cards.Remove(c.position);
		GameSave.RemoveCard( c.position.x, c.position.y );
		c.Animate( -1.4f );
		
		// Matches the 1.4 passed to Animate; tile contents are cleared and the object destroyed
		// only afterwards.
		yield return new WaitForSeconds(1.4f);
		
		foreach( Tile t in c.tiles )
		{
			if (t.usableDecoration!=null)
				DecorationMgr.i.RemoveDecoration(t.usableDecoration);
			if (t.creature!=null)
				CreatureMgr.i.RemoveCreature(t.creature,true);
			// This ends only when GetItemCount reaches zero, so each RemoveItem call must take the
			// item off the tile.
			while (t.GetItemCount()>0)
				ItemMgr.i.RemoveItem(t.items[0]);
		}
		
		Destroy(c.gameObject);
	}
	public void DestroyAllCards()
	{
		// The saved card list is cleared first; each card's iTween animation is stopped before its
		// object is destroyed.
		GameSave.data.cards.Clear();
		
		foreach( KeyValuePair<Position,Card> c in cards )
		{
			iTween.Stop(c.Value.gameObject);
			Destroy(c.Value.gameObject);
		}
		cards.Clear();
	}
	
	// PICK CARD
	// user picking stuff
	public void PickCard( MagicEffect effect )
	{
		// The GUI and the current creature's action are paused until picking ends.
		GUIMgr.i.Enable(false);
		CreatureMgr.i.GetCurrentCreature().acting = false;
		oldFocusedCard = focusedCard = null;
		isPicking = true;
		StartCoroutine("PickCardCR",effect);
	}
	IEnumerator PickCardCR(MagicEffect effect)
	{
		// Touches are first read 0.1 s after picking starts.
		yield return new WaitForSeconds(0.1f);
		
		// mark the cards
		while (true)
		{
			if (effect==MagicEffect.CardDestroy)
			{
        		GameMgr.i.FakeGUI_SetNameText("PICK A CARD TO DESTROY IT!",true);
			}
			else if (effect==MagicEffect.CardRotate)
			{
        		GameMgr.i.FakeGUI_SetNameText("PICK A CARD TO ROTATE IT!",true);
			}
			
			// Reset each frame, so the focus reflects only the current frame's touch.
			focusedCard = null;
			
	        // The break at the end of the first iteration means only touch 0 is examined each
	        // frame.
	        for( int i=0; i<Input.touchCount; i++ )
	        {
	            // get current touch
	            Touch touch = Input.GetTouch(i);
	            
	            // cast our ray
	            if (!GameMgr.i.mouseOverGUI[touch.fingerId])
	            {
		            Card tempCard = null;
		            Ray ray = Camera.main.ScreenPointToRay (touch.position);
		            RaycastHit hit;
		            if (Physics.Raycast (ray, out hit, 500, CardMgr.i.cardLayer))
					{
		                // get the piece
		                tempCard = hit.collider.GetComponent<Card>();
		                if (tempCard!=null)
		                {
							// Important cards cannot be focused for destruction, but they can be
							// focused for rotation.
							if (effect!=MagicEffect.CardDestroy || !tempCard.isImportant)
								focusedCard = tempCard;
						}
				    }
		        	
		        	// On release, an empty focus cancels; otherwise the highlight is cleared and
		        	// the effect applied before picking ends.
		        	if (touch.phase==TouchPhase.Ended)
					{
		        		// canceling
						if (focusedCard==null)
						{
        					GameMgr.i.FakeGUI_SetNameText("PICKING CARD CANCELED!",false);
							isPicking = false;
							yield break;
						}
		        		
		        		if (focusedCard!=null)
						{
                    		focusedCard.renderer.material.color = Color.white;
							
							// destroy card
							if (effect==MagicEffect.CardDestroy)
							{
								RemoveCard(focusedCard);
								yield return new WaitForSeconds(1.5f);
							}
							
							// rotate card
							else if (effect==MagicEffect.CardRotate)
							{
								// rot is 1 to 3, never 0, so the card always turns. newRot wraps
								// into 0 to 3; rotation 2 plus 3 gives 5, then 1. The jump goes 5
								// units toward +z, +x, -z or -x for 0 to 3, and Rotate follows 1.5
								// s later.
								int rot = Random.Range(1,4);
								int newRot = rot+focusedCard.rotation;
								while (newRot>3)
								{
									newRot -= 4;
								}
								Vector3 currentPos = focusedCard.transform.position;
								float x = (newRot==1 ? 1 : 0) - (newRot==3 ? 1 : 0);
								float y = 0;
								float z = (newRot==0 ? 1 : 0) - (newRot==2 ? 1 : 0);
								Vector3 targetPos = currentPos + new Vector3( x, y, z )*5.0f;
								JumpTo.Now( focusedCard.gameObject, targetPos, 1.5f, true );
								yield return new WaitForSeconds(1.5f);
								
								focusedCard.Rotate(rot);
							}
						}
						
						isPicking = false;
						yield break;
					}
				}
				
				break;
			}
			
			// change back the old focused card
			if (focusedCard!=oldFocusedCard)
			{
				// White on the previous card and red on the new one, applied only when the focus
				// changed.
				if (oldFocusedCard!=null) oldFocusedCard.renderer.material.color = Color.white;
				if (focusedCard!=null) focusedCard.renderer.material.color = Color.red;
			}
			
			oldFocusedCard = focusedCard;

			// Waits one frame before reading touches again.
			yield return null;
		}
	}
	
	public void ReloadData()
	{
		// CreateCard skips GameSave.AddCard while this is set; otherwise it would append to the
		// collection being iterated. dungeonLevel counts from 1, so 1 is subtracted to get the
		// asset index.
		reloading = true;
		
		ChangeToLevel(GameSave.data.dungeonLevel-1);
		foreach( GameSaveDataCard c in GameSave.data.cards )
		{
			CreateCard(c.index,c.x,c.y,c.rotation);
		}
		
		reloading = false;
	}
}
