/*
 * Runs a turret enemy that fires one projectile along its facing direction, then turns a quarter
 * step and repeats. Prepare chains to Shoot and Shoot chains to FinishShoot through tween
 * OnComplete callbacks, while FinishShoot uses Invoke for the turn and the next Prepare. A hit
 * kills all body tweens and their callbacks with them, so ReceiveAttack uses the charging and
 * attacking flags to restart whichever step was lost. Turns use a two-half rotation with a sprite
 * swap at the midpoint.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class EnemyToyShooter2 : Enemy
{
    Vector2 facingDirection = new Vector2(1, 0);
    Vector2 newFacingDirection;
    /// <summary>
    /// Turn cycle indexed by currentDirectionIndex: 0 left, 1 up, 2 right, 3 down, matching the
    /// indices Start assigns.
    /// </summary>
    Vector2 lastFacingDir; float turnSpeed = 0.15f; Vector2[] changeDirectionOrder = { new Vector2(-1, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, -1) };
    public Sprite[] sprites;
    /// <summary>
    /// Only the latest projectile is tracked, so OnDie can remove it.
    /// </summary>
    Projectile lastSpawnedProjectile; public float delayBetweenShots = 1;
    public Transform heartsParent; public SpriteRenderer[] spriteRendererHearts; public Sprite spritesEmptyHearth;

    bool attacking;
    /// <summary>
    /// charging is true from Prepare until Shoot runs. attacking stays true until FinishShoot, so
    /// during the shot's recovery only attacking is set.
    /// </summary>
    bool charging;
    bool directionChanged;

    int currentDirectionIndex;

    /// <summary>
    /// Table handed to GetCoinDrop for the base coin count on non-boss stages.
    /// </summary>
    Enemy.CoinDropRate[] coinDrops = new Enemy.CoinDropRate[]
    {
        new Enemy.CoinDropRate(1, 30),
        new Enemy.CoinDropRate(2, 70)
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

        // Equal directions keep TryChangeDirection idle until FinishShoot picks a new one.
        newFacingDirection = new Vector2(facingDirection.x, facingDirection.y);
    }

    public override void WakeUp()
    {
        Play();
    }

    /// <summary>
    /// First half of a turn, with ChangeSprite chained on completion. For Up to Right the
    /// horizontal branch gives -1 * 45 * 1 = -45 degrees.
    /// </summary>
    void TryChangeDirection()
    {
        if (newFacingDirection != facingDirection)
        {
            lastFacingDir = facingDirection;
            facingDirection = newFacingDirection;
            if (facingDirection.x != 0)
            {
                body.DOLocalRotate(new Vector3(0, 0, -lastFacingDir.y * 45 * facingDirection.x), turnSpeed, RotateMode.Fast).SetEase(Ease.InBack).OnComplete(ChangeSprite);
            }
            else
            {
                body.DOLocalRotate(new Vector3(0, 0, lastFacingDir.x * 45 * facingDirection.y), turnSpeed, RotateMode.Fast).SetEase(Ease.InBack).OnComplete(ChangeSprite);
            }
        }
    }

    /// <summary>
    /// Swaps the sprite, snaps to the mirrored angle and eases back to 0. For Up to Right the snap
    /// is (0 + 1) * 45 * 1 = 45. ReceiveAttack also calls this to finish a turn that a hit cut off.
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
            body.localEulerAngles = new Vector3(0, 0, (lastFacingDir.x + lastFacingDir.y) * 45 * facingDirection.x);
        }
        else
        {
            body.localEulerAngles = new Vector3(0, 0, -(lastFacingDir.x + lastFacingDir.y) * 45 * facingDirection.y);
        }

        body.DOLocalRotate(new Vector3(0, 0, 0), turnSpeed).SetEase(Ease.OutBack);
    }

    public void Play()
    {
        Invoke("Prepare", startDelay);
    }

    /// <summary>
    /// Wind-up: pulls the body 0.2 back from its facing and squashes it over 0.4 seconds. The scale
    /// tween's completion fires Shoot, so killing that tween early drops the shot.
    /// </summary>
    void Prepare()
    {
        balloonExclamation.SetTrigger("Show");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position, 1f);
        attacking = true;
        charging = true;
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_seedShooter_attack_pre", transform.position, 1f);
        body.DOLocalMove(new Vector2(-0.2f * facingDirection.x, -0.2f * facingDirection.y), 0.4f);
        body.DOScale(new Vector3(0.8f, 0.9f, 1), 0.4f).OnComplete(Shoot);
    }

    /// <summary>
    /// charging is cleared before the dead check, so even a late call ends the charge state. After
    /// death nothing spawns and FinishShoot is never chained, which ends the loop.
    /// </summary>
    void Shoot()
    {
        charging = false;
        if (!dead)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_seedShooter_attack", transform.position, 1f);

            // Lunges 0.1 forward and stretches for 0.15 seconds, then both return to rest.
            // FinishShoot fires when the delayed restore scale tween completes, 0.25 seconds in.
            body.DOLocalMove(new Vector2(0.1f * facingDirection.x, 0.1f * facingDirection.y), 0.15f);
            body.DOScale(new Vector3(1.2f, 0.8f, 1), 0.15f).SetEase(Ease.OutBack);

            body.DOLocalMove(Vector3.zero, 0.1f).SetDelay(0.15f);
            body.DOScale(new Vector3(1, 1, 1), 0.1f).SetDelay(0.15f).OnComplete(FinishShoot);

            // The projectile type comes from LocationManager rather than a field, and only one is
            // fired, along facingDirection.
            var go = LocationManager.Instance.projectileShooter.Spawn(LocationManager.Instance.currentStage.transform, transform.localPosition);
            Projectile spawnedProjectile = go.GetComponent<Projectile>();
            spawnedProjectile.gameObject.SetActive(true);
            spawnedProjectile.Set(currentPosIndex, facingDirection, 0);
            lastSpawnedProjectile = spawnedProjectile;

            balloonExclamation.SetTrigger("Hide");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position, 1f);
        }
    }

    /// <summary>
    /// Wraps the index from 3 to 0 and queues the turn and, 0.2 seconds later, the next Prepare.
    /// ReceiveAttack also calls this directly when a hit killed the tween that would have called
    /// it.
    /// </summary>
    void FinishShoot()
    {
        attacking = false;
        currentDirectionIndex++;
        if (currentDirectionIndex == 4)
        {
            currentDirectionIndex = 0;
        }
        newFacingDirection = changeDirectionOrder[currentDirectionIndex];
        Invoke("TryChangeDirection", delayBetweenShots);
        Invoke("Prepare", delayBetweenShots + 0.2f);
    }

    /// <summary>
    /// Returns false with no effect while invulnerable; otherwise it applies damage, updates the
    /// hearts, plays hit feedback and repairs the attack chain.
    /// </summary>
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            OnReceiveAttack();
            Invoke("EndDamage", 1f);
            if (isCritical && hp >= 2)
            {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }
            hp = Mathf.Clamp(hp - damage, 0, 999);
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

            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"),
           x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1f, 0.125f).SetLoops(2, LoopType.Yoyo);

            // DOKill stops every tween on body, including a turn's rotation and the attack's
            // OnComplete chain, without running their callbacks.
            body.DOKill();
            body.SetScale(1);
            body.localPosition = Vector3.zero;
            // A nonzero angle means a turn was cut off. ChangeSprite shows the sprite for the new
            // facing and eases the body back to 0.
            if (body.localEulerAngles.z != 0)
                ChangeSprite();
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f, false).SetLoops(2, LoopType.Yoyo);
            CameraController.Shake(0.08f, 2.5f);
            if (hp <= 0)
            {
                Die();
            }
            else
            {
                if (particleHit != null)
                    particleHit.Play();
                // While charging, Shoot is rescheduled 0.3 seconds out, and CancelInvoke stops a
                // second hit in that wait from queuing two shots. After the shot has fired,
                // FinishShoot is called directly so the loop resumes.
                if (charging)
                {
                    CancelInvoke("Shoot");
                    Invoke("Shoot", 0.3f);
                }
                else if (attacking)
                {
                    FinishShoot();
                }
            }
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// DOKill keeps the tween chain from calling Shoot or FinishShoot after death. Only Prepare's
    /// Invoke is cancelled, and a Shoot call that still arrives spawns nothing because of its dead
    /// check.
    /// </summary>
    public override void OnDie()
    {
        base.OnDie();
        if (lastSpawnedProjectile != null)
            lastSpawnedProjectile.DestroyImmediate();
        balloonExclamation.SetTrigger("Hide");
        body.DOKill();
        CancelInvoke("Prepare");
        if (!dontDropCoins)
        {
            int numCoinsToDrop = 0;
            // Boss stages give a flat 1 coin, or 2 with luck; elsewhere the luck multiplier scales
            // the GetCoinDrop result.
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
