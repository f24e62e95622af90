using UnityEngine;

namespace Sc {
    // a sprite object; Unity draws the sprite.
    public class uSpriteObj : MonoBehaviour {
    }

    // the camera; Unity moves it.
    public class uCamera {
        public static uCamera Create() {
            return new uCamera();
        }
    }

    // the sound settings of the config; Unity plays the sound.
    public class SoundOption {
    }
}
