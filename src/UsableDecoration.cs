/*
 * Component linking a decoration object to its template, tile and save data.
 */
using UnityEngine;

public class UsableDecoration : MonoBehaviour
{
    public DecorationTemplate template;

    public Tile parentTile;

    public GameSaveDataUsableDecoration saveData;
}
