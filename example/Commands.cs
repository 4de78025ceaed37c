using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The typed commands: what a player's fingers and the scene's wiring do, and what the screen shows.
	///   press Type.Method [arg]   calls that public method on the active object of that type; for a
	///                             method without a parameter, arg picks which active object (0, 1 …)
	///   type Type.field text      types text into that InputField, then ends the edit
	///   key KeyCode [down|up]     a key press (down, then up a frame later), or only its down or up
	///   touch x y / move x y / release   one finger on the screen
	///   wait seconds              lets frames run
	///   show                      the open menus: their texts, buttons and counters
	///   quit
	/// </summary>
	public class Commands
	{
		readonly TextWriter output;
		readonly Action<float> wait;
		Vector2 finger;
		KeyCode? release;
		bool touching;
		public bool Quit { get; private set; }

		public Commands(TextWriter output, Action<float> wait)
		{
			this.output = output;
			this.wait = wait;
		}

		/// <summary>
		/// One frame; a key pressed by `key K` comes up, a touch that began stays still.
		/// </summary>
		public void Step(float dt)
		{
			Engine.Step(dt);
			if (release != null)
				Input.SetKey(release.Value, false);
			release = null;
			if (touching)
				Input.SetTouches(new[] { new UnityEngine.Touch { fingerId = 0, position = finger, phase = TouchPhase.Stationary } });
			else
				Input.SetTouches(new UnityEngine.Touch[0]);
		}

		public void Run(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
				return;
			try
			{
				switch (w[0])
				{
					case "press": Press(w[1], w.Length > 2 ? w[2] : null); break;
					case "type": Type(w[1], w.Length > 2 ? w[2] : ""); break;
					case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true), w.Length > 2 ? w[2] : null); break;
					case "touch": Touch(TouchPhase.Began, w); break;
					case "move": Touch(TouchPhase.Moved, w); break;
					case "release": Touch(TouchPhase.Ended, w); break;
					case "wait": wait(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
					case "show": output.Write(Show()); break;
					case "quit": Quit = true; break;
					default: output.WriteLine("unknown command: " + w[0]); break;
				}
			}
			catch (TargetInvocationException e)
			{
				// As a button's handler in Unity: the exception is logged and the game goes on.
				Console.Error.WriteLine("Exception: " + e.InnerException);
				output.WriteLine(line + ": " + e.InnerException.Message);
			}
			catch (Exception e)
			{
				output.WriteLine(line + ": " + e.Message);
			}
		}

		static System.Type FindType(string name)
		{
			System.Type t = typeof(GameManager).Assembly.GetTypes().FirstOrDefault(x => x.Name == name)
				?? typeof(GameObject).Assembly.GetTypes().FirstOrDefault(x => x.Name == name);
			if (t == null)
				throw new ArgumentException("no type " + name);
			return t;
		}

		static Component Active(System.Type t, int index)
		{
			UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(t);
			if (index >= all.Length)
				throw new ArgumentException("no active " + t.Name + (index > 0 ? " #" + index : ""));
			return (Component)all[index];
		}

		void Press(string target, string arg)
		{
			string[] tm = target.Split('.');
			System.Type t = FindType(tm[0]);
			MethodInfo m = t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(x => x.Name == tm[1] && x.GetParameters().Length == (arg == null ? 0 : 1))
				?? t.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == tm[1] && x.GetParameters().Length == 0);
			if (m == null)
				throw new ArgumentException("no public method " + target);
			ParameterInfo[] ps = m.GetParameters();
			Component c = Active(t, ps.Length == 0 && arg != null ? int.Parse(arg) : 0);
			object[] args = ps.Length == 0 ? null : new[] { Convert(arg, ps[0].ParameterType) };
			m.Invoke(c, args);
		}

		static object Convert(string s, System.Type t)
		{
			if (t.IsEnum)
				return Enum.Parse(t, s, true);
			return System.Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
		}

		void Type(string target, string text)
		{
			string[] tf = target.Split('.');
			System.Type t = FindType(tf[0]);
			InputField input = (InputField)t.GetField(tf[1]).GetValue(Active(t, 0));
			input.text = text;
			input.onEndEdit.Invoke(text);
		}

		void Key(KeyCode key, string how)
		{
			Input.SetKey(key, how != "up");
			if (how == null)
				release = key;
		}

		void Touch(TouchPhase phase, string[] w)
		{
			Vector2 last = finger;
			if (phase != TouchPhase.Ended)
			{
				string[] xy = (w[1] + " " + (w.Length > 2 ? w[2] : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
				finger = new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
			}
			touching = phase != TouchPhase.Ended;
			Input.SetTouches(new[] { new UnityEngine.Touch { fingerId = 0, position = finger, deltaPosition = phase == TouchPhase.Moved ? finger - last : Vector2.zero, phase = phase } });
		}

		/// <summary>
		/// The open menus (and the first-time help and the HUD while they show), each with its texts,
		/// buttons (on = can be pressed) and counters.
		/// </summary>
		public static string Show()
		{
			StringBuilder sb = new StringBuilder();
			var menus = Dir.mm == null ? new System.Collections.Generic.List<MenuController>() : Dir.mm.ActiveMenus;
			if (Dir.help != null && Dir.mm.IsMenuEnabled(Dir.help))
				menus.Add(Dir.help);
			if (Dir.hud != null && Dir.mm.IsMenuEnabled(Dir.hud))
				menus.Add(Dir.hud);
			foreach (MenuController menu in menus)
			{
				sb.Append("== ").AppendLine(menu.GetType().Name);
				foreach (Component c in menu.GetComponentsInChildren<Component>())
				{
					if (c.transform.parent != null && c.transform.parent.GetComponent<ElriNex.CounterField>() != null)
						continue;
					if (c is TextMeshProUGUI tmp && tmp.enabled && !string.IsNullOrEmpty(tmp.text))
						sb.Append("  ").Append(c.name).Append(": ").AppendLine(tmp.text.Replace("\n", " / "));
					else if (c is Text text && text.enabled && !string.IsNullOrEmpty(text.text))
						sb.Append("  ").Append(c.name).Append(": ").AppendLine(text.text.Replace("\n", " / "));
					else if (c is Button b)
						sb.Append("  [").Append(c.name).Append("] ").AppendLine(b.interactable ? "on" : "off");
					else if (c is ElriNex.CounterField counter)
						sb.Append("  ").Append(c.name).Append(" = ").AppendLine(counter.CountTarget.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			if (menus.Count == 0)
				sb.AppendLine("(no menu open)");
			return sb.ToString();
		}
	}
}
