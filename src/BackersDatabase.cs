/// <summary>
/// Holds a list of backer names packed into one newline-separated string, kept in a public static
/// field that any code can read or replace.
/// </summary>
public class BackersDatabase
{
	/// <summary>
	/// Entries are separated by single '\n' characters and there is no trailing newline, so
	/// splitting on '\n' gives one element per name and no empty final element.
	/// </summary>
	public static string backers = "Abel Quorn\nAdda Fennimore\nAlden Pike\nAlvin Sorrow\nAmara Vell\nArlo Tinsdale\nBastian Morrow\nBeryl Oakhart\nBrisk Lantern\nCaden Holloway\nCalla Brightwater\nCorvin Ashby\nDalia Renwick\nDorian Fellows\nEdda Marlowe\nElric Stanhope\nEmber Quill\nFenwick Rowe\nFiora Dunmore\nGareth Lindqvist\nGwen Talbridge\nHale Sterling\nHollis Crane\nIvo Marchetti\nJuniper Vale\nKestrel Hunt\nLark Ainsley\nLevi Thornbury\nMarlo Kessing\nMira Caldwell\nNeris Albright\nOrin Blackwood\nPaloma Verity\nPerrin Waverly\nQuinlan Shore\nRavenna Holt\nRowan Ellery\nSable Winthrop\nSilas Penhallow\nTamsin Greyleaf\nThaddeus Moore\nUlla Rasmark\nValen Corbière\nWillow Ashcombe\nWren Galloway\nXavian Roke\nYara Delacourt\nZephyr Lindell\nZora Kettleby\nquietfox42\nstarwhisk\nTest Backer";
}
