/*
 * Implements a stationary summoner that repeatedly spawns one of two small enemies onto a free
 * neighbouring cell and tracks how many are still alive. A coroutine, TrySummonEnemy, waits,
 * checks the live count against summonEnemyLimit, plays an open-and-squash animation and launches
 * the new enemy. AnimateSummon tweens the enemy in an arc to its cell, and EndSummon then decides
 * whether it survives the landing, registers it with the stage and schedules the next summon
 * attempt. ReceiveAttack manages a three-heart display as hp falls. OnDie stops the coroutine,
 * which makes any summon still in flight fail on landing.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class EnemyToyMatryoshka : Enemy
{
    public int summonEnemyLimit = 4;
    /// <summary>
    /// Summoned enemies, pruned of dead entries each time QtySummonedEnemiesAlive runs.
    /// </summary>
    private List<Enemy> spawnedEnemies = new List<Enemy>();

    public float spawnInterval = 2;

    private CoinDropRate[] coinDrops = new CoinDropRate[] {
        new CoinDropRate(5, 40),
        new CoinDropRate(6, 60),
        };

    public Sprite spriteNormal;
    public Sprite spriteAwake;

    public ParticleSystem particlePoison;

    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    public Enemy enemyToSummon;
    public Enemy enemyToSummon2;

    private Coroutine coroutineTrySummonEnemy;

    private bool open;

    /// <summary>
    /// The empty override means the base class's spawn preparation does not run for this enemy.
    /// </summary>
    public override void PrepareToSpawn(float delayToAnimate)
    {

    }

    public override void Awake()
    {
        base.Awake();
        // Hearts start at zero height and are scaled up by ReceiveAttack.
        heartsParent.localScale = new Vector3(1, 0, 1);
        transform.localScale = Vector3.one;
    }

    public override void WakeUp()
    {
        coroutineTrySummonEnemy = StartCoroutine(TrySummonEnemy(startDelay));
    }

    private int QtySummonedEnemiesAlive()
    {
        int count = 0;
        // Iterates backward so that RemoveAt does not skip the next element. For example, [dead,
        // alive, dead] returns 1 and leaves just the alive entry.
        for (int i = spawnedEnemies.Count - 1; i >= 0; i--)
        {
            if (!spawnedEnemies[i].dead)
                count++;
            else
                spawnedEnemies.RemoveAt(i);
        }

        return count;
    }

    private IEnumerator TrySummonEnemy(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (QtySummonedEnemiesAlive() >= summonEnemyLimit)
        {
            // At the limit, the coroutine restarts itself after spawnInterval instead of
            // summoning.
            coroutineTrySummonEnemy = StartCoroutine(TrySummonEnemy(spawnInterval));
            yield break;
        }

        while (GameManager.Instance.player.dead)
            yield return new WaitForSeconds(1);

        // Only a free neighbouring cell can be a landing spot. If none exists, the attempt is
        // retried at the end.
        List<int[]> emptyTiles = LocationManager.Instance.GetNeighborhoodEmptyTiles(currentPosIndex);
        if (emptyTiles.Count > 0)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshka_open", transform.position);
            animator.SetTrigger("Open");
            open = true;
            yield return new WaitForSeconds(0.35f);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshka_summon", transform.position);
            spriteRenderer.transform.DOScale(new Vector3(1.2f, 0.8f), 0.2f);
            spriteRenderer.transform.DOScale(new Vector3(0.8f, 1.2f), 0.15f).SetDelay(0.25f).SetEase(Ease.OutBack);
            spriteRenderer.transform.DOScale(Vector3.one, 0.125f).SetDelay(0.4f).SetEase(Ease.OutQuad);
            yield return new WaitForSeconds(0.35f);

            int[] posIndexToSpawn = emptyTiles[Random.Range(0, emptyTiles.Count)];
            // Random.Range with int bounds returns 0 or 1, so each prefab is chosen half the time.
            Enemy enemy = (Random.Range(0, 2) == 0 ? enemyToSummon : enemyToSummon2).Spawn(LocationManager.Instance.currentStage.tilemapObjectsAbove.transform, transform.GetLocalPositionCustomY(0.5f));
            // Summoned enemies give no coins and start with a shrunken body and a high draw depth,
            // so they appear in front while in flight.
            enemy.dontDropCoins = true;
            enemy.body.localScale = new Vector3(0.3f, 0.5f, 1);
            enemy.gameObject.SetActive(true);
            enemy.spriteRenderer.UpdateSpriteDepth(30, 1);
            enemy.currentPosIndex = posIndexToSpawn;
            // Grid offset turned into world axes: the row difference is flipped so that positive y
            // means up.
            var spawnDirection = new Vector2Int(posIndexToSpawn[0] - currentPosIndex[0], currentPosIndex[1] - posIndexToSpawn[1]);

            if (spawnDirection.x < 0)
                enemy.spriteRenderer.flipX = true;

            // The target world position adds the raw index offset to the summoner's position, one
            // unit per cell.
            AnimateSummon(enemy, new Vector2(transform.localPosition.x + (posIndexToSpawn[0] - currentPosIndex[0]), transform.localPosition.y + (currentPosIndex[1] - posIndexToSpawn[1])), spawnDirection);
        }
        else coroutineTrySummonEnemy = StartCoroutine(TrySummonEnemy(spawnInterval));
    }

    public void AnimateSummon(Enemy enemy, Vector2 targetPosition, Vector2 spawnDirection)
    {
        enemy.body.DOScale(new Vector2(0.7f, 1.2f), 0.2f).SetEase(Ease.InQuad);
        enemy.body.DOScale(1, 0.1f).SetDelay(0.2f).SetEase(Ease.OutQuad);
        // The arc peaks higher (1.5 instead of 1) when landing on a lower row. At the peak, the
        // depth switches to the target row's.
        enemy.body.DOLocalMoveY(enemy.body.transform.localPosition.y + (spawnDirection.y < 0f ? 1.5f : 1f), 0.3f, false).SetEase(Ease.OutExpo).OnComplete(() =>
        {
            enemy.spriteRenderer.UpdateSpriteDepth(enemy.currentPosIndex[1], 3);
        });
        enemy.body.DOLocalMoveY(enemy.body.transform.localPosition.y, 0.2f, false).SetEase(Ease.InQuad).SetDelay(0.3f);
        // EndSummon runs when the 0.6 s flight ends.
        enemy.transform.DOLocalMove(targetPosition, 0.6f, false).SetEase(Ease.OutBack).OnComplete(() => EndSummon(enemy));

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshkaSmall_step", transform.position, 1f, null, 0.5f);
    }

    private void EndSummon(Enemy enemy)
    {
        bool enemyAlive = false;
        // If the summoner died mid-flight, enemyAlive stays false and the summon is destroyed.
        if (!dead)
        {
            if (LocationManager.Instance.AboveFloorIsTotallyEmpty(enemy.currentPosIndex))
            {

                enemyAlive = true;
            }
            else
            {
                switch (LocationManager.Instance.GetAboveFloorId(enemy.currentPosIndex))
                {
                    // A player on the landing cell takes 1 damage, and the summon is not kept.
                    case "P":
                        GameManager.Instance.player.ReceiveAttack(Vector2.zero, 1, "Toy Matryoshka Small");
                        break;
                    // A destructible prop is hit, and the summon still lands there.
                    case "DP":
                        LocationManager.Instance.GetAboveFloorTransform(enemy.currentPosIndex).GetComponent<DestructibleProp>().Hit();
                        enemyAlive = true;
                        break;
                }
            }
        }

        if (enemyAlive)
        {
            LocationManager.Instance.currentStage.enemies.Add(enemy);
            LocationManager.Instance.currentStage.currentQtyEnemies++;
            // Registers the summon in the stage's enemy list, the counter and the grid, then wakes
            // it so that its own behaviour starts.
            LocationManager.Instance.PutObjectOnPosition(enemy.currentPosIndex, "E", enemy.transform);
            spawnedEnemies.Add(enemy);
            // The shadow is moved under the body.
            enemy.shadowTransform.SetParent(enemy.body);
            enemy.WakeUp();
        }
        else
        {
            enemy.dead = true;
            enemy.OnDie();
        }

        if (open)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshka_close", transform.position);
            animator.SetTrigger("Close");
            open = false;
        }

        // Every summon, successful or not, schedules the next attempt while the summoner is
        // alive, so the loop stops once it dies.
        if (!dead)
            coroutineTrySummonEnemy = StartCoroutine(TrySummonEnemy(spawnInterval));

    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            Invoke("EndDamage", 1);

            if (isCritical && hp >= 2)
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));

            hp = Mathf.Clamp(hp - damage, 0, 999);
            // Damage can skip states. For example, 3 hp taking 2 damage lands on case 1, which
            // shows the hearts with the second heart already empty.
            switch (hp)
            {
                case 2:
                    {
                        heartsParent.gameObject.SetActive(true);
                        heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                    }
                    break;
                case 1:
                    {
                        spriteRendererHearts[1].sprite = spritesEmptyHearth;
                        // If the hearts are already visible they pulse. Otherwise they pop in.
                        if (heartsParent.gameObject.activeSelf)
                            heartsParent.DOScale(1.4f, 0.1f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo);
                        else
                        {
                            heartsParent.gameObject.SetActive(true);
                            heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                        }
                    }
                    break;
                case 0:
                    {
                        spriteRendererHearts[0].sprite = spritesEmptyHearth;
                        for (int i = 0; i < spriteRendererHearts.Length; i++)
                            spriteRendererHearts[i].DOFade(0, 0.3f);
                    }
                    break;
            }

            DOTween.To(
                  () => { return spriteRenderer.material.GetFloat("_FlashAmount"); },
                  (x) => { spriteRenderer.material.SetFloat("_FlashAmount", x); }, 1, 0.125f).SetLoops(2, LoopType.Yoyo);
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f, false).SetLoops(2, LoopType.Yoyo);

            CameraController.Shake(0.08f, 2.5f, 0);

            if (hp <= 0)
                Die();
            else
            if (particleHit != null)
                particleHit.Play();

            return true;
        }
        return false;
    }

    public override void OnDie()
    {
        // Stops the summon loop before anything else. Any summon still in flight lands in
        // EndSummon, sees the summoner dead, and dies.
        if (coroutineTrySummonEnemy != null)
            StopCoroutine(coroutineTrySummonEnemy);
        spriteRenderer.DOKill();
        base.OnDie();
        heartsParent.gameObject.SetActive(false);
        CancelInvoke("TryMove");
        CancelInvoke("ChangePosition");
        CancelInvoke("EndMove");
        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        // Frees this enemy's cell in the location grid.
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "E");
        if (!dontDropCoins)
        {
            int qty = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, qty);
        }
    }
}
