/*
 * A class whose static Check always returns the constant 3.
 */
namespace Raltero.Utils.Json
{
	public class SanityCheck
	{
		public SanityCheck()
		{	
		}
		
		public static int Check()
		{
			return 3;
		}
	}
}
