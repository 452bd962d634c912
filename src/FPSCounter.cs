/*
 * Measures the frame rate in half-second windows and writes it as "N FPS" into the GUIText on the
 * same object, keeping one instance alive across scene loads. Awake registers the first instance
 * and destroys the game objects of later copies. Update counts frames and turns the count into a
 * rate when each window closes. It also follows GameManager.Instance.debug to show or hide the
 * text.
 */
using UnityEngine;

[RequireComponent(typeof(GUIText))]
public class FPSCounter : MonoBehaviour
{
    const float fpsMeasurePeriod = 0.5f;
    private int m_FpsAccumulator = 0;
    private float m_FpsNextPeriod = 0;
    private int m_CurrentFps;
    const string display = "{0} FPS";
    private GUIText m_GuiText;
    public bool showFPS;

    private static FPSCounter _instance;

    public static FPSCounter Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FPSCounter>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = gameObject.GetComponent<FPSCounter>();
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
        m_GuiText = GetComponent<GUIText>();
        showFPS = GameManager.Instance.debug;
    }

    void Update()
    {
        ++m_FpsAccumulator;
        if (Time.realtimeSinceStartup > m_FpsNextPeriod)
        {
            // 31 frames in a 0.5 s window gives 31 / 0.5 = 62 FPS. Moving the old deadline
            // forward, rather than restarting from the current time, keeps the windows on a fixed
            // schedule.
            m_CurrentFps = (int)((float)m_FpsAccumulator / fpsMeasurePeriod);
            m_FpsAccumulator = 0;
            m_FpsNextPeriod += fpsMeasurePeriod;
            m_GuiText.text = string.Format(display, m_CurrentFps);
        }

        // The text's enabled state changes only when the debug flag differs from showFPS, which
        // Start seeded from the same flag.
        if (GameManager.Instance.debug != showFPS)
        {
            showFPS = GameManager.Instance.debug;
            m_GuiText.enabled = showFPS;
        }
    }
}
