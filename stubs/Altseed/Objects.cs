// A plain stand-in for the Altseed engine's 2D objects: not the engine. They hold the state that
// the game sets and the window paints them as texts, outlines and lines. See README.md.
using System;
using System.Collections.Generic;

namespace asd
{
	[Flags]
	public enum ChildManagementMode { RegistrationToLayer = 1, Disposal = 2, IsUpdated = 4, IsDrawn = 8 }
	public enum ChildTransformingMode { Nothing, Position, All }
	[Flags]
	public enum ChildDrawingMode { IsDrawn = 1, Color = 2, DrawingPriority = 4 }
	public enum TextureFilterType { Linear }
	public enum WritingDirection { Horizontal }

	public abstract class Object2D
	{
		internal readonly List<Object2D> Children = new List<Object2D>();
		internal ChildManagementMode ManagementMode;
		/// <summary>
		/// Only whether this is Nothing matters in this stub: a child under All follows its
		/// parent's position alone, unlike Altseed, which also passes on the parent's angle and
		/// scale.
		/// </summary>
		internal ChildTransformingMode TransformingMode;

		public Vector2DF Position { get; set; }
		public float Angle { get; set; }
		public Vector2DF Scale { get; set; } = new Vector2DF(1, 1);
		public bool IsUpdated { get; set; } = true;
		public bool IsAlive { get; private set; } = true;
		public Layer2D Layer { get; internal set; }
		public Object2D Parent { get; private set; }

		protected virtual void OnAdded() { }
		protected virtual void OnUpdate() { }
		protected virtual void OnDispose() { }

		internal void Added() => OnAdded();

		/// <summary>Updated only while alive, updated and, for a child that follows it, while its parent is.</summary>
		internal bool IsUpdatedNow => IsAlive && IsUpdated
			&& (Parent == null || (ManagementMode & ChildManagementMode.IsUpdated) == 0 || Parent.IsUpdatedNow);

		internal void Update() => OnUpdate();

		protected void AddChild(Object2D child, ChildManagementMode management, ChildTransformingMode transforming)
		{
			child.Parent = this;
			child.ManagementMode = management;
			child.TransformingMode = transforming;
			Children.Add(child);
			if (Layer != null && (management & ChildManagementMode.RegistrationToLayer) != 0) Layer.AddObject(child);
		}

		/// <summary>Where the window paints it: its position plus that of the parent it follows.</summary>
		internal Vector2DF GlobalPosition => Parent != null && TransformingMode != ChildTransformingMode.Nothing
			? Parent.GlobalPosition + Position
			: Position;

		public void Dispose()
		{
			if (!IsAlive) return;
			IsAlive = false;
			OnDispose();
			foreach (var child in Children)
				if ((child.ManagementMode & ChildManagementMode.Disposal) != 0) child.Dispose();
		}
	}

	public abstract class DrawnObject2D : Object2D
	{
		public Color Color { get; set; } = new Color(255, 255, 255);
		public int DrawingPriority { get; set; }
		public bool IsDrawn { get; set; } = true;
		public Vector2DF CenterPosition { get; set; }
		public TextureFilterType TextureFilterType { get; set; }

		/// <summary>
		/// The drawing mode is ignored here, unlike Altseed, where it makes the child follow its
		/// parent's drawing state, such as being drawn and its color.
		/// </summary>
		public void AddDrawnChild(DrawnObject2D child, ChildManagementMode management, ChildTransformingMode transforming, ChildDrawingMode drawing)
			=> AddChild(child, management, transforming);
	}

	public class TextureObject2D : DrawnObject2D
	{
		public Texture2D Texture { get; set; }
		public RectF Src { get; set; }
		public bool TurnLR { get; set; }
	}

	public class TextObject2D : DrawnObject2D
	{
		public Font Font { get; set; }
		public string Text { get; set; }
	}

	public class LineShape
	{
		public Vector2DF StartingPosition { get; set; }
		public Vector2DF EndingPosition { get; set; }
		public float Thickness { get; set; }
	}

	public class GeometryObject2D : DrawnObject2D
	{
		public LineShape Shape { get; set; }
	}

	public class CameraObject2D : Object2D
	{
		public RectI Src { get; set; }
		public RectI Dst { get; set; }
	}

	public class CameraObject3D
	{
		public float FieldOfView { get; set; }
		public Vector3DF Focus { get; set; }
		public Vector3DF Position { get; set; }
		public float ZNear { get; set; }
		public float ZFar { get; set; }
		public Vector2DI WindowSize { get; set; }
	}
}
