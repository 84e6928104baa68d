// Plain stand-in for the Unity engine's AsyncOperation: the stand-in's operations finish at once.
namespace UnityEngine
{
	public partial class AsyncOperation : YieldInstruction
	{
		public bool isDone => true;
	}
}
