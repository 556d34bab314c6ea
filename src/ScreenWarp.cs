/*
 * Runs the warp menu: opening it turns off input detection, hides the in-game HUD and plays a
 * DOTween intro, and closing it turns input back on at once but restores the HUD only after the
 * scale-out ends. Each destination button starts a LocationManager move coroutine and then asks
 * ScreenManager to hide this screen. ScreenManager.Animating is set true when either animation
 * starts and cleared in its completion callback, and ButtonClose ignores requests while it is set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScreenWarp : MonoBehaviour, IScreen
{
    public Transform contentScreen;

    public Image imageBlackMask;

    public RectTransform bgTop;
    public RectTransform bgBottom;
    public RectTransform bgCenter;
    public CanvasGroup canvasGroupButtons;

    public void Show(float delay = 0)
    {
        InputManager.Instance.detectionEnabled = false;

        gameObject.SetActive(true);
        AnimateOpen();
        ScreenManager.Instance.screenIngame.SetVisible(false);
    }

    public void Hide()
    {
        InputManager.Instance.detectionEnabled = true;

        AnimateHide();
    }

    public void Confirm()
    {
        ButtonClose();
    }

    public void Back()
    {
        ButtonClose();
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    void AnimateOpen()
    {
        // Values are reset first because a previous hide left contentScreen at scale 0 and the
        // mask fully transparent; without this a reopened screen would stay invisible.
        imageBlackMask.SetAlpha(0);
        contentScreen.SetScale(1);
        ScreenManager.Instance.Animating = true;
        bgCenter.sizeDelta = new Vector2(bgCenter.sizeDelta.x, 0);
        bgTop.SetScale(1);
        bgBottom.SetScale(1);
        // Each panel starts 129 units from where it comes to rest (top -346 to -217, bottom 293.5
        // to 164), so they slide in from opposite sides while the center grows to height 259.
        bgTop.SetAnchoredPositionY(-346);
        bgBottom.SetAnchoredPositionY(293.5f);

        canvasGroupButtons.alpha = 0;

        bgCenter.DOScaleHeight(259, 0.4f).SetEase(Ease.OutBack);
        bgBottom.DOAnchorPosY(164, 0.4f).SetEase(Ease.OutBack);
        bgTop.DOAnchorPosY(-217, 0.4f).SetEase(Ease.OutBack);
        // EndShow hangs on the button fade, which ends at 0.45 s (0.3 delay plus 0.15), after
        // every other open tween, so Animating clears last.
        canvasGroupButtons.DOFade(1, 0.15f).SetDelay(0.3f).OnComplete(EndShow);
        imageBlackMask.DOFade(1, 0.2f);
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(0, 0.2f);
        contentScreen.DOScale(0, 0.2f).SetEase(Ease.InOutQuad).OnComplete(EndHide);
    }

    public void ButtonAccessories()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToBuilding(LocationManager.Instance.town.buildingEntranceAccessories));
        ScreenManager.Instance.Hide(this);
    }

    /// <summary>
    /// Unlike its siblings, this button only closes the menu and starts no move.
    /// </summary>
    public void ButtonMounts()
    {        
        ScreenManager.Instance.Hide(this);
    }

    public void ButtonClothes()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToBuilding(LocationManager.Instance.town.buildingEntranceClothesStore));
        ScreenManager.Instance.Hide(this);
    }

    public void ButtonHouse()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToBuilding(LocationManager.Instance.town.buildingEntranceHouse));
        ScreenManager.Instance.Hide(this);
    }    

    public void ButtonPortal()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown());
        ScreenManager.Instance.Hide(this);

        // Invoke finds the method by its string name, so renaming DelayShowScreenWorldSelection
        // requires updating this string.
        Invoke("DelayShowScreenWorldSelection", 2.5f);
    }

    void DelayShowScreenWorldSelection()
    {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWorldSelection, 0.25f);        
    }        

    public void ButtonTimeAttack()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToNpc(LocationManager.Instance.town.npcTimeAttack));
        ScreenManager.Instance.Hide(this);
    }

    public void ButtonWorkshop()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToNpc(LocationManager.Instance.town.npcWorkshop));
        ScreenManager.Instance.Hide(this);
    }    

    public void ButtonClose()
    {
        // Stops a close from starting while an open or hide tween is still running.
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }
}
