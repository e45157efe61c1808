using System.Collections;

namespace BravelandOnline.Core
{
	/// <summary>A login in progress: run it to the end, then read its Result.</summary>
	public interface IPlayerLoginOperation : IEnumerator
	{
		PlayerLoginResult Result { get; }
	}
}
