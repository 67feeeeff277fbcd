// Stand-in for the Unity engine's Transform and RectTransform: position, rotation and scale local to
// the parent, world values computed through the parent chain, and the child list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPositionValue = Vector3.zero;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;

		public bool hasChanged = true;

		/// <summary>Hands this transform's place, values and children to its replacement.</summary>
		internal void MoveTo(Transform other)
		{
			GameObject go = gameObject;
			other.gameObjectValue = go;
			other.localPositionValue = localPositionValue;
			other.localRotationValue = localRotationValue;
			other.localScaleValue = localScaleValue;
			other.parentValue = parentValue;
			if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = other;
			foreach (Transform c in children)
			{
				c.parentValue = other;
				other.children.Add(c);
			}
			children.Clear();
			go.components[go.components.IndexOf(this)] = other;
			go.transformValue = other;
			destroyed = true;
		}

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentValue != null) t = t.parentValue;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentValue) return;
			for (Transform t = newParent; t != null; t = t.parentValue)
			{
				if (t == this) return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentValue != null) parentValue.children.Remove(this);
			parentValue = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive) EngineLoop.ActiveChanged(gameObject, isActive);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
			return children[index];
		}

		/// <summary>A child by name, or a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				if (part == "..") next = t.parentValue;
				else
				{
					foreach (Transform c in t.children)
					{
						if (c.name == part) { next = c; break; }
					}
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public int GetSiblingIndex()
		{
			return parentValue == null ? 0 : parentValue.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (parentValue == null) return;
			List<Transform> list = parentValue.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; hasChanged = true; }
		}

		/// <summary>
		/// Read-only in this stub; Unity's localEulerAngles can also be set.
		/// </summary>
		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
		}

		public Vector3 position
		{
			get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		/// <summary>
		/// Read-only in this stub; Unity's eulerAngles can also be set.
		/// </summary>
		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
		}

		/// <summary>
		/// Multiplies the scales axis by axis and ignores rotation. Unity's value also shows the
		/// skew from a rotated parent with non-uniform scale, so results differ in that case.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
			return parentValue == null ? q : parentValue.TransformPoint(q);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = parentValue == null ? p : parentValue.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(localRotationValue) * (q - localPositionValue);
			return new Vector3(Div(r.x, localScaleValue.x), Div(r.y, localScaleValue.y), Div(r.z, localScaleValue.z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		/// <summary>Moves along the transform's own axes.</summary>
		public void Translate(Vector3 translation)
		{
			position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		/// <summary>Turns about the transform's own axes.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		/// <summary>
		/// Here this is simply the local x and y. In Unity it is the pivot's offset from the anchor
		/// reference point, so it differs whenever the anchors or pivot are off centre in a sized
		/// parent.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		/// <summary>The rectangle in local space; anchors are taken as one point (no parent layout).</summary>
		public Rect rect
		{
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
