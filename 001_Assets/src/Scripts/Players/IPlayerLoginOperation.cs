/*
 * An enumerator-based login operation that also exposes a login result.
 */
using System.Collections;

namespace BravelandOnline.Core
{
	public interface IPlayerLoginOperation : IEnumerator
	{
		PlayerLoginResult Result { get; }
	}
}
