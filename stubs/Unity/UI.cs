// Stands in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events):
// the components keep the state the scripts set and read. A plain stand-in: it renders nothing.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Calls its listeners in the order they were added.</summary>
	public class UnityEvent
	{
		event UnityAction listeners;

		public void AddListener(UnityAction call) { listeners += call; }
		public void Invoke() { if (listeners != null) listeners(); }
	}

	public class UnityEvent<T0>
	{
		event UnityAction<T0> listeners;

		public void AddListener(UnityAction<T0> call) { listeners += call; }
		public void Invoke(T0 arg0) { if (listeners != null) listeners(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	/// <summary>EventSystem.current is the first enabled EventSystem, as in Unity.</summary>
	public class EventSystem : UIBehaviour
	{
		internal static readonly List<EventSystem> systems = new List<EventSystem>();

		public static EventSystem current {
			get { return systems.Count > 0 ? systems[0] : null; }
			set {
				if (systems.Remove(value))
					systems.Insert(0, value);
			}
		}

		protected virtual void OnEnable()
		{
			systems.Add(this);
		}

		protected virtual void OnDisable()
		{
			systems.Remove(this);
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;
	using UnityEngine.Events;

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;

		/// <summary>
		/// Does nothing in this stub; in Unity it marks the graphic so its mesh is rebuilt before
		/// the next render.
		/// </summary>
		public virtual void SetVerticesDirty() { }
	}

	public class Text : Graphic
	{
		string value = "";

		public Font font;
		public int fontSize = 14;

		public virtual string text { get { return value; } set { this.value = value ?? ""; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;

		public static ColorBlock defaultColorBlock {
			get {
				return new ColorBlock {
					normalColor = new Color32(255, 255, 255, 255),
					highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255),
					disabledColor = new Color32(200, 200, 200, 128)
				};
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		public Graphic targetGraphic;
		public SpriteState spriteState;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public bool interactable = true;

		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
	}

	/// <summary>A click runs onClick while the button is interactable, as in Unity.</summary>
	public class Button : Selectable, IPointerClickHandler
	{
		public UnityEvent onClick = new UnityEvent();

		/// <summary>
		/// Unity's Button reacts only to the left pointer button and also skips the click when the
		/// component is not active or a parent CanvasGroup blocks interaction; this stub ignores
		/// eventData and checks only the interactable field.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (interactable)
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class Slider : Selectable
	{
		float sliderValue;

		/// <summary>
		/// In Unity minValue and maxValue are properties whose setters clamp the current value
		/// again; here they are plain fields, so changing them leaves value as it was until it is
		/// next set.
		/// </summary>
		public float minValue = 0f;
		public float maxValue = 1f;

		public UnityEvent<float> onValueChanged = new UnityEvent<float>();

		/// <summary>Setting a new value runs onValueChanged, as in Unity.</summary>
		public float value {
			get { return sliderValue; }
			set {
				float old = sliderValue;
				sliderValue = Mathf.Clamp(value, minValue, maxValue);
				if (sliderValue != old)
					onValueChanged.Invoke(sliderValue);
			}
		}
	}

	/// <summary>The host sets isFocused for a field the user is typing in.</summary>
	public class InputField : Selectable
	{
		string value = "";

		public bool isFocused;

		public string text { get { return value; } set { this.value = value ?? ""; } }
	}
}
