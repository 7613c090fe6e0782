/*
 * Pairs a search string with a ComputerFilter in one data object.
 */
namespace GalviRio
{
    public class SearchFilter
    {
        public string search;
        public ComputerFilter filter;
    }
}
