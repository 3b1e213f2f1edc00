/*
 * Holds constant version, company and product strings, fixed at compile time.
 */
using System;

namespace ProductInfo
{
	public class RaptorInfo
	{
		public const String		Version	= "1.3";
		public const String		Company	= "Raptor Audio";
		public const String		Product	= "Raptor Audio";
		
		public RaptorInfo()
		{
		}
	}
}
