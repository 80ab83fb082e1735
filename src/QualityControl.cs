/*
 * Adjusts rendering quality during a match from the measured frame rate, stepping through an
 * inspector-set list of presets by index. Awake applies the saved index. Update samples the
 * smoothed frame rate at most once per check period and counts consecutive low or high readings;
 * once a streak reaches the limit, LowerQuality or RaiseQuality moves one step down or up.
 * ApplyPreset pushes the preset into global settings and saves its index to PlayerPrefs, so the
 * choice carries across sessions.
 */
using UnityEngine;

public class QualityControl : MonoBehaviour
{

    [SerializeField]
    private QualityPreset[] qualityPresets;

    private QualityPreset currentQuality;

    [System.Serializable]
    public class QualityPreset
    {
        public string name;
        public bool lowQualityCanopies;
        public bool lowQualityShaders;
        public bool noShadows;
    }

    // Number of consecutive checks required to be bad/good before adjusting the detail level.
    private const int perfCountLimit = 4;
    // FPS range. We lower details below the lower limit and raise them above the upper limit.
    private const float fpsLowerLimit = 20;
    private const float fpsUpperLimit = 40;
    // Time between checks for detail level adjustment.
    private const float perfCheckPeriod = 1f;
    // Time during which we're not doing checks when entering the game.
    private const float perfCheckSpinUp = 1f;
    private float spinUpTime;

    private float avgFps;
    private float nextPerfCheckTime;
    private int badPerfCount;
    private int goodPerfCount;

    void Awake()
    {
        // With no saved value the last preset is used, and out-of-range values are clamped: a
        // stored 7 with three presets becomes index 2, and a negative value becomes 0.
        int preferredQuality = PlayerPrefs.GetInt("qualitySetting", qualityPresets.Length - 1);
        if (preferredQuality <= 0)
        {
            preferredQuality = 0;
        }
        else if (preferredQuality >= qualityPresets.Length)
        {
            preferredQuality = qualityPresets.Length - 1;
        }
        ApplyPreset(qualityPresets[preferredQuality]);
    }

    void Update()
    {
        // Outside a match or in AR mode the streaks clear and the spin-up restarts, so each match
        // begins with one unchecked second.
        if (!MatchManager.InGame() || ArMatchManager.inArMode)
        {
            // Don't interfere with quick play fail-safe
            badPerfCount = goodPerfCount = 0;
            spinUpTime = perfCheckSpinUp;
        }
        else
        {
            if (spinUpTime > 0)
            {
                spinUpTime -= Time.deltaTime;
                return;
            }

            // Support lengthy lags without degradation
            if (Time.time < nextPerfCheckTime)
            {
                return;
            }

            if (Time.smoothDeltaTime > 0)
            {
                // For example, a smoothDeltaTime of 0.06 s gives about 16.7 fps, which is below
                // the lower limit and counts as a bad reading.
                avgFps = 1 / Time.smoothDeltaTime;
            }
            else
            {
                //happens in editor sometimes..?
                return;
            }

            if (avgFps < fpsLowerLimit)
            {
                badPerfCount++;
                goodPerfCount = 0;
            }
            else if (avgFps > fpsUpperLimit)
            {
                goodPerfCount++;
                badPerfCount = 0;
            }
            else
            {
                badPerfCount = goodPerfCount = 0;
            }


            if (badPerfCount >= perfCountLimit)
            {
                LowerQuality();
                badPerfCount = goodPerfCount = 0;
            }
            else if (goodPerfCount >= perfCountLimit)
            {
                RaiseQuality();
                badPerfCount = goodPerfCount = 0;
            }

            // Max keeps the five-second pause set by a quality change from being cut down to the
            // normal one-second period.
            nextPerfCheckTime = Mathf.Max(nextPerfCheckTime, Time.time + perfCheckPeriod);
        }
    }

    void LowerQuality()
    {
        for (int i = 0; i < qualityPresets.Length; ++i)
        {
            if (currentQuality == qualityPresets[i] && i > 0)
            {                
                ApplyPreset(qualityPresets[i - 1]);
            }
        }
        nextPerfCheckTime = Time.time + 5f;
    }

    void RaiseQuality()
    {
        for (int i = 0; i < qualityPresets.Length; ++i)
        {
            if (currentQuality == qualityPresets[i] && i < qualityPresets.Length - 1)
            {                
                ApplyPreset(qualityPresets[i + 1]);
                break;
            }
        }
        nextPerfCheckTime = Time.time + 5f;
    }

    void ApplyPreset(QualityPreset preset)
    {
        Util.LogFormat("APPLYING QUALITY PRESET '{0}'", preset.name);
        PerformanceCutoffObject.useLowQualityObjects = preset.lowQualityCanopies;
        QualitySettings.shadows = (preset.noShadows ? ShadowQuality.Disable : ShadowQuality.HardOnly);
        Shader.globalMaximumLOD = (preset.lowQualityShaders) ? 125 : 200;
        currentQuality = preset;
        // The preset is matched by reference, and its index is saved so Awake restores it on the
        // next launch.
        for(int i = 0; i < qualityPresets.Length; i++)
        {
            if(currentQuality == qualityPresets[i])
            {
                PlayerPrefs.SetInt("qualitySetting", i);
            }
        }
    }
}
