/*
 * Animates a number shown in a UI Text and/or TextMeshPro text toward CountTarget, one Update step
 * per frame. The step is either a fixed countSpeed per second, or a speed chosen when the target
 * changes so that the count arrives in constantCountTime seconds. Every change to ShownValue
 * rewrites the text as prefix, formatted number and suffix, then invokes CounterUpdatedCallbacks.
 * Init jumps straight to a value, and OnEnable shows 0 if Init has not run.
 */
using UnityEngine;
using System;
using TMPro;

namespace ElriNex
{
public class CounterField : MonoBehaviour
{
    /// <summary>
    /// Invoked after each change of ShownValue, including every per-frame step.
    /// </summary>
    public Action CounterUpdatedCallbacks;

    public bool ignoreTimeScale = true;

    public TextMeshProUGUI controlledTMProText;
    public UnityEngine.UI.Text controlledText;

    public string prefix;
    public string suffix;

    /// <summary>
    /// Set by Init or by the first OnEnable, so a later enable does not reset the shown value to 0.
    /// </summary>
    bool initialized;

    public bool Paused
    {
        get;
        set;
    }

    public bool useConstantCountTime = true;
    public float constantCountTime = 1.0f;
    float constantTimeCountSpeed;
    public float countSpeed = 1000.0f;

    public string format = "F0";

    float _countTarget = 0.0f;
    public float CountTarget
    {
        get
        {
            return _countTarget;
        }

        set
        {
            if(_countTarget == value)
                return;

            _countTarget = value;

            // Captured once per target change. With shown 0, target 500 and a count time of 1, the
            // speed is 500 per second, about 8.3 per frame at 60 fps.
            constantTimeCountSpeed = (value-ShownValue)/constantCountTime;
        }
    }

    public TextMeshProUGUI ControlledTMProText
    {
        get
        {
            // Falls back to a component on the same GameObject when no text is assigned in the
            // inspector.
            if(controlledTMProText == null)
                controlledTMProText = GetComponent<TextMeshProUGUI>();
            return controlledTMProText;
        }
    }

    public UnityEngine.UI.Text ControlledText
    {
        get
        {
            if(controlledText == null)
                controlledText = GetComponent<UnityEngine.UI.Text>();

            return controlledText;
        }
    }

    float _shownValue = 0.0f;
    public float ShownValue
    {
        get
        {
            return _shownValue;
        }

        set
        {
            // This guard skips text updates when the value does not change, which is why Init and
            // OnEnable first set the backing field to a different number.
            if(_shownValue == value)
                return;

            string text = prefix+value.ToString(format)+suffix;

            if(ControlledText != null)
                ControlledText.text = text;

            if(ControlledTMProText != null)
                ControlledTMProText.text = text;

            _shownValue = value;

            // Checks the fields cached by the getters above; with no text found, the component
            // turns itself off, which also stops Update.
            if(controlledText == null && controlledTMProText == null)
            {
                SLog.e("CounterField::ShownValue_set - could not find target texts from "+Transforms.GetPath(transform)+". Disabling self.");
                enabled = false;
            }

            if(CounterUpdatedCallbacks != null)
                CounterUpdatedCallbacks();
        }
    }

    public void Init(float value)
    {
        CountTarget = value;
        // Making the backing field differ by 1 forces the setter to write the text and invoke the
        // callbacks.
        _shownValue = value-1.0f;
        ShownValue = value;

        initialized = true;
    }

    void OnEnable()
    {
        if(!initialized)
        {
            _shownValue = -1.0f;
            ShownValue = 0.0f;

            initialized = true;
        }
    }

    void Update()
    {
        if(ShownValue != CountTarget && !Paused)
        {
            UpdateCounter();
        }
    }

    protected void UpdateCounter()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float speed = dt*(useConstantCountTime ? constantTimeCountSpeed : countSpeed);
        // Steps through the setter, so the text and callbacks update on every frame, including the
        // overshooting step.
        ShownValue += speed;

        // Clamps any overshoot to the target in the direction of travel, so the loop in Update
        // stops once they are equal.
        if(speed > 0.0f && ShownValue > CountTarget)
            ShownValue = CountTarget;
        else if(speed < 0.0f && ShownValue < CountTarget)
            ShownValue = CountTarget;
    }
}

} // NS ElriNex
