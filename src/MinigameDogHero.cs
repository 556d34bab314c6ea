/*
 * Runs a minigame that builds its grid from two tilemaps, places the player, then spawns coloured
 * notes on a timer. Load scans every cell, marks walls from the wall-info layer and sets up the
 * start point, blocks, animated blocks and props from the object layer. It then hides the wall
 * layer and calls LoadMinigame. LoadMinigame points the camera and target arrow at the player,
 * pools the note prefab and starts the spawn loop, where each SpawnNote run spawns one note and
 * then starts the next run. EndMinigame moves back to town and, a second later, hands the camera
 * back to the main player.
 */
using NesScripts.Controls.PathFind;
using DG.Tweening;
using System;
using CreativeSpore.SuperTilemapEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MinigameDogHero : Minigame
{
    public PlayerDogHero player;

    //MINIGAME VARs
    public const string NOTE = "NT";
    /// <summary>
    /// Columns a note can appear in; SpawnNote maps each one to a colour.
    /// </summary>
    List<int> positionsSpawnNote = new List<int> { 7, 8, 9 };
    public Transform note;
    /// <summary>
    /// Notes spawned so far; after 25, the gap between spawns shortens.
    /// </summary>
    int qtySpawns;

    public override void Load()
    {
        tilemapObjectsAbove = tilemapGroup.FindTilemapByName("Objects");
        STETilemap walls = tilemapGroup.FindTilemapByName("Walls Info");

        // The array is sized [rows, columns] from the object layer's bounds, and the wall layer is
        // read within the same bounds.
        tilesInfo = new TileInfo[(int)tilemapObjectsAbove.MapBounds.size.y, (int)tilemapObjectsAbove.MapBounds.size.x];

        for (int y = 0; y < tilemapObjectsAbove.MapBounds.size.y; y++)
        {
            for (int x = 0; x < tilemapObjectsAbove.MapBounds.size.x; x++)
            {
                // Tilemap rows run downward, so grid row y is read from tilemap row -y.
                Tile currentTileObject = tilemapObjectsAbove.GetTile(x, -y);
                tilesInfo[y, x] = new TileInfo("F");

                // uint.MaxValue marks an empty wall cell; wall tile ids other than 13 and 14 leave
                // the cell as it was created.
                if (walls.GetTileData(x, -y) != uint.MaxValue)
                {
                    var data = walls.GetTileData(x, -y);
                    TileData currentTile = new TileData(data); //1-10
                    switch (currentTile.tileId)
                    {
                        case 14: //Wall Half
                            tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("IW");
                            break;
                        case 13: //Wall block
                            tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("W");
                            break;
                    }
                }

                if (currentTileObject != null)
                {
                    // The part of the prefab name before the first '-' picks the role; for
                    // example, "AB-2" gives "AB". Unknown prefixes are ignored.
                    string[] splits = currentTileObject.prefabData.prefab.name.Split('-');
                    string index = splits[0];
                    switch (index)
                    {
                        case "P": //Start Player
                            // The start marker only supplies a position: it is hidden, and its
                            // local position and grid index go to the player.
                            Transform startPoint = tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", currentTileObject.prefabData.prefab.name, x, y));
                            startPoint.gameObject.SetActive(false);
                            print("VACA");
                            player.Set(startPoint.localPosition, new int[] { x, y });
                            break;
                        case "B": //Block
                            SetAboveTile(index, currentTileObject, x, y);
                            tilesInfo[y, x].aboveFloorTile.transform.GetComponent<SpriteDepth>().SetDepth(y, 0);
                            break;
                        case "AB": //Animated Block
                            SetAboveTile(index, currentTileObject, x, y);
                            AnimatedBlock animatedBlock = tilesInfo[y, x].aboveFloorTile.transform.GetComponent<AnimatedBlock>();
                            animatedBlock.indexPosition = new int[] { x, y };
                            break;
                        case "AP": //Animated Props
                            SetAnimatedProp(index, currentTileObject, x, y);
                            AnimatedProp animatedProps = tilesInfo[y, x].animatedProps.transform.GetComponent<AnimatedProp>();
                            animatedProps.Set(new int[] { x, y });
                            break;
                    }
                }
            }
        }

        // The wall layer only feeds the grid, so it is hidden once the scan is done.
        tilemapGroup.FindTilemapByName("Walls Info").gameObject.SetActive(false);
        alreadyLoaded = true;

        LoadMinigame();
    }

    public override void LoadMinigame()
    {
        CameraController.Instance.targetTransform = player.cachedTransform;
        GameManager.Instance.targetArrowAngle = player.cachedTransform;

        // Pool of 15 notes that SpawnNote spawns from.
        note.CreatePool(15);

        StartMinigame();
    }

    public override void StartMinigame()
    {
        StartCoroutine(SpawnNote());
    }

    void DropItem()
    {
    }

    IEnumerator<WaitForSeconds> SpawnNote()
    {
        // Picks one of the three columns at row 1, so every note starts on the same row.
        int[] posIndexToSpawn = new int[2] { positionsSpawnNote[UnityEngine.Random.Range(0, positionsSpawnNote.Count)], 1 };

        Color noteColor = Color.black;
        switch (posIndexToSpawn[0])
        {
            case 7:
                noteColor = Color.green;
                break;

            case 8:
                noteColor = Color.red;
                break;

            case 9:
                noteColor = Color.yellow;
                break;
        }

        // Centre of the cell in world units: column 8, row 1 gives (8.5, -0.5), since rows grow
        // downward.
        Vector3 positionToSpawn = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));
        Note noteTemp = note.Spawn(positionToSpawn).GetComponent<Note>();
        noteTemp.spriteRenderer.color = noteColor;
        noteTemp.currentPosIndex = new int[2] { posIndexToSpawn[0], posIndexToSpawn[1] };
        noteTemp.Set();
        noteTemp.gameObject.SetActive(true);

        // Records the note as the above-floor object of its cell in the current location's grid
        // under the NT id, which also tilts it in perspective mode.
        LocationManager.Instance.currentLocation.SetAboveTile(NOTE,noteTemp.transform, posIndexToSpawn[0], posIndexToSpawn[1]);

        qtySpawns++;

        // Random.Range(0, 3) yields 0, 1 or 2, so the first 25 gaps are 1, 1.2 or 1.4 seconds and
        // later gaps are 1, 1.05 or 1.1 seconds.
        if (qtySpawns < 25)
        {
            yield return new WaitForSeconds(1f + UnityEngine.Random.Range(0, 3) * 0.2f);
        }
        else
        {
            yield return new WaitForSeconds(1f + UnityEngine.Random.Range(0, 3) * 0.05f);
        }
        // Each run starts the next one after its wait, so spawning continues until coroutines on
        // this object are stopped.
        StartCoroutine(SpawnNote());
    }

    void BackToPlayer()
    {
        CameraController.Instance.targetTransform = GameManager.Instance.player.cachedTransform;
        GameManager.Instance.targetArrowAngle = GameManager.Instance.player.cachedTransform;
        GameManager.Instance.player.Reset();
    }

    /// <summary>
    /// MoveToTown runs on LocationManager, so it is not tied to this object's coroutines;
    /// BackToPlayer follows one second later.
    /// </summary>
    public override void EndMinigame()
    {
        CancelInvoke("DropItem");

        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown(false, false, 0.25f, false));
        Invoke("BackToPlayer", 1);
    }
}
