/*
 * Drives a stationary enemy that turns to face the player whenever they share a row or column, and
 * fires a projectile along its facing at a fixed rhythm. OnPlayerMove, fed by the
 * "PlayerChangePosition" event, stores the wanted facing. TryChangeDirection applies that facing
 * at once, or after FinishShoot if an attack is under way. A turn has two halves: the body tilts
 * 45° via tween, then ChangeSprite swaps the sprite and eases the rotation back to 0. The fire
 * loop chains Play, Prepare, Shoot and FinishShoot through Invoke and tween callbacks; OnDisable
 * and OnDie stop it.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using static Extensions;
using UnityEngine;
using UnityEngine.Events;

public class EnemyShooter : Enemy
{
    /// <summary>
    /// Current facing as a world-space unit vector; it stays right when startDirection matches no
    /// case.
    /// </summary>
    Vector2 facingDirection = new Vector2(1f,0f);
    /// <summary>
    /// Wanted facing from the last row or column match; unchanged while the player is on neither.
    /// </summary>
    Vector2 newFacingDirection;
    Vector2 lastFacingDir;


    /// <summary>
    /// True from Prepare until FinishShoot; turns requested meanwhile wait in newFacingDirection.
    /// </summary>
    bool attacking;

    /// <summary>
    /// Index 0 is the side view (flipped for left), 1 faces up and 2 faces down.
    /// </summary>
    public Sprite[] sprites;
    float turnSpeed = 0.15f;

    bool directionChanged;

	public float shootInterval = 4f;

	Projectile lastSpawnedProjectile;

	CoinDropRate[] coinDrops = new CoinDropRate[2] { new CoinDropRate(1, 30), new CoinDropRate(2, 70) };

	private void OnEnable()
	{
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
    }

	private void OnDisable()
	{
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
        body.DOKill();
        // Stops the fire loop while disabled; OnEnable only re-subscribes, so firing restarts only
        // through Play.
        CancelInvoke("Prepare");
	}

	public override void Start()
    {
        base.Start();

        switch (startDirection)
        {
            case Direction.Left:
                facingDirection = new Vector2(-1f, 0f);
				break;
            case Direction.Up:
                facingDirection = new Vector2(0f, 1f);
                break;
            case Direction.Right:
                facingDirection = new Vector2(1f, 0f);
                break;
            case Direction.Down:
                facingDirection = new Vector2(0f, -1f);
                break;
            default:
                break;
        }

        if(facingDirection.x != 0)
        {

            spriteRenderer.flipX = facingDirection.x == -1 ? true : false;
            spriteRenderer.sprite = sprites[0];
        }
        else
        {
			spriteRenderer.flipX = false;
			spriteRenderer.sprite = facingDirection.y == 1 ? sprites[1] : sprites[2];
		}


        // Starts equal to the facing, so no turn happens until the player lines up.
        newFacingDirection = new Vector2(facingDirection.x, facingDirection.y);
    }

    public override void WakeUp()
	{
		Play();
    }

    void OnPlayerMove()
    {
        if (GameManager.Instance.player.currentPosIndex[1] == currentPosIndex[1])
        {
            if (GameManager.Instance.player.currentPosIndex[0] < currentPosIndex[0]) newFacingDirection = new Vector2(-1f, 0f);
            else newFacingDirection = new Vector2(1f, 0f);
        }
        else if(GameManager.Instance.player.currentPosIndex[0] == currentPosIndex[0])
        {
            // Grid rows grow downward, so a player in a larger row is below and the facing becomes
            // (0, -1).
            if (GameManager.Instance.player.currentPosIndex[1] > currentPosIndex[1]) newFacingDirection = new Vector2(0f, -1f);
			else newFacingDirection = new Vector2(0f, 1f);
		}

        if (!attacking) TryChangeDirection();
    }

    void TryChangeDirection()
    {
        if(newFacingDirection != facingDirection)
        {
            lastFacingDir = facingDirection;
            facingDirection = newFacingDirection;

            if(facingDirection.x != 0)
            {
                // ChangeSprite runs on this tween's completion, so the sprite swap happens at the
                // end of the first half-turn.
                body.DOLocalRotate(new Vector3(0f, 0f, -lastFacingDir.y * 45f * facingDirection.x), turnSpeed, RotateMode.Fast).SetEase(Ease.InBack).OnComplete(ChangeSprite);
            }
            else
            {
                // Example, right to up: the tilt is 1 * 45 * 1 = 45°, then ChangeSprite sets -(1 +
                // 0) * 45 * 1 = -45° and eases to 0.
                body.DOLocalRotate(new Vector3(0f, 0f, lastFacingDir.x * 45f * facingDirection.y), turnSpeed, RotateMode.Fast).SetEase(Ease.InBack).OnComplete(ChangeSprite);
            }
        }
    }

    void ChangeSprite()
    {
		if (facingDirection.x != 0f)
		{
			spriteRenderer.flipX = facingDirection.x == -1 ? true : false;
			spriteRenderer.sprite = sprites[0];
		}
		else
		{
			spriteRenderer.flipX = false;
			spriteRenderer.sprite = facingDirection.y == 1 ? sprites[1] : sprites[2];
		}

        if (facingDirection.x != 0)
        {
            body.localEulerAngles = new Vector3(0f, 0f, (lastFacingDir.x + lastFacingDir.y) * 45f * facingDirection.x);
        }
        else
        {
            body.localEulerAngles = new Vector3(0f, 0f, -(lastFacingDir.x + lastFacingDir.y) * 45f * facingDirection.y );
        }

        body.DOLocalRotate(new Vector3(0f, 0f, 0f), turnSpeed, RotateMode.Fast).SetEase(Ease.OutBack);
    }

    public void Play()
    {
        // The first wind-up waits startDelay; each later Prepare is queued by Shoot.
        Invoke("Prepare", startDelay);
    }

    void Prepare()
    {
        balloonExclamation.SetTrigger("Show");
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
        attacking = true;

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_seedShooter_attack_pre", transform.position);
        // Wind-up: the body pulls 0.2 back from its facing and squashes over 0.4 s, then Shoot
        // runs.
        body.DOLocalMove(new Vector2(-0.2f * facingDirection.x, -0.2f * facingDirection.y), 0.4f);
        body.DOScale(new Vector3(0.8f, 0.9f, 1f), 0.4f).OnComplete(Shoot);
    }

	void Shoot()
    {
        // Once dead nothing happens here, and since no further Prepare is queued the loop ends.
        if (!dead)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_seedShooter_attack", transform.position);
            body.DOLocalMove(new Vector2(0.1f * facingDirection.x, 0.1f * facingDirection.y), 0.15f);
            body.DOScale(new Vector3(1.2f, 0.8f, 1f), 0.15f).SetEase(Ease.OutBack);

            body.DOLocalMove(Vector2.zero, 0.1f).SetDelay(0.15f);
            body.DOScale(new Vector3(1f, 1f, 1f), 0.1f).SetDelay(0.15f).OnComplete(FinishShoot);
            // The projectile is spawned under the current stage at this enemy's local position and
            // given the grid cell and facing to travel along.
            Projectile instance = LocationManager.Instance.projectileShooter.Spawn(LocationManager.Instance.currentStage.transform, transform.localPosition).GetComponent<Projectile>();
            instance.gameObject.SetActive(true);
            instance.Set(currentPosIndex, facingDirection);
            lastSpawnedProjectile = instance;

            // Counted from this shot, so shots land shootInterval + 0.4 s apart; 4.4 s with the
            // default interval.
            Invoke("Prepare", shootInterval);

            balloonExclamation.SetTrigger("Hide");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
        }
    }

    void FinishShoot()
    {
        attacking = false;
        // Applies any turn requested while attacking.
        TryChangeDirection();
    }

	public override void OnDie()
	{
        base.OnDie();
        // Only the latest projectile is tracked, so only it is removed.
        if (lastSpawnedProjectile != null) lastSpawnedProjectile.DestroyImmediate();

        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
        balloonExclamation.SetTrigger("Hide");
        body.DOKill();
        CancelInvoke("Prepare");


        if (!dontDropCoins)
        {
            int amount = 0;
            // Boss stages drop a fixed 1 coin (2 when WillHaveLucky returns true); elsewhere the
            // count comes from GetCoinDrop over coinDrops, doubled the same way.
            if(LocationManager.Instance.currentStage != null && LocationManager.Instance.currentStage.bossStage)
            {
                amount = GameManager.Instance.player.WillHaveLucky() ? 2 : 1;
            } 
            else {
                amount = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            }

			ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, amount);
		}

	}
}
