/*
 * Holds a file path and a display name as two settable strings.
 */
namespace Connect.Builder.Model
{
    public class RecentFile
    {
        public string Path { get; set; }

        public string Name { get; set; }
    }
}
