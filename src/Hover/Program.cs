namespace Hover
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// The using block disposes the engine even when Run throws, so its graphics resources
			// are released on exit.
			using (Engine engine = new Engine())
			{
				engine.Run();
			}
		}
	}
}
