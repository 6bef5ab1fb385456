// Stand-in for Unity's UnityEngine.UIElements: the transform interface the game implements.
namespace UnityEngine.UIElements
{
	public interface ITransform
	{
		Vector3 position { get; set; }
		Quaternion rotation { get; set; }
		Vector3 scale { get; set; }
		Matrix4x4 matrix { get; }
	}
}
