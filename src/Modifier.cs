/*
 * Base component for mesh modifiers: it caches the sibling VisualBuilder and asks it to rebuild
 * whenever the component is reset.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Magic.Visual
{
	public class Modifier : MonoBehaviour
	{
		public bool enableModifier = true;
		public bool disallowPrefabOverride;

		private VisualBuilder visualBuilder;
		protected VisualBuilder VisualBuilder
		{
			get
			{
				// Unity's overloaded bool treats a destroyed builder as missing, so the builder is
				// looked up again.
				visualBuilder = visualBuilder ? visualBuilder : GetComponent<VisualBuilder>();
				return visualBuilder;
			}
		}

		public void Reset()
		{
			VisualBuilder.Build();
		}

		public void OnChange()
		{
		}
	}
}
