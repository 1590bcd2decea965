// Stand-in for UnityEngine.Transform and RectTransform: local position/rotation/scale in a parent chain, world values computed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal List<Transform> children = new();
		Vector3 lp;
		Quaternion lr = Quaternion.identity;
		Vector3 ls = Vector3.one;
		internal Transform() { }

		public bool hasChanged { get; set; } = true;
		public Vector3 localPosition { get => lp; set { lp = value; hasChanged = true; } }
		public Quaternion localRotation { get => lr; set { lr = value; hasChanged = true; } }
		public Vector3 localScale { get => ls; set { ls = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => parent_ is null ? lp : parent_.TransformPoint(lp);
			set => localPosition = parent_ is null ? value : parent_.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parent_ is null ? lr : parent_.rotation * lr;
			set => localRotation = parent_ is null ? value : Quaternion.Inverse(parent_.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parent_ is null ? ls : Vector3.Scale(parent_.lossyScale, ls);
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = lp + lr * Vector3.Scale(ls, p);
			return parent_ is null ? v : parent_.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parent_ is not null) p = parent_.InverseTransformPoint(p);
			var v = Quaternion.Inverse(lr) * (p - lp);
			return new Vector3(v.x / ls.x, v.y / ls.y, v.z / ls.z);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
		public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
		public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
		void Turn(Quaternion q, Space s) { if (s == Space.Self) localRotation = lr * q; else rotation = q * rotation; }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) => LookAt(target.position);
		public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d); }

		public Transform parent { get => parent_; set => SetParent(value); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			bool was = go.live;
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			Link(p);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var ps = p is null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(wsc.x / ps.x, wsc.y / ps.y, wsc.z / ps.z);
			}
			if (p is not null) EngineLoop.SetScene(go, p.go.sd);
			EngineLoop.Settle(go, was);
		}
		internal void Link(Transform p) { parent_?.children.Remove(this); parent_ = p; p?.children.Add(this); hasChanged = true; }

		internal Transform Replace(Type t)
		{
			var n = (Transform)Activator.CreateInstance(t, true);
			n.go = go; n.lp = lp; n.lr = lr; n.ls = ls; n.parent_ = parent_; n.children = children;
			if (parent_ is not null) parent_.children[parent_.children.IndexOf(this)] = n;
			foreach (var c in children) c.parent_ = n;
			go.comps[go.comps.IndexOf(this)] = n; go.tr = n; destroyed = true;
			return n;
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform root { get { var t = this; while (t.parent_ is not null) t = t.parent_; return t; } }
		public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t.parent_) if (t == p) return true; return false; }
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/')) if ((t = t.children.Find(c => c.go._name == part)) is null) return null;
			return t;
		}
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		/// <summary>
		/// For a root this gives 0 and SetSiblingIndex does nothing, whereas Unity orders root
		/// objects within their scene.
		/// </summary>
		public int GetSiblingIndex() => parent_ is null ? 0 : parent_.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			if (parent_ is null) return;
			var l = parent_.children; l.Remove(this); l.Insert(Math.Clamp(index, 0, l.Count), this);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// Maps straight to local x and y, ignoring anchors and pivot; Unity measures it from the
		/// anchor reference point.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get => new Vector2(localPosition.x, localPosition.y);
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		/// <summary>
		/// The size comes from sizeDelta alone; in Unity the parent's size times the anchor spread
		/// (anchorMax minus anchorMin) is added to it.
		/// </summary>
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}
