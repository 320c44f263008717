/*
 * Declares a callback type taking a file path and a load-data flag.
 */
namespace Most_Recent
{
	public delegate void FileToLoad(string fil, bool bLoadData);
}
