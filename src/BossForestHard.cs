/*
 * Runs a grid-based boss fight as a loop of timed phases driven by coroutines and Invoke calls.
 * Each loop is a throw barrage (PrepareLaunchEnemies starting SpawnEnemy and SpawnSeed
 * coroutines), then a vine-spike sweep (PrepareLaunchVineSpikes starting one SpawnVineSpikes per
 * column), then a vulnerable window (EnableWeakSpot until DisableWeakSpot), and the end of that
 * window starts the next barrage. The boss can be hurt only during that window, and only by an
 * attack on the cell one column to its right; each hit raises currentStep, which selects throw
 * counts, column counts and phase order. Barrage coroutines share the positionsToSpawn cell pool,
 * taking cells from its front and adding them back at the end. On death, coroutines stop, thrown
 * enemies are killed and a trophy item is placed on the weak-spot cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Linq;

public class BossForestHard : Boss
{
    /// <summary>
    /// Length of the vulnerable window in seconds; a hit cuts what remains of it to 0.4 s through
    /// OnReceiveDamage.
    /// </summary>
    float timeToDisableWeakSpot = 5.5f;
    public SpriteRenderer spriteRendererEffect;
    public Animator animatorEffect, animatorShadowDie;
    public Transform enemyToSpawn;
    public Transform seedToSpawn, floorSpike;
    public ParticleSystem particleSeed, particleImpact, particleDying;
    public SpriteRenderer spriteTrophy;
    public ItemDrop prefabItemTrophy;

    /// <summary>
    /// Rows on the stage: spikes run from row 5 to row 11, throw targets use rows 6 to 11, and the
    /// spike pool holds stageHeight * 3 = 36.
    /// </summary>
    private int stageHeight = 12;
    /// <summary>
    /// Candidate column sets for one spike count; each int[] lists the columns (1 to 9) that get a
    /// vine.
    /// </summary>
    struct Patterns
    {
        public List<int[]> positions;
        public Patterns(List<int[]> positions)
        {
            this.positions = positions;
        }
    }
    private int[] weakSpotPosIndex;
    /// <summary>
    /// Throws per barrage, indexed by currentStep; its six entries cover steps 0 to 5.
    /// </summary>
    private int[] qtySpawnSteps = new int[] { 6, 7, 8, 9, 10, 10 };

    List<Enemy> spawnedEnemies = new List<Enemy>();
    /// <summary>
    /// Vine columns per sweep, indexed by currentStep; it sets both the pattern size and the number
    /// of SpawnVineSpikes coroutines.
    /// </summary>
    private int[] qtyVineSpikeSteps = new int[] { 3, 4, 5, 5, 7, 7 };
    /// <summary>
    /// Indexed by column count minus one, so entry k holds sets of k + 1 columns. Entries 0 and 7
    /// use the default constructor and have a null list; the counts in qtyVineSpikeSteps (3 to 7)
    /// only reach entries 2 to 6.
    /// </summary>
    private Patterns[] patternsSpikes = new Patterns[]
    {
        new Patterns(), //because first is empty
        new Patterns(new List<int[]>() { new int[] { 3, 7 }, new int[] { 4, 6 }, new int[] { 2, 8 } }),
        new Patterns(new List<int[]>() { new int[] { 1, 5, 9 }, new int[] { 2, 5, 8 }, new int[] { 4, 5, 6 } }),
        new Patterns(new List<int[]>() { new int[] { 1, 3, 7, 9 }, new int[] { 2, 4, 6, 8 }, new int[] { 2, 3, 7, 8 } }),
        new Patterns(new List<int[]>() { new int[] { 1, 3, 5, 7, 9 }, new int[] { 1, 2, 5, 8, 9 }, new int[] { 1, 4, 5, 6, 9 } }),
        new Patterns(new List<int[]>() { new int[] { 1, 2, 4, 6, 8, 9 }, new int[] { 1, 3, 4, 6, 7, 9 } }),
        new Patterns(new List<int[]>() { new int[] { 1, 2, 3, 5, 7, 8, 9 }, new int[] { 1, 2, 4, 5, 6, 8, 9 } }),
        new Patterns()
    };
    /// <summary>
    /// Column set chosen for the current sweep; indexSpawnVine is the cursor that hands each
    /// SpawnVineSpikes call its column.
    /// </summary>
    int[] positionsSpawnVine;
    public int currentStep = 0;
    int indexSpawnVine = 0;
    /// <summary>
    /// Shared by all columns of one sweep so the pre and attack sounds and the attack animation
    /// play once per sweep.
    /// </summary>
    bool calledSpikeVineAttack = false;
    bool calledSpikeVinePre = false;

    /// <summary>
    /// Cap on enemies in one barrage; throws past the cap become seeds.
    /// </summary>
    int maxEnemiesPerLaunch = 3;
    /// <summary>
    /// Counts back-to-back barrages so that steps 2 to 4 can chain an extra barrage before the
    /// spike sweep.
    /// </summary>
    int qtySpawnEnemiesInSequence;
    public SpriteRenderer shadowPrefab;
    public override void Start()
    {
        base.Start();
        // Depths come from the boss's row with different offsets, which keeps the effect, trophy
        // and dying particles in a fixed layer order.
        spriteRendererEffect.UpdateSpriteDepth(currentPosIndex[1], 1);
        spriteTrophy.UpdateSpriteDepth(currentPosIndex[1], 2);
        particleDying.UpdateParticleDepth(currentPosIndex[1], 4);
        // The weak spot is the cell one column right of the boss in the same row; ReceiveAttack
        // compares the player's attack cell with it, and the trophy appears there later.
        weakSpotPosIndex = new int[] { currentPosIndex[0] + 1, currentPosIndex[1] };

        bodyStartPosition = body.localPosition;
        // The boss starts invulnerable; only EnableWeakSpot clears this.
        invulnerable = true;
        // Pools are created only when shadowPrefab has nothing pooled, so a later instance reuses
        // the existing pools.
        if (shadowPrefab.CountPooled() == 0)
        {
            print("Create Pool");
            floorSpike.CreatePool(stageHeight * 3);
            shadowPrefab.CreatePool(5);
            seedToSpawn.CreatePool(3);
            particleSeed.CreatePool(3);
        }
    }

    int spawnSeedOrEnemyOrder = 1;
    /// <summary>
    /// Target cells for thrown enemies and seeds: taken from the front and added back at the end
    /// after landing.
    /// </summary>
    List<int[]> positionsToSpawn = new List<int[]>();
    /// <summary>
    /// Starts the fight: Play fills the target pool and begins the first barrage at currentStep.
    /// </summary>
    public override void WakeUp()
    {
        Play();
    }
    /// <summary>
    /// Alerts, picks a random column set for currentStep, starts one spike coroutine per column,
    /// then schedules the weak spot.
    /// </summary>
    IEnumerator PrepareLaunchVineSpikes(int delay = 0, int qtyToSpawn = 1)
    {
        // Waits in 1 s steps while the player is dead, and checks again after the 1.5 s alert, so
        // a sweep does not begin while the player is dead at that point.
        while (GameManager.Instance.player.dead)
        {
            yield return new WaitForSeconds(1);
        }
        yield return new WaitForSeconds(delay);
        balloonExclamation.SetTrigger("Show");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_start", transform.GetPositionCustomX(1));
        yield return new WaitForSeconds(1.5f);
        while (GameManager.Instance.player.dead)
        {
            yield return new WaitForSeconds(1);
        }
        CameraController.Shake(1.9f, 1, 0.4f);
        indexSpawnVine = 0;
        // At currentStep 0, qtyVineSpikeSteps gives 3, so patternsSpikes[2] is used and one of its
        // three-column sets, such as {1, 5, 9}, is picked at random.
        positionsSpawnVine = patternsSpikes[qtyVineSpikeSteps[currentStep] - 1].positions[Random.Range(0, patternsSpikes[qtyVineSpikeSteps[currentStep] - 1].positions.Count)];
        balloonExclamation.SetTrigger("Hide");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_end", transform.GetPositionCustomX(1));

        yield return new WaitForSeconds(0.56f);

        // Cleared before any column starts, because the columns share these flags.
        calledSpikeVineAttack = false;
        calledSpikeVinePre = false;
        // From PrepareLaunchEnemies, qtyToSpawn is qtyVineSpikeSteps[currentStep], the same count
        // that chose the pattern, so each column in positionsSpawnVine gets exactly one coroutine.
        for (int i = 0; i < qtyToSpawn; i++)
        {
            StartCoroutine(SpawnVineSpikes(i));
        }
        // The weak spot opens 1 s after the columns start, while they are still growing.
        Invoke("EnableWeakSpot", 1f);
    }
    /// <summary>
    /// Grows one vine down the column given by the shared cursor, from row 5 to stageHeight - 1,
    /// and registers each spike as an FT tile.
    /// </summary>
    IEnumerator SpawnVineSpikes(int indexCall)
    {
        // All columns start in the same frame, and each coroutine runs at once up to its first
        // yield. Because each one increments indexSpawnVine before yielding, call 0 reads
        // positionsSpawnVine[0], call 1 reads [1], and so on; the reset to 0 below happens only
        // after every call has read its column.
        int[] posIndexToSpawn = new int[] { positionsSpawnVine[indexSpawnVine], 0 };

        for (int y = 5; y < stageHeight; y++)
        {
            indexSpawnVine++;
            posIndexToSpawn[1] = y;

            // A grid cell maps to its centre, with rows running down negative y; for example, (3,
            // 7) becomes (3.5, -6.5).
            Vector3 positionToSpawn = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));
            // Only call 0 plays the per-row sound, so it does not stack once per column.
            if (y > 5 && indexCall == 0)
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_spikeVine", positionToSpawn);
            // An IW cell ends this column: that cell and the rows after it get no spike.
            if (LocationManager.Instance.GetAboveFloorId(posIndexToSpawn) == "IW")
            {
                yield break;
            }
            FloorSpikeBossForest floorTrap = floorSpike.Spawn(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();
            floorTrap.spriteRenderer.flipX = stageHeight % 2 == 0;
            floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
            LocationManager.Instance.currentStage.SetTile("FT", floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
            // Row 5 is a wind-up. The same cell is spawned on and set to FT four times at 0.3 s
            // intervals (y = 5 leaves the row unchanged), taking 1.2 s before the column moves on
            // to row 6.
            if (y == 5)
            {
                if (!calledSpikeVinePre)
                {
                    calledSpikeVinePre = true;
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_spikeVine_pre", transform.GetLocalPositionCustomXY(1, -1));
                }
                yield return new WaitForSeconds(0.3f);
                indexSpawnVine = 0;
                y = 5;
                positionToSpawn = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));
                floorTrap = floorSpike.Spawn(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();
                floorTrap.spriteRenderer.flipX = stageHeight % 2 == 0;
                floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
                LocationManager.Instance.currentStage.SetTile("FT", floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
                yield return new WaitForSeconds(0.3f);
                positionToSpawn = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));
                floorTrap = floorSpike.Spawn(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();
                floorTrap.spriteRenderer.flipX = stageHeight % 2 == 0;
                floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
                LocationManager.Instance.currentStage.SetTile("FT", floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
                if (!calledSpikeVineAttack)
                {
                    calledSpikeVineAttack = true;
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_spikeVine_attack", transform.GetPositionCustomX(1));
                    animator.SetTrigger("Attack2");
                    animatorEffect.SetTrigger("Attack2");
                    CameraController.Shake(0.2f, 3, 0.56f);
                }

                yield return new WaitForSeconds(0.3f);
                positionToSpawn = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));
                floorTrap = floorSpike.Spawn(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();
                floorTrap.spriteRenderer.flipX = stageHeight % 2 == 0;
                floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
                LocationManager.Instance.currentStage.SetTile("FT", floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
                yield return new WaitForSeconds(0.3f);
            }
            else
            {
                // Rows 6 onward add one spike every 0.35 s, so row 11 is spawned 1.2 + 5 × 0.35 =
                // 2.95 s after the column starts.
                yield return new WaitForSeconds(0.35f);
            }
        }
    }
    /// <summary>
    /// Does nothing once the boss is dead.
    /// </summary>
    private void Play()
    {
        if (dead) return;

        // Adds every cell in columns 1 to 9 and rows 6 to stageHeight - 1, which is 54 cells when
        // stageHeight is 12.
        for (int i = 1; i < 10; i++)
        {
            for (int j = 6; j < stageHeight; j++)
            {
                positionsToSpawn.Add(new int[] { i, j });
            }
        }

        StartCoroutine(PrepareLaunchEnemies(1, qtySpawnSteps[currentStep]));
    }
    /// <summary>
    /// One barrage: alert and wind-up, then qtyToSpawn throws 0.3 s apart, then a choice of the
    /// next phase.
    /// </summary>
    IEnumerator PrepareLaunchEnemies(int delay = 0, int qtyToSpawn = 1, bool onlySeeds = false)
    {
        while (GameManager.Instance.player.dead)
        {
            yield return new WaitForSeconds(1);
        }
        // The list is shuffled before the delay and the player's cell is moved to the front
        // afterwards, so only the first target is fixed.
        positionsToSpawn.Shuffle();
        yield return new WaitForSeconds(delay);
        balloonExclamation.SetTrigger("Show");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_start", transform.GetPositionCustomX(1));
        yield return new WaitForSeconds(0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy_prepare", transform.GetPositionCustomX(1));
        animator.SetTrigger("PrepareAttack");
        animatorEffect.SetTrigger("PrepareAttack");
        yield return new WaitForSeconds(1);
        balloonExclamation.SetTrigger("Hide");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_end", transform.GetPositionCustomX(1));
        int qtyEnemies = 0;
        // Once set at step 4, the cap stays 5, since nothing here sets it back.
        if (currentStep == 4)
            maxEnemiesPerLaunch = 5;
        // The player's cell, taken after the wind-up, is moved to the front so the first non-seed
        // throw lands on the player. The list keeps a copy of the player's cell array.
        positionsToSpawn.RemoveAll(pos => pos.SequenceEqual(GameManager.Instance.player.currentPosIndex));
        print("Positions to spawn count: " + positionsToSpawn.Count);
        positionsToSpawn.Insert(0, new int[] { GameManager.Instance.player.currentPosIndex[0], GameManager.Instance.player.currentPosIndex[1] });
        int counterSpawn = 0;
        for (int i = 0; i < qtyToSpawn; i++)
        {
            animator.SetTrigger("Attack");
            animatorEffect.SetTrigger("Attack");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy", transform.GetPositionCustomX(1), 1, null, 0.2f);
            // If the player dies mid-barrage, throwing stops, but the method still goes on to
            // choose the next phase.
            if (GameManager.Instance.player.dead)
                break;

            // && binds tighter than ||. With onlySeeds false, the first two throws are always
            // enemies, and later throws become enemies on a coin flip while fewer than
            // maxEnemiesPerLaunch have been thrown; the first two count toward that cap. With
            // onlySeeds true, every throw is a seed.
            if (!onlySeeds && i >= 2 && Random.Range(0, 2) == 0 && qtyEnemies < maxEnemiesPerLaunch || !onlySeeds && i < 2)
            {
                qtyEnemies++;
                StartCoroutine(SpawnEnemy());
            }
            else
            {
                counterSpawn++;
                // counterSpawn counts seeds only: the third, sixth and later multiples of three
                // target the player's current cell, and the counter then restarts.
                StartCoroutine(SpawnSeed(counterSpawn >= 3));
                if (counterSpawn >= 3)
                    counterSpawn = 0;
            }
            attacking = true;

            // Each spawn coroutine waits 0.4 s before reading positionsToSpawn, and throws are 0.3
            // s apart, so the list is read in throw order.
            yield return new WaitForSeconds(0.3f);
        }
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy_end", transform.GetPositionCustomX(1));
        animator.SetTrigger("ReturnAttack");
        animatorEffect.SetTrigger("ReturnAttack");

        // After a spike branch the counter ends at 1 (reset to 0, then incremented below). Traced
        // at step 2: 1 < 2 repeats the barrage and makes the counter 2; the next barrage sees 2,
        // starts the sweep, and leaves the counter at 1 again.
        if ((currentStep == 2 || currentStep == 3 || currentStep == 4) && qtySpawnEnemiesInSequence < 2)
        {
            StartCoroutine(PrepareLaunchEnemies(1, qtySpawnSteps[currentStep]));
        }
        else
        {
            qtySpawnEnemiesInSequence = 0;
            StartCoroutine(PrepareLaunchVineSpikes(3, qtyVineSpikeSteps[currentStep]));
        }
        qtySpawnEnemiesInSequence++;
    }

    /// <summary>
    /// Throws one enemy onto a free cell from positionsToSpawn, then resolves what it lands on.
    /// </summary>
    IEnumerator SpawnEnemy()
    {
        yield return new WaitForSeconds(0.4f);

        // Takes the front cell. Occupied cells are skipped and put back in their place, except "DP"
        // cells, which are allowed as targets. If every cell is occupied, the last one is taken.
        int[] posIndexToSpawn = positionsToSpawn[0];
        positionsToSpawn.RemoveAt(0);
        int index = 0;
        // Trace with [A, B, C] after A is taken: if A is occupied, it returns to index 0 and B is
        // taken from index 1; if B is also occupied, C is taken; if C is occupied too, the loop
        // ends at the end of the list and C is used.
        while (index < positionsToSpawn.Count && !LocationManager.Instance.AboveFloorIsEmpty(posIndexToSpawn) && LocationManager.Instance.GetAboveFloorId(posIndexToSpawn) != "DP")
        {
            positionsToSpawn.Insert(index, posIndexToSpawn);
            index++;
            posIndexToSpawn = positionsToSpawn[index];
            positionsToSpawn.RemoveAt(index);
        }
        Vector3 positionToMove = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));

        Vector2 faceDirection = Vector2.zero;
        // Faces the player along the larger axis, and ties go vertical. For example, landing at
        // (6, 8) with the player at (2, 9): 4 > 1 and 6 > 2 give (-1, 0), which is Left.
        if (Mathf.Abs(posIndexToSpawn[0] - GameManager.Instance.player.currentPosIndex[0]) > Mathf.Abs(posIndexToSpawn[1] - GameManager.Instance.player.currentPosIndex[1]))
        {
            if (posIndexToSpawn[0] > GameManager.Instance.player.currentPosIndex[0])
            {
                faceDirection = new Vector2(-1, 0);
            }
            else
            {
                faceDirection = new Vector2(1, 0);
            }
        }
        else
        {
            // Rows grow downward on screen, so a landing row greater than the player's row puts
            // the player above, and the enemy faces Up.
            if (posIndexToSpawn[1] > GameManager.Instance.player.currentPosIndex[1])
            {
                faceDirection = new Vector2(0, 1);
            }
            else
            {
                faceDirection = new Vector2(0, -1);
            }
        }
        Enemy enem = enemyToSpawn.Spawn(LocationManager.Instance.currentStage.transform, new Vector2(transform.localPosition.x + 1, transform.localPosition.y + 2.3f)).GetComponent<Enemy>();

        // Drop from the apex, 6 units above the spawn point, to the target at 0.06 s per unit. For
        // example, spawn y -0.7 and target row 8 (y -7.5) give |5.3 + 7.5| * 0.06 = 0.768 s.
        float fallTime = Mathf.Abs(enem.transform.localPosition.y + 6 - positionToMove.y) * 0.06f;
        // Pooled instances can come back, so each enemy is listed once; OnDie kills every listed
        // one.
        if (!spawnedEnemies.Contains(enem))
            spawnedEnemies.Add(enem);
        var startDirection = Extensions.Direction.None;
        if (faceDirection.x == 1)
        {
            startDirection = Extensions.Direction.Right;
        }
        else if (faceDirection.x == -1)
        {
            startDirection = Extensions.Direction.Left;
        }
        else if (faceDirection.y == 1)
        {
            startDirection = Extensions.Direction.Up;
        }
        else if (faceDirection.y == -1)
        {
            startDirection = Extensions.Direction.Down;
        }

        enem.GetComponent<EnemyShooter>().startDirection = startDirection;
        // Stays true during the flight; it is cleared just before WakeUp once the enemy lands.
        enem.isSpawning = true;
        enem.transform.SetScale(0.3f);
        enem.currentPosIndex = posIndexToSpawn;
        enem.gameObject.SetActive(true);
        SpriteRenderer shad = shadowPrefab.Spawn(LocationManager.Instance.currentStage.transform, new Vector2(positionToMove.x, positionToMove.y + 0.1f));
        shad.SetAlpha(0);
        shad.UpdateSpriteDepth(posIndexToSpawn[1], 9);
        shad.transform.SetScale(1);
        // The shadow tweens are staggered by delay. From 0.1 s to 0.8 s it grows to 1.75 and fades
        // in to 0.8 while the throw rises; over fallTime it shrinks back to 1 and turns opaque,
        // and it is recycled when that fade completes.
        shad.transform.DOScale(1, fallTime).SetDelay(0.8f).SetEase(Ease.Linear);
        shad.transform.DOScale(1.75f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
        shad.DOFade(0.8f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
        shad.DOFade(1, fallTime).SetEase(Ease.Linear).SetDelay(0.8f).OnComplete(() => { shad.Recycle(); });
        //AnimationPosition initial up
        enem.transform.DOLocalMove(new Vector3(transform.localPosition.x + (positionToMove.x - enem.transform.localPosition.x) * 0.35f, enem.transform.localPosition.y + 6, 0), 0.4f).SetEase(Ease.InQuad);
        enem.transform.DOScale(1.5f, 0.4f).SetEase(Ease.InQuad);
        //Animation down
        enem.transform.DOLocalMove(positionToMove, fallTime).SetDelay(0.8f).SetEase(Ease.Linear);
        enem.transform.DOScale(1, fallTime).SetDelay(0.8f).SetEase(Ease.OutBack);

        // Stops 0.03 s before the fall ends so the impact sound and particles lead the landing;
        // the enemy wakes after the remaining 0.03 s.
        yield return new WaitForSeconds(0.8f + fallTime - 0.03f);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy_enemySpawn", enem.transform.GetLocalPositionCustomX(1));
        var part = particleImpact.Spawn(LocationManager.Instance.currentStage.transform, positionToMove, particleImpact.transform.rotation);
        part.UpdateParticleDepth(posIndexToSpawn[1], 0);
        part.gameObject.SetActive(true);
        part.Play();

        yield return new WaitForSeconds(0.03f);
        enem.isSpawning = false;
        enem.startDelay = 0.4f;
        enem.WakeUp();
        var moveAfterFall = false;
        var targetPosId = LocationManager.Instance.GetAboveFloorId(posIndexToSpawn);
        switch (targetPosId)
        {
            case "P":
                // If ReceiveAttack returns false, moveAfterFall is set and the enemy is pushed one
                // row up below, or dies if that cell is taken.
                moveAfterFall = !GameManager.Instance.player.ReceiveAttack(Vector2.down, 1, "Hard Seed Shooter Fall");
                break;
            case "DP":
                LocationManager.Instance.GetAboveFloorTransform(posIndexToSpawn).GetComponent<DestructibleProp>().Hit();
                break;
            default:
                break;
        }
        // The cell, depth and tile are updated before the 0.2 s move, so the grid already holds
        // the enemy at row - 1.
        if (moveAfterFall)
        {
            if (LocationManager.Instance.AboveFloorIsEmpty(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] - 1 }))
            {
                posIndexToSpawn = new int[] { posIndexToSpawn[0], posIndexToSpawn[1] - 1 };
                enem.currentPosIndex = posIndexToSpawn;
                enem.spriteRenderer.UpdateSpriteDepth(posIndexToSpawn[1], 3);
                LocationManager.Instance.currentStage.SetAboveTile("E", enem.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
                enem.transform.DOLocalMove(new Vector2(positionToMove.x, positionToMove.y + 1), 0.2f);
                enem.body.DOScale(1.1f, 0.2f).SetLoops(2, LoopType.Yoyo);
            }
            else
            {
                enem.Die();
            }
        }
        else
        {
            // An enemy already on the landing cell is killed and the cell is given to the new one.
            // In the push-up path no tile is set when the enemy dies.
            if (targetPosId == "E")
                LocationManager.Instance.GetAboveFloorTransform(posIndexToSpawn).GetComponent<Enemy>().Die();
            LocationManager.Instance.currentStage.SetAboveTile("E", enem.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
        }

        // The final cell goes back at the end of the pool; after a push-up this is the row above
        // the landing cell.
        positionsToSpawn.Add(posIndexToSpawn);

        yield return new WaitForSeconds(1.3f);
        part.Recycle();
    }



    /// <summary>
    /// Throws a seed onto a cell from positionsToSpawn, or onto the player when spawnOnPlayerHead
    /// is set; it only hits on landing and never occupies a tile.
    /// </summary>
    IEnumerator SpawnSeed(bool spawnOnPlayerHead = false)
    {
        yield return new WaitForSeconds(0.4f);

        int[] posIndexToSpawn = positionsToSpawn[0];
        // A head-targeted seed uses a copy of the player's cell at this moment and leaves
        // positionsToSpawn untouched, so nothing is added back for it below.
        if (spawnOnPlayerHead)
        {
            print("Spawn on player head");
            posIndexToSpawn = new int[] { GameManager.Instance.player.currentPosIndex[0], GameManager.Instance.player.currentPosIndex[1] };
        }
        else
        {
            positionsToSpawn.RemoveAt(0);
            int index = 0;
            while (index < positionsToSpawn.Count && !LocationManager.Instance.AboveFloorIsEmpty(posIndexToSpawn) && LocationManager.Instance.GetAboveFloorId(posIndexToSpawn) != "DP")
            {
                positionsToSpawn.Insert(index, posIndexToSpawn);
                index++;
                posIndexToSpawn = positionsToSpawn[index];
                positionsToSpawn.RemoveAt(index);
            }
        }
        Vector3 positionToMove = new Vector3(posIndexToSpawn[0] + 0.5f, -(posIndexToSpawn[1] - 0.5f));
        Transform seed = seedToSpawn.Spawn(LocationManager.Instance.currentStage.transform, new Vector2(transform.localPosition.x + 1, transform.localPosition.y + 2.3f));
        float fallTime = Mathf.Abs(seed.transform.localPosition.y + 6 - positionToMove.y) * 0.06f;
        seed.gameObject.SetActive(true);
        seed.SetScale(0.3f);
        var shad = shadowPrefab.Spawn(LocationManager.Instance.currentStage.transform, new Vector2(positionToMove.x, positionToMove.y + 0.1f));
        shad.SetAlpha(0);
        shad.transform.SetScale(1);
        shad.transform.DOScale(1, fallTime).SetDelay(0.8f).SetEase(Ease.Linear);
        shad.transform.DOScale(1.75f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
        shad.DOFade(0.8f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
        shad.DOFade(1, fallTime).SetEase(Ease.Linear).SetDelay(0.8f).OnComplete(() => { shad.Recycle(); });
        //AnimationPosition initial up
        seed.DOLocalMove(new Vector3(transform.localPosition.x + (positionToMove.x - seed.transform.localPosition.x) * 0.35f, seed.transform.localPosition.y + 6, 0), 0.4f).SetEase(Ease.InQuad);
        seed.DOScale(1.5f, 0.4f).SetEase(Ease.InQuad);
        //Animation down
        seed.DOLocalMove(positionToMove, fallTime).SetDelay(0.8f).SetEase(Ease.Linear);
        seed.DOScale(1, fallTime).SetDelay(0.8f).SetEase(Ease.OutBack).OnComplete(() => { seed.Recycle(); });

        // There is no early offset here: the hit check runs once the fall time has fully passed,
        // and the seed itself is recycled by its scale tween's OnComplete.
        yield return new WaitForSeconds(0.8f + fallTime);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_seed_destroy", positionToMove);
        var part = particleSeed.Spawn(LocationManager.Instance.currentStage.transform, positionToMove, particleSeed.transform.rotation);
        part.UpdateParticleAndChildrenDepth(posIndexToSpawn[1], 0);
        part.gameObject.SetActive(true);
        part.Play();
        // Only what stands on the cell at landing is hit, so a player who moved away during the
        // fall is not hit.
        switch (LocationManager.Instance.GetAboveFloorId(posIndexToSpawn))
        {
            case "P":
                GameManager.Instance.player.ReceiveAttack(Vector2.down, 1, "Forest Boss Hard Seed Fall");
                break;
            case "DP":
                LocationManager.Instance.GetAboveFloorTransform(posIndexToSpawn).GetComponent<DestructibleProp>().Hit();
                break;
            default:
                break;
        }
        if (!spawnOnPlayerHead)
            positionsToSpawn.Add(posIndexToSpawn);

        yield return new WaitForSeconds(1.3f);
        part.Recycle();
    }
    /// <summary>
    /// True while the weak spot is open; OnReceiveDamage shortens the window only while it is set.
    /// </summary>
    bool isSleeping;
    /// <summary>
    /// Called from ReceiveAttack after a non-lethal hit. It moves DisableWeakSpot to 0.4 s from
    /// now, and the next barrage then starts at the newly raised step.
    /// </summary>
    public override void OnReceiveDamage()
    {
        if (isSleeping)
        {
            CancelInvoke("DisableWeakSpot");
            Invoke("DisableWeakSpot", 0.4f);
        }
    }
    /// <summary>
    /// Opens the vulnerable window until DisableWeakSpot runs, after 5.5 s by default.
    /// </summary>
    void EnableWeakSpot()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_vulnerable_loop", transform.GetPositionCustomX(1));
        isSleeping = true;
        invulnerable = false;
        Invoke("DisableWeakSpot", timeToDisableWeakSpot);
    }
    /// <summary>
    /// Closes the window and starts the next barrage; this is how the cycle gets from a sweep back
    /// to throwing.
    /// </summary>
    void DisableWeakSpot()
    {
        MasterAudio.FadeSoundGroupToVolume("enemy_forestBoss_vulnerable_loop", 0, 0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_returnAttack", transform.GetPositionCustomX(1));
        animator.SetTrigger("ReturnAttack2");
        animatorEffect.SetTrigger("ReturnAttack2");
        isSleeping = false;
        invulnerable = true;
        // Steps 1 and 3 open with a 20-throw seed-only barrage; other steps use their usual throw
        // count.
        if (currentStep == 1 || currentStep == 3)
        {
            StartCoroutine(PrepareLaunchEnemies(1, 20, true));
        }
        else
        {
            StartCoroutine(PrepareLaunchEnemies(1, qtySpawnSteps[currentStep]));
        }
    }
    /// <summary>
    /// Counts as a hit only while the boss is vulnerable and the player's attack cell equals
    /// weakSpotPosIndex; any other attack plays the invulnerable sound and returns false.
    /// </summary>
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable && weakSpotPosIndex.SequenceEqual(GameManager.Instance.player.GetAttackIndexPosition()))
        {
            // Set at once, so only one hit lands per vulnerable window.
            invulnerable = true;
            // hp is read before the subtraction, so a hit taken at 1 hp shows no critical popup.
            if (isCritical && hp >= 2)
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomXY(1, 1.2f));
            // currentStep moves by damage, so a 2-damage hit at step 0 jumps to step 2 and skips
            // step 1's seed barrage.
            currentStep += damage;
            hp = Mathf.Clamp(hp - damage, 0, 999);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_damage", transform.GetPositionCustomX(1));
            animator.SetTrigger("Hit");
            animatorEffect.SetTrigger("Hit");
            ScreenManager.Instance.screenIngame.bossHealthBar.UpdateHp(hp, maxHp);
            if (hp <= 0)
            {
                Die();
            }
            else
            {
                OnReceiveDamage();
            }

            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);

            CameraController.Shake(0.08f, 2.5f, 0);
            return true;
        }
        else
        {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_hit_invulnerable", transform.GetPositionCustomX(1));
            return false;
        }
    }

    /// <summary>
    /// Kills every enemy this boss threw, cancels a pending DisableWeakSpot so no new barrage
    /// starts, and begins the death sequence.
    /// </summary>
    public override void OnDie()
    {
        MasterAudio.StopAllOfSound("enemy_forestBoss_vulnerable_loop");
        foreach (var enemy in spawnedEnemies)
        {
            enemy.Die();
        }
        CancelInvoke("DisableWeakSpot");
        // Must come before StartCoroutine(DieAnimation), or the death sequence would be stopped
        // too; it also ends pending barrages, spike columns and spawns.
        StopAllCoroutines();
        StartCoroutine(DieAnimation());
        LocationManager.Instance.currentStage.currentQtyEnemies = 1;
        MasterAudio.FadePlaylistToVolume(0, 1.7f);
    }
    IEnumerator DieAnimation()
    {
        InputManager.Instance.StopPlayerMovement();
        ScreenManager.Instance.FadeInScreenToWhite(0.1f);
        yield return new WaitForSeconds(0.1f);
        ScreenManager.Instance.screenIngame.HideBossBar();
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_die", transform.GetPositionCustomX(1));
        // The last argument delays each sound to line it up with the death timeline: 4.66 s, 6.5 s
        // and 6.75 s after this call.
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_morphToTrophy", transform.GetPositionCustomX(1), 1, null, 4.66f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_fall", transform.GetPositionCustomX(1), 1, null, 6.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_step", transform.GetPositionCustomX(1), 1, null, 6.75f);
        animator.SetTrigger("Die");
        animatorShadowDie.SetTrigger("Die");
        spriteRendererEffect.gameObject.SetActive(false);
        animatorEffect.enabled = false;
        spriteRendererEffect.SetAlpha(0);
        particleDying.Play();
        // The player is placed one column right of and two rows below the boss's cell, two rows
        // under the weak-spot cell where the trophy will appear.
        GameManager.Instance.player.SetPosition(transform.GetLocalPositionCustomXY(1, -2), new int[] { currentPosIndex[0] + 1, currentPosIndex[1] + 2 });
        ScreenManager.Instance.FadeOutScreen(0.2f);

        // The dying particles stop after 3.4 s; 3.5 s later the trophy item is created and
        // registered on the weak-spot cell, and the boss's own animators and sprites are turned
        // off.
        yield return new WaitForSeconds(3.4f);
        particleDying.Stop();
        yield return new WaitForSeconds(3.5f);
        ItemDrop itemTrophy = Instantiate(prefabItemTrophy, LocationManager.Instance.currentLocation.tilemapObjectsAbove.transform);
        itemTrophy.gameObject.SetActive(true);
        itemTrophy.transform.localPosition = transform.GetLocalPositionCustomXY(1, 0);
        itemTrophy.Set(new int[] { currentPosIndex[0] + 1, currentPosIndex[1] });

        LocationManager.Instance.AddItem(new int[] { currentPosIndex[0] + 1, currentPosIndex[1] }, itemTrophy.transform);
        animatorShadowDie.enabled = false;
        animator.enabled = false;
        spriteShadow.enabled = false;
        spriteTrophy.enabled = false;
        yield return new WaitForSeconds(1.5f);
        // Input detection comes back 1.5 s after the trophy appears.
        InputManager.Instance.detectionEnabled = true;
    }
}
