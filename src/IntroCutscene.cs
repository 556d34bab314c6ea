/*
 * Runs a scripted two-step encounter, started when the player reaches given grid columns, plus a
 * separate portal-destruction sequence. OnEnable ties OnPlayerMove to the "PlayerChangePosition"
 * event, and each move compares currentAnimationStep and the player's x index to start
 * PlayAnimationStep1 (step 0) or PlayAnimationStep2 (step 1). Each coroutine blocks input and
 * movement, hides the interface, detaches the camera, plays audio and animation, then returns
 * control through EndAnimation1 or EndAnimation2. Step 1 spawns three slimes from the portal, and
 * ResetSlimes then swaps them for three fresh slimes on second paths. OnDestroyTree is a public
 * coroutine with its own lock, shake, destruction and quest-completion timing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class IntroCutscene : MonoBehaviour {

    public GameObject prefabRedSlime;
    public GameObject prefabBlueSlime;

    public Animator animatorMysteriousNpc;

    public RedPortal redPortal;

    public DeadTree deadTree;

    /// <summary>
    /// Direction sequences given to Set for the three portal spawns in step 1, in spawn order:
    /// blue, red, blue.
    /// </summary>
    public Extensions.Direction[] pathEnemy1;
    public Extensions.Direction[] pathEnemy2;
    public Extensions.Direction[] pathEnemy3;

    /// <summary>
    /// Paths for the replacement slimes made in ResetSlimes: 1 for the blue slime at (-1,+2), 2 for
    /// the red at (+2,-3), 3 for the blue at (-2,-2), all index offsets from the portal.
    /// </summary>
    public Extensions.Direction[] secondPathEnemy1;
    public Extensions.Direction[] secondPathEnemy2;
    public Extensions.Direction[] secondPathEnemy3;

    /// <summary>
    /// Compared by equality with the player's x index, so the player must land exactly on that
    /// column (7 or 14 by default) for a step to start.
    /// </summary>
    public int positionXToTriggerAnimation1 = 7;
    public int positionXToTriggerAnimation2 = 14;
    /// <summary>
    /// 0 waits for the first trigger, 1 for the second, 2 means both steps have run; each coroutine
    /// advances it before its first yield.
    /// </summary>
    public int currentAnimationStep = 0;

    /// <summary>
    /// Wait in OnDestroyTree between the screen blink and marking the quest complete.
    /// </summary>
    public float timeToFlashScreen = 0.4f;
    public float flashTime = 0.15f;

    /// <summary>
    /// Kept so ResetSlimes can call Die on the step-1 slimes after the cutscene.
    /// </summary>
    private EnemyBlueSlime blueSlime1;
    private EnemyBlueSlime blueSlime2;
    private EnemyRedSlime redSlime1;

    void Awake() {
    }

    void OnEnable() {
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
    }

    void OnDisable() {
        // Pairs with the StartListening in OnEnable, so a disabled cutscene no longer reacts to
        // player moves.
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
    }

    void OnPlayerMove() {
        // StartCoroutine runs each step up to its first yield at once, and that part already
        // changes currentAnimationStep, so with equal trigger columns both steps would start on
        // the same move.
        if (currentAnimationStep == 0 && GameManager.Instance.player.currentPosIndex[0] == positionXToTriggerAnimation1)
            StartCoroutine(PlayAnimationStep1());
        if (currentAnimationStep == 1 && GameManager.Instance.player.currentPosIndex[0] == positionXToTriggerAnimation2)
            StartCoroutine(PlayAnimationStep2());
    }

    IEnumerator PlayAnimationStep1() {
        ScreenManager.Instance.screenIngame.ButtonHideControlsBalloon();

        MasterAudio.Instance.crossFadeTime = 0.6f;
        MasterAudio.TriggerPlaylistClip("cutscene_introduction_encounter_phase1");

        InputManager.Instance.detectionEnabled = false;
        GameManager.Instance.player.canMove = false;
        GameManager.Instance.arrowAngle.gameObject.SetActive(false);

        // Set before the first yield so later moves during the cutscene can't start step 1 again.
        currentAnimationStep = 1;

        ScreenManager.Instance.screenIngame.HideInterface();

        yield return new WaitForSeconds(1f);

        MasterAudio.PlaySound3DAtVector3AndForget("misc_npc_mysteriousVillain_laugh", animatorMysteriousNpc.transform.position);

        // Following is switched off before panning to the portal's x (y and z kept); EndAnimation1
        // turns it back on.
        CameraController.Instance.follow = false;

        CameraController.Instance.cameraTransform.DOMove(new Vector3(redPortal.transform.position.x, CameraController.Instance.cameraTransform.position.y, CameraController.Instance.cameraTransform.position.z), 1.5f);

        // 1.55 s just outlasts the 1.5 s camera pan, so spawning starts once the camera has
        // arrived.
        yield return new WaitForSeconds(1.55f);

        //Spawn Enemy1
        blueSlime1 = Instantiate(prefabBlueSlime, transform).GetComponent<EnemyBlueSlime>();
        blueSlime1.transform.position = redPortal.transform.position;

        blueSlime1.spriteRenderer.material.SetFloat("_FlashAmount", 1f);
        // The slime starts fully flashed, holds for 0.15 s, then fades to 0 over 0.15 s, ending at
        // 0.3 s together with the scale-in below.
        DOTween.To(() => blueSlime1.spriteRenderer.material.GetFloat("_FlashAmount"), x => blueSlime1.spriteRenderer.material.SetFloat("_FlashAmount", x), 0f, 0.15f).SetDelay(0.15f);

        blueSlime1.transform.SetScale(0f);
        blueSlime1.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_spawnMonster", redPortal.transform.position);

        // Array assignment, so the slime refers to the portal's own index array before Set and
        // grid registration use it.
        blueSlime1.currentPosIndex = redPortal.currentPosIndex;
        blueSlime1.Set(0f, pathEnemy1);
        // Cutscene slimes drop no coins when they die.
        blueSlime1.dontDropCoins = true;

        // Registers the slime as "E" on the portal's cell, so the location grid knows the tile is
        // taken.
        LocationManager.Instance.PutObjectOnPosition(blueSlime1.currentPosIndex, "E", blueSlime1.transform);

        blueSlime1.WakeUp();

        yield return new WaitForSeconds(1.1f);

        //Spawn Enemy2
        redSlime1 = Instantiate(prefabRedSlime, transform).GetComponent<EnemyRedSlime>();
        redSlime1.transform.position = redPortal.transform.position;

        redSlime1.spriteRenderer.material.SetFloat("_FlashAmount", 1f);
        DOTween.To(() => redSlime1.spriteRenderer.material.GetFloat("_FlashAmount"), x => redSlime1.spriteRenderer.material.SetFloat("_FlashAmount", x), 0f, 0.15f).SetDelay(0.15f);

        redSlime1.transform.SetScale(0f);
        redSlime1.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_spawnMonster", redPortal.transform.position);

        redSlime1.currentPosIndex = redPortal.currentPosIndex;
        redSlime1.Set(0f, pathEnemy2);
        redSlime1.dontDropCoins = true;

        LocationManager.Instance.PutObjectOnPosition(redSlime1.currentPosIndex, "E", redSlime1.transform);

        redSlime1.WakeUp();

        yield return new WaitForSeconds(1.1f);

        //Spawn Enemy3
        blueSlime2 = Instantiate(prefabBlueSlime, transform).GetComponent<EnemyBlueSlime>();
        blueSlime2.transform.position = redPortal.transform.position;

        blueSlime2.spriteRenderer.material.SetFloat("_FlashAmount", 1f);
        DOTween.To(() => blueSlime2.spriteRenderer.material.GetFloat("_FlashAmount"), x => blueSlime2.spriteRenderer.material.SetFloat("_FlashAmount", x), 0f, 0.15f).SetDelay(0.15f);

        blueSlime2.transform.SetScale(0f);
        blueSlime2.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_spawnMonster", redPortal.transform.position);

        blueSlime2.currentPosIndex = redPortal.currentPosIndex;
        blueSlime2.Set(0f, pathEnemy3);
        blueSlime2.dontDropCoins = true;

        LocationManager.Instance.PutObjectOnPosition(blueSlime2.currentPosIndex, "E", blueSlime2.transform);

        blueSlime2.WakeUp();

        // Spawns are 1.1 s apart; the last one gets 1.6 s before control returns.
        yield return new WaitForSeconds(1.6f);

        //EndAnimation
        EndAnimation1();

        yield return new WaitForSeconds(0.3f);

        // Phase 2 starts 0.3 s after control returns: its intro plays at once and the loop is
        // queued to follow it.
        MasterAudio.Instance.crossFadeTime = 0f;
        MasterAudio.TriggerPlaylistClip("cutscene_introduction_encounter_phase2_intro");
        MasterAudio.QueuePlaylistClip("cutscene_introduction_encounter_phase2_loop");
    }

    /// <summary>
    /// Restores interface, input, movement and camera follow; the arrow hidden in step 1 is not
    /// reactivated here.
    /// </summary>
    void EndAnimation1() {
        ScreenManager.Instance.screenIngame.ShowInterface();

        InputManager.Instance.detectionEnabled = true;
        GameManager.Instance.player.canMove = true;

        CameraController.Instance.follow = true;

        // Called by name through Invoke, so the string must match the method name; the 0.5 s delay
        // comes after the player regains control.
        Invoke("ResetSlimes", 0.5f);
    }

    /// <summary>
    /// Kills the three portal slimes and places three new ones near the portal without the flash
    /// effect, staggering their starts by startDelay 0, 0.5 and 1 s.
    /// </summary>
    void ResetSlimes() {
        blueSlime1.Die();
        blueSlime2.Die();
        redSlime1.Die();

        EnemyBlueSlime blueSlime = Instantiate(prefabBlueSlime, transform).GetComponent<EnemyBlueSlime>();
        blueSlime.transform.position = redPortal.transform.GetPositionCustomXY(-1f, -2f);
        blueSlime.transform.SetScale(0f);
        blueSlime.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        blueSlime.currentPosIndex = new int[2] { redPortal.currentPosIndex[0] - 1, redPortal.currentPosIndex[1] + 2 };
        blueSlime.Set(0f, secondPathEnemy1);
        blueSlime.startDelay = 0f;

        LocationManager.Instance.PutObjectOnPosition(blueSlime.currentPosIndex, "E", blueSlime.transform);

        blueSlime.WakeUp();

        EnemyRedSlime redSlime = Instantiate(prefabRedSlime, transform).GetComponent<EnemyRedSlime>();
        redSlime.transform.position = redPortal.transform.GetPositionCustomXY(2f, 3f);
        redSlime.transform.SetScale(0f);
        redSlime.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        redSlime.currentPosIndex = new int[2] { redPortal.currentPosIndex[0] + 2, redPortal.currentPosIndex[1] - 3 };
        redSlime.Set(0f, secondPathEnemy2);
        redSlime.startDelay = 0.5f;

        LocationManager.Instance.PutObjectOnPosition(redSlime.currentPosIndex, "E", redSlime.transform);

        redSlime.WakeUp();


        EnemyBlueSlime blueSlime3 = Instantiate(prefabBlueSlime, transform).GetComponent<EnemyBlueSlime>();
        blueSlime3.transform.position = redPortal.transform.GetPositionCustomXY(-2f, 2f);
        blueSlime3.transform.SetScale(0f);
        blueSlime3.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

        blueSlime3.currentPosIndex = new int[2] { redPortal.currentPosIndex[0] - 2, redPortal.currentPosIndex[1] - 2 };
        blueSlime3.Set(0f, secondPathEnemy3);
        blueSlime3.startDelay = 1f;

        LocationManager.Instance.PutObjectOnPosition(blueSlime3.currentPosIndex, "E", blueSlime3.transform);

        blueSlime3.WakeUp();
    }

    /// <summary>
    /// Step 2 pauses the music, pans to the villain, plays its surprise and disappearance, then
    /// opens the second tutorial.
    /// </summary>
    IEnumerator PlayAnimationStep2() {
        MasterAudio.PausePlaylist();

        InputManager.Instance.detectionEnabled = false;
        GameManager.Instance.player.canMove = false;

        ScreenManager.Instance.screenIngame.HideInterface();
        GameManager.Instance.arrowAngle.gameObject.SetActive(false);

        // Moves past step 1 at once, so OnPlayerMove won't start step 2 again.
        currentAnimationStep = 2;

        CameraController.Instance.follow = false;

        // Pans 2 units left of the portal's x in 0.5 s; the 0.4 s wait below lets most of the pan
        // play before the villain reacts.
        CameraController.Instance.cameraTransform.DOMove(new Vector3(redPortal.transform.position.x - 2f, CameraController.Instance.cameraTransform.position.y, CameraController.Instance.cameraTransform.position.z), 0.5f).SetEase(Ease.OutQuad);

        yield return new WaitForSeconds(0.4f);

        // Stops any laugh from step 1 that is still playing before the surprised sound.
        MasterAudio.StopAllOfSound("misc_npc_mysteriousVillain_laugh");

        MasterAudio.PlaySound3DAtVector3AndForget("misc_npc_mysteriousVillain_surprised", animatorMysteriousNpc.transform.position, 1f, null, 0.7f);

        animatorMysteriousNpc.SetTrigger("SurpriseIn");

        // The villain holds the surprise animation for 2 s before the Disappear trigger.
        yield return new WaitForSeconds(2f);

        animatorMysteriousNpc.SetTrigger("Disappear");

        MasterAudio.PlaySound3DAtVector3AndForget("misc_npc_mysteriousVillain_disappear", animatorMysteriousNpc.transform.position);

        // Phase 3 music cuts in with no crossfade, intro first and loop queued after it.
        MasterAudio.Instance.crossFadeTime = 0f;
        MasterAudio.TriggerPlaylistClip("cutscene_introduction_encounter_phase3_intro");
        MasterAudio.QueuePlaylistClip("cutscene_introduction_encounter_phase3_loop");

        yield return new WaitForSeconds(0.9f);

        EndAnimation2();
    }

    /// <summary>
    /// Gives control back and shows the second tutorial screen on top after 0.9 s; as in step 1,
    /// the arrow is not reactivated.
    /// </summary>
    void EndAnimation2() {
        ScreenManager.Instance.screenIngame.ShowInterface();

        InputManager.Instance.detectionEnabled = true;

        CameraController.Instance.follow = true;

        GameManager.Instance.player.canMove = true;

        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenSecondTutorial, 0f, true);
    }

    /// <summary>
    /// The playlist fade takes 1.5 s, while the waits add up to 0.5 + 0.4 + 0.2 + 0.5 = 1.6 s by
    /// default, so the music is already silent when PausePlaylist runs.
    /// </summary>
    public IEnumerator OnDestroyTree() {
        GameManager.Instance.arrowAngle.gameObject.SetActive(false);

        InputManager.Instance.detectionEnabled = false;
        GameManager.Instance.player.canMove = false;

        CameraController.Shake(0.4f, 3f, 0.45f);

        MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_destroy", transform.position, 1f, null, 0.45f);

        MasterAudio.FadePlaylistToVolume(0f, 1.5f);

        yield return new WaitForSeconds(0.5f);

        // The portal is destroyed 0.5 s into the shake, then the screen blinks twice with 0.1
        // passed as the first argument.
        redPortal.SetDestroyed();

        ScreenManager.Instance.BlinkScreen(0.1f, 2);

        yield return new WaitForSeconds(timeToFlashScreen);

        // Quest 1 of the second-level tutorial is completed only after the blink delay.
        ScreenManager.Instance.screenSecondTutorial.tutorialSecondLevel.SetQuestCompleted(1);

        yield return new WaitForSeconds(0.2f);

        // Only movement and input are restored; the interface and arrow are left as they were.
        GameManager.Instance.player.canMove = true;
        InputManager.Instance.detectionEnabled = true;

        yield return new WaitForSeconds(0.5f);
        MasterAudio.PausePlaylist();
    }
}
