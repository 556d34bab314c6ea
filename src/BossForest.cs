// custom
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

// unity
using UnityEngine;

// plugins
using DG.Tweening;
using DarkTonic.MasterAudio;

/// <summary>
/// Runs the forest boss as a repeating cycle. It throws enemies and seeds onto the grid, grows
/// vines of floor spikes down chosen columns, then opens a weak spot for a few seconds before
/// throwing again. Each phase schedules the next through coroutines or Invoke. currentStep, raised
/// by each accepted hit, picks the counts for every phase.
/// </summary>
public class BossForest : Boss
{
    // enums and structs
    private struct Patterns {
        /// <summary>
        /// Each array is one selectable set of columns. A vine launch picks one at random and grows
        /// one spike column per entry.
        /// </summary>
        public List<int[]> positions;

        public Patterns(List<int[]> positions) {
            this.positions = positions;
        }
    }

    // ints & floats & strings
    private float timeToDisableWeakSpot = 5.5f;

    // bools
    private bool isSleeping;

    // custom
    public Animator animatorShadowDie;
    /// <summary>
    /// Pooled template for thrown enemies. Each landed instance needs an EnemyShooter component,
    /// since its start direction is set through it.
    /// </summary>
    public Transform enemyToSpawn;
    public Transform seedToSpawn;
    public Transform floorSpike;

    public ParticleSystem particleSeed;
    public ParticleSystem particleImpact;
    public ParticleSystem particleDying;

    public SpriteRenderer spriteTrophy;

    /// <summary>
    /// Instantiated once at the end of the death sequence and registered as an item on the weak
    /// spot's tile.
    /// </summary>
    public ItemDrop prefabItemTrophy;

    // privates
    private int stageWidth = 9;
    /// <summary>
    /// Grid rows. Vines run from row 5 down to row stageHeight - 1, and landing tiles cover rows 6
    /// to stageHeight - 1.
    /// </summary>
    private int stageHeight = 12;

    /// <summary>
    /// The single tile, one column right of the boss's own index, that the player's attack must
    /// hit. It is set in Start, and the trophy later lands on the same tile.
    /// </summary>
    private int[] weakSpotPosIndex;

    /// <summary>
    /// Throws per enemy launch, indexed by currentStep. At step 0 there are three throws, and the
    /// first two are always enemies.
    /// </summary>
    private int[] qtySpawnSteps = new int[] { 3, 4, 6, 6, 7, 7 };
    /// <summary>
    /// Vine columns per launch, indexed by currentStep. A value n selects patternsSpikes[n - 1],
    /// whose sets all hold n columns. So the values 2, 4, 5, 5, 6, 6 reach only entries 1, 3, 4 and
    /// 5.
    /// </summary>
    private int[] qtyVineSpikeSteps = new int[] { 2, 4, 5, 5, 6, 6 };

    /// <summary>
    /// Every enemy instance thrown so far, kept once each even though pooled instances can come
    /// back. All of them are killed when the boss dies.
    /// </summary>
    private List<Enemy> spawnedEnemies = new List<Enemy>();

    /// <summary>
    /// Indexed by column count minus one. Entries 0 and 2 hold no sets and are not reached through
    /// the step table.
    /// </summary>
    private Patterns[] patternsSpikes = new Patterns[] {
        new Patterns(),
        new Patterns(new List<int[]> { new int[] { 3, 7 }, new int[] { 4, 6 }, new int[] { 2, 8 } }),
        new Patterns(),
        new Patterns(new List<int[]> { new int[] { 1,3,7,9 }, new int[] { 2,4,6,8 }, new int[] { 2,3,7,8 } }),
        new Patterns(new List<int[]> { new int[] { 1,3,5,7,9 }, new int[] { 1,2,5,8,9 }, new int[] { 1,4,5,6,9 } }),
        new Patterns(new List<int[]> { new int[] { 1,2,4,6,8,9 }, new int[] { 1,3,4,6,7,9 } }),
    };

    /// <summary>
    /// Column set chosen for the current vine launch. Each SpawnVineSpikes coroutine reads it as it
    /// starts.
    /// </summary>
    private int[] positionsSpawnVine;

    private int firstPosSpawnVine;
    /// <summary>
    /// Raised by the damage of each accepted hit and used to index the six-entry step tables, so it
    /// has to stay below 6 while attacks are still being scheduled.
    /// </summary>
    [HideInInspector] public int currentStep;
    /// <summary>
    /// Shared cursor into positionsSpawnVine. Each vine coroutine reads it and increments it before
    /// its first yield, so coroutines started in the same frame each take the next column.
    /// </summary>
    private int indexSpawnVine = 0;
    /// <summary>
    /// Together with calledSpikeVinePre, makes the once-per-launch sounds, attack animation and
    /// shake fire only for the first vine coroutine that reaches them. PrepareLaunchVineSpikes
    /// clears both before starting the coroutines.
    /// </summary>
    private bool calledSpikeVineAttack;
    private bool calledSpikeVinePre;
    /// <summary>
    /// Upper bound on enemies per launch. The two guaranteed enemies count toward it, so at most
    /// one more throw can become an enemy.
    /// </summary>
    private int maxEnemiesPerLaunch = 3;
    /// <summary>
    /// Counts consecutive enemy launches at steps 2 and 3, where a vine attack only follows once it
    /// reaches 2.
    /// </summary>
    private int qtySpawnEnemiesInSequence;

    public SpriteRenderer shadowPrefab;
    /// <summary>
    /// Candidate landing tiles as {column, row}. Play fills it and each launch shuffles it. Each
    /// thrown object takes a tile from the front and appends its final tile at the end after
    /// landing.
    /// </summary>
    private List<int[]> positionsToSpawn = new List<int[]>();

    public override void Start()
    {
        base.Start();

        // Trophy sprite and dying particles are sorted by the boss's row so they layer with the
        // tiles around it.
        spriteTrophy.UpdateSpriteDepth(currentPosIndex[1], (int)ConstantsDepths.Enum.Junks);
        particleDying.UpdateParticleDepth(currentPosIndex[1], 4);

        // SET WEAK POS INDEX

        weakSpotPosIndex = new int[] { currentPosIndex[0] + 1, currentPosIndex[1] };

        bodyStartPosition = body.localPosition;

        // START INVULNERABLE

        invulnerable = true;

        // SETUP
        
        floorSpike.CreatePool(stageHeight * 3);
        // Shadow, seed and seed-particle pools are filled up front. The floor spike pool above
        // holds stageHeight * 3 = 36 spikes, enough for several vines at once.
        shadowPrefab.CreatePool(5);
        seedToSpawn.CreatePool(3);
        particleSeed.CreatePool(3);
    }

    /// <summary>
    /// Waking only starts the throw phase. Play fills the landing tiles and starts the first
    /// launch.
    /// </summary>
    public override void WakeUp() {
        Play();
    }

    // PLAN CONTROL

	private IEnumerator PrepareLaunchVineSpikes(int delay = 0, int qtyToSpawn = 1) {
        // This wait and the one after the alert both hold the attack while the player is dead,
        // polling once a second.
        while (GameManager.Instance.player.dead) {
            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(delay);

        balloonExclamation.SetTrigger("Show");

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_start", transform.GetPositionCustomX());

        yield return new WaitForSeconds(1.5f);

        while (GameManager.Instance.player.dead) {
            yield return new WaitForSeconds(1f);
        }

        // The longer shake covers the wind-up, and the short strong one comes later from the first
        // vine coroutine.
        CameraController.Shake(1.9f, 1f, 0.4f);

        indexSpawnVine = 0;
        // The step's column count n picks patternsSpikes[n - 1], then one of its sets at random.
        // At step 0, n = 2, so the result is one of {3,7}, {4,6} or {2,8}.
        positionsSpawnVine = patternsSpikes[qtyVineSpikeSteps[currentStep]-1].positions[UnityEngine.Random.Range(0, patternsSpikes[qtyVineSpikeSteps[currentStep]-1].positions.Count)];

        firstPosSpawnVine = Mathf.Clamp(GameManager.Instance.player.currentPosIndex[0]-qtyToSpawn/2, 1, stageWidth-(qtyToSpawn-1));

        balloonExclamation.SetTrigger("Hide");

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_end", transform.GetPositionCustomX());

        yield return new WaitForSeconds(0.56f);

        calledSpikeVineAttack = false;
        calledSpikeVinePre = false;

        // One coroutine per column, all started in the same frame so each reads its own column
        // before yielding. The weak spot opens 1 s after they start, while the vines are still
        // growing.
        for (int a = 0; a < qtyToSpawn; a++) {
            StartCoroutine(SpawnVineSpikes(a));
        }

        // INVOKE WEAK SPOT AFTER ATTACK

        Invoke("EnableWeakSpot", 1f);
	}

	/// <summary>
	/// Grows one spike vine down a column from row 5 to row stageHeight - 1, stopping at the first
	/// tile whose above-floor id is Constants.IW. Row 5 gets four spikes 0.3 s apart, then each
	/// later row gets one spike 0.35 s after the last. A full vine takes 4 × 0.3 + 6 × 0.35 = 3.3
	/// s.
	/// </summary>
	private IEnumerator SpawnVineSpikes(int indexCall) {
        // Column from the shared cursor. The row is filled in at each step.
        int[] posIndexToSpawn = new int[] { positionsSpawnVine[indexSpawnVine], 0 };

        for (int a = 5; a < stageHeight; a++) {
            indexSpawnVine ++;
            posIndexToSpawn[1] = a;

            // Column c becomes x = c + 0.5 and row r becomes y = -(r - 0.5), so rows run downward;
            // {3, 5} gives (3.5, -4.5). Only the first coroutine plays the growth sound for rows
            // after 5, so parallel vines do not stack it.
            Vector3 positionToSpawn = new Vector3(posIndexToSpawn[0] + .5f, -(posIndexToSpawn[1] - .5f));

            // spawn
            
            if (a > 5 && indexCall == 0)
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_spikeVine", positionToSpawn);

            // Once this id is met the vine ends, so no rows below it get spikes.
            if (LocationManager.Instance.GetAboveFloorId(posIndexToSpawn) == Constants.IW)
                yield break;

            FloorSpikeBossForest floorTrap = floorSpike.Spawn<Transform>(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();

            // stageHeight is 12 here, so every spike is flipped.
            floorTrap.spriteRenderer.flipX = (stageHeight % 2 == 0);

			// Each spike is set to its tile and registered in the stage grid as Constants.FT at
			// that index.
			floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
			LocationManager.Instance.currentStage.SetTile(Constants.FT, floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);

            // Row 5 is the warm-up: the same tile gets three more spikes at 0.3 s intervals before
            // the vine moves on.
            if (a == 5) {
                if (!calledSpikeVinePre) {
                    calledSpikeVinePre = true;
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_spikeVine_pre", transform.GetLocalPositionCustomXY(1f, -1f));
                }

                // After this wait every coroutine of the launch has taken its column, so the
                // cursor is reset below for the next launch.
                yield return new WaitForSeconds(.3f);

                // PRECALL

                indexSpawnVine = 0;

                a = 5;

                positionToSpawn = new Vector3(posIndexToSpawn[0] + .5f, -(posIndexToSpawn[1] - .5f));

                floorTrap = floorSpike.Spawn<Transform>(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();

                floorTrap.spriteRenderer.flipX = (stageHeight % 2 == 0);

                floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
                LocationManager.Instance.currentStage.SetTile(Constants.FT, floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);

                yield return new WaitForSeconds(.3f);

                positionToSpawn = new Vector3(posIndexToSpawn[0] + .5f, -(posIndexToSpawn[1] - .5f));

                floorTrap = floorSpike.Spawn<Transform>(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();

                floorTrap.spriteRenderer.flipX = (stageHeight % 2 == 0);

                floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
                LocationManager.Instance.currentStage.SetTile(Constants.FT, floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);

                // The attack sound, Attack2 animation and shake play once per launch, on the third
                // warm-up spike of whichever coroutine gets there first.
                if (!calledSpikeVineAttack) {
                    calledSpikeVineAttack = true;
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_spikeVine_attack", transform.GetPositionCustomX());

                    // animate

                    animator.SetTrigger("Attack2");
                    CameraController.Shake(.2f, 3f, .56f);
                }

                yield return new WaitForSeconds(.3f);

                positionToSpawn = new Vector3(posIndexToSpawn[0] + .5f, -(posIndexToSpawn[1] - .5f));

                floorTrap = floorSpike.Spawn<Transform>(LocationManager.Instance.currentStage.transform, positionToSpawn).GetComponent<FloorSpikeBossForest>();

                floorTrap.spriteRenderer.flipX = (stageHeight % 2 == 0);

                floorTrap.Set(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] });
                LocationManager.Instance.currentStage.SetTile(Constants.FT, floorTrap.transform, posIndexToSpawn[0], posIndexToSpawn[1]);

                yield return new WaitForSeconds(.3f);
            }

            else {
                yield return new WaitForSeconds(.35f);
            }
        }
	}

    // ENEMY SPAWN

    private void Play() {
        // Fills the landing tiles with columns 1 to 9 and rows 6 to stageHeight - 1, 9 × 6 = 54
        // entries. It then starts the first launch after 1 s with the step's throw count.
        if (!dead) {
            // SET POSITIONS

            for (int a = 1; a < 10; a++) {
                for (int b = 6; b < stageHeight; b++) {
                    positionsToSpawn.Add(new int[] { a, b });
                }
            }

            StartCoroutine(PrepareLaunchEnemies(1, qtySpawnSteps[currentStep]));
        }
    }

    /// <summary>
    /// Runs one throw launch. It waits out a dead player, shuffles the landing tiles, plays the
    /// alert and wind-up, then throws qtyToSpawn objects 0.3 s apart, each as an enemy or a seed
    /// coroutine. At the end it schedules the next phase: another launch or a vine attack.
    /// </summary>
    private IEnumerator PrepareLaunchEnemies(int delay = 0, int qtyToSpawn = 1, bool onlySeeds = false) {
        while (GameManager.Instance.player.dead) {
            yield return new WaitForSeconds(1f);
        }

        Extensions.Shuffle(positionsToSpawn);

        yield return new WaitForSeconds(delay);

        balloonExclamation.SetTrigger("Show");

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_start", transform.GetPositionCustomX());

        yield return new WaitForSeconds(0.5f);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy_prepare", transform.GetPositionCustomX());
        animator.SetTrigger("PrepareAttack");
        yield return new WaitForSeconds(1f);
        balloonExclamation.SetTrigger("Hide");

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_alert_end", transform.GetPositionCustomX());

        int qtyEnemies = 0;

        // removes player position from positions to spawn

        positionsToSpawn.RemoveAll(pos => pos.SequenceEqual(GameManager.Instance.player.currentPosIndex));

        // The player's tile is removed from the shuffled list and put back at the front as a new
        // array. The first throw then lands where the player stood at this moment, and the entry
        // does not share the player's index array.
        positionsToSpawn.Insert(0, new int[] { GameManager.Instance.player.currentPosIndex[0], GameManager.Instance.player.currentPosIndex[1] });

        for (int a = 0; a < qtyToSpawn; a++) {
            animator.SetTrigger("Attack");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy", transform.GetPositionCustomX(), 1f, null, 0.2f);

            // The check comes after the trigger and sound, so a death mid-launch still plays one
            // throw animation but spawns nothing more.
            if (GameManager.Instance.player.dead) break;

            // Unless onlySeeds is set, the first two throws are always enemies. Later throws are
            // enemies on a coin flip while fewer than maxEnemiesPerLaunch have been thrown,
            // otherwise seeds. For 6 throws at step 2 that gives two enemies, then at most one
            // more among the last four.
            if (!onlySeeds && (a < 2 || (UnityEngine.Random.Range(0,2) == 0 && qtyEnemies < maxEnemiesPerLaunch))) {
                qtyEnemies ++;

                StartCoroutine(SpawnEnemy());
            }

            else {
                StartCoroutine(SpawnSeed());
            }

            attacking = true;
            yield return new WaitForSeconds(.3f);
        }

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy_end", transform.GetPositionCustomX());

        animator.SetTrigger("ReturnAttack");

        // At step 2 starting from a counter of 0, the launches ending at 0 and 1 each chain
        // another launch, and the third, at 2, schedules the vines. The reset plus the increment
        // below leave the counter at 1, so from then on two launches precede each vine attack. At
        // other steps every launch is followed by vines.
        if (currentStep == 2 || currentStep == 3) {
            if (qtySpawnEnemiesInSequence < 2) {
                StartCoroutine(PrepareLaunchEnemies(1, qtySpawnSteps[currentStep]));

            }
            else {
                qtySpawnEnemiesInSequence = 0;
                StartCoroutine(PrepareLaunchVineSpikes(3, qtyVineSpikeSteps[currentStep]));
            }
        }

        else {
            qtySpawnEnemiesInSequence = 0;
            StartCoroutine(PrepareLaunchVineSpikes(3, qtyVineSpikeSteps[currentStep]));
        }

        qtySpawnEnemiesInSequence ++;
    }

    /// <summary>
    /// Throws one enemy onto a free landing tile. It picks the tile, faces the enemy toward the
    /// player, animates the arc with a growing shadow, then settles what happens on landing before
    /// the tile is appended to the list again.
    /// </summary>
    private IEnumerator SpawnEnemy() {
        yield return new WaitForSeconds(0.4f);

        // The 0.4 s wait and the 0.3 s spacing between throws make the coroutines take tiles from
        // the front one at a time, in throw order.
        int[] posIndexToSpawn = positionsToSpawn[0];

        positionsToSpawn.RemoveAt(0);

        int index = 0;

        // Occupied tiles are skipped unless they hold a Constants.DP object. Each skipped tile
        // goes back in its old place and the next candidate is taken from just past it, so the
        // list keeps its order. If the first two are occupied and the third free, the first two
        // stay at the front and the third is taken. At least one acceptable tile has to be in the
        // list.
        while (!LocationManager.Instance.AboveFloorIsEmpty(posIndexToSpawn) && LocationManager.Instance.GetAboveFloorId(posIndexToSpawn) != Constants.DP) {
            positionsToSpawn.Insert(index, posIndexToSpawn);
            index ++;

            posIndexToSpawn = positionsToSpawn[index];

            positionsToSpawn.RemoveAt(index);
        }

        Vector3 positionToMove = new Vector3(posIndexToSpawn[0] + .5f, -(posIndexToSpawn[1] - .5f));
        // The enemy faces the player along the axis with the larger gap, and along the vertical
        // axis on a tie. Rows grow downward, so a spawn below the player faces up. Spawn {2, 8}
        // with player {5, 9}: the column gap 3 beats the row gap 1 and the spawn is left of the
        // player, so it faces right.
        Vector2 faceDirection = Vector2.zero;

        // spawn face direction
        
        if (Mathf.Abs(posIndexToSpawn[0] - GameManager.Instance.player.currentPosIndex[0]) > Mathf.Abs(posIndexToSpawn[1] - GameManager.Instance.player.currentPosIndex[1])) {
            if (posIndexToSpawn[0] > GameManager.Instance.player.currentPosIndex[0]) {
                faceDirection = new Vector2(-1f, 0f);
            }

            else {
                faceDirection = new Vector2(1f, 0f);
            }
        }

        else {
            if (posIndexToSpawn[1] > GameManager.Instance.player.currentPosIndex[1]) {
                faceDirection = new Vector2(0f, 1f);
            }

            else {
                faceDirection = new Vector2(0f, -1f);
            }
        }

        // Launched from a point one unit right of and 2.3 units above the boss.
        Enemy enem = enemyToSpawn.Spawn<Transform>(
            LocationManager.Instance.currentStage.transform, 
            new Vector2(transform.localPosition.x + 1, transform.localPosition.y + 2.3f)
        ).GetComponent<Enemy>();
        // The fall lasts 0.06 s per unit of drop from the arc's peak, 6 units above the launch
        // point, to the landing tile. Launch y = -1 and landing row 8 (y = -7.5) give |-1 + 6 +
        // 7.5| × 0.06 = 0.75 s.
        float fallTime = Mathf.Abs(enem.transform.localPosition.y + 6 - positionToMove.y) * 0.06f;

        // Pooled instances can be thrown again, so each is listed only once.
        if (!spawnedEnemies.Contains(enem))
            spawnedEnemies.Add(enem);

        Extensions.Direction startDirection = Extensions.Direction.None;

        // Maps the unit facing vector to the start direction. Each branch above sets one of the
        // four, so None is not kept.
        if (faceDirection.x == 1f) {
            startDirection = Extensions.Direction.Right;
        } else if (faceDirection.x == -1f) {
            startDirection = Extensions.Direction.Left;
        } else if (faceDirection.y == 1f) {
            startDirection = Extensions.Direction.Up;
        } else if (faceDirection.y == -1f) {
            startDirection = Extensions.Direction.Down;
        }

        enem.GetComponent<EnemyShooter>().startDirection = startDirection;

        // isSpawning stays set for the whole flight. The enemy already holds the landing index but
        // is only written into the grid on landing.
        enem.isSpawning = true;

        enem.transform.SetScale(0.3f);

        enem.currentPosIndex = posIndexToSpawn;

        enem.gameObject.SetActive(true);

        // Shadow sits on the landing tile. From 0.1 s to 0.8 s it grows to 1.75 and fades to 0.8
        // while the object rises. During the fall it returns to scale 1 and full opacity, and it
        // is recycled when that fade completes.
        SpriteRenderer shad = shadowPrefab.Spawn<SpriteRenderer>(LocationManager.Instance.currentStage.transform, new Vector2(positionToMove.x, positionToMove.y + 0.1f));

        shad.SetAlpha(0f);
        shad.UpdateSpriteDepth(posIndexToSpawn[1], (int)ConstantsDepths.Enum.Shadows);

        shad.transform.SetScale(1f);

        shad.transform.DOScale(1f, fallTime).SetDelay(0.8f).SetEase(Ease.Linear);
        shad.transform.DOScale(1.75f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);

        shad.DOFade(0.8f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
        shad.DOFade(1f, fallTime).SetDelay(0.8f).SetEase(Ease.Linear).OnComplete(() =>
        {
            shad.Recycle();
        });

        // Rise over 0.4 s: up 6 units, to the boss's x plus 35 % of the gap between the launch x
        // and the landing x, growing to 1.5 × scale. After a 0.8 s delay it falls linearly onto
        // the tile and settles to scale 1.
        enem.transform.DOLocalMove(new Vector3(transform.localPosition.x + (positionToMove.x - enem.transform.localPosition.x) * 0.35f, enem.transform.localPosition.y + 6), 0.4f, false).SetEase(Ease.InQuad);
        enem.transform.DOScale(1.5f, 0.4f).SetEase(Ease.InQuad);

        enem.transform.DOLocalMove(positionToMove, fallTime, false).SetDelay(0.8f).SetEase(Ease.Linear);
        enem.transform.DOScale(1f, fallTime).SetDelay(0.8f).SetEase(Ease.OutBack);

        // Stopping 0.03 s before the fall ends lets the impact sound and particles lead the
        // landing. The further 0.03 s below brings the total to exactly 0.8 s plus fallTime.
        yield return new WaitForSeconds(0.8f + fallTime - 0.03f);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_throwEnemy_enemySpawn", enem.transform.GetLocalPositionCustomX());

        ParticleSystem part = particleImpact.Spawn<ParticleSystem>(LocationManager.Instance.currentStage.transform, positionToMove, particleImpact.transform.rotation);

        part.UpdateParticleDepth(posIndexToSpawn[1], (int)ConstantsDepths.Enum.Particles_Below_Characters);

        part.gameObject.SetActive(true);
        part.Play();

        yield return new WaitForSeconds(0.03f);

        enem.isSpawning = false;
        enem.startDelay = 0.4f;
        enem.WakeUp();

        // The landing outcome depends on what stands on the tile at touchdown, not at selection.
        bool moveAfterFall = false;
        string targetPosId = LocationManager.Instance.GetAboveFloorId(posIndexToSpawn);

        switch (targetPosId)
        {
            // A player on the tile takes one damage. When ReceiveAttack returns false, the enemy
            // is pushed one row up instead of sharing the tile.
            case Constants.P:

                moveAfterFall = !GameManager.Instance.player.ReceiveAttack(
                    Vector2.down,
                    1,
                    System.String.Format("Seed Shooter Fall")
                );

                break;

            case Constants.DP:

                LocationManager.Instance.GetAboveFloorTransform(posIndexToSpawn).GetComponent<DestructibleProp>().Hit(false, 0f);

                break;
        }

        // The push goes to the row above (y + 1 on screen) only when that tile is empty; otherwise
        // the enemy dies.
        if (moveAfterFall)
        {
            if (LocationManager.Instance.AboveFloorIsEmpty(new int[] { posIndexToSpawn[0], posIndexToSpawn[1] - 1 }))
            {
                posIndexToSpawn = new int[] { posIndexToSpawn[0], posIndexToSpawn[1] - 1 };
                enem.currentPosIndex = posIndexToSpawn;

                enem.spriteRenderer.UpdateSpriteDepth(posIndexToSpawn[1], (int)ConstantsDepths.Enum.Enemies);

                LocationManager.Instance.currentStage.SetAboveTile(Constants.E, enem.transform, posIndexToSpawn[0], posIndexToSpawn[1]);

                enem.transform.DOLocalMove(new Vector2(positionToMove.x, positionToMove.y + 1), 0.2f, false);
                enem.body.DOScale(1.1f, 0.2f).SetLoops(2, LoopType.Yoyo);
            }
            else
            {
                enem.Die();
            }
        }
        else
        {
            // Without a push, an enemy already on the tile is killed and the new one takes the
            // tile. After a Constants.DP hit the tile is also registered to the new enemy.
            if (targetPosId == Constants.E)
                LocationManager.Instance.GetAboveFloorTransform(posIndexToSpawn).GetComponent<Enemy>().Die();

            LocationManager.Instance.currentStage.SetAboveTile(Constants.E, enem.transform, posIndexToSpawn[0], posIndexToSpawn[1]);
        }

        // The final tile is appended for later throws; after a push, that is the tile above.
        positionsToSpawn.Add(posIndexToSpawn);

        yield return new WaitForSeconds(1.3f);

        // The impact particle is returned to its pool 1.3 s after landing.
        part.Recycle();
    }

    /// <summary>
    /// Uses the same tile selection and arc as SpawnEnemy, but the seed never occupies the tile. It
    /// only affects whatever is standing there when it lands.
    /// </summary>
    private IEnumerator SpawnSeed() {
        yield return new WaitForSeconds(0.4f);

        int[] posIndexToSpawn = positionsToSpawn[0];

        positionsToSpawn.RemoveAt(0);

        int index = 0;

        while (!LocationManager.Instance.AboveFloorIsEmpty(posIndexToSpawn) && LocationManager.Instance.GetAboveFloorId(posIndexToSpawn) != Constants.DP) {
            positionsToSpawn.Insert(index, posIndexToSpawn);
            index ++;

            posIndexToSpawn = positionsToSpawn[index];

            positionsToSpawn.RemoveAt(index);
        }

        Vector3 positionToMove = new Vector3(posIndexToSpawn[0] + .5f, -(posIndexToSpawn[1] - .5f));
        Vector2 faceDirection = Vector2.zero;

        // spawn face direction
        
        if (Mathf.Abs(posIndexToSpawn[0] - GameManager.Instance.player.currentPosIndex[0]) > Mathf.Abs(posIndexToSpawn[1] - GameManager.Instance.player.currentPosIndex[1])) {
            if (posIndexToSpawn[0] > GameManager.Instance.player.currentPosIndex[0]) {
                faceDirection = new Vector2(-1f, 0f);
            }

            else {
                faceDirection = new Vector2(1f, 0f);
            }
        }

        else {
            if (posIndexToSpawn[1] > GameManager.Instance.player.currentPosIndex[1]) {
                faceDirection = new Vector2(0f, 1f);
            }

            else {
                faceDirection = new Vector2(0f, -1f);
            }
        }

        Transform seed = seedToSpawn.Spawn<Transform>(
            LocationManager.Instance.currentStage.transform, 
            new Vector2(transform.localPosition.x + 1, transform.localPosition.y + 2.3f)
        );

        float fallTime = Mathf.Abs(seed.transform.localPosition.y + 6 - positionToMove.y) * 0.06f;

        seed.gameObject.SetActive(true);

        seed.transform.SetScale(0.3f);

        SpriteRenderer shad = shadowPrefab.Spawn<SpriteRenderer>(LocationManager.Instance.currentStage.transform, new Vector2(positionToMove.x, positionToMove.y + 0.1f));

        shad.SetAlpha(0f);
        shad.transform.SetScale(1f);

        shad.transform.DOScale(1f, fallTime).SetDelay(0.8f).SetEase(Ease.Linear);
        shad.transform.DOScale(1.75f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);

        shad.DOFade(0.8f, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
        shad.DOFade(1f, fallTime).SetDelay(0.8f).SetEase(Ease.Linear).OnComplete(() =>
        {
            shad.Recycle();
        });

        seed.DOLocalMove(new Vector3(transform.localPosition.x + (positionToMove.x - seed.transform.localPosition.x) * 0.35f, seed.transform.localPosition.y + 6), 0.4f, false).SetEase(Ease.InQuad);
        seed.DOScale(1.5f, 0.4f).SetEase(Ease.InQuad);

        seed.DOLocalMove(positionToMove, fallTime, false).SetDelay(0.8f).SetEase(Ease.Linear);
        // The seed returns to its pool when its landing scale tween ends.
        seed.DOScale(1f, fallTime).SetDelay(0.8f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            seed.Recycle();
        });

        // No 0.03 s lead here, so the burst plays once the seed has landed.
        yield return new WaitForSeconds(0.8f + fallTime);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_seed_destroy", positionToMove);

        ParticleSystem part = particleSeed.Spawn<ParticleSystem>(LocationManager.Instance.currentStage.transform, positionToMove, particleSeed.transform.rotation);

        part.UpdateParticleAndChildrenDepth(posIndexToSpawn[1], (int)ConstantsDepths.Enum.Particles_Below_Characters);
        
        part.gameObject.SetActive(true);
        part.Play();

        // A player on the tile takes one damage and a Constants.DP object is hit. Any other
        // occupant is left alone.
        switch (LocationManager.Instance.GetAboveFloorId(posIndexToSpawn)) {
            case Constants.P :
                GameManager.Instance.player.ReceiveAttack(Vector2.down, 1, "Forest Boss Seed Fall");
                break;

            case Constants.DP :
                LocationManager.Instance.GetAboveFloorTransform(posIndexToSpawn).GetComponent<DestructibleProp>().Hit(false, 0f);
                break;
        }

        positionsToSpawn.Add(posIndexToSpawn);

        yield return new WaitForSeconds(1.3f);

        part.Recycle();
    }

    // DAMAGE

    public override void OnReceiveDamage() {
        // reset down pos timeout

        if (isSleeping) {
            // While the weak spot is open, a hit cuts the remaining window to 0.4 s by replacing
            // the pending DisableWeakSpot.
            CancelInvoke("DisableWeakSpot");

            Invoke("DisableWeakSpot", 0.4f);
        }
    }

    // CALLED INSIDE SPIKE ATTACK START

    private void EnableWeakSpot() {
        // SOUND

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_vulnerable_loop", transform.GetPositionCustomX());

        // TOGGLE FIRST STEP

        isSleeping = true;

        invulnerable = false;

        // Closes again after 5.5 s unless OnReceiveDamage reschedules the close sooner.
        Invoke("DisableWeakSpot", timeToDisableWeakSpot);
    }

    /// <summary>
    /// Closes the weak spot, fades its loop sound and restarts the throw phase. At step 2 the next
    /// launch is 20 seed-only throws; at other steps it uses the step's usual count.
    /// </summary>
    private void DisableWeakSpot() {
        MasterAudio.FadeSoundGroupToVolume("enemy_forestBoss_vulnerable_loop", 0f, 0.5f);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_returnAttack", transform.GetPositionCustomX());

        // ANIMATION

        animator.SetTrigger("ReturnAttack2");

        // TOGGLE FIRST STEP

        isSleeping = false;

        invulnerable = true;

        // starts new plan

        if (currentStep == 2) {
            StartCoroutine(PrepareLaunchEnemies(1, 20, true));
        } else {
            StartCoroutine(PrepareLaunchEnemies(1, qtySpawnSteps[currentStep]));
        }
    }

    // RECEIVE ATTACK

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false) {
        // A hit counts only while the weak spot is open and the player's attack lands exactly on
        // weakSpotPosIndex. Anything else plays the invulnerable sound and returns false.
        if (!invulnerable &&
            weakSpotPosIndex.SequenceEqual(GameManager.Instance.player.GetAttackIndexPosition())
        ) {
            // Set at once so further hits in the same window are rejected until the next weak spot
            // opens.
            invulnerable = true;

            // ANIMATE NUMBERS IN UI

            if (isCritical && hp >= 2) {
                // Checked before damage is subtracted.
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomXY(1, 1.2f));
            }

            // Each point of damage moves the fight one step forward. This happens before
            // OnReceiveDamage, so the following DisableWeakSpot already uses the new step's
            // counts.
            currentStep += damage;

            // hp never drops below 0.
            hp = Mathf.Clamp(hp-damage, 0, 999);

            // SFX
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_damage", transform.GetPositionCustomX());

            // ANIMATION

            animator.SetTrigger("Hit");
            
            // CHECK DIE OR NOT

            ScreenManager.Instance.screenIngame.bossHealthBar.UpdateHp(hp, maxHp);

            // On a killing hit OnReceiveDamage is skipped, so no new close is scheduled.
            if (hp <= 0) {
                Die();
            }

            else {
                OnReceiveDamage();
            }

            // ANIMATION

            body.DOScale(new Vector2(.8f, 1.1f), .1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            // The body recoils 0.35 units along the hit direction and back.
            body.DOLocalMove(body.localPosition + dir * .35f, .15f).SetLoops(2, LoopType.Yoyo);

            // camera shake

            CameraController.Shake(.08f, 2.5f, 0f);

            return true;
        }

        else {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_hit_invulnerable", transform.GetPositionCustomX());
        }

        return false;
    }

    // DIE

    public override void OnDie() {
        // Stops the loop sound, kills every thrown enemy, and cancels the pending close and all
        // running coroutines so no further phase is scheduled. It then starts the death sequence.
        MasterAudio.StopAllOfSound("enemy_forestBoss_vulnerable_loop");

        for (int a = 0; a < spawnedEnemies.Count; a++) {
            spawnedEnemies[a].Die();
        }

        CancelInvoke("DisableWeakSpot");
        // Has to come before DieAnimation starts, or that coroutine would be stopped as well.
        StopAllCoroutines();

        StartCoroutine(DieAnimation());

        LocationManager.Instance.currentStage.currentQtyEnemies = 1;

        MasterAudio.FadePlaylistToVolume(0f, 1.7f);
    }

    // DIE ANIMATION

    private IEnumerator DieAnimation() {
        // From the start of the 0.1 s white flash, particles stop at 3.5 s, the trophy appears at
        // 7.0 s and control returns at 8.5 s. The three trophy sounds are delayed 4.66, 6.5 and
        // 6.75 s after the flash.
        InputManager.Instance.StopPlayerMovement();

        ScreenManager.Instance.FadeInScreenToWhite(.1f, 0f, false);

        yield return new WaitForSeconds(.1f);

        ScreenManager.Instance.screenIngame.HideBossBar();

        // SFX

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_die", transform.GetPositionCustomX());

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_morphToTrophy", transform.GetPositionCustomX(), 1, null, 4.66f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_fall", transform.GetPositionCustomX(), 1, null, 6.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_step", transform.GetPositionCustomX(), 1, null, 6.75f);

        animator.SetTrigger("Die");
        animatorShadowDie.SetTrigger("Die");

        particleDying.Play();

        // The player is placed two rows below the trophy tile, which is one column right of the
        // boss's index.
        GameManager.Instance.player.SetPosition(
            transform.GetLocalPositionCustomXY(x: -2), new int[] { currentPosIndex[0]+1, currentPosIndex[1] + 2 }
        );

        ScreenManager.Instance.FadeOutScreen(0.2f, 0f);

        yield return new WaitForSeconds(3.4f);

        particleDying.Stop();

        yield return new WaitForSeconds(3.5f);

        ItemDrop itemTrophy = Instantiate(prefabItemTrophy, LocationManager.Instance.currentLocation.tilemapObjectsAbove.transform);

        itemTrophy.gameObject.SetActive(true);

        itemTrophy.transform.localPosition = transform.GetLocalPositionCustomXY(1f, 0f);
        itemTrophy.Set(new int[] { currentPosIndex[0]+1, currentPosIndex[1]});

        // The trophy is registered as an item on the weak spot's tile so the grid can find it.
        LocationManager.Instance.AddItem(new int[] { currentPosIndex[0]+1, currentPosIndex[1] }, itemTrophy.transform);

		// Boss, shadow and trophy-sprite visuals are switched off now that the dropped trophy
		// stands in their place.
		animatorShadowDie.enabled = false;
		animator.enabled = false;
		spriteShadow.enabled = false;
        spriteTrophy.enabled = false;

        yield return new WaitForSeconds(1.5f);

        // Input and player movement come back 1.5 s after the trophy appears.
        InputManager.Instance.detectionEnabled = true;
        GameManager.Instance.player.MoveAgain();
    }
}
