// Adapter for Cyotek.Drawing.BitmapFont (NuGet 2.0.4): the call shapes the engine uses, handing the parsing to the package.
namespace Cyotek.Drawing.BitmapFont
{
	public struct Page
	{
		public Page(int id, string fileName)
		{
			Id = id;
			FileName = fileName;
		}

		public int Id { get; }

		public string FileName { get; }

		public override string ToString() => $"{Id} ({FileName})";
	}
}
