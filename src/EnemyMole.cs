/*
 * Drives a mole that stays hidden in its hole until the player moves next to it, then surfaces and
 * hits every neighbouring tile. A player-move event triggers PrepareToJump, which warns for one
 * second, and then Jump. Jump starts the Attack coroutine, which schedules ReturnToHole and then
 * EndReturn. The attacking flag blocks new attacks until EndReturn clears it.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class EnemyMole : Enemy
{
  /// <summary>
  /// Drop table of two bronze-coin entries, read by GetCoinDrop.
  /// </summary>
  CoinDropRate[] coinDrops = new CoinDropRate[]
  {
    new CoinDropRate(2, 40),
    new CoinDropRate(3, 60)
  };
  bool attacking;
  Coroutine attackRoutine;
  public SpriteRenderer spriteAttackIndicator;

  public override void Awake()
  {
    // Sets the hidden state immediately instead of running the base Awake.
    WakeUp();
  }

  void OnEnable()
  {
    // The mole reacts only while it is enabled, since OnDisable unsubscribes.
    EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
  }

  void OnDisable()
  {
    EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
  }

  public override void PrepareToSpawn(float delayToAnimate)
  {
    // Don't show enemy "exclamation" when spawning mole
  }

  void OnPlayerMove()
  {
    // Radius 1 around the mole's cell. Anything in the attack range triggers the jump.
    if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex, 1, false))
      PrepareToJump();
  }

  public override void WakeUp()
  {
    isHidden = true;
  }

  void PrepareToJump()
  {
    if (attacking)
      return;

    balloonExclamation.SetTrigger("Show");
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_mole_attack_alert", transform.position);
    spriteAttackIndicator.transform.SetScale(0f);
    spriteAttackIndicator.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
    // Four yoyo loops of 0.2 seconds flash the indicator for 0.8 seconds, inside the one-second
    // warning before Jump.
    spriteAttackIndicator.DOFade(1f, 0.2f).SetLoops(4, LoopType.Yoyo);
    attacking = true;
    Invoke("Jump", 1f);
  }

  void Jump()
  {
    if (dead)
      return;

    animator.SetTrigger("Attack");
    // Registers the mole on the grid as an enemy only once it surfaces.
    LocationManager.Instance.PutObjectOnPosition(currentPosIndex, "E", transform);
    balloonExclamation.SetTrigger("Hide");
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
    attackRoutine = StartCoroutine(Attack());
  }

  IEnumerator Attack()
  {
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_mole_attack", transform.position);
    // Waits until the attack animation reaches its hit moment before applying damage.
    yield return new WaitForSeconds(0.235f);

    int qty = 0;
    foreach (TileInfo.Data data in LocationManager.Instance.GetNeighborhoodAboveTiles(currentPosIndex, 1, false))
    {
      if (dead)
        break;

      switch (data.id)
      {
        case "P":
          GameManager.Instance.player.ReceiveAttack(Vector2.zero, 1f, "Mole");
          break;

        case "DP":
          // qty counts every neighbour visited, so props break in a ripple. For example, the fifth
          // tile checked gets a delay of 0.12 seconds.
          data.transform.GetComponent<DestructibleProp>().Hit(false, qty * 0.03f);
          break;
      }

      qty++;
    }

    isHidden = false;
    // The mole stays exposed and can be hit for 1.2 seconds before it dives.
    Invoke("ReturnToHole", 1.2f);
  }

  void ReturnToHole()
  {
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_mole_kiss", transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_mole_dive", transform.position, 1f, null, 0.7f);
    animator.SetTrigger("Hide");
    Invoke("EndReturn", 1f);
  }

  void EndReturn()
  {
    // The next attack becomes possible only after the dive animation has had a second to finish.
    attacking = false;
    isHidden = true;
  }

  public override void OnDie()
  {
    base.OnDie();
    // Stops damage from being applied after death if the mole dies during the wind-up of its
    // attack.
    if (attackRoutine != null)
      StopCoroutine(attackRoutine);
    EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
    body.DOKill(false);
    CancelInvoke("ReturnToHole");

    if (!dontDropCoins)
    {
      int coinCashDrop = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
      ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, coinCashDrop);
    }
  }
}
