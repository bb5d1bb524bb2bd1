/*
 * Declares an empty class with only a public parameterless constructor.
 */
namespace Connect.Core.Windows.Service
{
	public class ServiceHelper
	{
		public ServiceHelper()
		{
		}
	}
}
