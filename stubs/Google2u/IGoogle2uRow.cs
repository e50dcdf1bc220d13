// Stand-in for the Google2u spreadsheet importer's IGoogle2uRow interface (plain re-implementation for the host; not Google2u's code).
namespace Google2u
{
    public interface IGoogle2uRow
    {
    }
}
