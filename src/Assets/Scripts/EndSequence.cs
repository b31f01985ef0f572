/*
 * Runs the game's closing cutscene by stepping through timed coroutine stages. Start hides the
 * effect children, clears pickups and starts EndSequenceImpl. That coroutine moves the player,
 * fades the battle music and widens the main camera over the minimap's area, then turns on the
 * beam and re-enables the Animator. The public methods RevealHealedLand and ReadyForBigHit switch
 * effects on and off, and the reveal coroutine ends by showing the continue button. All stages
 * share the same cached camera, effect and music references.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class EndSequence : MonoBehaviour
{
    //Called in inspector
    public float camerasResizeTime;

    //Called in inspector
    public GameObject healedLand;

    //Called in inspector
    public AudioClip transformationSequence;

    private Camera mainCamera;
    private Camera minimap;
    private Camera menuCamera;
    /// <summary>
    /// Kept at zero scale from Start until RevealHealedLandImpl grows it by 0.2 per frame for 150
    /// frames, to a final scale of 30.
    /// </summary>
    private GameObject spriteMask;
    private Player player;
    private GameObject finalBeam;
    private GameObject bigHit;
    private GameObject sustainedSplash;
    private GameObject finalExplosion;
    private GameObject revealCircle;

    private AudioManager audioManager;
    private AudioSource rejectionMusic;
    private AudioSource blissMusic; 

    void Start()
    {
        // Each tag must match an object that has a Camera component, or GetComponent is called on
        // null and Start stops there.
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        minimap = GameObject.FindGameObjectWithTag("Minimap").GetComponent<Camera>();
        menuCamera = GameObject.FindGameObjectWithTag("MenuCamera").GetComponent<Camera>();

        spriteMask = transform.Find("Sprite mask").gameObject;
        spriteMask.transform.localScale = new Vector3(0, 0, 1);

        // The coroutine's first step is a yield, so its body resumes next frame, after the rest of
        // Start has set player and the effect references it uses.
        StartCoroutine(EndSequenceImpl());

        // Item spawning stays disabled for the rest of the scene.
        FindObjectOfType<SpawnItems>().enabled = false;

        //Remove ammo and resource objects that were there before
        GameObject[] ammoCrates = GameObject.FindGameObjectsWithTag("Ammo");
        foreach (GameObject ammoCrate in ammoCrates)
            Destroy(ammoCrate);
        GameObject[] resourcePickUps = GameObject.FindGameObjectsWithTag("Resource");
        foreach (GameObject resourcePickUp in resourcePickUps)
            Destroy(resourcePickUp);
        GameObject[] healthCrates = GameObject.FindGameObjectsWithTag("Health");
        foreach (GameObject healthCrate in healthCrates)
            Destroy(healthCrate);

        // Held off until EndSequenceImpl finishes moving the camera, which re-enables it as its
        // last step.
        GetComponent<Animator>().enabled = false;

        player = Globals.GetPlayerObject().GetComponent<Player>();

        // Each effect child is looked up by exact name and hidden until the stage that needs it.
        finalBeam = transform.Find("FinalBeamContinuous").gameObject;
        finalBeam.SetActive(false);

        bigHit = transform.Find("BigHit").gameObject;
        bigHit.SetActive(false);

        sustainedSplash = transform.Find("SustainedSplash").gameObject;
        sustainedSplash.SetActive(false);

        finalExplosion = transform.Find("FinalExplosion").gameObject;
        finalExplosion.SetActive(false);

        revealCircle = transform.Find("RevealCircle").gameObject;
        revealCircle.transform.localScale = new Vector3(0, 0, 1);
        revealCircle.SetActive(false);

        rejectionMusic = GameObject.Find("MusicRejection").GetComponent<AudioSource>();
        blissMusic = GameObject.Find("MusicBliss").GetComponent<AudioSource>();
    }

    private void Update()
    {
        //Used for debugging (for testing out the animation)
        if (Input.GetKeyDown(KeyCode.E))
        {
            // Each press starts another run alongside any run still in progress.
            StartCoroutine(EndSequenceImpl());
        }
    }

    /// <summary>
    /// Lowers the volume linearly from 1 toward 0 over two seconds; at 0.5 s it is 0.75.
    /// </summary>
    IEnumerator FadeOutBattleMusic()
    {
        float fadeOutDuration = 2f;
        float startTime = Time.time;
        while ((Time.time - startTime) < fadeOutDuration)
        {
            float timePassedNormalized = (Time.time - startTime) / fadeOutDuration;
            rejectionMusic.volume = 1 - timePassedNormalized;

            yield return null;
        }
    }

    /// <summary>
    /// Starts playback, then raises the volume linearly from 0 over two seconds, so the clip starts
    /// silent and grows louder.
    /// </summary>
    IEnumerator FadeInBlissMusic()
    {
        blissMusic.Play();

        float fadeInDuration = 2f;
        float startTime = Time.time;
        while ((Time.time - startTime) < fadeInDuration)
        {
            float timePassedNormalized = (Time.time - startTime) / fadeInDuration;
            blissMusic.volume = timePassedNormalized;

            yield return null;
        }
    }

    /// <summary>
    /// Stage order: player stage 1, a pause, a teleport, another pause, music fade, camera
    /// widening, then player stage 2 with the beam and Animator turned on.
    /// </summary>
    IEnumerator EndSequenceImpl()
    {
        //Make sure player has existed for at least one frame
        yield return null;

        player.TriggerEndSequence1();

        yield return new WaitForSeconds(0.5f);

        player.Teleport(new Vector2(2295, 250));

        yield return new WaitForSeconds(0.5f);

        // Not awaited, so the fade runs while the camera widens.
        StartCoroutine(FadeOutBattleMusic());

        //Decrease minimap, increase main map
        float resizePerSecond = minimap.rect.width / camerasResizeTime;
        // Dividing by 60 turns the per-second rate into a per-frame step, so the widening lasts
        // camerasResizeTime seconds at 60 frames per second; with a minimap width of 0.25 and a
        // time of 2 s the step is about 0.0021 per frame.
        float resizePerFrame = resizePerSecond / 60f; 
        float finalMainCameraSize = 960;
        float mainCameraSizeDif = finalMainCameraSize - mainCamera.orthographicSize;
        // Size step per frame toward 960; from an orthographic size of 540 over 2 s that is 420 /
        // 2 / 60 = 3.5.
        float mainCameraSizeDifPerFrame = (mainCameraSizeDif / camerasResizeTime) / 60f;

        minimap.enabled = false;
        menuCamera.gameObject.SetActive(false);
        mainCamera.gameObject.transform.Find("Canvas/CylinderRight").gameObject.SetActive(false);
        mainCamera.gameObject.transform.Find("Canvas/CylinderLeft").gameObject.SetActive(false);

        Vector3 mainCameraTargetPos = gameObject.transform.Find("MainSprite").position;
        // Takes the camera's own z, so the per-frame move only pans in x and y and the depth stays
        // the same.
        mainCameraTargetPos.z = mainCamera.transform.position.z;
        // Per-frame offset that brings the camera to the MainSprite position over the same number
        // of frames as the resize.
        Vector3 mainCameraPosDif = (mainCameraTargetPos - mainCamera.transform.position) / camerasResizeTime / 60f;

        // The "Left" setting widens only the right edge; any other value moves the left edge out
        // and also extends the right edge.
        if (PlayerPrefs.GetString("Handedness") == "Left")
        {
            //End when the right border of the main camera reaches the right border of the screen
            float totalX = minimap.rect.width + mainCamera.rect.xMax;
            while (mainCamera.rect.xMax < totalX)
            {
                Rect mainCameraRect = new Rect(mainCamera.rect);
                mainCameraRect.xMax += resizePerFrame;
                mainCamera.rect = mainCameraRect;
                mainCamera.orthographicSize += mainCameraSizeDifPerFrame;
                mainCamera.transform.position += mainCameraPosDif;

                yield return null;
            }
        }
        else
        {
            //End when the left border of the main camera is justa bit to the right of where the minimap starts - in this case 1 - xMax
            float xMargin = 1 - mainCamera.rect.xMax; //needs epsilon, can't be to exact
            
            // For example, with x at 0.25 and xMax at 1, xMargin is 0 and x falls by one step each
            // frame until it reaches 0 or less.
            while (mainCamera.rect.x > xMargin)
            {
                Rect mainCameraRect = new Rect(mainCamera.rect);
                mainCameraRect.x -= resizePerFrame;
                mainCameraRect.xMax += resizePerFrame;
                mainCamera.rect = mainCameraRect;
                mainCamera.orthographicSize += mainCameraSizeDifPerFrame;
                mainCamera.transform.position += mainCameraPosDif;

                yield return null;
            }
        }

        //before revelation
        player.TriggerEndSequence2();

        // Looked up here, at first use, and kept in the field.
        audioManager = FindObjectOfType<AudioManager>();
        audioManager.PlayPositionIndependentClip(transformationSequence);

        //Turn on the beam
        finalBeam.SetActive(true);
        sustainedSplash.SetActive(true);

        // Re-enabled only now that the camera and beam are in place.
        GetComponent<Animator>().enabled = true;
    }

    /// <summary>
    /// Shows the final explosion and starts growing the mask and the reveal circle.
    /// </summary>
    public void RevealHealedLand()
    {
        finalExplosion.SetActive(true);
        StartCoroutine(RevealHealedLandImpl());
    }

    IEnumerator RevealHealedLandImpl()
    {
        revealCircle.SetActive(true);
        float step = 0.2f;
        float stepRevealCircle = 0.02f;

        // Grows both objects for 150 frames; the circle goes from 0 to a scale of 3.
        for (int i = 0; i < 150; ++i)
        {
            Vector3 oldScale = spriteMask.transform.localScale;
            oldScale.x += step;
            oldScale.y += step;
            spriteMask.transform.localScale = oldScale;

            Vector3 oldScaleRevealCircle = revealCircle.transform.localScale;
            oldScaleRevealCircle.x += stepRevealCircle;
            oldScaleRevealCircle.y += stepRevealCircle;
            revealCircle.transform.localScale = oldScaleRevealCircle;

            yield return null;
        }

        // Hides the circle once it is full size, then fades in the new music, waits, moves the
        // player away and shows the continue button after two more seconds.
        revealCircle.SetActive(false);

        StartCoroutine(FadeInBlissMusic());

        yield return new WaitForSeconds(2);

        player.Teleport(new Vector2(-2000, -2000));

        yield return new WaitForSeconds(2);

        FindObjectOfType<MainScript>().ShowContinueButton();
    }

    /// <summary>
    /// Switches the continuous beam off before player stage 3 and the single big-hit effect.
    /// </summary>
    public void ReadyForBigHit()
    {
        //Turn off the beam
        finalBeam.SetActive(false);
        sustainedSplash.SetActive(false);

        //Last part before the bighit
        player.TriggerEndSequence3();

        bigHit.SetActive(true);
    }
}
