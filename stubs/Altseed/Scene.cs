// A plain stand-in for the Altseed engine's scenes and layers: not the engine. See README.md.
using System.Collections.Generic;
using System.Linq;

namespace asd
{
	public class Scene
	{
		internal readonly List<Layer> Layers = new List<Layer>();
		internal bool Started;

		public void AddLayer(Layer layer)
		{
			layer.Scene = this;
			Layers.Add(layer);
		}

		protected virtual void OnRegistered() { }
		protected virtual void OnStartUpdating() { }
		protected virtual void OnUpdating() { }
		protected virtual void OnTransitionFinished() { }

		internal void Registered() => OnRegistered();
		internal void TransitionFinished() => OnTransitionFinished();

		/// <summary>One frame: the scene, then each layer added before the frame began, in order.</summary>
		internal void Update()
		{
			if (!Started)
			{
				Started = true;
				OnStartUpdating();
			}
			var layers = Layers.ToList();
			foreach (var layer in layers) layer.TakeSnapshot();
			OnUpdating();
			foreach (var layer in layers)
				if (layer.IsAlive && layer.IsUpdated) layer.Update();
			Layers.RemoveAll(l => !l.IsAlive);
			foreach (var layer in Layers.OfType<Layer2D>()) layer.RemoveDisposed();
		}

		internal void Dispose()
		{
			foreach (var layer in Layers.ToList()) layer.Dispose();
		}
	}

	public abstract class Layer
	{
		public Scene Scene { get; internal set; }
		public bool IsAlive { get; private set; } = true;
		public bool IsUpdated { get; set; } = true;
		public bool IsDrawn { get; set; } = true;
		public int DrawingPriority { get; set; }

		protected virtual void OnUpdating() { }
		protected virtual void OnDispose() { }
		internal virtual void TakeSnapshot() { }
		internal virtual void Update() => OnUpdating();
		internal virtual void DisposeContents() { }

		public void Dispose()
		{
			if (!IsAlive) return;
			IsAlive = false;
			OnDispose();
			DisposeContents();
		}
	}

	public class Layer2D : Layer
	{
		internal readonly List<Object2D> ObjectList = new List<Object2D>();
		private List<Object2D> Snapshot = new List<Object2D>();

		public IEnumerable<Object2D> Objects => ObjectList;

		public void AddObject(Object2D obj)
		{
			ObjectList.Add(obj);
			obj.Layer = this;
			obj.Added();
			foreach (var child in obj.Children)
				if ((child.ManagementMode & ChildManagementMode.RegistrationToLayer) != 0 && child.Layer == null) AddObject(child);
		}

		internal override void TakeSnapshot() => Snapshot = ObjectList.ToList();

		internal override void Update()
		{
			base.Update();
			foreach (var obj in Snapshot)
				if (obj.IsUpdatedNow) obj.Update();
		}

		internal void RemoveDisposed() => ObjectList.RemoveAll(o => !o.IsAlive);

		internal override void DisposeContents()
		{
			foreach (var obj in ObjectList.ToList()) obj.Dispose();
		}
	}

	public enum AlphaBlendMode { Opacity, Blend }

	/// <summary>Holds its camera; draws nothing.</summary>
	public class Layer3D : Layer
	{
		/// <summary>
		/// The camera is not kept in this stub, unlike Altseed, which adds the object to the layer.
		/// </summary>
		public void AddObject(CameraObject3D camera) { }

		public void DrawSpriteAdditionally(
			Vector3DF upperLeftPos, Vector3DF upperRightPos, Vector3DF lowerRightPos, Vector3DF lowerLeftPos,
			Color upperLeftCol, Color upperRightCol, Color lowerRightCol, Color lowerLeftCol,
			Vector2DF upperLeftUV, Vector2DF upperRightUV, Vector2DF lowerRightUV, Vector2DF lowerLeftUV,
			Texture2D texture, AlphaBlendMode alphaBlend, bool depthWrite, bool depthTest)
		{ }
	}
}
