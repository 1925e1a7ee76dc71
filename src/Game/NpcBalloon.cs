/*
 * A talk balloon whose visibility changes play as ten-update alpha fades: setting IsShown to a new
 * value restarts the fade coroutine, which OnUpdate advances once per update.
 */
namespace Together.Game;

using System.Collections.Generic;
using asd;

/// <summary>
/// NPCのTalkキーに対する吹き出し
/// </summary>
internal class NpcBalloon : TextureObject2D {

    bool _isShown;
    public bool IsShown {
        get => this._isShown;
        set {
            if (this._isShown != value) {
                this.Coroutine = this.CreateCoroutine(value);
            }
            this._isShown = value;
        }
    }

    IEnumerator<bool> Coroutine;

    public NpcBalloon() {
        this.Texture = Resource.InterfaceTextureAtlas.Texture;
        this.Src = Resource.InterfaceTextureAtlas["Balloon"];
        this.CenterPosition = this.Src.Size / 2f;
        // Starts with a fade-out, so a new balloon ends fully transparent after ten updates.
        this.Coroutine = CreateCoroutine(false);
    }

    IEnumerator<bool> CreateCoroutine(bool isShown) {
        for (var i = 0; i < 10; ++i) {
            // Alpha steps by 255/9: showing goes 0, 28, 56 up to 255, and hiding goes 255, 226,
            // 198 down to 0.
            var alpha = 255f / 9 * i;
            this.SetAlpha(isShown ? (byte)alpha : (byte)(255 - alpha));
            yield return false;
        }
        yield return true;
    }
    
    protected override void OnUpdate() {
        this.Coroutine.MoveNext();
    }
}
