/*
 * Pairs a file path with the rank ID it belongs to.
 */
namespace play_car.vo.ghost
{
    public class UploadFileData
    {
        public string filePath  { get; set; }
        public string rankId { get; set;}
    }
}
