/*
 * Plays a logo intro and then switches to the scene it was given. A coroutine, created in
 * OnRegistered and stepped once per OnUpdating, writes the quad's vertices and the logo's alpha,
 * and OnUpdating draws the leaf and logo textures on that quad in a 3D layer. Phases run in order:
 * 90 frames of swinging descent, 30 of flattening, 30 of logo fade-in and 80 of holding, so the
 * scene change is requested on the 231st update. After that the finished coroutine's MoveNext does
 * nothing and the quad stays as last set.
 */
using asd;
using System;
using System.Collections;
using System.Collections.Generic;

namespace sollavex
{
	internal sealed class LogoScene : Scene
	{
		/// <summary>
		/// Phase lengths, in frames.
		/// </summary>
		const int SwingCount = 90;
		const int FlattenCount = 30;
		const int FadeInCount = 30;
		const int HoldCount = 80;

		private Scene NextScene;
		/// <summary>
		/// Second duration passed to the closing TransitionFade.
		/// </summary>
		private float Fadein;
		private Texture2D LeafTexture;
		private Texture2D LogoTexture;
		private Layer3D Layer;
		private IEnumerator Coroutine;

		private Color LeafColor;
		private Color LogoColor;

		private Vector2DF[] Vertex2D = new Vector2DF[4];
		private Vector3DF[] Vertex3D = new Vector3DF[4];
		private Vector2DF[] UV = new Vector2DF[4];

		public LogoScene(Scene nextScene, float fadein)
		{
			NextScene = nextScene;
			Fadein = fadein;

			UV = new Vector2DF[4];
			UV[0] = new Vector2DF(0, 0);
			UV[1] = new Vector2DF(1, 0);
			UV[2] = new Vector2DF(1, 1);
			UV[3] = new Vector2DF(0, 1);

			LeafColor = new Color(255, 255, 255, 255);
			LogoColor = new Color(255, 255, 255, 0);
		}

		/// <summary>
		/// The coroutine is created here, so OnUpdating relies on registration having happened
		/// first.
		/// </summary>
		protected override void OnRegistered()
		{
			Engine.File.AddRootPackageWithPassword("sollavex.pack", "PACKAGE_PASSWORD");
			LeafTexture = Engine.Graphics.CreateTexture2D("_sollavexLeafBase.png");
			LogoTexture = Engine.Graphics.CreateTexture2D("_sollavexLogoBase.png");

			var camera = new CameraObject3D()
			{
				FieldOfView = 40,
				Focus = new Vector3DF(0, 0, 0),
			};
			camera.Position = new Vector3DF(0, 5, 20);
			camera.ZNear = 2;
			camera.ZFar = 30;
			camera.WindowSize = Engine.WindowSize;

			Layer = new Layer3D();
			Layer.AddObject(camera);
			AddLayer(Layer);

			Coroutine = GetCoroutine();
		}


		protected override void OnUpdating()
		{
			// Stepped before drawing so the vertices are filled on the first frame.
			Coroutine.MoveNext();
			Layer.DrawSpriteAdditionally(
				Vertex3D[0], Vertex3D[1], Vertex3D[2], Vertex3D[3],
				LeafColor, LeafColor, LeafColor, LeafColor,
				UV[0], UV[1], UV[2], UV[3],
				LeafTexture, AlphaBlendMode.Opacity, false, false
				);
			// Drawn second, with the same vertices, so the logo sits over the leaf; its alpha
			// comes from LogoColor, which starts at 0.
			Layer.DrawSpriteAdditionally(
				Vertex3D[0], Vertex3D[1], Vertex3D[2], Vertex3D[3],
				LogoColor, LogoColor, LogoColor, LogoColor,
				UV[0], UV[1], UV[2], UV[3],
				LogoTexture, AlphaBlendMode.Blend, false, false
				);

		}


		private IEnumerator GetCoroutine()
		{
			// The quad is 6 wide with its half-height of 2 split as √2 in Y and √2 in Z, so it
			// starts tilted 45 degrees about the X axis.
			var Sqrt2 = (float)Math.Sqrt(2);
			for (var t = 0; t < SwingCount; ++t)
			{
				var center = new Vector2DF();
				var p = t / (float)SwingCount;
				// The cube root makes the sine run fast early and slowly later; at t 0, p and
				// scale are 0 and the center is (0, 10). The swing width grows from 0.3 × 8 toward
				// 8 while the height falls toward 0.
				var r = Math.Pow(p, 1 / 3.0);
				var scale = (float)Math.Sin(5 * r * Math.PI);
				center.Y = 10 * (1 - p);
				center.X = scale * (p * 0.7f + 0.3f) * 8;



				// Reset every frame, so the tilt below is set rather than accumulated.
				Vertex2D[0] = new Vector2DF(-3, Sqrt2);
				Vertex2D[1] = new Vector2DF(3, Sqrt2);
				Vertex2D[2] = new Vector2DF(3, -Sqrt2);
				Vertex2D[3] = new Vector2DF(-3, -Sqrt2);

				for (var i = 0; i < 4; ++i)
				{
					// Rotates each corner in the XY plane by up to 10 degrees, following the
					// swing.
					Vertex2D[i].Degree += scale * 10;
					Vertex3D[i] = new Vector3DF(center.X, center.Y, 0) + new Vector3DF(
						Vertex2D[i].X,
						Vertex2D[i].Y,
						i < 2 ? Sqrt2 : -Sqrt2);
				}

				yield return null;
			}

			// Turns the quad about the X axis toward flat, centered at the origin: each corner
			// keeps length 2 in the YZ plane while its angle falls from 45 to 1.5 degrees.
			for (var t = 0; t < FlattenCount; ++t)
			{
				var p = t / (float) FlattenCount;

				for (var i = 0; i < 4; ++i)
				{
					Vertex2D[i].Length = 2;
					Vertex2D[i].Degree = 45 * (1 - p);
				}

				Vertex3D[0] = new Vector3DF(-3, Vertex2D[0].X, Vertex2D[0].Y);
				Vertex3D[1] = new Vector3DF(3, Vertex2D[1].X, Vertex2D[1].Y);
				Vertex3D[2] = new Vector3DF(3, -Vertex2D[2].X, -Vertex2D[2].Y);
				Vertex3D[3] = new Vector3DF(-3, -Vertex2D[3].X, -Vertex2D[3].Y);

				yield return null;
			}

			for (var t = 0; t < FadeInCount; ++t)
			{
				// Integer math: t 15 gives alpha 128 and the last step, t 29, gives 247, where
				// LogoColor then stays.
				var col = (byte)(256 * t / FadeInCount);
				LogoColor = new Color(255, 255, 255, col);
				yield return null;
			}
			for (var t = 0; t < HoldCount; ++t)
				yield return null;

			// Runs once; Fadein from the constructor is the transition's second duration.
			Engine.ChangeSceneWithTransition(NextScene, new TransitionFade(1, Fadein));
		}




	}
}
