/*
 * Loads skeletal sprite animations from one or more JSON files and poses a shared set of per-part
 * TextureObject2D sprites to a chosen frame. The constructor reads every file into Attributes,
 * keyed by animation name and part name. It creates one sprite per distinct non-root part, all
 * sharing the texture named by the first file, then loads drawing priorities filtered to those
 * parts. Apply sets every sprite from one frame of one animation, and Blend mixes two frames
 * linearly. Both add Offset and, when IsTurnedLR is set, mirror horizontally and switch to the
 * second priority value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using asd;
using Newtonsoft.Json.Linq;

namespace Together
{
	public sealed class Animation
	{
		/// <summary>
		/// Per animation and part, one Attribute per frame, indexed by frame number.
		/// </summary>
		private Dictionary<(string Name, string PartName), Attribute[]> Attributes;
		/// <summary>
		/// Per part name, two drawing priorities: index 0 for the normal pose and index 1 for the
		/// mirrored one. Apply and Blend index it for every sprite, so every part in Objects needs
		/// an entry with both values.
		/// </summary>
		private Dictionary<string, int[]> Priority;

		public ReadOnlyDictionary<string, TextureObject2D> Objects { get; private set; }
		public Vector2DF Offset { get; set; }
		public bool IsTurnedLR { get; set; }

		/// <summary>
		/// Frame count per animation name; Apply and Blend wrap frame numbers with it.
		/// </summary>
		public ReadOnlyDictionary<string, int> FrameCounts;

		public Animation(string priorityPath, params string[] paths)
		{
			Texture2D texture = null;
			string textureName = null;
			int partCount = 0;
			Attributes = new Dictionary<(string, string), Attribute[]>();
			var objects = new Dictionary<string, TextureObject2D>();
			var frameCounts = new Dictionary<string, int>();

			foreach (var path in paths)
			{
				// Only the first element of each file's top-level array is read.
				var json = JArray.Parse(Resource.LoadAsString(path))[0];

				var ssa = json["animation"]["ssa"];
				var images = json["images"];
				var partNames = json["animation"]["parts"].Values<string>().ToArray();
				var name = json["name"].Value<string>();
				if (images.Count() != 1)
					throw new NotImplementedException("Multi Texture");

				// Texture and part count are taken from the first file only and reused for later
				// files, so all files must share one image and one part layout.
				AssignToDefault(ref textureName, images[0].Value<string>());
				texture = (texture == null) ?
					Engine.Graphics.CreateTexture2D("Texture\\" + textureName) : texture;
				// ssa[0] holds one entry per part.
				AssignToDefault(ref partCount, ssa[0].Count());


				// The last ssa entry is not read as a frame: an ssa of 11 entries gives frames 0
				// to 9.
				var frameCount = ssa.Count() - 1;
				frameCounts[name] = frameCount;

				for (var j = 0; j < partCount; ++j)
				{
					var attributes = new Attribute[frameCount];
					for (var i = 0; i < frameCount; ++i)
						attributes[i] = new Attribute(ssa[i][j].Values<float>().ToArray());

					// PartId is offset by one into the parts list, so PartId 0 selects
					// partNames[1]; the name is read from the first frame.
					var key = partNames[attributes[0].PartId + 1];
					Attributes[(name, key)] = attributes;

					// Sprites are shared across animations by part name, and the root part gets
					// attributes but no sprite, so Apply and Blend never pose it.
					if (objects.ContainsKey(key) || key == "root")
					{
						continue;
					}

					var obj = new TextureObject2D();
					obj.Texture = texture;
					obj.TextureFilterType = TextureFilterType.Linear;
					objects[key] = obj;

				}

			}

			Objects = new ReadOnlyDictionary<string, TextureObject2D>(objects);
			FrameCounts = new ReadOnlyDictionary<string, int>(frameCounts);
			LoadPriority(priorityPath, Objects.Keys);
		}

		/// <summary>
		/// Assigns newValue only while value still equals its type's default (null or 0), so the
		/// first non-default value wins; e.g. partCount 0 takes 5 from the first file and keeps 5
		/// afterwards.
		/// </summary>
		private void AssignToDefault<T>(ref T value, T newValue)
		{
			if (EqualityComparer<T>.Default.Equals(value, default(T)))
				value = newValue;
		}

		/// <summary>
		/// Keeps only the priority entries whose key names a sprite part; other keys in the file
		/// are dropped.
		/// </summary>
		private void LoadPriority(string path, IEnumerable<string> parts)
		{
			Priority = Resource.LoadJson<Dictionary<string, int[]>>(path)
				.Where(kv => parts.Contains(kv.Key))
				.ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		public void Apply(string name, int frame)
		{
			// Frame numbers wrap: with 10 frames, frame 25 shows frame 5.
			var f = frame % FrameCounts[name];
			foreach (var kv in Objects)
			{
				var attr = Attributes[(name, kv.Key)][f];
				var obj = kv.Value;
				obj.Src = attr.Src;
				obj.CenterPosition = attr.CenterPosition;

				if (IsTurnedLR == false)
				{
					obj.Position = attr.Position + Offset;
					obj.Angle = attr.Angle;
					obj.Scale = attr.Scale;

					obj.DrawingPriority = Priority[kv.Key][0];
				}
				else
				{
					// Mirroring negates the X of position and scale and the angle, reflecting each
					// part about the animation origin before Offset is added.
					obj.Position = attr.Position * new Vector2DF(-1, 1) + Offset;
					obj.Angle = -attr.Angle;
					obj.Scale = attr.Scale * new Vector2DF(-1, 1);

					obj.DrawingPriority = Priority[kv.Key][1];
				}
			}
		}

		/// <summary>
		/// Interpolates linearly between frame1 of name1 (ratio 0) and frame2 of name2 (ratio 1);
		/// e.g. ratio 0.25 gives Angle = 0.75 × angle1 + 0.25 × angle2. Both animations need
		/// attributes for every sprite part.
		/// </summary>
		public void Blend(string name1, int frame1, string name2, int frame2, float ratio)
		{
			var f1 = frame1 % FrameCounts[name1];
			var f2 = frame2 % FrameCounts[name2];
			foreach (var kv in Objects)
			{
				var attr1 = Attributes[(name1, kv.Key)][f1];
				var attr2 = Attributes[(name2, kv.Key)][f2];

				var obj = kv.Value;
				// A source rectangle is not interpolated, so it comes from the first animation for
				// any ratio.
				obj.Src = attr1.Src;
				obj.CenterPosition = attr1.CenterPosition * (1 - ratio) + attr2.CenterPosition * ratio;

				if (IsTurnedLR == false)
				{
					obj.Position = attr1.Position * (1 - ratio) + attr2.Position * ratio + Offset;
					obj.Angle = attr1.Angle * (1 - ratio) + attr2.Angle * ratio;
					obj.Scale = attr1.Scale * (1 - ratio) + attr2.Scale * ratio;

					obj.DrawingPriority = Priority[kv.Key][0];
				}
				else
				{
					obj.Position = (attr1.Position * (1 - ratio) + attr2.Position * ratio)
						* new Vector2DF(-1, 1) + Offset;
					obj.Angle = -(attr1.Angle * (1 - ratio) + attr2.Angle * ratio);
					obj.Scale = (attr1.Scale * (1 - ratio) + attr2.Scale * ratio)
						* new Vector2DF(-1, 1);

					obj.DrawingPriority = Priority[kv.Key][1];
				}
			}
		}

		/// <summary>
		/// One part's pose in one frame, built from a flat float array of at least 12 values; index
		/// 1 is not read.
		/// </summary>
		private class Attribute
		{
			public readonly int PartId;
			public readonly RectF Src;
			public readonly Vector2DF Position;
			public readonly float Angle;
			public readonly Vector2DF Scale;
			public readonly Vector2DF CenterPosition;

			public Attribute(float[] src)
			{
				PartId = (int)src[0];
				Src = new RectF(src[2], src[3], src[4], src[5]);
				Position = new Vector2DF(src[6], src[7]);
				// The stored angle is in radians with the opposite sign convention, so it is
				// converted to negated degrees.
				Angle = -MathHelper.RadianToDegree(src[8]);
				Scale = new Vector2DF(src[9], src[10]);
				// With only 12 values, the center's Y defaults to 0.
				if (src.Length == 12)
					CenterPosition = new Vector2DF(src[11], 0);
				else
					CenterPosition = new Vector2DF(src[11], src[12]);
			}
		}
	}
}
