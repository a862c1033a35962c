/*
 * Plays layered combat music whose loudness follows danger. SelectSong or Observify builds one
 * looping AudioSource per clip of a chosen progression, all started at the same DSP time, and
 * SyncSources realigns them every 5 real seconds. Update sums threat from conscious AIs chasing
 * the player, blends it with the player's stamina into intensity, and turns intensity into layer
 * volumes so layers fade in one after another. When the music falls silent, ShuffleLayers may
 * reorder the layers. The simpleMusic preference disables all of this until Observify turns it
 * back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewMusicManager : MonoBehaviour
{
    public static NewMusicManager main;

    public ProcTrack[] combatTracks;

    public ProcTrack scaryTrack;

    private ProcTrack currentTrack;

    private Progression curProgression;

    /// <summary>
    /// Clamped to 0..1 each frame; the higher it is, the more layers are audible.
    /// </summary>
    public float intensity;

    [SerializeField] private List<AudioSource> sources;

    /// <summary>
    /// Number of active layers, reset to match sources after each rebuild or shuffle.
    /// </summary>
    private float layerAmount;

    /// <summary>
    /// Smoothed target that intensity jumps up to while there is threat.
    /// </summary>
    private float lowCutoff;

    private float syncCheckTime;

    private List<AIScript> ais;

    /// <summary>
    /// Loaded from the musicVol preference and multiplied into every layer volume.
    /// </summary>
    public float desiredVolume;

    private bool simpleMusic;

    private float trackVol;

    public bool finishedMission;

    /// <summary>
    /// Permits one shuffle per quiet spell; shuffleTime is the 15 second wait before another
    /// shuffle can be armed.
    /// </summary>
    private bool hasShuffledLayers;
    private float shuffleTime;

    private void Awake()
    {
        main = this;

        simpleMusic = PlayerPrefs.GetInt("simpleMusic") > 0;
        desiredVolume = PlayerPrefs.GetFloat("musicVol");
    }
    void Start()
    {
        if (!simpleMusic)
        {
            SelectSong();
            StartCoroutine(SyncSources());

            ais = new List<AIScript>();
            // AIs are gathered only here and in Observify, so AIs created later add no threat.
            ais.AddRange(FindObjectsOfType<AIScript>());
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Rebuilds the layers from a random progression of scaryTrack, the same way SelectSong does
    /// for combat tracks. If simple music had disabled this component, Observify re-enables it,
    /// restarts syncing, and enables all AIs before gathering them.
    /// </summary>
    public void Observify()
    {
        foreach (AudioSource s in sources)
        {
            Destroy(s);
        }
        sources.Clear();
        sources = new List<AudioSource>();

        ProcTrack scaryTr = scaryTrack;
        currentTrack = scaryTr;

        Progression curPro = scaryTr.progressions[Random.Range(0, scaryTr.progressions.Length)];
        curProgression = curPro;

        layerAmount = curPro.Clips.Length;

        trackVol = scaryTr.volume;

        hasShuffledLayers = true;

        for (int i = 0; i < curPro.Clips.Length; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.dopplerLevel = 0;
            source.spatialBlend = 0;
            source.loop = true;
            source.volume = 0.0f;
            source.clip = curPro.Clips[i];
            source.outputAudioMixerGroup = ResourceManager.main.mixer;
            // All layers are scheduled at the current DSP time so they start in step.
            source.PlayScheduled(AudioSettings.dspTime);
            sources.Add(source);
        }

        if (!enabled)
        {
            enabled = true;
            StartCoroutine(SyncSources());


            ais = new List<AIScript>();
            GameManager.main.EnableAllAis();
            ais.AddRange(FindObjectsOfType<AIScript>());
        }
    }

    void Update()
    {
        shuffleTime -= Time.deltaTime;

        if (Input.GetKeyDown(PlayerScript.player.keys["SkipSong"]) && !PlayerScript.player.observed)
        {
            SelectSong();
        }

        float threat = 0;
        BodyScript player = PlayerScript.player.bodyScript;
        // Only conscious AIs targeting the player add threat: their full threatMusicAmount if they
        // saw the player within 5 seconds, half within 15 seconds, and nothing after that.
        for (int i = 0; i < ais.Count; i++)
        {
            if (ais[i].body.IsConsc())
            {
                if (ais[i].targetBody == player)
                {
                    if (ais[i].timeSinceLastSeen < 5)
                    {
                        threat += ais[i].threatMusicAmount;
                    }
                    else if (ais[i].timeSinceLastSeen < 15)
                    {
                        threat += ais[i].threatMusicAmount * 0.5f;
                    }
                }
            }
        }

        // The target rises as stamina falls relative to max health, and rises further with threat.
        // For example, stamina 50 of 100 with threat 0.2 gives 1 - 0.5 + 0.27 = 0.77, approached
        // at a rate of 2 per second.
        lowCutoff = Mathf.Lerp(lowCutoff, 1 - PlayerScript.player.bodyScript.stamina / PlayerScript.player.bodyScript.maxHealth + threat * 1.35f, Time.deltaTime * 2.0f);

        // Intensity rises only while something threatens the player; otherwise it just decays by
        // 0.05 a second, so a full 1 fades to 0 in 20 seconds.
        if (intensity < lowCutoff)
        {
            if (threat > 0)
            {
                intensity = lowCutoff;
            }
        }

        intensity -= Time.deltaTime * 0.05f;

        intensity = Mathf.Clamp01(intensity);

        // Music goes silent after the mission ends, or when the player is dead with no swaps left.
        if (finishedMission || (!PlayerScript.player.bodyScript.isAlive && GameManager.main.swapAmount <= 0))
        {
            intensity = 0f;
        }

        // Layers fade in one after another. With 4 layers at intensity 0.6 the values are 2.4,
        // 1.4, 0.4 and -0.6, clamped to 1, 1, 0.4 and 0 before scaling.
        for (int i = 0; i < layerAmount; i++)
        {
            sources[i].volume = Mathf.Clamp01((intensity * layerAmount) - i) * trackVol * desiredVolume;
        }

        syncCheckTime += Time.deltaTime;

        // Layers are shuffled once when the music goes silent; another shuffle needs 15 seconds to
        // pass and intensity to come back first.
        if (intensity <= 0)
        {
            if (!hasShuffledLayers)
            {
                hasShuffledLayers = true;
                ShuffleLayers();
                shuffleTime = 15;
                print("Shuffling layers");
            }
        }
        if (shuffleTime < 0 && intensity > 0)
        {
            hasShuffledLayers = false;
        }
    }

    /// <summary>
    /// Every 5 real seconds, copies the first layer's playback position to all the others so the
    /// layers stay aligned.
    /// </summary>
    IEnumerator SyncSources()
    {
        while (true)
        {
            if (sources[0])
            {
                foreach (AudioSource source in sources)
                {
                    source.timeSamples = sources[0].timeSamples;
                }
                yield return new WaitForSecondsRealtime(5);
            }
        }
    }

    public void BecomeScary()
    {

    }

    /// <summary>
    /// Reorders the layers by the clip order of a random progression of the current track. Layers
    /// whose clip isn't in it are removed.
    /// </summary>
    public void ShuffleLayers()
    {
        if (currentTrack != null)
        {
            List<AudioSource> newSources = new List<AudioSource>();
            Progression curPro = currentTrack.progressions[Random.Range(0, currentTrack.progressions.Length)];
            for (int i = 0; i < curPro.Clips.Length; i++)
            {
                foreach (AudioSource source in sources)
                {
                    if (source.clip == curPro.Clips[i])
                    {
                        newSources.Add(source);
                    }
                }
            }

            foreach (AudioSource source in sources)
            {
                if (!newSources.Contains(source))
                {
                    Destroy(source);
                }
            }
            sources = newSources;
            layerAmount = sources.Count;
        }
    }

    /// <summary>
    /// Replaces every layer with a random progression of a random combat track; the SkipSong key
    /// also triggers this.
    /// </summary>
    public void SelectSong()
    {
        foreach (AudioSource s in sources)
        {
            Destroy(s);
        }
        sources.Clear();
        sources = new List<AudioSource>();

        ProcTrack curTr = combatTracks[Random.Range(0, combatTracks.Length)];
        currentTrack = curTr;

        Progression curPro = curTr.progressions[Random.Range(0, curTr.progressions.Length)];
        curProgression = curPro;

        layerAmount = curPro.Clips.Length;

        trackVol = curTr.volume;

        // Marked as already shuffled, so a fresh song keeps its layer order until intensity has
        // risen again after the shuffle wait.
        hasShuffledLayers = true;

        for (int i = 0; i < curPro.Clips.Length; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.dopplerLevel = 0;
            source.spatialBlend = 0;
            source.loop = true;
            source.volume = 0.0f;
            source.clip = curPro.Clips[i];
            source.outputAudioMixerGroup = ResourceManager.main.mixer;
            source.PlayScheduled(AudioSettings.dspTime);
            sources.Add(source);
        }
    }
}

/// <summary>
/// Inspector data for one music track: the progressions to pick from, and a volume that is
/// multiplied into every layer.
/// </summary>
[System.Serializable]
public class ProcTrack
{
    public string name;
    public Progression[] progressions;
    public float volume;
}
