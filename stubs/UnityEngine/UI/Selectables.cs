// Stand-in for the Unity engine's UI controls (UnityEngine.UI): Selectable, Button, Toggle,
// Slider, InputField and ScrollRect. They hold their values and raise their events as
// the engine does (a click invokes onClick, a changed value invokes onValueChanged with the new
// value); there is no drawing and no layout.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	public class Selectable : UIBehaviour
	{
		private bool m_Interactable = true;
		private Graphic m_TargetGraphic;

		public SpriteState spriteState;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>The graphic the control tints or swaps; unset, the graphic on its own object.</summary>
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null)
				{
					m_TargetGraphic = GetComponent<Graphic>();
				}
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}

		public Image image
		{
			get { return targetGraphic as Image; }
		}

		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		private readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
		}

		/// <summary>An active, interactable button invokes onClick.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Setting a new value invokes onValueChanged with it.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}

		/// <summary>An active, interactable toggle flips.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float m_MinValue;
		private float m_MaxValue = 1f;
		private float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				this.value = m_Value;
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				this.value = m_Value;
			}
		}

		/// <summary>Clamped to [minValue, maxValue]; a new value invokes onValueChanged with it.</summary>
		public float value
		{
			get { return m_Value; }
			set
			{
				float clamped = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == clamped)
				{
					return;
				}
				m_Value = clamped;
				onValueChanged.Invoke(m_Value);
			}
		}
	}

	public class InputField : Selectable, IDeselectHandler
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public class SubmitEvent : UnityEvent<string>
		{
		}

		private string m_Text = string.Empty;
		private bool m_Focused;

		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();

		public OnValidateInput onValidateInput { get; set; }

		/// <summary>
		/// With a validator each character passes through it as if typed ('\0' drops it), and
		/// meanwhile text reads what it has accepted so far. A new value invokes onValueChanged
		/// with it.
		/// </summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string entered = value ?? string.Empty;
				if (onValidateInput != null)
				{
					string old = m_Text;
					m_Text = string.Empty;
					foreach (char c in entered)
					{
						char v = onValidateInput(m_Text, m_Text.Length, c);
						if (v != '\0')
						{
							m_Text += v;
						}
					}
					entered = m_Text;
					m_Text = old;
				}
				if (entered == m_Text)
				{
					return;
				}
				m_Text = entered;
				onValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>An active, interactable field takes the focus for typing.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				m_Focused = true;
			}
		}

		/// <summary>Losing the selection ends the edit: onEndEdit gets the text.</summary>
		public virtual void OnDeselect(BaseEventData eventData)
		{
			if (m_Focused)
			{
				m_Focused = false;
				onEndEdit.Invoke(m_Text);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		/// <summary>0 is the bottom of the content, 1 the top.</summary>
		public float verticalNormalizedPosition;
	}
}
