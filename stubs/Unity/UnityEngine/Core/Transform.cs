// Stand-in for Unity: Transform, a real hierarchy with position, rotation and scale maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPos = Vector3.zero;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;

		/// <summary>Takes over the place of another transform (a Transform replaced by a RectTransform).</summary>
		internal void TakeOver(Transform other)
		{
			parentRef = other.parentRef;
			if (parentRef != null) parentRef.children[parentRef.children.IndexOf(other)] = this;
			foreach (Transform c in other.children) { children.Add(c); c.parentRef = this; }
			other.children.Clear();
			LocalPosition = other.LocalPosition;
			localRot = other.localRot;
			localScl = other.localScl;
		}

		internal virtual Vector3 LocalPosition { get => localPos; set => localPos = value; }

		#region Hierarchy

		public Transform parent { get => parentRef; set => SetParent(value, true); }

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentRef)) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent a transform to its own child"); return; }
			bool wasActive = gameObjectRef.activeInHierarchy;
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			parentRef?.children.Remove(this);
			parentRef = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				rotation = wr;
				position = wp;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(div(ws.x, ps.x), div(ws.y, ps.y), div(ws.z, ps.z));
			}
			else keepLocalOnReparent();
			bool nowActive = gameObjectRef.activeInHierarchy;
			if (wasActive != nowActive)
			{
				if (nowActive) Lifecycle.ActivateHierarchy(gameObjectRef);
				else Lifecycle.DeactivateHierarchy(gameObjectRef);
			}
			onParentChanged();
		}

		internal virtual void keepLocalOnReparent() { }
		internal virtual void onParentChanged() { }

		static float div(float a, float b) => b == 0f ? a : a / b;

		public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentRef) if (ReferenceEquals(t, p)) return true;
			return false;
		}

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				if (part == "..") found = t.parentRef;
				else foreach (Transform c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public int GetSiblingIndex() => parentRef == null ? Array.IndexOf(World.SceneRootsArray(), gameObjectRef) : parentRef.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place in this stub, while Unity moves a root object among
			// its scene's root objects.
			if (parentRef == null) return;
			parentRef.children.Remove(this);
			parentRef.children.Insert(Math.Max(0, Math.Min(index, parentRef.children.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		/// <summary>
		/// Enumerates a copy of the children taken at the call, so children added or moved during
		/// the loop don't change what is visited; Unity's enumerator reads the children by index as
		/// it goes.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		#endregion

		#region Position, rotation, scale

		public Vector3 localPosition { get => LocalPosition; set { LocalPosition = value; } }
		public Quaternion localRotation { get => localRot; set { localRot = value.normalized; } }
		public Vector3 localScale { get => localScl; set { localScl = value; } }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parentRef == null ? LocalPosition : parentRef.TransformPoint(LocalPosition);
			set { LocalPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get => parentRef == null ? localRot : parentRef.rotation * localRot;
			set { localRot = (parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value).normalized; }
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

		/// <summary>
		/// Multiplies the scales axis by axis and ignores rotation, while Unity derives lossyScale
		/// from the world matrix. Under a rotated, non-uniformly scaled parent the two differ, and
		/// so does the local scale that SetParent keeps.
		/// </summary>
		public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		public Matrix4x4 localToWorldMatrix => parentRef == null ? Matrix4x4.TRS(LocalPosition, localRot, localScl) : parentRef.localToWorldMatrix * Matrix4x4.TRS(LocalPosition, localRot, localScl);

		#endregion

		#region Space conversions

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = LocalPosition + localRot * Vector3.Scale(localScl, p);
			return parentRef == null ? r : parentRef.TransformPoint(r);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = parentRef == null ? p : parentRef.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRot) * (local - LocalPosition);
			return new Vector3(div(v.x, localScl.x), div(v.y, localScl.y), div(v.z, localScl.z));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));

		#endregion

		#region Motion

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) =>
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Translate(Vector3 translation, Transform relativeTo) =>
			position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRot * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		#endregion
	}
}
