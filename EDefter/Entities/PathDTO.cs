/*
 * Path and description pair returned by GetEdefterPathList.
 */
namespace EDefter.Entities
{
    public class PathDTO
    {
        public string Path { get; set; }
        public string Description { get; set; }
    }
}
