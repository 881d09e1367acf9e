/*
 * Animates a two-layer flow distortion on the attached mesh renderer's material. Start caches the
 * shader property IDs and the renderer, and disables the component when no MeshRenderer is found.
 * While the renderer is visible, Update pushes a looping phase to the material each frame.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateFlowMat : MonoBehaviour
    {
		private Renderer renderer;
		public float distorsionIntensity = 0.3f;
		public float speed = 5;
		private int idDistorsionA;
		private int idDistorsionB;
		private int idAlphaAB;

		public void Start()
		{
			idDistorsionA = Shader.PropertyToID("_DistorsionA");
			idDistorsionB = Shader.PropertyToID("_DistorsionB");
			idAlphaAB = Shader.PropertyToID("_AlphaAB");

			renderer = GetComponent<MeshRenderer>();
			if (renderer == null)
			{
				enabled = false;
			}
		}

		public void Update()
		{
			if (renderer.isVisible == false)
				return;

			// The phase loops over [0,1): with speed 5 and Time.time 3 it is 3 * 5 * 0.1 = 1.5,
			// and % 1 leaves 0.5.
			float time = Time.time * speed * 0.1f % 1;
			// Reading renderer.material gives this renderer its own material instance, so other
			// objects sharing the asset are not animated.
			AnimateMaterialValue(renderer.material, time);
		}

		void AnimateMaterialValue(Material mat, float time)
		{
			mat.SetFloat(idDistorsionA, time * distorsionIntensity);
			// Layer B runs half a cycle behind A: at time 0 it is at 0.5 * intensity, and at time
			// 0.5 it wraps to 0.
			mat.SetFloat(idDistorsionB, ((time + 0.5f) % 1) * distorsionIntensity);

			// The alpha falls linearly from 1 to 0 over the first half of the cycle and rises back
			// to 1 over the second, so time 0.25 gives 0.5.
			float a = time < 0.5f ? Mathf.Lerp(1f, 0f, time * 2) : Mathf.Lerp(0f, 1f, (time - 0.5f) * 2);
			mat.SetFloat(idAlphaAB, a);
		}
	}
}
