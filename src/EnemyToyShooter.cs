/*
 * Runs a turret enemy that fires two projectiles at once, one along its facing direction and one
 * opposite, then turns a quarter step and repeats. WakeUp starts a loop of Prepare, Shoot and
 * FinishShoot chained by Invoke timers. FinishShoot queues both the next turn and the next
 * Prepare, so the loop keeps going until Shoot finds the enemy dead. A turn is a two-part rotation
 * tween that swaps the sprite at its midpoint. Attack and hit squash tweens share one id so a hit
 * can replace them, and OnDie cancels every pending Invoke, removes the last projectile pair and
 * drops coins.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class EnemyToyShooter : Enemy
{
    Vector2 facingDirection = new Vector2(1, 0);
    Vector2 newFacingDirection;
    /// <summary>
    /// Turn cycle indexed by currentDirectionIndex: 0 left, 1 up, 2 right, 3 down. Start maps
    /// startDirection onto the same indices, so the turret advances left, up, right, down and
    /// wraps.
    /// </summary>
    Vector2 lastFacingDir; float turnSpeed = 0.15f; Vector2[] changeDirectionOrder = { new Vector2(-1, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, -1) };
    /// <summary>
    /// Needs at least three entries: 0 for horizontal facing (flipped when facing left), 1 for up
    /// and 2 for down.
    /// </summary>
    public Sprite[] sprites;
    /// <summary>
    /// Prefab 0 is used when facing horizontally and prefab 1 when facing vertically.
    /// lastSpawnedProjectiles holds only the pair from the latest shot and is overwritten on each
    /// Shoot.
    /// </summary>
    public Projectile[] projectilesPrefab; Projectile[] lastSpawnedProjectiles = new Projectile[2]; public float delayBetweenShots = 1;
    public Transform heartsParent; public SpriteRenderer[] spriteRendererHearts; public Sprite spritesEmptyHearth;

    bool attacking;
    bool directionChanged;

    int currentDirectionIndex;

    /// <summary>
    /// Table handed to GetCoinDrop to pick the base coin count on non-boss stages; OnDie doubles
    /// that count when the player will have luck.
    /// </summary>
    Enemy.CoinDropRate[] coinDrops = new Enemy.CoinDropRate[]
    {
        new Enemy.CoinDropRate(2, 60),
        new Enemy.CoinDropRate(3, 40)
    };

    public override void Start()
    {
        base.Start();
        switch (startDirection)
        {
            case Extensions.Direction.Left:
                facingDirection = new Vector2(-1, 0);
                currentDirectionIndex = 0;
                break;
            case Extensions.Direction.Up:
                facingDirection = new Vector2(0, 1);
                currentDirectionIndex = 1;
                break;
            case Extensions.Direction.Right:
                facingDirection = new Vector2(1, 0);
                currentDirectionIndex = 2;
                break;
            case Extensions.Direction.Down:
                facingDirection = new Vector2(0, -1);
                currentDirectionIndex = 3;
                break;
        }

        // Sets the initial sprite the same way ChangeSprite does, but without any turn animation.
        if(facingDirection.x != 0)
        {
            spriteRenderer.flipX = facingDirection.x == -1;
            spriteRenderer.sprite = sprites[0];
        }
        else
        {
            spriteRenderer.flipX = false;
            spriteRenderer.sprite = facingDirection.y == 1 ? sprites[1] : sprites[2];
        }

        // Starting with both directions equal keeps TryChangeDirection idle until FinishShoot
        // picks the next direction.
        newFacingDirection = new Vector2(facingDirection.x, facingDirection.y);
    }

    public override void WakeUp()
    {
        Play();
    }

    /// <summary>
    /// First half of a turn: tilts the body 45 degrees, and ChangeSprite finishes the turn on
    /// completion. For Left to Up the vertical branch gives -1 * 45 * 1 = -45 degrees.
    /// </summary>
    void TryChangeDirection()
    {
        if (newFacingDirection != facingDirection)
        {
            lastFacingDir = facingDirection;
            facingDirection = newFacingDirection;
            if (facingDirection.x != 0)
            {
                body.DOLocalRotate(new Vector3(0, 0, -lastFacingDir.y * 45 * facingDirection.x), turnSpeed, RotateMode.Fast).OnComplete(ChangeSprite).SetEase(Ease.InBack);
            }
            else
            {
                body.DOLocalRotate(new Vector3(0, 0, lastFacingDir.x * 45 * facingDirection.y), turnSpeed, RotateMode.Fast).OnComplete(ChangeSprite).SetEase(Ease.InBack);
            }
        }
    }

    /// <summary>
    /// Swaps the sprite, snaps the body to the mirrored angle and eases it back to 0, so two 45
    /// degree moves read as one 90 degree turn. Continuing Left to Up, the snap is -(-1 + 0) * 45 *
    /// 1 = 45, then a tween back to 0.
    /// </summary>
    void ChangeSprite()
    {
        if (facingDirection.x != 0)
        {
            spriteRenderer.flipX = facingDirection.x == -1;
            spriteRenderer.sprite = sprites[0];
        }
        else
        {
            spriteRenderer.flipX = false;
            spriteRenderer.sprite = facingDirection.y == 1 ? sprites[1] : sprites[2];
        }

        if (facingDirection.x != 0)
        {
            body.localEulerAngles = new Vector3(0, 0, (lastFacingDir.x + lastFacingDir.y) *45 * facingDirection.x);
        }
        else
        {
            body.localEulerAngles = new Vector3(0, 0, -(lastFacingDir.x + lastFacingDir.y) * 45 * facingDirection.y);
        }

        body.DOLocalRotate(new Vector3(0, 0, 0), turnSpeed).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Entry point of the attack loop; startDelay offsets only the first Prepare.
    /// </summary>
    public void Play()
    {
        Invoke("Prepare", startDelay);
    }

    /// <summary>
    /// Wind-up: shows the alert and squashes the body over 0.4 seconds, the same delay used before
    /// Shoot. The scale tween carries the shared id so a hit can kill it.
    /// </summary>
    void Prepare()
    {
        balloonExclamation.SetTrigger("Show");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position, 1f);
        attacking = true;
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyShooter_attack_pre", transform.position, 1f);
        body.DOScale(new Vector3(0.8f, 0.9f, 1), 0.4f).SetId("ToyShooterScaleAnim");
        Invoke("Shoot", 0.4f);
    }

    /// <summary>
    /// After death this does nothing, and FinishShoot is only scheduled here, so a dead turret
    /// stops looping.
    /// </summary>
    void Shoot()
    {
        if (!dead)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyShooter_attack", transform.position, 1f);
            body.DOScale(new Vector3(1.2f, 0.8f, 1), 0.15f).SetEase(Ease.OutBack).SetId("ToyShooterScaleAnim");

            body.DOScale(new Vector3(1, 1, 1), 0.1f).SetDelay(0.15f).SetId("ToyShooterScaleAnim");
            // 0.25 seconds is the 0.15 second stretch plus the 0.1 second restore that starts
            // after it.
            Invoke("FinishShoot", 0.25f);

            // Both projectiles leave from the same tile, one along facingDirection and one along
            // its negation, so a left-facing turret also fires right.
            var go = projectilesPrefab[facingDirection.x != 0 ? 0 : 1].Spawn(LocationManager.Instance.currentStage.transform, transform.localPosition);
            Projectile spawnedProjectile = go.GetComponent<Projectile>();
            spawnedProjectile.gameObject.SetActive(true);
            spawnedProjectile.Set(currentPosIndex, facingDirection, 0);
            lastSpawnedProjectiles[0] = spawnedProjectile;

            go = projectilesPrefab[facingDirection.x != 0 ? 0 : 1].Spawn(LocationManager.Instance.currentStage.transform, transform.localPosition);
            spawnedProjectile = go.GetComponent<Projectile>();
            spawnedProjectile.gameObject.SetActive(true);
            spawnedProjectile.Set(currentPosIndex, -facingDirection, 0);
            lastSpawnedProjectiles[1] = spawnedProjectile;

            balloonExclamation.SetTrigger("Hide");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position, 1f);
        }
    }

    /// <summary>
    /// Advances the turn index and wraps it from 3 back to 0. The turn starts after
    /// delayBetweenShots, and the next Prepare starts 0.2 seconds later.
    /// </summary>
    void FinishShoot()
    {
		attacking = false;
        currentDirectionIndex++;
        if(currentDirectionIndex == 4)
        {
            currentDirectionIndex = 0;
        }
        newFacingDirection = changeDirectionOrder[currentDirectionIndex];
        Invoke("TryChangeDirection", delayBetweenShots);
        Invoke("Prepare", delayBetweenShots + 0.2f);
    }

    /// <summary>
    /// Returns false with no effect while invulnerable. Otherwise it applies damage, updates the
    /// hearts and plays hit feedback, while the attack loop's timers keep running.
    /// </summary>
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            OnReceiveAttack();
            Invoke("EndDamage", 1f);
            // Critical feedback plays only when hp was at least 2 before the hit.
            if (isCritical && hp >= 2)
            {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }
            // hp stays within 0 to 999; with hp 1 and damage 3 it becomes 0 rather than -2.
            hp = Mathf.Clamp(hp - damage, 0, 999);
            // Hearts appear when exactly one hp is left and fade out at zero; other values leave
            // them unchanged.
            switch (hp)
            {
                case 1:
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                    break;
                case 0:
                    spriteRendererHearts[0].sprite = spritesEmptyHearth;
                    foreach (SpriteRenderer heart in spriteRendererHearts)
                    {
                        heart.DOFade(0, 0.3f);
                    }
                    break;
            }

            // Raises the material's _FlashAmount to 1 over 0.125 seconds, and the two-loop yoyo
            // brings it back.
            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"),
           x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1f, 0.125f).SetLoops(2, LoopType.Yoyo);

            // Killing by id stops the Prepare and Shoot scale tweens and any earlier hit tweens
            // before scale and position are reset. The turn's rotation tween has no id and keeps
            // running.
            DOTween.Kill("ToyShooterScaleAnim");
            body.SetScale(1);
            body.localPosition = Vector3.zero;
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack).SetId("ToyShooterScaleAnim");
            // The target is computed after the position reset, so the body knocks back dir * 0.35
            // from its origin and yoyos home.
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f, false).SetLoops(2, LoopType.Yoyo).SetId("ToyShooterScaleAnim");
            CameraController.Shake(0.08f, 2.5f);
            if (hp <= 0)
            {
                Die();
            }
            else
            {
                if (particleHit != null)
                    particleHit.Play();
            }
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Cancels every Invoke the loop uses, removes the latest projectile pair and drops bronze
    /// coins unless dontDropCoins is set.
    /// </summary>
    public override void OnDie()
    {
        base.OnDie();
        for(int i = 0; i < lastSpawnedProjectiles.Length; i++)
        {
            if (lastSpawnedProjectiles[i] != null)
                lastSpawnedProjectiles[i].DestroyImmediate();
        }
        balloonExclamation.SetTrigger("Hide");
        DOTween.Kill("ToyShooterScaleAnim");
        CancelInvoke("Prepare");
        CancelInvoke("FinishShoot");
        CancelInvoke("Shoot");
        CancelInvoke("TryChangeDirection");

        if (!dontDropCoins)
        {
            int numCoinsToDrop = 0;
            // Boss stages give a flat 1 coin, or 2 with luck. Elsewhere the GetCoinDrop result is
            // multiplied, so a result of 3 with luck drops 6.
            if(LocationManager.Instance.currentStage != null && LocationManager.Instance.currentStage.bossStage)
            {
                numCoinsToDrop = GameManager.Instance.player.WillHaveLucky() ? 2 : 1;
            } 
            else
            {
                numCoinsToDrop = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            }

            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex,
                numCoinsToDrop, 1, false);
        }
    }
}
