using UnityEngine;

using DG.Tweening;
using System;

/// <summary>
/// Добавлять на корневой джобъект врага и все его дочерние типы
/// </summary>
public partial class Enemy : MonoBehaviour
{
    [System.Serializable]
    public struct CoinDropRate
    {
        /// <summary>
        /// Сколько монет выпадает из врага
        /// </summary>
        public int qty;
        /// <summary>
        /// Вероятность дропа данного кол-ва монет из врага
        /// </summary>
        public int probability;

        public CoinDropRate(int qty, int probability)
        {
            this.qty = qty;
            this.probability = probability;
        }
    }

    public enum Type
    {
        Default,
        Static,
        PathFinding
    }

    /// <summary>
    /// здоровъе
    /// </summary>
    public int hp = 1;

    /// <summary>
    /// максимальное кол-во здоровья
    /// </summary>
    [HideInInspector]
    public int maxHp = 0;

    /// <summary>
    /// является ли боссом
    /// </summary>
    public bool isBoss = false;

    /// <summary>
    /// корень тела
    /// </summary>
    public Transform body;

    /// <summary>
    /// корень тени
    /// </summary>
    public Transform shadowTransform;

    /// <summary>
    /// спрайт тела
    /// </summary>
    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// спрайт тени
    /// </summary>
    public SpriteRenderer spriteShadow;

    /// <summary>
    /// аниматор
    /// </summary>
    public Animator animator;

    /// <summary>
    /// аниматор баллона с воскл. знаком
    /// </summary>
    public Animator balloonExclamation;
    
    /// <summary>
    /// текущая позиция в сетке
    /// </summary>
    public int[] currentPosIndex = new int[2];
    /// <summary>
    /// тип
    /// </summary>
    public Type type;

    /// <summary>
    /// событие срабатывает, когда получает урон
    /// </summary>
    public event Action OnReceiveAttackEvent = delegate {  };
    /// <summary>
    /// получает ли сейчас урон
    /// </summary>
    private bool receivingDamage = false;
    /// <summary>
    /// мертв ли
    /// </summary>
    public bool dead = false;
    /// <summary>
    /// заспавнен ли (скрыт)
    /// </summary>
    public bool isHidden = false;
    /// <summary>
    /// неуязвим
    /// </summary>
    public bool invulnerable = false;
    /// <summary>
    /// спавнится ли
    /// </summary>
    [HideInInspector]
    public bool isSpawning = false;
    /// <summary>
    /// направление, в котором изначально смотрит враг
    /// </summary>
    public Extensions.Direction startDirection = Extensions.Direction.None;
    /// <summary>
    /// путь, по которому будет идти враг
    /// </summary>
    public Extensions.Direction[] path;
    /// <summary>
    /// может ли повторяться маршрут
    /// </summary>
    public bool isLoop;
    /// <summary>
    /// задержка перед стартом
    /// </summary>
    public float startDelay = 0;
    /// <summary>
    /// не выбрасывать монеты
    /// </summary>
    public bool dontDropCoins = false;
    /// <summary>
    /// партикл смерти
    /// </summary>
    public ParticleSystem particleDie;
    /// <summary>
    /// партикл удара
    /// </summary>
    public ParticleSystem particleHit;

    /// <summary>
    /// получает кол-во монет от умершего врага,
    /// согласно массиву существующих вероятностей
    /// </summary>
    /// <param name="coinDrops">Массив существукщих вариантов вероятного дропа</param>
    public int GetCoinDrop(CoinDropRate[] coinDrops)
    {
        // The int overload of Random.Range excludes its upper bound, so the roll is 1 to 100 and
        // probabilities read as percents.
        int rand = UnityEngine.Random.Range(1,101);
        int count = 0;

        // Chances are summed in array order. With rates (1 coin, 60), (3, 30), (5, 10), a roll of
        // 75 passes 60, stops at 90 and returns 3.
        for (int i = 0; i < coinDrops.Length; i++)
        {
            count += coinDrops[i].probability;

            if (rand <= count)
            {
                return coinDrops[i].qty;
            }
        }

        // If the chances add up to less than the roll, the first entry's qty is used. An empty
        // array throws here.
        return coinDrops[0].qty;
    }

    private float animateTime = 0.4f;

    /// <summary>
    /// Установить параметры врага
    /// </summary>
    /// <param name="startDelay">Задержка перед стартом</param>
    /// <param name="path">Маршрут перемещения и атаки</param>
    public void Set(float startDelay, Extensions.Direction[] path)
    {
        Set(startDelay, Extensions.Direction.None, path);
    }
    /// <summary>
    /// Установить параметры врага
    /// </summary>
    /// <param name="startDelay">Задержка перед стартом</param>
    /// <param name="startDirection">Изначальное направление, в котором повернут враг</param>
    public void Set(float startDelay, Extensions.Direction startDirection)
    {
        Set(startDelay, startDirection, null);
    }
    /// <summary>
    /// Установить параметры врага
    /// </summary>
    /// <param name="startDelay">Задержка перед стартом</param>
    /// <param name="startDirection">Изначальное направление, в котором повернут враг</param>
    /// <param name="path">Маршрут перемещения и атаки</param>
    public void Set(float startDelay, Extensions.Direction startDirection, Extensions.Direction[] path)
    {
        this.startDelay = startDelay;
        this.path = path;
        this.startDirection = startDirection;

        if (path != null)
        {
            if (path.Length == 0)
            {
                this.path = new Extensions.Direction[] { Extensions.Direction.None };
            }
            else
            {
                // IsLoop uses the current local position, so the enemy must already be placed. It
                // runs only for a non-empty path, and otherwise isLoop keeps its old value.
                isLoop = IsLoop();
            }
        }
    }

    /// <summary>
    /// Уменьшить масштаб спрайтов до нуля.
    /// Срабатывает при Awake, изначально спавнятся спрытытыми.
    /// </summary>
    public virtual void Awake()
    {
        // The enemy starts at zero scale and stays invisible until the spawn animation scales it
        // up.
        transform.localScale = Vector2.zero;
    }

    /// <summary>
    /// Записать максимальное кол-во хп и применить текущую глубину на спрайте
    /// </summary>
    public virtual void Start()
    {
        // maxHp is taken from whatever hp holds at Start, so hp set before Start becomes the
        // maximum.
        maxHp = hp;

        // Depth comes from the second grid coordinate, so currentPosIndex must be placed before
        // Start.
        spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
    }

    /// <summary>
    /// Проиграть анимацию спавна перед "пробуждением"
    /// </summary>
    /// <param name="delayToAnimate">Задержка перед анимацией спавна</param>
    public virtual void PrepareToSpawn(float delayToAnimate)
    {
        transform.localScale = new Vector3(0.3f, 0, 1);
        // Invoke calls by name, so renaming AnimateSpawn silently stops the spawn animation.
        Invoke("AnimateSpawn", delayToAnimate);

        Transform trans = LocationManager.Instance.spawnPrefab.Spawn(transform.parent, transform.localPosition);
        trans.SetScale(0);
        trans.gameObject.SetActive(true);
        // The marker grows 0.3 s before the enemy appears, spins twice, and shrinks 0.2 s after.
        // With a delay of 1 it grows at 0.7–0.9 s, spins until 1.8 s, and shrinks and is recycled
        // at 1.2–1.5 s.
        trans.DOScale(1, 0.2f).SetDelay(delayToAnimate - 0.3f).SetEase(Ease.OutBack);
        trans.DOLocalRotate(new Vector3(0, 0, 720), 1.1f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetDelay(delayToAnimate - 0.3f);
        trans.DOScale(0, 0.3f).SetDelay(delayToAnimate + 0.2f).OnComplete(() =>
        {
            trans.Recycle();
        });
    }
    /// <summary>
    /// Анимация спавна
    /// </summary>
    public void AnimateSpawn()
    {
        // The enemy overshoots to 1.45 in 0.28 s, then settles to 1 in 0.12 s, so the whole pop
        // takes animateTime (0.4 s).
        transform.DOScale(1.45f, animateTime * 0.7f).SetEase(Ease.OutQuad);
        transform.DOScale(1f, animateTime * 0.3f).SetEase(Ease.OutBack).SetDelay(animateTime * 0.7f);
    }

    /// <summary>
    /// "Пробуждение" - когда игрок натыкается на клетку с этим врагом
    /// </summary>
    public virtual void WakeUp()
    {
    }

    /// <summary>
    /// Подвергнуться атаке, уменьшить хп
    /// </summary>
    /// <param name="dir">Направление, в котором будет сдвинут при нанесении урона</param>
    /// <param name="damage">Урон</param>
    public virtual bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            OnReceiveAttack();

            Invoke("EndDamage", 1f);
            // Overkill leaves hp at 0, never negative.
            hp = Mathf.Clamp(hp - damage, 0, 999);

            // The start value is read from the material, so the flash goes to 1 and back over 0.25
            // s.
            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1, 0.125f).SetLoops(2, LoopType.Yoyo);
            body.DOScale(new Vector3(0.8f, 1.1f, 1), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            // The body is pushed 0.35 units along dir and back. A zero dir, as in Kill, gives no
            // push.
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);
            CameraController.Shake(0.08f, 2.5f, 0);

            if (hp <= 0)
            {
                Die();
            }
            else if (particleHit != null)
            {
                particleHit.Play();
            }

            // This is true whenever the hit lands, including a killing one. It is false only while
            // invulnerable.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Убить
    /// </summary>
    public void Kill()
    {
        // This is cleared first because ReceiveAttack ignores hits while invulnerable is set.
        invulnerable = false;
        ReceiveAttack(Vector2.zero, 99);
    }

    /// <summary>
    /// Вызывает событие при получении атаки (для подписок компонентов)
    /// </summary>
    public void OnReceiveAttack()
    {   
        OnReceiveAttackEvent();
    }

    /// <summary>
    /// Завершить получение атаки
    /// </summary>
    void EndDamage()
    {
        invulnerable = false;
    }

    /// <summary>
    /// Умереть
    /// </summary>
    public virtual void Die()
    {
        // The dead flag makes repeat calls do nothing, so the enemy count and the cell are
        // released once.
        if (!dead)
        {
            LocationManager.Instance.RemoveEnemy();
            dead = true;
            LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "E");

            OnDie();
        }
    }

    /// <summary>
    /// Действия при смерти
    /// </summary>
    public virtual void OnDie()
    {
        if(particleDie != null)
        {
            particleDie.UpdateParticleDepth(currentPosIndex[1], 4);
            particleDie.Play();
        }

        // The object stays active for 2 s so the death particles and the 0.5 s fade can finish.
        Invoke("Disable", 2f);
        spriteRenderer.DOFade(0, 0.5f);
        spriteShadow.DOFade(0, 0.5f);
    }

    /// <summary>
    /// Скрыть врага
    /// </summary>
    void Disable()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Проверит, является ли его путь циклическим
    /// </summary>
    /// <returns>Возвращает true, если является)</returns>
    public bool IsLoop()
    {
        // Steps are summed from the current position. Up, Right, Down, Left returns to the start,
        // so it counts as a loop.
        Vector2 end = transform.localPosition;
        for (int i = 0; i < path.Length; i++)
        {
            end += path[i].ToVector2();
        }
        return (Vector2)transform.localPosition == end;
    }
}
