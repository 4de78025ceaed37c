// Stand-in for Unity's UnityEngine.UI.Selectable, Button, InputField and Slider: interactable state, click / edit / value events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable()
		{
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>A click on an active, interactable button invokes onClick.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		string _text = string.Empty;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		/// <summary>Setting a different text sends onValueChanged.</summary>
		public string text
		{
			get { return _text; }
			set
			{
				value = value ?? string.Empty;
				if (value == _text)
					return;
				_text = value;
				onValueChanged.Invoke(_text);
			}
		}

		public bool isFocused { get; private set; }

		public void ActivateInputField()
		{
			if (IsActive() && IsInteractable())
				isFocused = true;
		}

		/// <summary>Ends editing: a focused field loses focus and sends onEndEdit with its text.</summary>
		public void DeactivateInputField()
		{
			if (!isFocused)
				return;
			isFocused = false;
			onEndEdit.Invoke(_text);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			ActivateInputField();
		}

		void OnDisable()
		{
			DeactivateInputField();
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float _value;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;

		/// <summary>Clamped to [minValue, maxValue]; a change sends onValueChanged.</summary>
		public float value
		{
			get { return _value; }
			set
			{
				float v = value < minValue ? minValue : value > maxValue ? maxValue : value;
				if (v == _value)
					return;
				_value = v;
				onValueChanged.Invoke(v);
			}
		}

		public float normalizedValue
		{
			get { return maxValue == minValue ? 0f : (value - minValue) / (maxValue - minValue); }
			set { this.value = minValue + (maxValue - minValue) * value; }
		}
	}
}
