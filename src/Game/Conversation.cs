/*
 * Speech bubble that reveals text like a typewriter. SetText queues characters and hides the
 * indicator; each OnUpdate, while IsUpdated is set, appends a character every fourth call and,
 * once the queue is empty, shows the indicator that AllRevealed reports. IsTalking shows or hides
 * the frame together with its text and indicator children.
 */
using System.Collections.Generic;

using Together.Menu;

namespace Together.Game {
	internal sealed class Conversation {

		public asd.TextureObject2D Frame { get; private set; }
		private asd.TextObject2D TextObject;

		private Queue<char> TextQueue;
		private int Counter;
		private Indicator Indicator;

		public bool IsUpdated { get; set; }
		public bool IsTalking {
			get { return this.Frame.IsDrawn; }
			set { this.Frame.IsDrawn = value; }
		}
		public bool AllRevealed {
			get { return Indicator.IsDrawn; }
		}
		public Character Teller { get; private set; }

		public Conversation() {
			this.Frame = new asd.TextureObject2D {
				Texture = Resource.InterfaceTextureAtlas.Texture,
				Src = Resource.InterfaceTextureAtlas["Conversation"],
				Position = new asd.Vector2DF(asd.Engine.WindowSize.X / 2, 100),
				IsDrawn = false,
				DrawingPriority = 10000
			};
			this.Frame.CenterPosition = this.Frame.Src.Size / 2;
			this.TextObject = new asd.TextObject2D {
				Font = asd.Engine.Graphics.CreateFont(@"Font\Conversation.aff"),
				Color = new asd.Color(50, 30, 0),
				Position = -this.Frame.Src.Size / 2 * new asd.Vector2DF(0.9F, 0.7F)
			};
			this.Frame.AddDrawnChild(this.TextObject, 
				asd.ChildManagementMode.RegistrationToLayer | asd.ChildManagementMode.Disposal | asd.ChildManagementMode.IsUpdated | asd.ChildManagementMode.IsDrawn,
				asd.ChildTransformingMode.All,
				asd.ChildDrawingMode.Color | asd.ChildDrawingMode.DrawingPriority);

			this.Indicator = new Indicator(Resource.InterfaceTextureAtlas) {
				IsDrawn = false,
				Angle = 90,
				Position = this.Frame.Src.Size / 2 * new asd.Vector2DF(0.8F, 0.3F)
			};
			this.Frame.AddDrawnChild(this.Indicator,
				asd.ChildManagementMode.RegistrationToLayer | asd.ChildManagementMode.Disposal | asd.ChildManagementMode.IsUpdated | asd.ChildManagementMode.IsDrawn,
				asd.ChildTransformingMode.All,
				asd.ChildDrawingMode.Color | asd.ChildDrawingMode.DrawingPriority
			);
		}

		public void OnUpdate() {
			if (!this.IsUpdated) {
				return;
			}

			// A null queue, before any SetText, counts as empty, so the indicator is shown.
			if (this.TextQueue?.Count > 0) {
				// Counter starts at 0, so characters appear on calls 1, 5, 9 and so on.
				if (this.Counter++ % 4 == 0) {
					this.TextObject.Text += this.TextQueue.Dequeue().ToString();
				}
				Indicator.IsDrawn = false;
			} else {
				Indicator.IsDrawn = true;
			}
		}

		public void SetPosition(Object teller) {
			// Puts the frame's center 80 pixels above the teller's Position, centered on its
			// width; Teller becomes null for objects that are not a Character.
			this.Frame.Position = teller.Position + new asd.Vector2DF(teller.Size.X/2, -80);
			this.Teller = teller as Character;
		}

		public void SetText(string text) {
			this.TextQueue = new Queue<char>(text.ToCharArray());
			this.TextObject.Text = "";
			this.Counter = 0;
			Indicator.IsDrawn = false;
		}
		public void AllReveal() {
			// Requires a prior SetText; the indicator appears on the next OnUpdate, not here.
			while(this.TextQueue.Count > 0) {
				this.TextObject.Text += this.TextQueue.Dequeue().ToString();
			}
		}
	}
}
