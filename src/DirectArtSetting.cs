/*
 * Pushes one of several art settings to ArtSettingManager as a direct setting, triggered by
 * animation events or by enabling. An empty array falls back to the ArtSetting on this object.
 * When autoFadeOutOnDisable is set, the first entry is faded out on disable, and PlayArtsetting
 * passes the opposite of that flag to AddDirectArtSetting.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Magic.Visual
{
    /// <summary>
    /// Call PlayArtsetting(int id) via animation event
    /// </summary>
	public class DirectArtSetting : MonoBehaviour
    {
		public ArtSetting[] directArtSetting;
		
		[Range(0,1)]
		public float blend = 0;
		public bool autoPlay = false;
		public bool autoFadeOutOnDisable = false;
		void Awake()
		{
			if (directArtSetting.Length == 0)
			{
				// GetComponent may yield null, which leaves a one-element array holding null;
				// OnEnable checks for that.
				directArtSetting = new ArtSetting[] {GetComponent<ArtSetting>()};
			}
        }

        public void OnEnable()
        {
            // Only the first entry is auto-played; Awake has filled an empty array with this object's setting.
            if (autoPlay && directArtSetting != null && directArtSetting[0] != null)
                PlayArtsetting(0);
        }
        public void OnDisable()
		{
			if(autoFadeOutOnDisable)
			{
				if (directArtSetting == null || directArtSetting.Length == 0)
					return;

				SingletonMagic<ArtSettingManager>.singleton.FadeOutDirectArtSetting (directArtSetting[0]);
			}
		}
        public void PlayArtsetting(int id)
		{

            // Out-of-range ids are ignored, for example id 2 with two entries.
            if (directArtSetting == null || id < 0 || id >= directArtSetting.Length)
                return;

            SingletonMagic<ArtSettingManager>.singleton.AddDirectArtSetting (directArtSetting[id], !autoFadeOutOnDisable);
		}
	}
}
