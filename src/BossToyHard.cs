/*
 * A grid-based boss fight that loops through phases. Jump hops the boss one tile at a time toward
 * the player's tile, fires projectiles on each landing and resolves whatever occupies that tile.
 * After qtyJumps hops, AttackRotate warns, strikes the surrounding tiles and starts SummonEnemies,
 * and EndAttack then opens a vulnerable window. A hit taken in ReceiveAttack, or the window timing
 * out, leads to AdvanceStep, which reloads the per-step tuning for the current hp and starts
 * jumping again. WakeUp must start the fight through Play before any summon, because Play fills
 * the spawn-position list and records the baseline enemy count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using System;
using DarkTonic.MasterAudio;

public class BossToyHard : Boss {

  public SpriteRenderer spriteRendererEffect;
  public Animator animatorEffect;
  public Animator animatorShadowDie;
  public Enemy enemyToSpawn;
  public Enemy enemyToSpawn2;
  public Enemy enemyToSpawn3;
  public Transform seedToSpawn;
  public Transform floorSpike;
  public ParticleSystem particleSeed;
  public ParticleSystem particleImpact;
  public ParticleSystem particleDying;
  public SpriteRenderer spriteTrophy;
  public ItemDrop prefabItemTrophy;
  public SpriteRenderer spriteAttackIndicator;
  /// <summary>
  /// Overwritten by SetCurrentStepValues, so the inspector value only matters until Play runs; the
  /// same applies to timePreparingJump, qtyEnemiesToSummon and delayPreAttack.
  /// </summary>
  public int qtyJumps;
  int currentJumpCount;
  public float timePreparingJump = 1f;
  public float jumpTime = 1f;
  public float timeVulnerable = 3f;
  /// <summary>
  /// Enemy count recorded in Play and subtracted in SummonEnemies, so only enemies added after the
  /// fight started count against maximumSpawnedEnemies.
  /// </summary>
  int qtyEnemiesInStageWhenStarted;
  public int qtyEnemiesToSummon = 2;
  public int maximumSpawnedEnemies = 8;
  /// <summary>
  /// Difficulty table indexed by damage taken (maxHp - hp). Arguments are prep time, jumps, summons
  /// and pre-attack delay. For example, after two hits index 2 gives a 0.2s wind-up, 7 jumps, 4
  /// summons and a 1s pause. The index must stay within 0..4.
  /// </summary>
  StepValue[] stepValues = new StepValue[5] {
    new StepValue(0.5f, 3, 3, 1.5f),
    new StepValue(0.3f, 5, 4, 1f),
    new StepValue(0.2f, 7, 4, 1f),
    new StepValue(0.1f, 8, 7, 0.5f),
    new StepValue(0.1f, 8, 7, 0.5f),
  };
  public float delayPreAttack = 2f;

  List<Enemy> spawnedEnemies = new List<Enemy>();
  /// <summary>
  /// Filled once in Play. SummonEnemies takes picked tiles out and returns them one second later,
  /// so overlapping summons cannot choose the same tile.
  /// </summary>
  List<int[]> positionsAvailableToSpawn = new List<int[]>();
  bool droping;
  public Projectile projectile;
  /// <summary>
  /// Handle to the vulnerable-window timer, kept so ReceiveAttack can cancel it when a hit ends the
  /// window early.
  /// </summary>
  private Coroutine routineEndAttack;

  /// <summary>
  /// The boss starts invulnerable and stays that way until EndAttack opens the first vulnerable
  /// window.
  /// </summary>
  public override void Start() {
    base.Start();
    particleDying.UpdateParticleDepth(currentPosIndex[1], 4);

    bodyStartPosition = this.body.localPosition;

    invulnerable = true;
  }

  public override void WakeUp() {
    this.Play();
  }

  /// <summary>
  /// Scans every row but starts at column 1, so column 0 never becomes a spawn tile. Only tiles
  /// with nothing above the floor and a floor id other than "DO" are kept.
  /// </summary>
  private void Play() {
    for (int x = 1; x < LocationManager.Instance.currentStage.Width; x++) {
      for (int y = 0; y < LocationManager.Instance.currentStage.Height; y++) {
        int[] posIndex = new int[2] { x, y };
        if (LocationManager.Instance.AboveFloorIsTotallyEmpty(posIndex) && LocationManager.Instance.GetFloorId(posIndex) != "DO") {
          positionsAvailableToSpawn.Add(posIndex);
        }
      }
    }
    qtyEnemiesInStageWhenStarted = LocationManager.Instance.currentStage.currentQtyEnemies;
    this.SetCurrentStepValues();

    animatorEffect.SetTrigger("Hide");
    animator.SetTrigger("Hide");

    this.StartCoroutine(Jump());
  }

#region BEHAVIOURS

  /// <summary>
  /// One hop. It winds up, leaves its grid cell, flies for jumpTime, lands, resolves the landing
  /// tile, then either chains another Jump or moves on to AttackRotate.
  /// </summary>
  IEnumerator Jump() {
    yield return new WaitForSeconds(0.5f);

    // This first read of the player's position only feeds the wind-up. The target is read again
    // after the wind-up, so the boss lands where the player stands at takeoff.
    int[] targetPosIndex = GameManager.Instance.player.currentPosIndex;
    Vector2 jumpDirection = new Vector2(
      Mathf.Clamp(targetPosIndex[0] - currentPosIndex[0], -1, 1),
      Mathf.Clamp(currentPosIndex[1] - targetPosIndex[1], -1, 1)
    );

    body.DOScale(new Vector3(1.3f, 0.7f), timePreparingJump);

    MasterAudio.PlaySound3DAtVector3AndForget(
      string.Format("enemy_toyBoss_jump_pre_{0}ms", (timePreparingJump * 1000).ToString()),
      this.transform.position);

    yield return new WaitForSeconds(timePreparingJump);

    // The boss is removed from the grid for the flight; it is registered again only after landing.
    LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "BO");

    targetPosIndex = GameManager.Instance.player.currentPosIndex;
    jumpDirection = new Vector2(
      Mathf.Clamp(targetPosIndex[0] - currentPosIndex[0], -1, 1),
      Mathf.Clamp(currentPosIndex[1] - targetPosIndex[1], -1, 1)
    );

    // Grid rows grow downward while local y grows upward, hence current minus target on y. For
    // example, boss at (3,4) and player at (5,2) give an offset of (+2,+2) and a jumpDirection of
    // (1,1).
    Vector2 targetPosition = new Vector2(
      transform.localPosition.x + (targetPosIndex[0] - currentPosIndex[0]),
      transform.localPosition.y + (currentPosIndex[1] - targetPosIndex[1])
    );

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump", this.transform.position);

    animatorEffect.SetTrigger("Jump");
    animator.SetTrigger("Jump");

    body.DOScale(new Vector3(0.8f, 1.2f), 0.1f);

    // Depth row 30 keeps the airborne boss drawn over other sprites until the landing depth is
    // restored.
    this.spriteRendererEffect.UpdateSpriteDepth(30, 1);
    this.spriteRenderer.UpdateSpriteDepth(30, 2);

    // The body rises for the first half of jumpTime and falls back in the second half, while the
    // root moves linearly. A negative jumpDirection.y means the boss is heading down the screen,
    // so the apex is raised to 2.5.
    body.DOLocalMoveY(body.transform.localPosition.y + (jumpDirection.y < 0 ? 2.5f : 2f), jumpTime / 2f).SetEase(Ease.OutExpo);
    body.DOLocalMoveY(body.transform.localPosition.y, jumpTime / 2f).SetEase(Ease.InQuad).SetDelay(jumpTime / 2f);
    transform.DOLocalMove(targetPosition, jumpTime).SetEase(Ease.Linear);

    yield return new WaitForSeconds(jumpTime);

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_step", this.transform.position);

    animatorEffect.SetTrigger("Fall");
    animator.SetTrigger("Fall");

    body.DOScale(new Vector3(1.3f, 0.7f), 0.2f);
    body.DOScale(Vector2.one, 0.2f).SetDelay(0.2f);

    // The player may have moved during the flight, so the landing tile is checked below rather
    // than assumed to hold the player.
    currentPosIndex = targetPosIndex;

    this.ShootProjectiles();
    
    if (LocationManager.Instance.AboveFloorIsTotallyEmpty(currentPosIndex)) {
      this.spriteRendererEffect.UpdateSpriteDepth(currentPosIndex[1], 2);
      this.spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
    } else {
      TileInfo.Data targetAboveFloor = LocationManager.Instance.GetAboveFloorTileData(currentPosIndex);
      switch (targetAboveFloor.id) {
        case "P":
          // Knockback uses the horizontal component when there is one, otherwise the vertical one,
          // so the push is never diagonal.
          Vector2 dir = new Vector2(jumpDirection.x, jumpDirection.x == 0 ? jumpDirection.y : 0);

          bool isEmpty = LocationManager.Instance.AboveFloorIsEmpty(new int[2] {
            currentPosIndex[0] + (int)dir.x, currentPosIndex[1] - (int)dir.y
          });

          // If the tile beyond the player is free, the player is pushed straight on. Otherwise a
          // neighbouring tile that is empty or holds an enemy or prop is chosen, any enemy there
          // is killed, and the player is pushed toward it.
          if (isEmpty) {
            bool playerResisted = !GameManager.Instance.player.ReceiveAttack(dir, 1f, "Boss Toy Hard");
          } else {
            int[] targetEmptyTilePosIndex = LocationManager.Instance.GetHorizontalAndVerticalNeighborhoodAboveEmptyTile(
              currentPosIndex, new List<string>{"E", "DP"}
            );
            TileInfo.Data targetEmptyTile = LocationManager.Instance.GetAboveFloorTileData(targetEmptyTilePosIndex);
            dir = new Vector2(targetEmptyTilePosIndex[0] - currentPosIndex[0], currentPosIndex[1] - targetEmptyTilePosIndex[1]);
            switch (targetEmptyTile.id) {
              case "E":
                targetEmptyTile.transform.GetComponent<Enemy>().Die();
                break;
            }
            bool playerResisted = !GameManager.Instance.player.ReceiveAttack(dir, 1f, "Boss Toy Hard");
          }
          break;
        case "E":
          targetAboveFloor.transform.GetComponent<Enemy>().Die();
          break;
        case "DP":
          targetAboveFloor.transform.GetComponent<DestructibleProp>().Hit(false);
          break;
      }
    }

    yield return new WaitForEndOfFrame();

    this.spriteRendererEffect.UpdateSpriteDepth(currentPosIndex[1], 2);
    this.spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);

    // If the player was not displaced, the boss would share a tile with the player. It makes a
    // short fixed 0.6s hop to an adjacent free, enemy or prop tile and clears whatever is there.
    if (currentPosIndex.SequenceEqual(GameManager.Instance.player.currentPosIndex)) {
      // If player is in the same position, jump on near empty tile
      int[] targetEmptyTilePosIndex = LocationManager.Instance.GetHorizontalAndVerticalNeighborhoodAboveEmptyTile(
        currentPosIndex, new List<string>{"E", "DP"}
      );
      TileInfo.Data targetEmptyTile = LocationManager.Instance.GetAboveFloorTileData(targetEmptyTilePosIndex);
      
      targetPosIndex = targetEmptyTilePosIndex;
      jumpDirection = new Vector2(
        Mathf.Clamp(targetPosIndex[0] - currentPosIndex[0], -1, 1),
        Mathf.Clamp(currentPosIndex[1] - targetPosIndex[1], -1, 1)
      );

      MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump_pre", this.transform.position);
      body.DOScale(new Vector3(1.3f, 0.7f), 0.2f);

      yield return new WaitForSeconds(0.2f);
      
      LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "BO");

      targetPosition = new Vector2(
        transform.localPosition.x + (targetPosIndex[0] - currentPosIndex[0]),
        transform.localPosition.y + (currentPosIndex[1] - targetPosIndex[1])
      );

      MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_jump", this.transform.position);
      animator.SetTrigger("Jump");
      animatorEffect.SetTrigger("Jump");

      body.DOScale(new Vector3(0.8f, 1.2f), 0.1f);
      body.DOLocalMoveY(body.transform.localPosition.y + (jumpDirection.y < 0 ? 2.5f : 2f), 0.3f).SetEase(Ease.OutExpo);
      body.DOLocalMoveY(body.transform.localPosition.y, 0.3f).SetEase(Ease.InQuad).SetDelay(0.3f);
      transform.DOLocalMove(targetPosition, 0.6f).SetEase(Ease.Linear);

      yield return new WaitForSeconds(0.6f);

      MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_step", this.transform.position);
      animatorEffect.SetTrigger("Fall");
      animator.SetTrigger("Fall");

      yield return new WaitForSeconds(0.08f);
      
      body.DOScale(new Vector3(1.3f, 0.7f), 0.2f);
      body.DOScale(Vector2.one, 0.2f).SetDelay(0.2f);

      currentPosIndex = targetPosIndex;

      targetEmptyTile = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);
      switch (targetEmptyTile.id) {
        case "E":
          targetEmptyTile.transform.GetComponent<Enemy>().Die();
          break;
        case "DP":
          targetEmptyTile.transform.GetComponent<DestructibleProp>().Hit(false);
          break;
      }
      
      // The boss is registered as "BO" only on its final tile, whichever branch ran.
      LocationManager.Instance.PutObjectOnPosition(currentPosIndex, "BO", this.transform);

      this.spriteRendererEffect.UpdateSpriteDepth(currentPosIndex[1], 2);
      this.spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
    } else {
      LocationManager.Instance.PutObjectOnPosition(currentPosIndex, "BO", this.transform);
    }

    // The loop pauses while the player is dead, polling once a second.
    while(GameManager.Instance.player.dead) {
      yield return new WaitForSeconds(1f);
    }

    // Each hop starts a fresh coroutine and the current one ends. After the last hop the counter
    // resets and the area attack follows after delayPreAttack.
    currentJumpCount++;
    if (currentJumpCount < qtyJumps) {
      this.StartCoroutine(Jump());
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

    // Ten 0.1s yoyo loops last 1s, matching the warning wait below.
    body.DOScale(new Vector3(1.1f, 0.9f), 0.1f).SetLoops(10, LoopType.Yoyo).SetEase(Ease.InOutBounce);

    this.balloonExclamation.SetTrigger("Show");

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", this.transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_attack_alert", this.transform.position);

    spriteAttackIndicator.enabled = true;
    spriteAttackIndicator.transform.SetScale(0);
    spriteAttackIndicator.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
    // Four 0.2s yoyo fades (0.8s) flash the indicator, which is then hidden before the strike
    // lands.
    spriteAttackIndicator.DOFade(1, 0.2f).SetLoops(4, LoopType.Yoyo).OnComplete(() => {
      spriteAttackIndicator.enabled = false;
    });

    yield return new WaitForSeconds(1f);

    this.balloonExclamation.SetTrigger("Hide");

    // The summon runs alongside the strike instead of waiting for it.
    this.StartCoroutine(SummonEnemies(0));

    animator.SetTrigger("Attack");
    animatorEffect.SetTrigger("Attack");

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_attack", this.transform.position);

    // This pause lines the damage up with the attack animation.
    yield return new WaitForSeconds(0.55f);

    int qty = 0;
    // qty counts every tile returned, not just props, so prop hits are staggered by list order:
    // the fifth tile (qty 4) breaks after 0.12s.
    foreach (TileInfo.Data tile in LocationManager.Instance.GetNeighborhoodAboveTiles(currentPosIndex, 2, false)) {
      switch (tile.id) {
        case "P":
          Vector2 dir = new Vector2(
            Mathf.Clamp(GameManager.Instance.player.currentPosIndex[0] - currentPosIndex[0], -1, 1),
            Mathf.Clamp(currentPosIndex[1] - GameManager.Instance.player.currentPosIndex[1], -1, 1)
          );
          // A diagonal push is reduced to its horizontal part.
          if (dir.x != 0 && dir.y != 0) {
            dir = new Vector2(dir.x, 0);
          }

          GameManager.Instance.player.ReceiveAttack(dir, 1f, "Toy Boss Hard");
          break;
        case "DP":
          tile.transform.GetComponent<DestructibleProp>().Hit(false, qty * 0.03f);
          break;
      }
      qty++;
    }

    yield return new WaitForSeconds(0.3f);

    this.routineEndAttack = StartCoroutine(EndAttack());
  }

  /// <summary>
  /// The boss can be hit for timeVulnerable seconds. If no hit comes, AdvanceStep resumes the loop
  /// at the same difficulty, since hp did not change.
  /// </summary>
  private IEnumerator EndAttack() {
    invulnerable = false;

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_vulnerable_loop", this.transform.position);

    yield return new WaitForSeconds(timeVulnerable);

    StartCoroutine(AdvanceStep());
  }

  /// <summary>
  /// Reached from EndAttack with no delay, or from ReceiveAttack with 0.5s. It closes the
  /// vulnerable window and reloads step values before jumping again.
  /// </summary>
  IEnumerator AdvanceStep(float delay = 0) {
    if (dead) yield return null;

    yield return new WaitForSeconds(delay);

    MasterAudio.FadeOutAllOfSound("enemy_toyBoss_vulnerable_loop", 0.25f);

    animator.SetTrigger("EndVulnerable");
    animatorEffect.SetTrigger("EndVulnerable");

    // Must run after hp changes so the next cycle uses the row for the new damage count.
    SetCurrentStepValues();

    invulnerable = true;

    while(GameManager.Instance.player.dead) {
      yield return new WaitForSeconds(1f);
    }

    this.StartCoroutine(Jump());
  }

  #endregion


  private void SetCurrentStepValues() {
    StepValue currentStepValue = stepValues[maxHp - hp];
    qtyJumps = currentStepValue.qtyJumps;
    qtyEnemiesToSummon = currentStepValue.qtyEnemiesToSummon;
    timePreparingJump = currentStepValue.timePreparingJump;
    delayPreAttack = currentStepValue.delayPreAttack;
  }

  /// <summary>
  /// currentQtyEnemies counts only fight-spawned enemies. The stage counter rises only when a
  /// summon lands in EndSummon, so the local increment enforces the cap within this burst.
  /// </summary>
  IEnumerator SummonEnemies(float delay) {
    yield return new WaitForSeconds(delay);

    List<int[]> spawnedIndexes = new List<int[]>();

    int currentQtyEnemies = LocationManager.Instance.currentStage.currentQtyEnemies - qtyEnemiesInStageWhenStarted;

    // The boss's own tile is withheld while summoning and handed back with the picked tiles, but
    // only if it was in the list to begin with.
    if (positionsAvailableToSpawn.RemoveAll(pos => pos.SequenceEqual(currentPosIndex)) > 0) {
      spawnedIndexes.Add(currentPosIndex);
    }

    if (positionsAvailableToSpawn.Count > 0) {
      int qtySummonedShooters = 0;
      for (int i = 0; i < qtyEnemiesToSummon; i++) {
        if (currentQtyEnemies >= maximumSpawnedEnemies) break;
        // The count rises before the free-tile check, so an iteration that breaks for lack of
        // tiles has still consumed a slot.
        currentQtyEnemies++;

        if (positionsAvailableToSpawn.Count == 0) break;

        int sortedIndexPos = UnityEngine.Random.Range(0, positionsAvailableToSpawn.Count);
        int[] posIndexToSpawn = positionsAvailableToSpawn[sortedIndexPos];
        spawnedIndexes.Add(posIndexToSpawn);
        positionsAvailableToSpawn.RemoveAt(sortedIndexPos);

        Enemy enemy = null;
        // From two hits taken onward, the first summon of each burst is enemyToSpawn3. At most one
        // per burst is chosen this way, and the rest pick randomly between the other two.
        if ((maxHp - hp >= 2) && qtySummonedShooters < 1) {
          enemy = ObjectPoolExtensions.Spawn(
            enemyToSpawn3, LocationManager.Instance.currentStage.tilemapObjectsAbove.transform, 
              transform.GetLocalPositionCustomY(0.5f)
          );
          qtySummonedShooters++;
        } else {
          enemy = ObjectPoolExtensions.Spawn(
            UnityEngine.Random.Range(0, 2) == 0 ? enemyToSpawn : enemyToSpawn2,
            LocationManager.Instance.currentStage.tilemapObjectsAbove.transform, 
              transform.GetLocalPositionCustomY(0.5f)
          );
        }

        // Summons start small, at depth row 30 and at the boss position, then arc out to their
        // tile in AnimateSummon.
        enemy.body.localScale = new Vector3(0.3f, 0.5f, 1f);

        enemy.gameObject.SetActive(true);
        enemy.transform.localScale = Vector3.one;
        enemy.spriteShadow.gameObject.SetActive(true);
        enemy.spriteRenderer.UpdateSpriteDepth(30, 1);

        enemy.currentPosIndex = posIndexToSpawn;

        Vector2Int spawnDirection = new Vector2Int(
          posIndexToSpawn[0] - currentPosIndex[0],
          currentPosIndex[1] - posIndexToSpawn[1]
        );

        // A summon thrown to the left is mirrored.
        if (spawnDirection.x < 0) {
          enemy.spriteRenderer.flipX = true;
        }

        AnimateSummon(
          enemy, 
          new Vector2(
            transform.localPosition.x + (posIndexToSpawn[0] - currentPosIndex[0]),
            transform.localPosition.y + (currentPosIndex[1] - posIndexToSpawn[1])
          ),
          spawnDirection
        );

        yield return new WaitForSeconds(0.025f);
      }
    }

    // One second covers the 1s arc, so tiles return to the pool once the summons have landed.
    yield return new WaitForSeconds(1f);

    for (int i = 0; i < spawnedIndexes.Count; i++) {
      positionsAvailableToSpawn.Add(spawnedIndexes[i]);
    }
  }


  /// <summary>
  /// The root moves linearly to the target over 1s and calls EndSummon when it arrives. The body
  /// rises (higher when moving down-screen), falls from 0.5s, and squashes at 1s before settling at
  /// 1.1s.
  /// </summary>
  public void AnimateSummon(Enemy enemy, Vector2 targetPosition, Vector2 spawnDirection) {
    
    droping = true;
    enemy.body.DOScale(new Vector2(0.6f, 1.2f), 0.3f).SetEase(Ease.InQuad);
    enemy.body.DOScale(1, 0.2f).SetDelay(0.3f).SetEase(Ease.OutQuad);
    enemy.body.DOLocalMoveY(enemy.body.transform.localPosition.y + (spawnDirection.y < 0 ? 1.5f : 1f), 1f).SetEase(Ease.OutExpo);
    enemy.body.DOLocalMoveY(enemy.body.transform.localPosition.y, 0.5f).SetEase(Ease.InQuad).SetDelay(0.5f);
    enemy.transform.DOLocalMove(targetPosition, 1f).SetEase(Ease.Linear).OnComplete(() => {
      EndSummon(enemy);
    });

    enemy.body.DOScale(new Vector3(1.3f, 0.7f), 0.1f).SetDelay(1f);
    enemy.body.DOScale(Vector2.one, 0.1f).SetDelay(1.1f);
  }

  /// <summary>
  /// Decides whether a landed summon joins the stage. A free tile or a prop (which is hit) keeps
  /// it. The player (who is attacked), any other occupant, or a dead boss discards it through
  /// OnDie.
  /// </summary>
  private void EndSummon(Enemy enemy) {
    bool enemySpawned = false;
    if (!dead) {
      if (LocationManager.Instance.AboveFloorIsTotallyEmpty(enemy.currentPosIndex)) {
        enemySpawned = true;
      } else {
        switch (LocationManager.Instance.GetAboveFloorId(enemy.currentPosIndex)) {
          case "P":
            bool playerResisted = !GameManager.Instance.player.ReceiveAttack(Vector2.zero, 1f, "Boss Toy Hard");
            break;
          case "DP":
            LocationManager.Instance.GetAboveFloorTransform(enemy.currentPosIndex).GetComponent<DestructibleProp>().Hit(false);
            enemySpawned = true;
            break;
        }
      }
    }

    // A kept summon is added to the stage list and count, registered on the grid as "E", given its
    // row depth, has its shadow reparented to the body, and is woken.
    if (enemySpawned) {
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
  /// Casts 0 through 3 to Extensions.Direction, one projectile per value. The last argument is 0.5
  /// for horizontal directions and 0.3 for vertical ones.
  /// </summary>
  private void ShootProjectiles() {
    for (int i = 0; i < 4; i++) {
      Projectile aux = ObjectPoolExtensions.Spawn(projectile, LocationManager.Instance.currentStage.transform, base.transform.localPosition).GetComponent<Projectile>();
      aux.gameObject.SetActive(true);
      aux.Set(currentPosIndex, ((Extensions.Direction) i).ToVector2(), ((Extensions.Direction) i).IsHorizontal() ? .5f : .3f);
    }
  }

  /// <summary>
  /// Left empty; ReceiveAttack plays the hit feedback itself.
  /// </summary>
  public override void OnReceiveDamage() {
  }

  /// <summary>
  /// Accepts a hit only while vulnerable, then closes the window at once so one window yields at
  /// most one hit. It returns true when damage is applied and false when blocked.
  /// </summary>
  public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false) {
    if (!invulnerable) {
      invulnerable = true;

      // The critical popup uses hp before damage, so it is skipped on a hit taken at 1 hp.
      if (isCritical && hp >= 2) {
        GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1.2f));
      }

      hp = Mathf.Clamp(hp - damage, 0, 999);

      MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_damage", transform.position);

      animatorEffect.SetTrigger("Hit");
      animator.SetTrigger("Hit");

      ScreenManager.Instance.screenIngame.bossHealthBar.UpdateHp(hp, maxHp);

      // Cancels the pending timeout so AdvanceStep is not started twice. For example, with hp 5 of
      // 5, a hit leaves 4 and the next cycle runs stepValues[1].
      if (routineEndAttack != null) {
        StopCoroutine(routineEndAttack);
      }
      StartCoroutine(AdvanceStep(0.5f));

      if (hp <= 0) {
        Die();
      } else {
        OnReceiveDamage();
      }

      body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
      body.DOLocalMove(body.localPosition + dir * .35f, 0.15f).SetLoops(2, LoopType.Yoyo);

      CameraController.Shake(0.08f, 2.5f);

      return true;
    } else {
      MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_hit_invulnerable", transform.position);
      return false;
    }
  }

  /// <summary>
  /// Kills every enemy in the stage list, stops all of this boss's coroutines (jumps and summons
  /// included), starts the death sequence and fades the music out over 1.7s.
  /// </summary>
  public override void OnDie() {
    MasterAudio.FadeOutAllOfSound("enemy_toyBoss_vulnerable_loop", 0.25f);

    for (int i = 0; i < LocationManager.Instance.currentStage.enemies.Count; i++) {
      LocationManager.Instance.currentStage.enemies[i].Die();
    }
    
    StopAllCoroutines();
    StartCoroutine(DieAnimation());
    
    LocationManager.Instance.currentStage.currentQtyEnemies = 1;

    MasterAudio.FadePlaylistToVolume(0, (float)1.7);

  }

  /// <summary>
  /// Locks player input, flashes white and hides the HUD and boss bar. Counted from the start, the
  /// delayed sounds fire at about 4.76s, 6.6s and 6.85s, and the trophy appears after 0.1 + 3.4 +
  /// 3.5 = 7.0s.
  /// </summary>
  private IEnumerator DieAnimation() {
    InputManager.Instance.StopPlayerMovement();
    GameManager.Instance.player.canMove = false;

    ScreenManager.Instance.FadeInScreenToWhite(0.1f, 0);
    ScreenManager.Instance.screenIngame.AnimateHideTopContent();
    ScreenManager.Instance.screenIngame.AnimateHideBottomContent();

    yield return new WaitForSeconds(0.1f);
    ScreenManager.Instance.screenIngame.HideBossBar();

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyBoss_die", transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_forestBoss_morphToTrophy", transform.position, 1f, null, (float)4.66);
    MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_fall", transform.position, 1f, null, 6.50f);
    MasterAudio.PlaySound3DAtVector3AndForget("misc_trophyBoss_step", transform.position, 1f, null, 6.75f);

    spriteTrophy.UpdateSpriteDepth(currentPosIndex[1], 2);

    body.DOKill();
    body.SetScale(1);
    body.localPosition = new Vector3(0, -1.35f);

    animator.SetTrigger("Die");
    animatorShadowDie.SetTrigger("Die");

    spriteRendererEffect.gameObject.SetActive(false);
    particleDying.Play();
    
    ScreenManager.Instance.FadeOutScreen(0.2f, 0);

    yield return new WaitForSeconds(3.4f);

    particleDying.Stop();

    yield return new WaitForSeconds(3.5f);

    // A collectible already on the tile is shrunk to zero scale before the trophy is placed; it is
    // not removed from the grid here.
    TileInfo.Data collectible = LocationManager.Instance.GetCollectibleTileData(currentPosIndex);
    if (collectible.id == "IT" && collectible.transform != null) {
      collectible.transform.DOScale(0, 0.1f);
    }

    // The trophy is instantiated rather than pooled and registered as an item on the boss's tile.
    // The boss's animators and sprites are then switched off so the trophy item stands in for
    // them.
    ItemDrop itemTrophy = Instantiate(prefabItemTrophy, LocationManager.Instance.currentLocation.tilemapObjectsAbove.transform);
    itemTrophy.gameObject.SetActive(true);
    itemTrophy.transform.localPosition = transform.localPosition;
    itemTrophy.Set(currentPosIndex);
    LocationManager.Instance.AddItem(currentPosIndex, itemTrophy.transform);

    animatorShadowDie.enabled = false;
    animator.enabled = false;
    spriteShadow.enabled = false;
    spriteTrophy.enabled = false;

    yield return new WaitForSeconds(1.3f);

    
    ScreenManager.Instance.screenIngame.AnimateShowTopContent();
    ScreenManager.Instance.screenIngame.AnimateShowBottomContent();

    // Control and HUD return 1.3s after the trophy appears.
    InputManager.Instance.detectionEnabled = true;
    GameManager.Instance.player.canMove = true;
    GameManager.Instance.player.MoveAgain();

  }

  /// <summary>
  /// One row of the difficulty table; SetCurrentStepValues copies these four values onto the boss's
  /// fields.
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

  struct Patterns {
    public List<int[]> positions;
    public Patterns(List<int[]> positions) {
      this.positions = positions;
    }
  }

}
