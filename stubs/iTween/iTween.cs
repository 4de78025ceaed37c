// Stand-in for the iTween animation library (MoveTo, MoveUpdate, Stop): a MoveTo adds an iTween
// component that moves the transform to "position" over "time" seconds in frames (after "delay";
// "islocal", "ignoretimescale"; easetype "linear" or the default ease-out), then sends the
// "oncomplete" message with "oncompleteparams" to "oncompletetarget" (default: the moved object).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	Vector3 from, to;
	float time, delay, elapsed;
	bool local, realTime, linear, started;
	string onComplete;
	GameObject onCompleteTarget;
	object onCompleteParams;

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		MoveTo(target, new Hashtable { { "position", position }, { "time", time } });
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Stop(target);
		iTween t = target.AddComponent<iTween>();
		t.to = (Vector3)args["position"];
		t.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		t.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		t.local = args.ContainsKey("islocal") && (bool)args["islocal"];
		t.realTime = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
		t.linear = "linear".Equals(args["easetype"]?.ToString());
		t.onComplete = args["oncomplete"] as string;
		t.onCompleteTarget = args["oncompletetarget"] as GameObject;
		t.onCompleteParams = args["oncompleteparams"];
	}

	// Called every frame: one smooth-damp step towards position (world space), with iTween's
	// smoothing time of 5% of time.
	public static void MoveUpdate(GameObject target, Vector3 position, float time)
	{
		Transform tr = target.transform;
		float x = 2f / (time * 0.05f) * Time.deltaTime;
		tr.position = position + (tr.position - position) * ((1f + x) / (1f + x + 0.48f * x * x + 0.235f * x * x * x));
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>())
		{
			t.enabled = false;
			Destroy(t);
		}
	}

	Vector3 Pos
	{
		get { return local ? transform.localPosition : transform.position; }
		set { if (local) transform.localPosition = value; else transform.position = value; }
	}

	void Update()
	{
		float dt = realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f)
		{
			delay -= dt;
			return;
		}
		if (!started)
		{
			started = true;
			from = Pos;
		}
		elapsed += dt;
		float p = time <= 0f ? 1f : Math.Min(1f, elapsed / time);
		Pos = from + (to - from) * (linear || p >= 1f ? p : 1f - (float)Math.Pow(2, -10 * p));
		if (p < 1f)
			return;
		enabled = false;
		Destroy(this);
		if (onComplete != null)
			(onCompleteTarget != null ? onCompleteTarget : gameObject).SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
	}
}
