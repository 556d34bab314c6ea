/*
 * Runs a grid-based boss fight in repeating cycles. Jump hops toward the player's cell several
 * times, crushing what it lands on and firing four projectiles each landing. AttackRotate then
 * warns, summons enemies through SummonEnemies, AnimateSummon and EndSummon, and hits everything
 * within range 2. EndAttack opens a vulnerable window, and AdvanceStep loads harder values from
 * stepValues and restarts the jumps. ReceiveAttack shortens that window on a hit, and OnDie stops
 * every cycle and runs DieAnimation, which leaves a trophy item on the boss's cell.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;

public class BossToy : Boss
{
    public Animator animatorShadowDie;
    /// <summary>
    /// Replaced from stepValues in SetCurrentStepValues, so the Inspector value is overwritten when
    /// the fight starts.
    /// </summary>
    public int qtyJumps;
    /// <summary>
    /// Counts landings in the current jump series; reset to 0 once the series is done, before
    /// AttackRotate.
    /// </summary>
    private int currentJumpCount;

    public float timePreparingJump = 1f;

    public float jumpTime = 1f;

    /// <summary>
    /// Seconds EndAttack leaves the boss vulnerable before AdvanceStep runs if no hit lands.
    /// </summary>
    public float timeVulnerable = 3f;

    public Enemy enemyToSpawn;
    public Enemy enemyToSpawn2;
    public int qtyEnemiesToSummon = 2;
    /// <summary>
    /// Cap on enemies added to the stage since Play, not on the stage total.
    /// </summary>
    public int maximumSpawnedEnemies = 8;

    /// <summary>
    /// Stage enemy count snapshot taken in Play, subtracted in SummonEnemies so pre-existing
    /// enemies don't count toward the cap.
    /// </summary>
    private int qtyEnemiesInStageWhenStarted;

    private List<Enemy> spawnedEnemies = new List<Enemy>();
    private bool droping;

    /// <summary>
    /// Indexed by maxHp - hp: at full health entry 0 gives 1.0 s preparation, 3 jumps, 2 summons
    /// and a 1.5 s pre-attack delay; after two hits entry 2 gives 0.3 s, 6 jumps and 4 summons.
    /// </summary>
    private StepValue[] stepValues = new StepValue[] {
        new StepValue(1.0f,3,2,1.5f),
        new StepValue(0.5f,4,3,1.5f),
        new StepValue(0.3f,6,4,1.0f),
        new StepValue(0.2f,7,4,1.0f),
        new StepValue(0.3f,7,4,1.0f)
    };
    public float delayPreAttack = 2f;

    //attack rotate
    public Transform seedToSpawn;
    public Transform floorSpike;
    public ParticleSystem particleSeed;
    public ParticleSystem particleImpact;
    public ParticleSystem particleDying;
    public SpriteRenderer spriteTrophy;
    public ItemDrop prefabItemTrophy;
    public SpriteRenderer spriteAttackIndicator;
    public Projectile projectile;

    /// <summary>
    /// Kept so ReceiveAttack can stop the vulnerable timer and start AdvanceStep itself instead.
    /// </summary>
    Coroutine routineEndAttack;

    struct Patterns {
        public List<int[]> positions;

        public Patterns(List<int[]> positions) {
            this.positions = positions;
        }
    }

    /// <summary>
    /// One difficulty step: preparation time, jumps per series, enemies per summon and delay before
    /// the attack.
    /// </summary>
    public struct StepValue {
        public float timePreparingJump;
        public int qtyJumps;
        public int qtyEnemiesToSummon;
        public float delayPreAttack;

        public StepValue(float timePreparingJump, int qtyJumps, int qtyEnemiesToSummon, float delayPreAttack) {
            this.timePreparingJump = timePreparingJump;
            this.qtyJumps = qtyJumps;
            this.qtyEnemiesToSummon = qtyEnemiesToSummon;
            this.delayPreAttack = delayPreAttack;
        }
    }

    /// <summary>
    /// Candidate summon cells, filled once in Play and temporarily shrunk while a summon is in
    /// flight.
    /// </summary>
    private List<int[]> positionsAvailableToSpawn = new List<int[]>();

    public override void Start() {
        base.Start();

        particleDying.UpdateParticleDepth(currentPosIndex[1], 4);

        bodyStartPosition = body.localPosition;

        // The boss starts untouchable; only EndAttack clears this.
        invulnerable = true;
    }

    public override void WakeUp() {
        Play();
    }

    private void Play() {
        // Column 0 is skipped; every other cell counts if nothing stands above the floor and its
        // floor id is not "DO".
        for (int x = 1; x < LocationManager.Instance.currentStage.Width; x++) {
            for (int y = 0; y < LocationManager.Instance.currentStage.Height; y++) {
                int[] pos = new int[] { x, y };

                if (LocationManager.Instance.AboveFloorIsTotallyEmpty(pos) && LocationManager.Instance.GetFloorId(pos) != "DO") {
                    positionsAvailableToSpawn.Add(pos);
                }
            }
        }

        qtyEnemiesInStageWhenStarted = LocationManager.Instance.currentStage.currentQtyEnemies;

        // Loads step 0 at full health before the first jump.
        SetCurrentStepValues();

        animator.SetTrigger("Hide");

        StartCoroutine(Jump());
    }

    /// <summary>
    /// One hop of a jump series; each landing either starts a new Jump coroutine or moves on to
    /// AttackRotate, so only one of these runs at a time.
    /// </summary>
    IEnumerator Jump() {
        yield return new WaitForSeconds(0.5f);

        int[] targetPosIndex = GameManager.Instance.player.currentPosIndex;

        Vector2 jumpDirection = new Vector2(Mathf.Clamp(targetPosIndex[0] - currentPosIndex[0], -1, 1), Mathf.Clamp(currentPosIndex[1] - targetPosIndex[1], -1, 1));

        //prepare to jump
        body.DOScale(new Vector3(1.3f, 0.7f), timePreparingJump);

        // The clip name carries the preparation time in milliseconds, e.g. 1.0 s gives the suffix
        // "1000ms".
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump_pre_" + (timePreparingJump * 1000f).ToString() + "ms", transform.position);

        yield return new WaitForSeconds(timePreparingJump);

        // The boss leaves the grid while airborne so nothing treats its old cell as occupied.
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "BO");
        
        //update target position
        targetPosIndex = GameManager.Instance.player.currentPosIndex;

        // The target is read again after the wind-up, so the boss lands where the player stands
        // now. Grid y grows downward, so rows are subtracted the other way round: from [3,2] to a
        // player at [5,4] the direction is (1,-1) and the move is (+2,-2).
        jumpDirection = new Vector2(Mathf.Clamp(targetPosIndex[0] - currentPosIndex[0], -1, 1), Mathf.Clamp(currentPosIndex[1] - targetPosIndex[1], -1, 1));

        // World target is the current local position moved by the full cell offset, not by the
        // clamped direction.
        Vector2 targetPosition = new Vector2(transform.localPosition.x + (targetPosIndex[0] - currentPosIndex[0]), transform.localPosition.y + (currentPosIndex[1] - targetPosIndex[1]));

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump", transform.position);

        animator.SetTrigger("Jump");
        
        //body scale up => body scale down => trigger other animations
        body.DOScale(new Vector3(0.8f, 1.2f), 0.1f);

        // Passes 30 instead of a row while airborne; the landing code passes the real row again.
        spriteRenderer.UpdateSpriteDepth(30, 1);

        // Moving to a higher row index arcs 2.5 high instead of 2.0; the second tween starts
        // halfway to bring the body back down.
        body.DOLocalMoveY(body.transform.localPosition.y + (jumpDirection.y < 0f ? 2.5f : 2.0f), jumpTime * 0.5f).SetEase(Ease.OutExpo);

        body.DOLocalMoveY(body.transform.localPosition.y, jumpTime * 0.5f).SetEase(Ease.InQuad).SetDelay(jumpTime * 0.5f);

        transform.DOLocalMove(targetPosition, jumpTime).SetEase(Ease.Linear);
        
        //wait till jump end
        yield return new WaitForSeconds(jumpTime);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_step", transform.position);

        animator.SetTrigger("Fall");

        body.DOScale(new Vector3(1.3f, 0.7f), 0.2f);
        body.DOScale(Vector2.one, 0.2f).SetDelay(0.2f);

        // Adopts the player's array itself as the new position.
        currentPosIndex = targetPosIndex;

        // Fires on every landing, before the occupant check.
        ShootProjectiles();

        //if targetposition is reached by an Item
        if(LocationManager.Instance.AboveFloorIsTotallyEmpty(currentPosIndex)) {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
        } else {
            TileInfo.Data tileChecked = LocationManager.Instance.GetAboveFloorTileData(currentPosIndex);

            switch(tileChecked.id) {
                //damage player
                case "P":
                    // Knockback prefers the horizontal part of the jump; vertical is used only for
                    // a purely vertical jump.
                    Vector2 playerReceiveDirection = new Vector2(jumpDirection.x, jumpDirection.x == 0f ? jumpDirection.y : 0f);

                    // Checks the cell beyond the player in the knockback direction, with the row
                    // sign flipped as above.
                    bool hasEmptyTileNeighborhood = LocationManager.Instance.AboveFloorIsEmpty(new int[] { currentPosIndex[0] + (int)playerReceiveDirection.x, currentPosIndex[1] - (int)playerReceiveDirection.y });

                    if(hasEmptyTileNeighborhood) {
                        if(!GameManager.Instance.player.ReceiveAttack(playerReceiveDirection)) {
                        }

                    } else {
                        // With the push cell blocked, a horizontal or vertical neighbour is chosen
                        // instead, allowing cells holding "E" or "DP"; an enemy there is killed
                        // and the player pushed onto it.
                        int[] selectedDirection = LocationManager.Instance.GetHorizontalAndVerticalNeighborhoodAboveEmptyTile(currentPosIndex, new List<string>() { "E", "DP" });

                        TileInfo.Data emptyTile = LocationManager.Instance.GetAboveFloorTileData(selectedDirection);

                        playerReceiveDirection = new Vector2(selectedDirection[0] - currentPosIndex[0], currentPosIndex[1] - selectedDirection[1]);

                        switch(emptyTile.id) {
                            //kill enemy
                            case "E":
                                emptyTile.transform.GetComponent<Enemy>().Die();
                                break;
                        }

                        if(!GameManager.Instance.player.ReceiveAttack(playerReceiveDirection)) {
                        }
                    }

                    break;

                //kill enemy
                case "E":
                    tileChecked.transform.GetComponent<Enemy>().Die();
                    break;
                //break destructible prop
                case "DP":
                    tileChecked.transform.GetComponent<DestructibleProp>().Hit();
                    break;
            }
        }

        yield return new WaitForEndOfFrame();

        //Analisar se encontrar o player
        spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);

        // If the player still shares the boss's cell after this frame, the boss hops off to a free
        // neighbour in a short fixed 0.6 s jump.
        if(currentPosIndex.SequenceEqual(GameManager.Instance.player.currentPosIndex)) {
            int[] targetEmptyTilePosIndex = LocationManager.Instance.GetHorizontalAndVerticalNeighborhoodAboveEmptyTile(currentPosIndex, new List<string>() { "E", "DP" });
            TileInfo.Data targetEmptyTile = LocationManager.Instance.GetAboveFloorTileData(targetEmptyTilePosIndex);

            targetPosIndex = targetEmptyTilePosIndex;
            jumpDirection = new Vector2(Mathf.Clamp(targetPosIndex[0] - currentPosIndex[0], -1, 1), Mathf.Clamp(currentPosIndex[1] - targetPosIndex[1], -1, 1));

            //Reverte o movimento
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump_pre", transform.position);
            body.DOScale(new Vector3(1.3f, 0.7f), 0.2f);

            yield return new WaitForSeconds(0.2f);

            LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "BO");

            targetPosition = new Vector2(transform.localPosition.x + (targetPosIndex[0] - currentPosIndex[0]), transform.localPosition.y + (currentPosIndex[1] - targetPosIndex[1]));

            spriteRenderer.flipX = jumpDirection.x < 0f;

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump", transform.position);

            animator.SetTrigger("Jump");
            body.DOScale(new Vector3(0.8f, 1.2f), 0.1f);
            body.DOLocalMoveY(body.transform.localPosition.y + (jumpDirection.y < 0f ? 2.5f : 2.0f), 0.3f).SetEase(Ease.OutExpo);
            body.DOLocalMoveY(body.transform.localPosition.y, 0.3f).SetEase(Ease.InQuad).SetDelay(0.3f);
            transform.DOLocalMove(targetPosition, 0.6f).SetEase(Ease.Linear);


            //wait till jump end
            yield return new WaitForSeconds(0.6f);

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_step", transform.position);

            animator.SetTrigger("Fall");

            yield return new WaitForSeconds(0.08F);

            body.DOScale(new Vector3(1.3f, 0.7f), 0.2f);
            body.DOScale(Vector2.one, 0.2f).SetDelay(0.2f);

            // The boss only reaches the grid again here, after the escape hop, and crushes or hits
            // what sits on the new cell.
            currentPosIndex = targetPosIndex;
            
            //if targetposition is reached by an Item
            targetEmptyTile = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);

            switch(targetEmptyTile.id) {
                case "E":
                    targetEmptyTile.transform.GetComponent<Enemy>().Die();
                    break;
                case "DP":
                    targetEmptyTile.transform.GetComponent<DestructibleProp>().Hit();
                    break;
            }

            LocationManager.Instance.PutObjectOnPosition(currentPosIndex, "BO", transform);

            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
        } else {
            LocationManager.Instance.PutObjectOnPosition(currentPosIndex, "BO", transform);   
        }
        
        // The sequence pauses while the player is dead and resumes when the player is alive again.
        while(GameManager.Instance.player.dead) {
            yield return new WaitForSeconds(1f);
        }

        currentJumpCount++;

        // E.g. with qtyJumps 3, landings 1 and 2 start another Jump and landing 3 leads to the
        // attack after delayPreAttack.
        if(currentJumpCount < qtyJumps) {
            StartCoroutine(Jump());
        } else {
            yield return new WaitForSeconds(delayPreAttack); 

            currentJumpCount = 0;

            StartCoroutine(AttackRotate());
        }
    }

    IEnumerator AttackRotate() {
        while(GameManager.Instance.player.dead) {
            yield return new WaitForSeconds(1f);
        }

        //Attack
        body.DOScale(new Vector3(1.1f, 0.9f), 0.1f).SetLoops(10, LoopType.Yoyo).SetEase(Ease.InOutBounce);

        // The squash loop (10 × 0.1 s) and the indicator blink (4 × 0.2 s) both fit inside the 1 s
        // warning below.
        balloonExclamation.SetTrigger("Show");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_attack_alert", transform.position);

        spriteAttackIndicator.enabled = true;
        spriteAttackIndicator.transform.SetScale(0f);
        spriteAttackIndicator.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
        spriteAttackIndicator.DOFade(1f, 0.2f).SetLoops(4, LoopType.Yoyo).OnComplete(() => {
            spriteAttackIndicator.enabled = false;
        });

        yield return new WaitForSeconds(1f);

        balloonExclamation.SetTrigger("Hide");

        // Summoning runs in parallel with the attack animation.
        StartCoroutine(SummonEnemies(0f));

        animator.SetTrigger("Attack");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_attack", transform.position);
        // Waits for the strike point of the attack animation before damage is applied.
        yield return new WaitForSeconds(0.55f);
        
        // Counts tiles visited, giving each prop a growing second Hit argument: the fifth tile
        // gets 0.12.
        int qty = 0;

        //damages player and destructible props on neighborhood
        foreach(TileInfo.Data tileData in LocationManager.Instance.GetNeighborhoodAboveTiles(currentPosIndex, 2)) {
            switch(tileData.id) {
                case "P":
                    Vector2 _direction = new Vector2(Mathf.Clamp(GameManager.Instance.player.currentPosIndex[0] - currentPosIndex[0], -1, 1), Mathf.Clamp(currentPosIndex[1] - GameManager.Instance.player.currentPosIndex[1], -1, 1));

                    // Diagonal hits are reduced to their horizontal part, so knockback is never
                    // diagonal.
                    if(_direction.x != 0 && _direction.y != 0) {
                        _direction = new Vector2(_direction.x, 0);
                    }

                    GameManager.Instance.player.ReceiveAttack(_direction, 1, "Toy Boss");

                    break;

                case "DP":
                    tileData.transform.GetComponent<DestructibleProp>().Hit(false, qty * 0.03f);
                    break;
            }

            qty++;
        }
        
        yield return new WaitForSeconds(0.3f);

        // Stored so ReceiveAttack can cancel this routine before its timer ends.
        routineEndAttack = StartCoroutine(EndAttack());
    }
    
    IEnumerator EndAttack() {
        invulnerable = false;
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_vulnerable_loop", transform.position);
        // If no hit lands in this window, AdvanceStep runs anyway and the values are re-read for
        // the same hp.
        yield return new WaitForSeconds(timeVulnerable);
        StartCoroutine(AdvanceStep());
    }

    IEnumerator AdvanceStep(float delay = 0f) {
        if(dead) {
            yield return null;
        }

        yield return new WaitForSeconds(delay);

        MasterAudio.FadeOutAllOfSound("enemy_toyBoss_vulnerable_loop", 0.25f);

        animator.SetTrigger("EndVulnerable");

        // Re-reads stepValues for the current hp, so each lost point selects the next, harder
        // entry.
        SetCurrentStepValues();

        invulnerable = true;

        while(GameManager.Instance.player.dead) {
            yield return new WaitForSeconds(1f);
        }

        StartCoroutine(Jump());
    }

    private void SetCurrentStepValues() {
        // Index is damage taken, e.g. maxHp 5 and hp 3 selects entry 2.
        StepValue stepTarget = stepValues[maxHp - hp];

        qtyJumps = stepTarget.qtyJumps;
        qtyEnemiesToSummon = stepTarget.qtyEnemiesToSummon;
        timePreparingJump = stepTarget.timePreparingJump;
        delayPreAttack = stepTarget.delayPreAttack;
    }

    //chamar após a boss landing

    IEnumerator SummonEnemies(float delay) {
        // delay is 0 from AttackRotate.
        yield return new WaitForSeconds(delay);
        
        List<int[]> spawnedIndexes = new List<int[]>();

        // E.g. 10 enemies at start and 14 now gives 4, compared against maximumSpawnedEnemies.
        int currentQtyEnemies = LocationManager.Instance.currentStage.currentQtyEnemies - qtyEnemiesInStageWhenStarted;

        // The boss's own cell is taken out of the pool for this summon and noted so it is put back
        // later.
        if(positionsAvailableToSpawn.RemoveAll((pos) => { return pos.SequenceEqual(currentPosIndex); }) > 0) {
            spawnedIndexes.Add(currentPosIndex);
        }

        if(positionsAvailableToSpawn.Count > 0) {
            for(int i = 0; i < qtyEnemiesToSummon; i++) {
                // Stops early once the cap is reached, so fewer than qtyEnemiesToSummon may
                // appear.
                if(currentQtyEnemies >= maximumSpawnedEnemies) {
                    break;
                }

                currentQtyEnemies++;

                // Each chosen cell leaves the pool, so enemies from one summon never share a
                // target.
                int sortedIndexPos = Random.Range(0, positionsAvailableToSpawn.Count);

                int[] posIndexToSpawn = positionsAvailableToSpawn[sortedIndexPos];

                spawnedIndexes.Add(posIndexToSpawn);

                positionsAvailableToSpawn.RemoveAt(sortedIndexPos);

                // Picks either prefab with equal chance, spawned at the boss with a y offset of
                // 0.5 under the stage's object layer.
                Enemy enemy = (Random.Range(0, 2) == 0 ? enemyToSpawn : enemyToSpawn2).Spawn(LocationManager.Instance.currentStage.tilemapObjectsAbove.transform, transform.GetLocalPositionCustomY(0.5f));
                enemy.body.localScale = new Vector3(0.3f, 0.5f, 1f);
                enemy.gameObject.SetActive(true);

                enemy.spriteRenderer.UpdateSpriteDepth(30, 1);

                enemy.currentPosIndex = posIndexToSpawn;

                // Row difference is flipped so positive y means up on screen; enemies flying left
                // are mirrored.
                Vector2Int spawnDirection = new Vector2Int(posIndexToSpawn[0] - currentPosIndex[0], currentPosIndex[1] - posIndexToSpawn[1]);

                if(spawnDirection.x < 0) {
                    enemy.spriteRenderer.flipX = true;
                }

                AnimateSummon(enemy, new Vector2(transform.localPosition.x + (posIndexToSpawn[0] - currentPosIndex[0]), transform.localPosition.y + (currentPosIndex[1] - posIndexToSpawn[1])), spawnDirection);

                yield return new WaitForSeconds(0.025f);
            }
        }

        // Cells go back to the pool 1 s after the last spawn, when the last 1 s flight has ended.
        yield return new WaitForSeconds(1f);

        for(int j = 0; j < spawnedIndexes.Count; j++) {
            positionsAvailableToSpawn.Add(spawnedIndexes[j]);
        }
    }

    /// <summary>
    /// Flies a summoned enemy in a 1 s arc to its cell, squashing it on landing at 1.0–1.1 s, and
    /// calls EndSummon when the move ends.
    /// </summary>
    public void AnimateSummon(Enemy enemy, Vector2 targetPosition, Vector2 spawnDirection) {
        droping = true;

        enemy.body.DOScale(new Vector2(0.6f, 1.2f), 0.3f).SetEase(Ease.InQuad);
        enemy.body.DOScale(1f, 0.2f).SetDelay(0.3f).SetEase(Ease.OutQuad);

        // Arc is 1.5 high toward higher row indices, otherwise 1.0.
        enemy.body.DOLocalMoveY(enemy.body.transform.localPosition.y + (spawnDirection.y < 0f ? 1.5f : 1.0f), 1f).SetEase(Ease.OutExpo);
        enemy.body.DOLocalMoveY(enemy.body.transform.localPosition.y, 0.5f).SetEase(Ease.InQuad).SetDelay(0.5f);

        enemy.transform.DOLocalMove(targetPosition, 1f).SetEase(Ease.Linear).OnComplete(() => EndSummon(enemy));
        enemy.body.DOScale(new Vector3(1.3f, 0.7f), 0.1f).SetDelay(1f);
        enemy.body.DOScale(Vector2.one, 0.1f).SetDelay(1.1f);

    }

    /// <summary>
    /// Decides whether a landed summon joins the stage. An empty cell or a prop keeps it (the prop
    /// is hit); a player there takes a hit and the enemy is removed, as for any other occupant.
    /// </summary>
    private void EndSummon(Enemy enemy) {
        bool canStay = false;

        // Enemies still flying when the boss dies are not yet in the stage list OnDie clears, so
        // this check removes them.
        if(!dead) {
            if(LocationManager.Instance.AboveFloorIsTotallyEmpty(enemy.currentPosIndex)) {
                canStay = true;
            } else {
                switch(LocationManager.Instance.GetAboveFloorId(enemy.currentPosIndex)) {
                    case "P":
                        GameManager.Instance.player.ReceiveAttack(Vector2.zero);
                        break;
                    case "DP":
                        LocationManager.Instance.GetAboveFloorTransform(enemy.currentPosIndex).GetComponent<DestructibleProp>().Hit();
                        canStay = true;
                        break;
                }
            }
        }
        
        // Registering here raises currentQtyEnemies, which the summon cap reads next time.
        if(canStay) {
            LocationManager.Instance.currentStage.enemies.Add(enemy);
            LocationManager.Instance.currentStage.currentQtyEnemies++;

            LocationManager.Instance.PutObjectOnPosition(enemy.currentPosIndex, "E", enemy.transform);
            enemy.spriteRenderer.UpdateSpriteDepth(enemy.currentPosIndex[1], 3);
            enemy.shadowTransform.SetParent(enemy.body);

            enemy.WakeUp();
        } else {
            enemy.dead = true;
            enemy.OnDie();
        }
    }

    /// <summary>
    /// Casts 0 through 3 to Extensions.Direction and spawns one projectile each, passing 0.5 for
    /// horizontal ones and 0.3 otherwise.
    /// </summary>
    void ShootProjectiles() {
        for(int i = 0; i < 4; i++) {
            Projectile _projectile = projectile.Spawn(LocationManager.Instance.currentStage.transform, transform.localPosition).GetComponent<Projectile>();
            _projectile.gameObject.SetActive(true);
            _projectile.Set(currentPosIndex, ((Extensions.Direction)i).ToVector2(), ((Extensions.Direction)i).IsHorizontal() ? 0.5f : 0.3f);
        }
    }

    public override void OnReceiveDamage() {

    }
    
    /// <summary>
    /// Returns true only when damage is applied, which can happen once per vulnerable window.
    /// </summary>
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false) {
        if(!invulnerable) {
            // Set first so further hits in the same window only play the invulnerable sound.
            invulnerable = true;

            // The critical popup needs at least 2 hp before damage.
            if(isCritical && hp >= 2) {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1.2f));
            }

            // hp is clamped to 0..999, so overkill damage stops at 0.
            this.hp = Mathf.Clamp(this.hp - damage, 0, 999);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_damage", transform.position);
            animator.SetTrigger("Hit");

            ScreenManager.Instance.screenIngame.bossHealthBar.UpdateHp(hp, maxHp);

            // Stops the vulnerable timer so the hit, not the timeout, decides when AdvanceStep
            // runs.
            if(routineEndAttack != null) {
                StopCoroutine(routineEndAttack);
            }

            // AdvanceStep reads the reduced hp, so the next cycle uses the next stepValues entry.
            StartCoroutine(AdvanceStep(0.5f));

            if(this.hp <= 0) {
                Die();

            } else {
                OnReceiveDamage();
            }

            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);

            CameraController.Shake(0.08f, 2.5f, 0);

            return true;
        } else {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_hit_invulnerable", transform.position);
        }

        return false;
    }

    public override void OnDie() {
        MasterAudio.FadeOutAllOfSound("enemy_toyBoss_vulnerable_loop", 0.25f);

        // Kills every enemy already registered with the stage, summons included.
        for(int i = 0; i < LocationManager.Instance.currentStage.enemies.Count; i++) {
            LocationManager.Instance.currentStage.enemies[i].Die();
        }

        // Stopping first ends jump, attack and summon routines; DieAnimation is started after so
        // it is not stopped too.
        StopAllCoroutines();

        StartCoroutine(DieAnimation());

        LocationManager.Instance.currentStage.currentQtyEnemies = 1;

        MasterAudio.FadePlaylistToVolume(0f, 1.7f);
    }

    /// <summary>
    /// Locks player input, plays the death and trophy sequence, leaves a trophy item on the boss's
    /// cell, then restores HUD and movement.
    /// </summary>
    IEnumerator DieAnimation() {
        InputManager.Instance.StopPlayerMovement();
        GameManager.Instance.player.canMove = false;
        ScreenManager.Instance.FadeInScreenToWhite(0.1f);

        ScreenManager.Instance.screenIngame.AnimateHideTopContent();
        ScreenManager.Instance.screenIngame.AnimateHideBottomContent();

        yield return new WaitForSeconds(0.1f);

        ScreenManager.Instance.screenIngame.HideBossBar();

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_die", transform.position);

        // The last argument delays each clip: 4.66 s, 6.5 s and 6.75 s after this point.
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_morphToTrophy", transform.position, 1f, null, 4.66f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_fall", transform.position, 1f, null, 6.5f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_step", transform.position, 1f, null, 6.75f);

        spriteTrophy.UpdateSpriteDepth(currentPosIndex[1], 2);

        //1- Start die Animation, with particle trigger
        body.DOKill(false);
        // Running body tweens are killed and the body reset so the die animation starts from a
        // fixed pose.
        body.SetScale(1f);
        body.localPosition = new Vector3(0, -1.35f);

        animator.SetTrigger("Die");
        animatorShadowDie.SetTrigger("Die");
        particleDying.Play();

        ScreenManager.Instance.FadeOutScreen(0.2f);

        // Particles run 3.4 s, then another 3.5 s pass before the trophy appears.
        yield return new WaitForSeconds(3.4f);
        particleDying.Stop();

        yield return new WaitForSeconds(3.5f);

        //3- Present the item, do not exit from gameplay

        TileInfo.Data collectible = LocationManager.Instance.GetCollectibleTileData(currentPosIndex);

        // An item already on this cell shrinks away so the trophy doesn't overlap it.
        if(collectible.id == "IT" && collectible.transform != null) {
            collectible.transform.DOScale(0f, 0.1f);
        }

        // The trophy is parented under the current location's object layer, placed at the boss and
        // registered on the boss's cell.
        ItemDrop itemTrophy = Instantiate(prefabItemTrophy, LocationManager.Instance.currentLocation.tilemapObjectsAbove.transform);
        itemTrophy.gameObject.SetActive(true);
        itemTrophy.transform.localPosition = transform.localPosition;
        itemTrophy.Set(currentPosIndex);

        LocationManager.Instance.AddItem(currentPosIndex, itemTrophy.transform);


        // Boss animators, shadow and trophy sprite are hidden; the spawned item now stands in
        // their place.
        animatorShadowDie.enabled = false;
        animator.enabled = false;
        spriteShadow.enabled = false;
        spriteTrophy.enabled = false;

        yield return new WaitForSeconds(1.3f);


        ScreenManager.Instance.screenIngame.AnimateShowTopContent();
        ScreenManager.Instance.screenIngame.AnimateShowBottomContent();


        // Input and movement are only restored after the HUD starts coming back.
        InputManager.Instance.detectionEnabled = true;
        GameManager.Instance.player.canMove = true;

        GameManager.Instance.player.MoveAgain();
    }
}
