/*
 * Pause screen adding nothing beyond the FrontEndScreen base behaviour.
 */
using GameCodeShared;

namespace FrontEnd
{
	public class Pause: FrontEndScreen	{
		public Pause( string _name) : base(_name){}
		
		}
}
