/*
 * Picks a quality level at startup by timing repeated full-screen blits through a benchmark shader
 * and matching the average tick count against a descending threshold table. Awake either reuses
 * the level saved in PlayerPrefs or benchmarks and evaluates, then applies an optional inspector
 * override, then pushes the result to QualitySettings. Other components read the level through
 * CurrentPlatformQuality, and an optional panel shows the score and timing.
 */
using System.Diagnostics;
using UnityEngine;
using System;

public class PlatformQualityManager : MonoSingleton<PlatformQualityManager>
{
    [SerializeField]
    private bool m_enableDebug;

    [SerializeField]
    private bool m_runOnlyOnFirstLaunch;

    [SerializeField]
    private bool m_forceQualitySetting;

    [SerializeField]
    private bool m_setUnityQualityLevel = true;

    [SerializeField]
    private int m_testIterations = 25;

    [SerializeField]
    private float m_benchmarkTimeout = 1.0f;

    [SerializeField]
    private PlatformQualityLevel m_forcedQuality = PlatformQualityLevel.Medium;

    [SerializeField]
    private Shader m_benchmarkShader;

    private long m_gpuBenchmarkScore;
    private long m_benchmarktime;

    private Material m_benchmarkMaterial;

    /// <summary>
    /// Score ceilings indexed by the integer value of PlatformQualityLevel; a score must be
    /// strictly below an entry to qualify, so faster (lower) scores reach higher indices, and
    /// Int64.MaxValue at index 0 admits any score below it.
    /// </summary>
    private readonly long[] m_qualityLevelScoreMin = new long[] { Int64.MaxValue, 500000, 300000, 10000, 3000, 500 };

    private PlatformQualityLevel m_currentPlatformQuality = PlatformQualityLevel.VeryHigh; // Default to highest.

    public PlatformQualityLevel CurrentPlatformQuality 
    { 
        get
        {
            return m_currentPlatformQuality;
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // The saved level is reused only when the key already exists, so a first launch still
        // benchmarks and saves.
        if (m_runOnlyOnFirstLaunch && PlayerPrefs.HasKey("m_currentPlatformQuality") == true)
        {
            m_currentPlatformQuality = (PlatformQualityLevel)PlayerPrefs.GetInt("m_currentPlatformQuality");
        }
        else
        {
            PerformGPUBenchmark();
            EvaluateCurrentPlatform();
        }

        // The override is applied after evaluation and never written to PlayerPrefs, so the stored
        // value keeps the benchmark result.
        if (m_forceQualitySetting == true)
        {
            m_currentPlatformQuality = m_forcedQuality;
        }

        SetUnityQuality();
    }

    private void EvaluateCurrentPlatform()
    {
        // Walking down from the top index returns the highest qualifying level: a score of 4000
        // fails 500 and 3000, then passes 10000, giving index 3.
        for (int i = m_qualityLevelScoreMin.Length - 1; i >= 0; --i)
        {
            if (m_gpuBenchmarkScore < m_qualityLevelScoreMin[i])
            {
                m_currentPlatformQuality = (PlatformQualityLevel)i;
                PlayerPrefs.SetInt("m_currentPlatformQuality", (int)m_currentPlatformQuality);
                return;
            }
        }

        // Reached only when the score equals Int64.MaxValue, as set on timeout.
        m_currentPlatformQuality = PlatformQualityLevel.VeryLow;
        PlayerPrefs.SetInt("m_currentPlatformQuality", (int)m_currentPlatformQuality);
    }

    private void SetUnityQuality()
    {
        if (m_setUnityQualityLevel)
        {
            // The enum's integer value indexes Unity's quality level list directly; true also
            // applies expensive changes.
            QualitySettings.SetQualityLevel((int)m_currentPlatformQuality, true);
        }
    }

    private void PerformGPUBenchmark()
    {
        m_benchmarktime = 0;

        // Returning here leaves m_gpuBenchmarkScore unchanged, so evaluation uses whatever value
        // it already holds.
        if (m_benchmarkShader == null)
        {
            m_benchmarkShader = Shader.Find("Hidden/Quality/BenchmarkShader");

            if (m_benchmarkShader == null)
            {
                UnityEngine.Debug.Log("Failed to benchmark platform. NULL benchmark shader");
                return;
            }
        }

        m_benchmarkMaterial = new Material(m_benchmarkShader);

        Stopwatch totalTimer = new Stopwatch();
        totalTimer.Start();

        Stopwatch currentTimer = new Stopwatch();
        m_gpuBenchmarkScore = 0;
        // Each iteration times getting two screen-sized temporary textures, one blit and their
        // release, adding Stopwatch ticks whose length depends on Stopwatch.Frequency.
        for (int i = 0; i < m_testIterations; ++i)
        {
            currentTimer.Reset();
            currentTimer.Start();

            int width = Camera.main.pixelWidth;
            int height = Camera.main.pixelHeight;
            RenderTexture source = RenderTexture.GetTemporary(width, height, 0);
            RenderTexture destination = RenderTexture.GetTemporary(width, height, 0);

            Graphics.Blit(source, destination, m_benchmarkMaterial);

            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(source);
            RenderTexture.ReleaseTemporary(destination);

            currentTimer.Stop();

            m_gpuBenchmarkScore += currentTimer.ElapsedTicks;

            // Checked after each iteration, with the timeout converted from seconds to
            // milliseconds; exceeding it forces the score that falls through to VeryLow.
            if (totalTimer.ElapsedMilliseconds > m_benchmarkTimeout * 1000.0f)
            {
                totalTimer.Stop();

                m_benchmarktime = totalTimer.ElapsedMilliseconds;
                m_gpuBenchmarkScore = Int64.MaxValue;

                UnityEngine.Debug.LogWarning("Benchmark timed out. Using Lowest quality.");
                return;
            }
        }

        // For example, 25 iterations totalling 100000 ticks give a score of 4000.
        m_gpuBenchmarkScore = m_gpuBenchmarkScore / m_testIterations;

        totalTimer.Stop();

        m_benchmarktime = totalTimer.ElapsedMilliseconds;
    }

    void OnGUI()
    {
        if (m_enableDebug == true)
        {
            GUILayout.BeginVertical("box");

            GUILayout.Box("Platform Quality Settings");

            GUILayout.Label("Current Platform Quality: " + m_currentPlatformQuality.ToString() + "  (" + m_qualityLevelScoreMin[(int)m_currentPlatformQuality] + ")");
            GUILayout.Label("GPU Benchmark Score: " + m_gpuBenchmarkScore);

            GUILayout.Label("Screen: " + Camera.main.pixelWidth + " w  X  " + Camera.main.pixelHeight + " h");
            GUILayout.Label("Pixels: " + (Camera.main.pixelWidth * Camera.main.pixelHeight));

            GUILayout.Label("Total Benchmark Time: " + m_benchmarktime + " ms");

            GUILayout.EndVertical();
        }
    }
}
