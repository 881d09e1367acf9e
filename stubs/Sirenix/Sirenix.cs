// Stand-in for the Odin inspector/serializer types that src/ names (Sirenix.OdinInspector,
// Sirenix.Serialization). Odin only changes how the editor draws and stores components; here a
// SerializedMonoBehaviour is a plain MonoBehaviour and the serialization format is only reported.
using UnityEngine;

namespace Sirenix.OdinInspector
{
	public class SerializedMonoBehaviour : MonoBehaviour { }
}

namespace Sirenix.Serialization
{
	public enum DataFormat { Binary }

	public interface IOverridesSerializationFormat
	{
		DataFormat GetFormatToSerializeAs(bool isPlayer);
	}
}
