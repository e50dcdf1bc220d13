// Stand-in for Stan's Assets SA.Common.Models.Error (plain re-implementation for the host; not the vendor's code).
namespace SA.Common.Models
{
    public class Error
    {
        public Error(string description) { Description = description; }

        public string Description { get; }
    }
}
