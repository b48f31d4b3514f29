// Stand-in for TemplateEngine.Docx (Word template library): unit conversion helper.
namespace TemplateEngine.Docx.Helpers
{
	public static class Converters
	{
		private const decimal PointsPerInch = 72M;

		public static decimal GetPointsFromInches(decimal inches)
		{
			return inches * PointsPerInch;
		}
	}
}
