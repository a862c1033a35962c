/*
 * Tracks one mission's enemy count, kills, timer and shot and damage totals, then ends it with a
 * rank screen. Start registers the static instance and counts enemies, so PlayerScript.player must
 * already exist; EnemyKilled updates the remaining count. FinishMission runs once: it locks the
 * player, scores the run, saves progress and best rank to PlayerPrefs and picks finish music.
 * After that, Update moves the camera through the finish points with black fades until Return
 * loads the level select scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class MissionManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, not Awake, so it is unset until this object's Start has run.
    /// </summary>
    public static MissionManager main;
    public int killAmount;
    public int totalEnemyCount;

    public TextMeshProUGUI killsText;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI comboText;
    public TextMeshProUGUI missionCompleteText;
    public TextMeshProUGUI finalPtsText;
    public TextMeshProUGUI finalKillsText;
    public TextMeshProUGUI finalRankText;
    public TextMeshProUGUI finalToNextText;
    public TextMeshProUGUI timeText;

    public GameObject finishScreen;

    public Image blackImg;
    /// <summary>
    /// Camera points for the finish tour, filled by FinishMission from the children of this
    /// object's second child.
    /// </summary>
    [SerializeField] private List<Transform> afterPoints = new List<Transform>();
    public bool finished;
    /// <summary>
    /// Unscaled seconds since finishing; this drives the opening fade and starts the tour after
    /// half a second.
    /// </summary>
    private float finishTime;
    /// <summary>
    /// Unscaled seconds spent at the current tour point; reset whenever the view moves on.
    /// </summary>
    private float curSeeTime;
    private int curSeeIndex;

    public Color[] rankColors;

    private Vector2 origComboTextPos;

    public int progressToSet;

    public int missionIndexToLoad;

    /// <summary>
    /// Scaled time since load. It keeps counting after finishing, but the final time is shown only
    /// once, at that moment.
    /// </summary>
    private float missionTimer;

    //Skoruuuu
    public int hitShots;
    public int missedShots;
    public int headShots;
    public float damageDealt;
    public float damageReceived;

    public TextMeshProUGUI damageText;
    public TextMeshProUGUI shotsText;
    public TextMeshProUGUI headshotsText;
    public TextMeshProUGUI performanceText;

    public TextMeshProUGUI ingameTimeText;

    void Start()
    {
        main = this;
        // A body counts as an enemy when it is not the player and its team differs from the
        // player's team.
        BodyScript[] AllBodies = (BodyScript[])FindObjectsOfType(typeof(BodyScript));

        foreach (BodyScript body in AllBodies)
        {
            if (!body.isPlayer && body.team != PlayerScript.player.bodyScript.team)
            {
                totalEnemyCount += 1;
            }
        }

        killsText.text = "Enemies: " + (totalEnemyCount - killAmount) + "/" + totalEnemyCount;

        // Cleared at load and set to missionIndexToLoad in FinishMission, so it holds that index
        // only after this mission has been finished.
        PlayerPrefs.SetInt("levelPref", 0);
    }

    public void EnemyKilled()
    {
        killAmount += 1;
        killsText.text = "Enemies: " + (totalEnemyCount - killAmount) + "/" + totalEnemyCount;
 
    }

    public void Explosion()
    {
        
    }

    public void CrateBreak()
    {
        
    }

    void Update()
    {
        missionTimer += Time.deltaTime;
        if (finished)
        {
            // Unscaled time keeps the finish sequence running even when Time.timeScale is zero.
            finishTime += Time.unscaledDeltaTime;
            // Moves the completion text a little toward 60% opaque white each frame.
            missionCompleteText.color = Color.Lerp(missionCompleteText.color, new Color(1, 1, 1, 0.6f), Time.unscaledDeltaTime);

            if (finishTime > 0.5f)
            {
                // The camera is pinned to the current point every frame, so afterPoints must not
                // be empty at this stage.
                Camera.main.transform.position = new Vector3(afterPoints[curSeeIndex].position.x, afterPoints[curSeeIndex].position.y,-4);
                curSeeTime += Time.unscaledDeltaTime;

                // For the first 3 seconds at a point, the black overlay fades out at 2 alpha per
                // second. After that it fades back in, and once alpha reaches 1 the tour moves to
                // the next point, wrapping back to the first.
                if (curSeeTime > 3)
                {
                    blackImg.color = new Color(0, 0, 0, blackImg.color.a + Time.unscaledDeltaTime*2);
                    if (blackImg.color.a >= 1)
                    {
                        curSeeTime = 0;
                        curSeeIndex += 1;
                        if (curSeeIndex >= afterPoints.Count)
                        {
                            curSeeIndex = 0;
                        }
                    }
                }
                else
                {
                    blackImg.color = new Color(0, 0, 0, blackImg.color.a - Time.unscaledDeltaTime * 2);
                }
            }
            else if(finishTime > 0)
            {
                // During the first half second the screen fades toward black before the tour
                // begins.
                blackImg.color = new Color(0, 0, 0, blackImg.color.a + Time.unscaledDeltaTime * 2);
            }

            // Return leaves for level select at any moment of the finish sequence.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                SceneLoader.main.LoadScene("LevelSelect");
            }
        }
        else
        {
            // Shows whole seconds, for example 12.6 s becomes "13s".
            ingameTimeText.text = Mathf.RoundToInt(missionTimer) + "s";
        }
        // The backslash key toggles the in-game timer whether or not the mission is finished.
        if (Input.GetKeyDown(KeyCode.Backslash))
        {
            ingameTimeText.gameObject.SetActive(!ingameTimeText.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Maps ranks 0 to 6 to D, C, B, A, S, U and X; any other value gets the default string.
    /// </summary>
    public static string IntToRank(int rank)
    {
        switch (rank)
        {
            default:
                return "ass";
            case 0:
                return "D";
            case 1:
                return "C";
            case 2:
                return "B";
            case 3:
                return "A";
            case 4:
                return "S";
            case 5:
                return "U";
            case 6:
                return "X";
        }
    }

    public void FinishMission()
    {
        // Because of this guard, repeat calls do nothing, so stats, saves and music happen once.
        if (!finished)
        {
            finished = true;

            // Iterating a Transform yields its direct children in order, so the tour follows the
            // order of child 1's children.
            foreach (Transform pos in transform.GetChild(1))
            {
                afterPoints.Add(pos);
            }

            blackImg.gameObject.SetActive(true);

            // Saved progress only ever rises; a lower progressToSet leaves it as it is.
            if (PlayerPrefs.GetInt("progress") < progressToSet)
            {
                PlayerPrefs.SetInt("progress", progressToSet);
            }

            PlayerScript.player.mainCanvas.gameObject.SetActive(false);

            PlayerScript.player.bodyScript.health = 99999;
            PlayerScript.player.bodyScript.maxHealth = 99999;
            PlayerScript.player.bodyScript.stamina = 99999;

            PlayerScript.player.crossLine.gameObject.SetActive(false);

            PlayerScript.player.missFinished = true;

            DismemberManager[] mans = PlayerScript.player.bodyScript.GetComponentsInChildren<DismemberManager>();
            foreach (DismemberManager man in mans){
                man.damageReq = 99999;
            }

            CameraFollow.cam.active = false;
            finishScreen.SetActive(true);
            finalKillsText.text = killAmount +"/"+ totalEnemyCount + " kills";

            int rank = 0;

            float damageRatio = 0;

            // This is the share of all damage that was dealt, and both branches compute
            // dealt/(dealt+received). For example, 300 dealt and 100 received gives 1 - 100/400 =
            // 0.75. With no damage either way the share is 0.
            if (damageDealt + damageReceived > 0){
                if (damageDealt > damageReceived){
                    damageRatio = 1.0f - damageReceived / ((float)damageReceived + (float)damageDealt);
                }
                else{
                    damageRatio = 0.0f + damageDealt / ((float)damageReceived + (float)damageDealt);
                }
            }
            else{
                damageRatio = 0;
            }

            float accuracyRatio = 0;
            // The same share for shots: 6 hits and 4 misses give 0.6, and no shots at all give 0.
            if (hitShots + missedShots > 0){
                if (hitShots > missedShots){
                    accuracyRatio = 1.0f - missedShots / ((float)missedShots + (float)hitShots);
                }
                else{
                    accuracyRatio = hitShots/((float)missedShots + (float)hitShots);
                }
            }
            else{
                accuracyRatio = 0;
            }

            float headShotRatio = (float)headShots / (float)hitShots;
            if (hitShots == 0){ 
                headShotRatio = 1;
            }

            damageText.text = "Damage ratio: " + Mathf.RoundToInt(damageRatio * 100) + "%";
            shotsText.text = "Accuracy: " + Mathf.RoundToInt(accuracyRatio * 100) + "%";
            headshotsText.text = "Headshot ratio: " + Mathf.RoundToInt(headShotRatio * 100) + "%";

            // Kill share is scaled by a clamped weighted mix. For example, 18/20 kills gives 0.9.
            // With accuracy 0.6, headshots 0.2 and damage 0.75, the mix is 1.213, clamped to 1.
            // That gives perf 0.9, which is rank 3 (A).
            // With no enemies the kill share is 1, as the headshot ratio is with no hits.
            float perf = (float)killAmount / (float)totalEnemyCount;
            if (totalEnemyCount == 0){
                perf = 1;
            }

            perf *= Mathf.Clamp01(accuracyRatio* 0.86f + headShotRatio* 0.26f + damageRatio * 0.86f);

            

            performanceText.text = "Total performance:" + Mathf.RoundToInt(perf*100) +"%";

            // Thresholds: D below 0.75, C below 0.85, B below 0.9, A below 0.95, and S from 0.95.
            // The message hints at what the next rank needs.
            if (perf < 0.75f)
            {
                rank = 0;
                finalToNextText.text = "Your performance is undesirable.";
            }
            else if (perf < 0.85f)
            {
                rank = 1;
                finalToNextText.text = "You can do better.";
            }
            else if (perf < 0.9f)
            {
                rank = 2;
                finalToNextText.text = "Not terrible.";
            }
            else if (perf < 0.95f)
            {
                rank = 3;
                finalToNextText.text = "Not bad.";
            }
            else
            {
                rank = 4;
                finalToNextText.text = "Kill all for rank U\n& don't die twice";
            }

            // S becomes U when every enemy is dead and GameManager.main.swapAmount is above zero,
            // and becomes X if hard mode is also on.
            if (rank == 4)
            {
                if (killAmount >= totalEnemyCount && GameManager.main.swapAmount > 0)
                {
                    if (!GameManager.main.hardMode)
                    {
                        rank = 5;
                        finalToNextText.text = "Finish on brutal mode for rank X";
                    }
                    else
                    {
                        rank = 6;
                        finalToNextText.text = "Well done.";
                    }
                }
            }

            // Finish music is chosen only when a MusicManager exists. Ranks D and C use clip 0, B
            // to S use clip 1, and U and X use clip 2, and canchange is cleared after each switch.
            if (MusicManager.main)
            {
                if (MusicManager.main.source.mute)
                {
                    MusicManager.main.source.mute = false;
                    MusicManager.main.source2.mute = false;
                }

                if (rank < 2)
                {
                    MusicManager.main.SwitchMusic(MusicManager.main.finishClips[0], 10);
                    MusicManager.main.canchange = false;
                }
                else if (rank < 5)
                {
                    MusicManager.main.SwitchMusic(MusicManager.main.finishClips[1], 10);
                    MusicManager.main.canchange = false;
                }
                else
                {
                    MusicManager.main.SwitchMusic(MusicManager.main.finishClips[2], 10);
                    MusicManager.main.canchange = false;
                }

                // NewMusicManager's Update forces its intensity to 0 once this is set, which
                // silences the layered music.
                NewMusicManager.main.finishedMission = true;
            }

            PlayerPrefs.SetInt("levelPref", missionIndexToLoad);

            // The best rank per scene is stored as rank + 1 under the scene name plus "score", so
            // a missing key, read as 0, means never ranked. The value is only ever raised.
            if (PlayerPrefs.GetInt(SceneManager.GetActiveScene().name + "score") < rank + 1)
            {
                PlayerPrefs.SetInt(SceneManager.GetActiveScene().name + "score", rank + 1);
            }

            finalRankText.text = IntToRank(rank);
            // rankColors needs an entry for each rank from 0 to 6.
            finalRankText.color = rankColors[rank];

            // Rounded to one decimal, so 83.47 s becomes 83.5.
            timeText.text = (Mathf.Round(missionTimer * 10f)*0.1f) + " seconds";
        }
    }
}
