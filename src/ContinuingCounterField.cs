using System.Collections.Generic;
using ElriNex;

/// <summary>
/// Like a normal counter field, except that it will continue
/// between scenes where it left, based on the counterID.
/// </summary>
public class ContinuingCounterField : CounterField
{
  /// <summary>
  /// Give each counter a unique ID please - otherwise they will mix their values.
  /// </summary>
  public string counterId = "counter";
  
  /// <summary>
  /// If no previous value present, start here.
  /// </summary>
  public float startValue = 0;

  /// <summary>
  /// Static, so values survive scene loads for the lifetime of the process; counters sharing an id
  /// share one value.
  /// </summary>
  private static Dictionary<string, float> lastShownValues = new Dictionary<string, float>();

  private bool initializedCCF = false;

  private WindowController _windowController;
  
  private bool _callbacksRegistered = false;


  private static float? GetLastShownValue(string counterId)
  {
    if (lastShownValues.ContainsKey(counterId)) {
      return lastShownValues[counterId];
    }
    return null;
  }

  private static void SetLastShownValue(string counterId, float value)
  {
    lastShownValues[counterId] = value;
  }


  private WindowController OurWindowController {
    get {
      if (_windowController == null) {
        // Looked up once on the root object and cached.
        _windowController = transform.root.GetComponent<WindowController>();
      }
      return _windowController;
    }
  } 
  

  void OnEnable()
  {
    if (!initializedCCF) {
      // Only the first enable initializes; later enables keep the running value.
      Init();
    }
  }

  /// <summary>
  /// Init where we left off or with the start value if not.
  /// </summary>
  public void Init()
  {
    float? lastValu = GetLastShownValue(counterId);
    if (!lastValu.HasValue) {
      lastValu = startValue;
    }
    Init(lastValu.Value);
  }
  
  /// <summary>
  /// Init the counter with the given value, overriding any previous value.
  /// </summary>
  /// <param name="initValue"></param>
  public new void Init(float initValue)
  {
    // Registration is guarded so repeated Init calls add the callback once.
    RegisterCallbacks();
    base.Init(initValue);
    initializedCCF = true;
  }

  private void RegisterCallbacks()
  {
    if (!_callbacksRegistered) {
      CounterUpdatedCallbacks += OnCounterUpdate;
      _callbacksRegistered = true;
    }
  }
  
  private void OnCounterUpdate()
  {
    SetLastShownValue(counterId, ShownValue);
  }


  void Update()
  {
    // The counter runs only while its window is neither opening nor closing.
    Paused = !(OurWindowController.currentOperation == WindowController.WindowOperation.none);
    if (!Paused) {
      UpdateCounter();
    }
  }
}
