/*
 * Major version numbers Word reports, which select the matching helper subclass.
 */
namespace Com.EltaNex.Tools.Word
{
	public enum WordVersion
	{
		Word2007 = 12,
		Word2003 = 11,
		WordXP = 10,
		Word2000 = 9,
	}
}
