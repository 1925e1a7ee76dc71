/*
 * Loads an image and an XML list of named rectangles on it from one base path (path.png and
 * path.xml), so a source rectangle can be looked up by name. Each child element of the XML root
 * gives the name in n and integer x, y, w and h.
 */
using System.Text;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

using asd;

namespace sollavex.Altseed
{
	public sealed class TextureAtlas
	{
		private Dictionary<string, RectF> Items;

		public Texture2D Texture { get; private set; }
		/// <summary>
		/// Throws KeyNotFoundException for an unknown name; ContainsKey can check first.
		/// </summary>
		public RectF this[string key] { get { return Items[key]; } }
		public IEnumerable<string> Keys => Items.Keys.AsEnumerable();
		/// <summary>
		/// Null or empty keys return false before any lookup.
		/// </summary>
		public bool ContainsKey(string key) => !string.IsNullOrEmpty(key) && Items.ContainsKey(key);



        public TextureAtlas(string path)
		{
			Items = new Dictionary<string, RectF>();
			Texture = Engine.Graphics.CreateTexture2D(path + ".png");
			LoadXml(path);
		}

		private void LoadXml(string path)
		{
			var file = Engine.File.CreateStaticFile(path + ".xml");
			string text = Encoding.UTF8.GetString(file.Buffer);
			var xml = new XmlDocument();
			xml.LoadXml(text);
			foreach (XmlElement node in xml.DocumentElement.ChildNodes.OfType<XmlElement>())
			{
				var rect = new RectF(
					int.Parse(node.Attributes["x"].Value),
					int.Parse(node.Attributes["y"].Value),
					int.Parse(node.Attributes["w"].Value),
					int.Parse(node.Attributes["h"].Value));
				// Dictionary.Add throws on a repeated name, so names must be unique in the XML.
				Items.Add(node.Attributes["n"].Value ?? "", rect);
			}
		}
	}
}
