// A plain stand-in for the Altseed engine's window: not the engine. A Windows Forms window that
// hands its keys and mouse to the engine and paints the current scene's texts, outlines and lines
// (no images). See README.md.
using System;
using System.Linq;
using System.Windows.Forms;
using Drawing = System.Drawing;

namespace asd
{
	internal sealed class Window : Form
	{
		private readonly Drawing.Pen Pen = new Drawing.Pen(Drawing.Color.Black);

		public Window(string title, Vector2DI size)
		{
			Text = title;
			ClientSize = new Drawing.Size(size.X, size.Y);
			DoubleBuffered = true;
			BackColor = Drawing.Color.White;
			KeyPreview = true;
			KeyDown += (s, e) => OnKey(e.KeyCode, true);
			KeyUp += (s, e) => OnKey(e.KeyCode, false);
			MouseMove += (s, e) => Engine.Mouse.SetPosition(new Vector2DF(e.X, e.Y));
			MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) Engine.Mouse.SetLeftButton(true); };
			MouseUp += (s, e) => { if (e.Button == MouseButtons.Left) Engine.Mouse.SetLeftButton(false); };
		}

		private static void OnKey(System.Windows.Forms.Keys code, bool isDown)
		{
			if (Enum.TryParse(code.ToString(), out Keys key)) Engine.Keyboard.SetKey(key, isDown);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var scene = Engine.CurrentScene;
			if (scene == null) return;
			foreach (var layer in scene.Layers.OfType<Layer2D>().Where(l => l.IsAlive && l.IsDrawn).OrderBy(l => l.DrawingPriority))
			{
				var camera = layer.Objects.OfType<CameraObject2D>().FirstOrDefault(c => c.IsAlive);
				var offset = camera == null ? new Vector2DF() : camera.Src.Position.To2DF();
				// Only the position is applied here. Angle, Scale and Color are not, while Altseed
				// draws objects rotated, scaled and tinted.
				foreach (var obj in layer.Objects.OfType<DrawnObject2D>().Where(o => o.IsAlive && o.IsDrawn).OrderBy(o => o.DrawingPriority))
					PaintObject(e.Graphics, obj, obj.GlobalPosition - obj.CenterPosition - offset);
			}
		}

		private void PaintObject(Drawing.Graphics g, DrawnObject2D obj, Vector2DF at)
		{
			switch (obj)
			{
				case TextObject2D text when text.Text != null && text.Font != null:
					// Only the font's size is used, and the text is always black in a generic
					// sans-serif face, while Altseed draws with the font's own glyphs and the
					// object's Color.
					using (var font = new Drawing.Font(Drawing.FontFamily.GenericSansSerif, text.Font.Size, Drawing.GraphicsUnit.Pixel))
						g.DrawString(text.Text, font, Drawing.Brushes.Black, at.X, at.Y);
					break;
				case TextureObject2D texture when texture.Texture != null:
					var size = texture.Src.Width == 0 && texture.Src.Height == 0 ? texture.Texture.Size.To2DF() : texture.Src.Size;
					g.DrawRectangle(Pen, at.X, at.Y, size.X, size.Y);
					break;
				case GeometryObject2D geometry when geometry.Shape != null:
					var start = geometry.Shape.StartingPosition + at;
					var end = geometry.Shape.EndingPosition + at;
					g.DrawLine(Pen, start.X, start.Y, end.X, end.Y);
					break;
			}
		}
	}
}
