/*
 * Declares an empty NewsBody class with only a parameterless constructor.
 */
namespace TestWeb
{
	public class NewsBody
	{
		public NewsBody()
		{
		}
	}
}
