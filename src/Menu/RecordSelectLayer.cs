/*
 * Record slot chooser. It loads three save records, labels each slot as empty or numbered data,
 * and adds a Return button. An existing record becomes Record.Current and opens stage select. An
 * empty slot gets a new Record with that slot's Id and starts stage "1" in a new game scene.
 * Return and Pause both go back to the main menu.
 */
using asd;
using Together.Game;

namespace Together.Menu
{
    sealed class RecordSelectLayer : MenuLayerBase
    {
        private Record[] Records;

        public RecordSelectLayer()
        {
            this.Records = new Record[3];
            for (int i = 0; i < this.Records.Length; i++)
            {
                // A null result marks the slot as empty in both the labels and OnClicked.
                this.Records[i] = Helper.ReadSave<Record>(string.Format(Consts.RecordPath, i));
            }

            var font = Engine.Graphics.CreateFont("Font\\Button.aff");
            this.CreateButtons("RecordSelect", font, Engine.WindowSize.To2DF() / 2 - new Vector2DF(0, 150), new Vector2DF(0, 100), "Nodata", "Nodata", "Nodata", "Return");
            for (int i = 0; i < this.Records.Length; i++)
            {
                // Labels are numbered from 1, so slot 0 shows the Data text formatted with 1.
                this.Buttons[i].SetText(this.Records[i] == null ? Resource.Text("RecordSelect", "Nodata") : string.Format(Resource.Text("RecordSelect", "Data"), i + 1));
            }
            // This adds an extra 100 pixels between the last slot and Return.
            this.Buttons[3].Position += new Vector2DF(0, 100);
            this.SetHeader("RecordSelect", font);

            var hint = new TextureObject2D()
            {
                Texture = Resource.InterfaceTextureAtlas.Texture,
                Src = Resource.InterfaceTextureAtlas["MenuHint"],
                Position = new Vector2DF(20, 20)
            };
            this.AddObject(hint);
        }

        protected override void OnClicked()
        {
            // Index 3 is Return, which behaves the same as Cancel.
            if (this.Selected < this.Records.Length)
            {
                var record = this.Records[this.Selected];
                if (record != null)
                {
                    Record.Current = record;
                    this.Scene.AddLayer(new StageSelectLayer());
                    this.CanControl = false;
                    this.Dispose();
                }
                else
                {
                    // The slot index becomes the Id of the new record.
                    Record.Current = new Record()
                    {
                        Id = this.Selected
                    };
                    this.CanControl = false;
                    Engine.ChangeSceneWithTransition(GameScene.Create("1"), Helper.Transition, true);
                }
            }
            else this.Cancel();
        }

        protected override void Cancel()
        {
            this.Scene.AddLayer(new MainMenuLayer());
            this.CanControl = false;
            this.Dispose();
        }
    }
}
