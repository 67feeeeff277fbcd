// Stand-in for the Unity engine's UnityEngine.EventSystems: the UI base behaviour, the event data,
// the handler interfaces, the event system (selection) and EventTrigger. There is no pointer or input
// module: IsPointerOverGameObject is false.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system passed in is dropped here, whereas Unity's BaseEventData keeps it to
		/// reach the current input module and the selected object.
		/// </summary>
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public class EventSystem : UIBehaviour
	{
		private static List<EventSystem> systems = new List<EventSystem>();

		private GameObject selected;

		/// <summary>The first enabled event system, or null when there is none.</summary>
		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return selected; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!systems.Contains(this))
			{
				systems.Add(this);
			}
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>Deselects the old object and selects the new one, telling the handlers on each.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// Unity's EventSystem logs and rejects a call made during a selection change. With no
			// such guard in this stub, a handler that selects again nests the change.
			if (selected == this.selected)
			{
				return;
			}
			if (pointer == null)
			{
				pointer = new BaseEventData(this);
			}
			GameObject old = this.selected;
			this.selected = selected;
			foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(old))
			{
				handler.OnDeselect(pointer);
			}
			foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected))
			{
				handler.OnSelect(pointer);
			}
		}

		public bool IsPointerOverGameObject()
		{
			return false;
		}

		/// <summary>The components on go that handle T, leaving out disabled behaviours.</summary>
		private static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			List<T> handlers = new List<T>();
			if (go == null)
			{
				return handlers;
			}
			foreach (T handler in go.GetComponents<T>())
			{
				Behaviour b = handler as Behaviour;
				if (b == null || b.isActiveAndEnabled)
				{
					handlers.Add(handler);
				}
			}
			return handlers;
		}
	}

	/// <summary>
	/// Every handler body here is empty and there is no triggers list, whereas Unity's EventTrigger
	/// runs the entries registered for each event.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnCancel(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrop(PointerEventData eventData)
		{
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
		}

		public virtual void OnMove(AxisEventData eventData)
		{
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnScroll(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
		}

		public virtual void OnUpdateSelected(BaseEventData eventData)
		{
		}
	}
}
